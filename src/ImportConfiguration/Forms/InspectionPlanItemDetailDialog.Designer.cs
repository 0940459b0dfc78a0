namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
    partial class InspectionPlanItemDetailDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InspectionPlanItemDetailDialog));
            this._CloseButton = new System.Windows.Forms.Button();
            this._ListView = new System.Windows.Forms.ListView();
            this._KeyColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._DescriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this._ValueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CloseButton.Name = "_CloseButton";
            this._CloseButton.UseVisualStyleBackColor = true;
            // 
            // _ListView
            // 
            resources.ApplyResources(this._ListView, "_ListView");
            this._ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._KeyColumnHeader,
            this._DescriptionColumnHeader,
            this._ValueColumnHeader});
            this._ListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._ListView.Name = "_ListView";
            this._ListView.UseCompatibleStateImageBehavior = false;
            this._ListView.View = System.Windows.Forms.View.Details;
            // 
            // _KeyColumnHeader
            // 
            resources.ApplyResources(this._KeyColumnHeader, "_KeyColumnHeader");
            // 
            // _DescriptionColumnHeader
            // 
            resources.ApplyResources(this._DescriptionColumnHeader, "_DescriptionColumnHeader");
            // 
            // _ValueColumnHeader
            // 
            resources.ApplyResources(this._ValueColumnHeader, "_ValueColumnHeader");
            // 
            // InspectionPlanItemDetailDialog
            // 
            this.AcceptButton = this._CloseButton;
            this.CancelButton = this._CloseButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ListView);
            this.Controls.Add(this._CloseButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InspectionPlanItemDetailDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button _CloseButton;
        private System.Windows.Forms.ListView _ListView;
        private System.Windows.Forms.ColumnHeader _KeyColumnHeader;
        private System.Windows.Forms.ColumnHeader _DescriptionColumnHeader;
        private System.Windows.Forms.ColumnHeader _ValueColumnHeader;
    }
}
