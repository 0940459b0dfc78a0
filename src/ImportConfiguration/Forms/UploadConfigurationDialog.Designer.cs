namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
    partial class UploadConfigurationDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.FlowLayoutPanel _FlowLayoutPanel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadConfigurationDialog));
            this._CreateButton = new System.Windows.Forms.Button();
            this._DeleteButton = new System.Windows.Forms.Button();
            this._CloseButton = new System.Windows.Forms.Button();
            this._RevertButton = new System.Windows.Forms.Button();
            this._CommitButton = new System.Windows.Forms.Button();
            this._AccessSettingsButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this._ListViewItemContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._LoadConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._InitializeConfigWithFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._InitializeConfigWithSystemStandardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._InitializeConfigWithParentConfigurationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._SaveConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._EditConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._FetchingPictureBox = new System.Windows.Forms.PictureBox();
            this._RootPartSelector = new Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.RootPartSelectorControl();
            this._ParserOptionConfigurationControl = new ParserOptionConfigurationControl();
            this._ListView = new ListViewExt();
            this._ParserNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._ParserInfoColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._FileTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._BasePanel = new System.Windows.Forms.Panel();
            _FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            _FlowLayoutPanel.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            this._ListViewItemContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._FetchingPictureBox)).BeginInit();
            this._BasePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _FlowLayoutPanel
            // 
            resources.ApplyResources(_FlowLayoutPanel, "_FlowLayoutPanel");
            _FlowLayoutPanel.Controls.Add(this._CreateButton);
            _FlowLayoutPanel.Controls.Add(this._DeleteButton);
            _FlowLayoutPanel.Name = "_FlowLayoutPanel";
            // 
            // _CreateButton
            // 
            resources.ApplyResources(this._CreateButton, "_CreateButton");
            this._CreateButton.Image = Icons16.document_new;
            this._CreateButton.Name = "_CreateButton";
            this.toolTip1.SetToolTip(this._CreateButton, resources.GetString("_CreateButton.ToolTip"));
            this._CreateButton.UseVisualStyleBackColor = true;
            this._CreateButton.Click += new System.EventHandler(this.CreateButton_Click);
            // 
            // _DeleteButton
            // 
            resources.ApplyResources(this._DeleteButton, "_DeleteButton");
            this._DeleteButton.Image = Icons16.delete;
            this._DeleteButton.Name = "_DeleteButton";
            this.toolTip1.SetToolTip(this._DeleteButton, resources.GetString("_DeleteButton.ToolTip"));
            this._DeleteButton.UseVisualStyleBackColor = true;
            this._DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            flowLayoutPanel1.Controls.Add(this._CloseButton);
            flowLayoutPanel1.Controls.Add(this._RevertButton);
            flowLayoutPanel1.Controls.Add(this._CommitButton);
            flowLayoutPanel1.Controls.Add(this._AccessSettingsButton);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CloseButton.Name = "_CloseButton";
            this._CloseButton.UseVisualStyleBackColor = true;
            // 
            // _RevertButton
            // 
            resources.ApplyResources(this._RevertButton, "_RevertButton");
            this._RevertButton.Image = Icons16.cancel;
            this._RevertButton.Name = "_RevertButton";
            this.toolTip1.SetToolTip(this._RevertButton, resources.GetString("_RevertButton.ToolTip"));
            this._RevertButton.UseVisualStyleBackColor = true;
            this._RevertButton.Click += new System.EventHandler(this.RevertButton_Click);
            // 
            // _CommitButton
            // 
            resources.ApplyResources(this._CommitButton, "_CommitButton");
            this._CommitButton.Image = Icons16.save;
            this._CommitButton.Name = "_CommitButton";
            this.toolTip1.SetToolTip(this._CommitButton, resources.GetString("_CommitButton.ToolTip"));
            this._CommitButton.UseVisualStyleBackColor = true;
            this._CommitButton.Click += new System.EventHandler(this.CommitButton_Click);
            // 
            // _AccessSettingsButton
            // 
            resources.ApplyResources(this._AccessSettingsButton, "_AccessSettingsButton");
            this._AccessSettingsButton.Image = Icons16.security_lock;
            this._AccessSettingsButton.Name = "_AccessSettingsButton";
            this.toolTip1.SetToolTip(this._AccessSettingsButton, resources.GetString("_AccessSettingsButton.ToolTip"));
            this._AccessSettingsButton.UseVisualStyleBackColor = true;
            this._AccessSettingsButton.Click += new System.EventHandler(this.AccessSettingsButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _ListViewItemContextMenu
            // 
            this._ListViewItemContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._LoadConfigMenuItem,
            this._SaveConfigMenuItem,
            this._EditConfigMenuItem});
            this._ListViewItemContextMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this._ListViewItemContextMenu, "_ListViewItemContextMenu");
            // 
            // _LoadConfigMenuItem
            // 
            this._LoadConfigMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._InitializeConfigWithFileMenuItem,
            this._InitializeConfigWithSystemStandardMenuItem,
            this._InitializeConfigWithParentConfigurationMenuItem});
            this._LoadConfigMenuItem.Image = Icons16.folder_open;
            this._LoadConfigMenuItem.Name = "_LoadConfigMenuItem";
            resources.ApplyResources(this._LoadConfigMenuItem, "_LoadConfigMenuItem");
            // 
            // _InitializeConfigWithFileMenuItem
            // 
            this._InitializeConfigWithFileMenuItem.Image = Icons16.folder_open;
            this._InitializeConfigWithFileMenuItem.Name = "_InitializeConfigWithFileMenuItem";
            resources.ApplyResources(this._InitializeConfigWithFileMenuItem, "_InitializeConfigWithFileMenuItem");
            this._InitializeConfigWithFileMenuItem.Click += new System.EventHandler(this.InitializeConfigurationWithFile_Click);
            // 
            // _InitializeConfigWithSystemStandardMenuItem
            // 
            this._InitializeConfigWithSystemStandardMenuItem.Name = "_InitializeConfigWithSystemStandardMenuItem";
            resources.ApplyResources(this._InitializeConfigWithSystemStandardMenuItem, "_InitializeConfigWithSystemStandardMenuItem");
            this._InitializeConfigWithSystemStandardMenuItem.Click += new System.EventHandler(this.InitializeConfigurationWithSystemStandard_Click);
            // 
            // _InitializeConfigWithParentConfigurationMenuItem
            // 
            this._InitializeConfigWithParentConfigurationMenuItem.Name = "_InitializeConfigWithParentConfigurationMenuItem";
            resources.ApplyResources(this._InitializeConfigWithParentConfigurationMenuItem, "_InitializeConfigWithParentConfigurationMenuItem");
            this._InitializeConfigWithParentConfigurationMenuItem.Click += new System.EventHandler(this.InitializeConfigurationWithParentConfiguration_Click);
            // 
            // _SaveConfigMenuItem
            // 
            this._SaveConfigMenuItem.Image = Icons16.save;
            this._SaveConfigMenuItem.Name = "_SaveConfigMenuItem";
            resources.ApplyResources(this._SaveConfigMenuItem, "_SaveConfigMenuItem");
            this._SaveConfigMenuItem.Click += new System.EventHandler(this._SaveConfigMenuItem_Click);
            // 
            // _EditConfigMenuItem
            // 
            this._EditConfigMenuItem.Name = "_EditConfigMenuItem";
            resources.ApplyResources(this._EditConfigMenuItem, "_EditConfigMenuItem");
            this._EditConfigMenuItem.Click += new System.EventHandler(this._EditConfigMenuItem_Click);
            // 
            // _FetchingPictureBox
            // 
            this._FetchingPictureBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this._FetchingPictureBox, "_FetchingPictureBox");
            this._FetchingPictureBox.Image = Properties.Resources.Wait;
            this._FetchingPictureBox.Name = "_FetchingPictureBox";
            this._FetchingPictureBox.TabStop = false;
            // 
            // _RootPartSelector
            // 
            this._RootPartSelector.AllowPartChange = true;
            resources.ApplyResources(this._RootPartSelector, "_RootPartSelector");
            this._RootPartSelector.Name = "_RootPartSelector";
            this._RootPartSelector.RootPart = null;
            this._RootPartSelector.RootPartChanged += new System.EventHandler(this.RootPartSelector_RootPartChanged);
            // 
            // _ParserOptionConfigurationControl
            // 
            resources.ApplyResources(this._ParserOptionConfigurationControl, "_ParserOptionConfigurationControl");
            this._ParserOptionConfigurationControl.Name = "_ParserOptionConfigurationControl";
            // 
            // _ListView
            // 
            resources.ApplyResources(this._ListView, "_ListView");
            this._ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._ParserNameColumnHeader,
            this._ParserInfoColumnHeader,
            this._FileTypeColumnHeader});
            this._ListView.HideSelection = false;
            this._ListView.MultiSelect = false;
            this._ListView.Name = "_ListView";
            this._ListView.ShowGroups = false;
            this._ListView.ShowItemToolTips = true;
            this._ListView.TileSize = new System.Drawing.Size(235, 50);
            this._ListView.UseCompatibleStateImageBehavior = false;
            this._ListView.View = System.Windows.Forms.View.Tile;
            this._ListView.SelectedIndexChanged += new System.EventHandler(this.ListView_SelectedIndexChanged);
            this._ListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this._ListView_MouseClick);
            // 
            // _BasePanel
            // 
            this._BasePanel.Controls.Add(this.label1);
            this._BasePanel.Controls.Add(this._RootPartSelector);
            this._BasePanel.Controls.Add(flowLayoutPanel1);
            this._BasePanel.Controls.Add(_FlowLayoutPanel);
            this._BasePanel.Controls.Add(this._FetchingPictureBox);
            this._BasePanel.Controls.Add(this._ListView);
            this._BasePanel.Controls.Add(this._ParserOptionConfigurationControl);
            resources.ApplyResources(this._BasePanel, "_BasePanel");
            this._BasePanel.Name = "_BasePanel";
            // 
            // UploadConfigurationDialog
            // 
            this.CancelButton = this._CloseButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._BasePanel);
            this.Name = "UploadConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UploadConfigurationDialog_FormClosing);
            _FlowLayoutPanel.ResumeLayout(false);
            _FlowLayoutPanel.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            this._ListViewItemContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._FetchingPictureBox)).EndInit();
            this._BasePanel.ResumeLayout(false);
            this._BasePanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button _CloseButton;
        private System.Windows.Forms.Label label1;
        private ListViewExt _ListView;
        private System.Windows.Forms.Button _DeleteButton;
        private System.Windows.Forms.Button _CreateButton;
        private System.Windows.Forms.ToolTip toolTip1;
        private Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.RootPartSelectorControl _RootPartSelector;
        private System.Windows.Forms.Button _CommitButton;
        private System.Windows.Forms.Button _RevertButton;
        private System.Windows.Forms.PictureBox _FetchingPictureBox;
        private System.Windows.Forms.ColumnHeader _ParserNameColumnHeader;
        private System.Windows.Forms.ColumnHeader _ParserInfoColumnHeader;
        private System.Windows.Forms.ColumnHeader _FileTypeColumnHeader;
        private ParserOptionConfigurationControl _ParserOptionConfigurationControl;
        private System.Windows.Forms.ContextMenuStrip _ListViewItemContextMenu;
        private System.Windows.Forms.ToolStripMenuItem _EditConfigMenuItem;
        private System.Windows.Forms.Button _AccessSettingsButton;
        private System.Windows.Forms.ToolStripMenuItem _LoadConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _SaveConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _InitializeConfigWithFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _InitializeConfigWithSystemStandardMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _InitializeConfigWithParentConfigurationMenuItem;
        private System.Windows.Forms.Panel _BasePanel;
    }
}
