using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Forms
{
	public class ImportMessageDialog : Form
	{
		#region Fields

		private string _Filename;

		private SplitContainer _SplitContainer;
		private ListView _MessageListView;
		private ColumnHeader _StatusColumnHeader;
		private ColumnHeader _MessageColumnHeader;
		private Button _CloseButton;
		private TextBox _DetailsTextBox;
		private ImageList _ImageList;
		private IContainer components;
		private ColumnHeader _FileNameHeader;

		#endregion

		#region Constructor

		public ImportMessageDialog()
		{
			InitializeComponent();
			this.ApplyDefaultControlFont();
		}

		#endregion

		#region Methods

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// focus last selected message
			_MessageListView.Focus();
		}

		public void Initialize(List<ImportLog> logs, string filename)
		{
			_Filename = filename;

			_DetailsTextBox.Text = "";
			_MessageListView.BeginUpdate();
			_MessageListView.Items.Clear();

			var groups = new Dictionary<string, ListViewGroup>();
			var localizedEnumConverter = new LocalizableEnumConverter(typeof(LogState));

			if (logs.Count > 0)
			{
				foreach (var log in logs)
				{
					if (!groups.ContainsKey(_Filename))
					{
						groups.Add(_Filename, new ListViewGroup(_Filename));
					}

					var newItem = new ListViewItem(new[]
					{
						localizedEnumConverter.ConvertToString(log.LogState), _Filename,
						log.Caption
					}) {ImageIndex = 0, Tag = log.LogMessage};

					if (log.LogState == LogState.Warning)
					{
						newItem.ImageIndex = 1;
					}
					else if (log.LogState == LogState.Error)
					{
						newItem.ImageIndex = 2;
					}

					newItem.Group = groups[_Filename];

					_MessageListView.Items.Add(newItem);
				}

				_MessageListView.Groups.AddRange(groups.Values.ToArray());
				_MessageListView.ShowGroups = groups.Values.Count > 1;

				// select first log entry
				_MessageListView.SelectedIndices.Add(0);
			}

			_MessageListView.EndUpdate();
		}

		private void ListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			_DetailsTextBox.Clear();

			if (_MessageListView.SelectedItems.Count == 1)
			{
				_DetailsTextBox.Text = (string)_MessageListView.SelectedItems[0].Tag;
			}
		}

		#endregion

		#region Windows Form Controls

		private void InitializeComponent()
		{
			components = new Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportMessageDialog));
			this._SplitContainer = new System.Windows.Forms.SplitContainer();
			this._MessageListView = new System.Windows.Forms.ListView();
			this._StatusColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._FileNameHeader = new System.Windows.Forms.ColumnHeader();
			this._MessageColumnHeader = new System.Windows.Forms.ColumnHeader();
			this._ImageList = new System.Windows.Forms.ImageList(this.components);
			this._DetailsTextBox = new System.Windows.Forms.TextBox();
			this._CloseButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._SplitContainer)).BeginInit();
			this._SplitContainer.Panel1.SuspendLayout();
			this._SplitContainer.Panel2.SuspendLayout();
			this._SplitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// _SplitContainer
			// 
			resources.ApplyResources(this._SplitContainer, "_SplitContainer");
			this._SplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this._SplitContainer.Name = "_SplitContainer";
			// 
			// _SplitContainer.Panel1
			// 
			this._SplitContainer.Panel1.Controls.Add(this._MessageListView);
			// 
			// _SplitContainer.Panel2
			// 
			this._SplitContainer.Panel2.Controls.Add(this._DetailsTextBox);
			// 
			// _MessageListView
			// 
			resources.ApplyResources(this._MessageListView, "_MessageListView");
			this._MessageListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._StatusColumnHeader,
            this._FileNameHeader,
            this._MessageColumnHeader});
			this._MessageListView.FullRowSelect = true;
			this._MessageListView.LargeImageList = this._ImageList;
			this._MessageListView.Name = "_MessageListView";
			this._MessageListView.SmallImageList = this._ImageList;
			this._MessageListView.UseCompatibleStateImageBehavior = false;
			this._MessageListView.View = System.Windows.Forms.View.Details;
			this._MessageListView.SelectedIndexChanged += new System.EventHandler(this.ListView_SelectedIndexChanged);
			// 
			// _StatusColumnHeader
			// 
			resources.ApplyResources(this._StatusColumnHeader, "_StatusColumnHeader");
			// 
			// _FileNameHeader
			// 
			resources.ApplyResources(this._FileNameHeader, "_FileNameHeader");
			// 
			// _MessageColumnHeader
			// 
			resources.ApplyResources(this._MessageColumnHeader, "_MessageColumnHeader");
			// 
			// _ImageList
			// 
			this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
			this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
			this._ImageList.Images.SetKeyName(0, "OK.png");
			this._ImageList.Images.SetKeyName(1, "Warning.png");
			this._ImageList.Images.SetKeyName(2, "Error.png");
			// 
			// _DetailsTextBox
			// 
			resources.ApplyResources(this._DetailsTextBox, "_DetailsTextBox");
			this._DetailsTextBox.Name = "_DetailsTextBox";
			this._DetailsTextBox.ReadOnly = true;
			// 
			// _CloseButton
			// 
			resources.ApplyResources(this._CloseButton, "_CloseButton");
			this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._CloseButton.Name = "_CloseButton";
			this._CloseButton.UseVisualStyleBackColor = true;
			// 
			// this.AcceptButton
			// 
			this.AcceptButton = this._CloseButton;
			//
			// this.CancelButton
			//
			this.CancelButton = this._CloseButton;

			// 
			// Dialog
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._SplitContainer);
			this.Controls.Add(this._CloseButton);
			this.Name = "ImportMessageDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this._SplitContainer.Panel1.ResumeLayout(false);
			this._SplitContainer.Panel2.ResumeLayout(false);
			this._SplitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._SplitContainer)).EndInit();
			this._SplitContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
