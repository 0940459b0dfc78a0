// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy): the check and expand state a tree view shares with its view model.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy {
	public class CheckedItemsProxy {
		private readonly Dictionary<PathInformation, bool> _CheckStates = new Dictionary<PathInformation, bool>();
		private readonly HashSet<PathInformation> _ExpandedPaths = new HashSet<PathInformation>();

		public IEnumerable<PathInformation> CurrentExpandedPaths => _ExpandedPaths.ToList();

		public void SetChecked(PathInformation path, bool isChecked) {
			_CheckStates[path] = isChecked;
		}

		/// <summary>The check state of the path, or null when the tree has no state for it.</summary>
		public bool? IsCheckedPath(PathInformation path) {
			return path != null && _CheckStates.TryGetValue(path, out var isChecked) ? isChecked : (bool?)null;
		}

		/// <summary>Expands the paths and the parts above them.</summary>
		public void ExpandPaths(IEnumerable<PathInformation> paths) {
			foreach (var path in paths.Where(p => p != null))
				for (var p = path; _ExpandedPaths.Add(p) && !p.IsRoot; p = p.ParentPath) {
				}
		}
	}
}
