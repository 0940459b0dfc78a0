// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls): a WinForms control showing a part of the model; its button lets the user pick another part from the model's part tree.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls {
	public class RootPartSelectorControl : UserControl {
		private readonly TextBox _PathBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
		private readonly Button _SelectButton = new Button { Text = "...", Dock = DockStyle.Right, Width = 28 };
		private PathInformation _RootPart;
		private bool _AllowPartChange = true;

		public RootPartSelectorControl() {
			Height = 23;
			Controls.Add(_PathBox);
			Controls.Add(_SelectButton);
			_SelectButton.Click += (sender, e) => SelectPart();
		}

		public event EventHandler RootPartChanged;

		/// <summary>The model whose parts can be chosen.</summary>
		public PartsOnlyInspectionPlanModel InspectionPlanModel { get; set; }

		public bool AllowPartChange {
			get => _AllowPartChange;
			set {
				_AllowPartChange = value;
				_SelectButton.Enabled = value;
			}
		}

		public PathInformation RootPart {
			get => _RootPart;
			set {
				if (_RootPart == value)
					return;
				_RootPart = value;
				_PathBox.Text = value?.ToString() ?? string.Empty;
				RootPartChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Shows the part tree of the model in a dialog; the part chosen there becomes the root part.</summary>
		private void SelectPart() {
			if (InspectionPlanModel == null || !AllowPartChange)
				return;
			using (var dialog = new Form { Text = "Select part", Size = new Size(360, 480), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
			using (var tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false })
			using (var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK }) {
				var root = new TreeNode("/") { Tag = PathInformation.Root };
				AddChildren(root);
				tree.Nodes.Add(root);
				root.Expand();
				tree.SelectedNode = Find(root, RootPart) ?? root;
				tree.SelectedNode.EnsureVisible();
				tree.NodeMouseDoubleClick += (sender, e) => dialog.DialogResult = DialogResult.OK;
				dialog.Controls.Add(tree);
				dialog.Controls.Add(ok);
				dialog.AcceptButton = ok;
				if (dialog.ShowDialog(FindForm()) == DialogResult.OK && tree.SelectedNode != null)
					RootPart = (PathInformation)tree.SelectedNode.Tag;
			}
		}

		private void AddChildren(TreeNode node) {
			foreach (var part in InspectionPlanModel.GetChildren((PathInformation)node.Tag).Where(e => e.IsPart())) {
				var child = new TreeNode(part.Name) { Tag = part.Path };
				node.Nodes.Add(child);
				AddChildren(child);
			}
		}

		private static TreeNode Find(TreeNode node, PathInformation path) {
			if (path == null)
				return null;
			if ((PathInformation)node.Tag == path)
				return node;
			return node.Nodes.Cast<TreeNode>().Select(n => Find(n, path)).FirstOrDefault(n => n != null);
		}
	}
}
