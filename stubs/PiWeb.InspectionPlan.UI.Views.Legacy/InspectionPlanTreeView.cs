// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy): a WPF tree of the parts and characteristics of a model.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels.Legacy;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy {
	/// <summary>
	/// A WPF TreeView that Refresh rebuilds whole whenever Model or DefaultRootName is set,
	/// clearing the selection without raising SelectionChanged, with each item's Tag holding its
	/// path. A selected item becomes a one-path array, and expand and collapse events and check box
	/// clicks are recorded in CheckedItemsProxy, whose ExpandedPathsChanged re-expands the matching
	/// items. Checking an item checks or unchecks every item below it, and new check boxes start
	/// checked when the proxy has no state for their path.
	/// </summary>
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
			_Tree.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((sender, e) => CheckedItemsProxy.SetExpanded((PathInformation)((TreeViewItem)e.OriginalSource).Tag, true)));
			_Tree.AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler((sender, e) => CheckedItemsProxy.SetExpanded((PathInformation)((TreeViewItem)e.OriginalSource).Tag, false)));
			CheckedItemsProxy.ExpandedPathsChanged += (sender, e) => Expand(_Tree.Items, new HashSet<PathInformation>(CheckedItemsProxy.CurrentExpandedPaths));
		}

		public event EventHandler SelectionChanged;
		public event EventHandler ItemDoubleClickEvent;

		public PathInformation[] SelectedPaths { get; private set; } = new PathInformation[0];
		public bool MultiSelect { get; set; }
		public bool ShowCheckBoxes { get; set; }
		public bool ShowRawDataOverlays { get; set; }

		/// <summary>The check boxes' and the items' expand state, for a view model.</summary>
		public CheckedItemsProxy CheckedItemsProxy { get; } = new CheckedItemsProxy();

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
			var root = NewItem(DefaultRootName, PathInformation.Root);
			root.IsExpanded = true;
			AddChildren(root);
			_Tree.Items.Add(root);
			Expand(_Tree.Items, new HashSet<PathInformation>(CheckedItemsProxy.CurrentExpandedPaths));
		}

		private void AddChildren(TreeViewItem item) {
			foreach (var child in _Model.GetChildren((PathInformation)item.Tag)) {
				var childItem = NewItem(child.Name, child.Path);
				AddChildren(childItem);
				item.Items.Add(childItem);
			}
		}

		/// <summary>An item showing the name, with a check box before it when ShowCheckBoxes (checked unless the proxy
		/// says otherwise); checking or unchecking it does the same to the items below.</summary>
		private TreeViewItem NewItem(string name, PathInformation path) {
			if (!ShowCheckBoxes)
				return new TreeViewItem { Header = name, Tag = path };
			var checkBox = new CheckBox { IsChecked = CheckedItemsProxy.IsCheckedPath(path) ?? true };
			var item = new TreeViewItem { Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { checkBox, new TextBlock { Text = name } } }, Tag = path };
			checkBox.Click += (sender, e) => Check(item, checkBox.IsChecked == true);
			return item;
		}

		private void Check(TreeViewItem item, bool isChecked) {
			((CheckBox)((StackPanel)item.Header).Children[0]).IsChecked = isChecked;
			CheckedItemsProxy.SetChecked((PathInformation)item.Tag, isChecked);
			foreach (TreeViewItem child in item.Items)
				Check(child, isChecked);
		}

		private static void Expand(ItemCollection items, HashSet<PathInformation> paths) {
			foreach (TreeViewItem item in items) {
				if (paths.Contains((PathInformation)item.Tag))
					item.IsExpanded = true;
				Expand(item.Items, paths);
			}
		}
	}
}
