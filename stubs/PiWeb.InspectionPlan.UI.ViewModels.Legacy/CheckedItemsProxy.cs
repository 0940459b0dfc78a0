// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy): the check and expand state a tree view shares with its view model.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy {
	public class CheckedItemsProxy {
		private readonly Dictionary<PathInformation, bool> _CheckStates = new Dictionary<PathInformation, bool>();
		private readonly HashSet<PathInformation> _ExpandedPaths = new HashSet<PathInformation>();

		/// <summary>Raised by ExpandPaths, for the tree to expand its items of the expanded paths.</summary>
		public event EventHandler ExpandedPathsChanged;

		public IEnumerable<PathInformation> CurrentExpandedPaths => _ExpandedPaths.ToList();

		public void SetChecked(PathInformation path, bool isChecked) {
			_CheckStates[path] = isChecked;
		}

		/// <summary>The check state of the path, else of the nearest part above it that has one (a part's state holds for
		/// the items below it that the tree doesn't show), or null when the tree has no state for it.</summary>
		public bool? IsCheckedPath(PathInformation path) {
			for (var p = path; p != null; p = p.IsRoot ? null : p.ParentPath)
				if (_CheckStates.TryGetValue(p, out var isChecked))
					return isChecked;
			return null;
		}

		/// <summary>Records an item the tree expanded or collapsed.</summary>
		public void SetExpanded(PathInformation path, bool isExpanded) {
			if (isExpanded)
				_ExpandedPaths.Add(path);
			else
				_ExpandedPaths.Remove(path);
		}

		/// <summary>Expands the paths and the parts above them.</summary>
		public void ExpandPaths(IEnumerable<PathInformation> paths) {
			foreach (var path in paths.Where(p => p != null))
				for (var p = path; _ExpandedPaths.Add(p) && !p.IsRoot; p = p.ParentPath) {
				}
			ExpandedPathsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
