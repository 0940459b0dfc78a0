// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy): a WPF tree of the parts and characteristics of a model.
using System;
using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy {
	public class InspectionPlanTreeView : UserControl {
		private readonly TreeView _Tree = new TreeView();
		private AbstractInspectionPlanModel _Model;
		private string _DefaultRootName = "/";

		public InspectionPlanTreeView() {
			Content = _Tree;
			_Tree.SelectedItemChanged += (sender, e) => {
				var path = (_Tree.SelectedItem as TreeViewItem)?.Tag as PathInformation;
				SelectedPaths = path == null ? new PathInformation[0] : new[] { path };
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			};
			_Tree.MouseDoubleClick += (sender, e) => ItemDoubleClickEvent?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler SelectionChanged;
		public event EventHandler ItemDoubleClickEvent;

		public PathInformation[] SelectedPaths { get; private set; } = new PathInformation[0];
		public bool MultiSelect { get; set; }
		public bool ShowCheckBoxes { get; set; }
		public bool ShowRawDataOverlays { get; set; }

		/// <summary>The name shown for the root part.</summary>
		public string DefaultRootName {
			get => _DefaultRootName;
			set {
				_DefaultRootName = value;
				Refresh();
			}
		}

		public AbstractInspectionPlanModel Model {
			get => _Model;
			set {
				_Model = value;
				Refresh();
			}
		}

		private void Refresh() {
			_Tree.Items.Clear();
			SelectedPaths = new PathInformation[0];
			if (_Model == null)
				return;
			var root = new TreeViewItem { Header = DefaultRootName, Tag = PathInformation.Root, IsExpanded = true };
			AddChildren(root);
			_Tree.Items.Add(root);
		}

		private void AddChildren(TreeViewItem item) {
			foreach (var child in _Model.GetChildren((PathInformation)item.Tag)) {
				var childItem = new TreeViewItem { Header = child.Name, Tag = child.Path };
				AddChildren(childItem);
				item.Items.Add(childItem);
			}
		}
	}
}
