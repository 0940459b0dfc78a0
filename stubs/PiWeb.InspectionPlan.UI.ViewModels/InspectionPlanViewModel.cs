// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels): view model of the WPF part tree of a model (selection only).
using System;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels {
	/// <summary>
	/// Holds a parts model and the selected paths; a null selection is stored as an empty array,
	/// and SelectedPathsChanged fires only when MvvmLight's Set sees a different array.
	/// </summary>
	public class InspectionPlanViewModel : ViewModelBase, IDisposable {
		private PathInformation[] _SelectedPaths = new PathInformation[0];

		public InspectionPlanViewModel(PartsOnlyInspectionPlanModel model, ILoginRequestHandler loginRequestHandler, NotificationCollection notifications) {
			Model = model;
			Notifications = notifications;
		}

		public event EventHandler SelectedPathsChanged;

		public PartsOnlyInspectionPlanModel Model { get; }
		public NotificationCollection Notifications { get; }
		public bool ShowCheckBoxes { get; set; }
		public bool MultiSelect { get; set; }
		public bool IsWatchSupported { get; set; }

		public PathInformation[] SelectedPaths {
			get => _SelectedPaths;
			set {
				if (Set(ref _SelectedPaths, value ?? new PathInformation[0]))
					SelectedPathsChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Dispose() {
			Cleanup();
		}
	}
}
