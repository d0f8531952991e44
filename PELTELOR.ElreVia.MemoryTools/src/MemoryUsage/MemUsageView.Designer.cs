namespace PELTELOR.ElreVia.MemoryTools.MemoryUsage
{
    partial class MemUsageView
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        private System.Windows.Forms.ComboBox _cbApplication;
        private System.Windows.Forms.Label label3;
        private UsageViewControl _usageView;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button _btnSaveToCSV;
        private System.Windows.Forms.ToolTip toolTip1;
        private global::PELTELOR.ElreVia.MemoryTools.Common.RangeSelection _rangeSelection;
        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                APEnvironment.Engine.Projects.PrimaryProjectSwitched -= Projects_PrimaryProjectSwitched;
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemUsageView));
            this._cbApplication = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this._btnSaveToCSV = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this._rangeSelection = new global::PELTELOR.ElreVia.MemoryTools.Common.RangeSelection();
            this._usageView = new PELTELOR.ElreVia.MemoryTools.MemoryUsage.UsageViewControl();
            this.SuspendLayout();
            // 
            // _cbApplication
            // 
            this._cbApplication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbApplication.FormattingEnabled = true;
            resources.ApplyResources(this._cbApplication, "_cbApplication");
            this._cbApplication.Name = "_cbApplication";
            this.toolTip1.SetToolTip(this._cbApplication, resources.GetString("_cbApplication.ToolTip"));
            this._cbApplication.SelectedIndexChanged += new System.EventHandler(this._cbApplication_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImage = global::PELTELOR.ElreVia.MemoryTools.Icons.RefreshSmall;
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.Name = "btnRefresh";
            this.toolTip1.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // _btnSaveToCSV
            // 
            this._btnSaveToCSV.BackgroundImage = global::PELTELOR.ElreVia.MemoryTools.Icons.SaveToDisk;
            resources.ApplyResources(this._btnSaveToCSV, "_btnSaveToCSV");
            this._btnSaveToCSV.Name = "_btnSaveToCSV";
            this.toolTip1.SetToolTip(this._btnSaveToCSV, resources.GetString("_btnSaveToCSV.ToolTip"));
            this._btnSaveToCSV.UseVisualStyleBackColor = true;
            this._btnSaveToCSV.Click += new System.EventHandler(this._btnSaveToCSV_Click);
            // 
            // _rangeSelection
            // 
            resources.ApplyResources(this._rangeSelection, "_rangeSelection");
            this._rangeSelection.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._rangeSelection.Name = "_rangeSelection";
            this._rangeSelection.RangeEnd = 1D;
            this._rangeSelection.RangeStart = 0D;
            // 
            // _usageView
            // 
            resources.ApplyResources(this._usageView, "_usageView");
            this._usageView.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this._usageView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._usageView.Name = "_usageView";
            this._usageView.ViewOffset = 0D;
            this._usageView.Zoom = 1D;
            // 
            // MemUsageView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._rangeSelection);
            this.Controls.Add(this._btnSaveToCSV);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this._usageView);
            this.Controls.Add(this._cbApplication);
            this.Controls.Add(this.label3);
            this.Name = "MemUsageView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
