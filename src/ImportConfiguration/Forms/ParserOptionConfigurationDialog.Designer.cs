namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
	partial class ParserOptionConfigurationDialog
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParserOptionConfigurationDialog));
			this._CancelButton = new System.Windows.Forms.Button();
			this._OkButton = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this._ToolsButton = new System.Windows.Forms.Button();
			this._ImportExportContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.SaveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LoadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._ParserOptionConfigurationControl = new ParserOptionConfigurationControl();
			flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			flowLayoutPanel1.SuspendLayout();
			this._ImportExportContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
			flowLayoutPanel1.Controls.Add(this._CancelButton);
			flowLayoutPanel1.Controls.Add(this._OkButton);
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// _CancelButton
			// 
			resources.ApplyResources(this._CancelButton, "_CancelButton");
			this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.UseVisualStyleBackColor = true;
			// 
			// _OkButton
			// 
			resources.ApplyResources(this._OkButton, "_OkButton");
			this._OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._OkButton.Name = "_OkButton";
			this._OkButton.UseVisualStyleBackColor = true;
			// 
			// _ToolsButton
			// 
			resources.ApplyResources(this._ToolsButton, "_ToolsButton");
			this._ToolsButton.Image = Icons16.folder_open_arrow_leftright;
			this._ToolsButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._ToolsButton.BackColor = System.Drawing.Color.Transparent;
			this._ToolsButton.Name = "_ToolsButton";
			this._ToolsButton.Click += new System.EventHandler(this._ToolsButton_Click);
			// 
			// _ImportExportContextMenuStrip
			// 
			this._ImportExportContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.SaveToolStripMenuItem,
			this.LoadToolStripMenuItem});
			this._ImportExportContextMenuStrip.Name = "_ImportExportContextMenuStrip";
			resources.ApplyResources(this._ImportExportContextMenuStrip, "_ImportExportContextMenuStrip");
			// 
			// SaveToolStripMenuItem
			// 
			this.SaveToolStripMenuItem.Image = Icons16.save;
			this.SaveToolStripMenuItem.Name = "SaveToolStripMenuItem";
			resources.ApplyResources(this.SaveToolStripMenuItem, "SaveToolStripMenuItem");
			this.SaveToolStripMenuItem.Click += new System.EventHandler(this.SaveToolStripMenuItem_Click);
			// 
			// LoadToolStripMenuItem
			// 
			this.LoadToolStripMenuItem.Image = Icons16.folder_open;
			this.LoadToolStripMenuItem.Name = "LoadToolStripMenuItem";
			resources.ApplyResources(this.LoadToolStripMenuItem, "LoadToolStripMenuItem");
			this.LoadToolStripMenuItem.Click += new System.EventHandler(this.LoadToolStripMenuItem_Click);
			// 
			// _ParserOptionConfigurationControl
			// 
			resources.ApplyResources(this._ParserOptionConfigurationControl, "_ParserOptionConfigurationControl");
			this._ParserOptionConfigurationControl.Name = "_ParserOptionConfigurationControl";
			// 
			// ParserOptionConfigurationDialog
			// 
			this.AcceptButton = this._OkButton;
			this.CancelButton = this._CancelButton;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._ToolsButton);
			this.Controls.Add(flowLayoutPanel1);
			this.Controls.Add(this._ParserOptionConfigurationControl);
			this.Name = "ParserOptionConfigurationDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			flowLayoutPanel1.ResumeLayout(false);
			flowLayoutPanel1.PerformLayout();
			this._ImportExportContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Button _CancelButton;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button _OkButton;
		private ParserOptionConfigurationControl _ParserOptionConfigurationControl;
		private System.Windows.Forms.Button _ToolsButton;
		private System.Windows.Forms.ContextMenuStrip _ImportExportContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem SaveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem LoadToolStripMenuItem;
	}
}
