// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels): the host's current part, shared between views.
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class InspectionPlanService {
		private PathInformation _ParentPartPath;

		public event EventHandler ParentPartPathChanged;

		public PathInformation ParentPartPath {
			get => _ParentPartPath;
			set {
				if (_ParentPartPath == value)
					return;
				_ParentPartPath = value;
				ParentPartPathChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
