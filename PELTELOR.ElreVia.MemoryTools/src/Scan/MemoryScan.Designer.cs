namespace PELTELOR.ElreVia.MemoryTools.Scan
{
    partial class MemoryScan
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MemoryScan));
            this.CmbAlignment = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.CmbValueType = new System.Windows.Forms.ComboBox();
            this.TxtValue = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.CmbArea = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.BtnScan = new System.Windows.Forms.Button();
            this.LstResults = new System.Windows.Forms.ListView();
            this.Results = new System.Windows.Forms.ColumnHeader();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // CmbAlignment
            // 
            this.CmbAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbAlignment.FormattingEnabled = true;
            resources.ApplyResources(this.CmbAlignment, "CmbAlignment");
            this.CmbAlignment.Name = "CmbAlignment";
            this.CmbAlignment.SelectedIndexChanged += new System.EventHandler(this.CmbAlignment_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // CmbValueType
            // 
            this.CmbValueType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbValueType.FormattingEnabled = true;
            resources.ApplyResources(this.CmbValueType, "CmbValueType");
            this.CmbValueType.Name = "CmbValueType";
            this.CmbValueType.SelectedIndexChanged += new System.EventHandler(this.CmbValueType_SelectedIndexChanged);
            // 
            // TxtValue
            // 
            resources.ApplyResources(this.TxtValue, "TxtValue");
            this.TxtValue.Name = "TxtValue";
            this.TxtValue.TextChanged += new System.EventHandler(this.TxtValue_TextChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.CmbArea);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.CmbAlignment);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // CmbArea
            // 
            this.CmbArea.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CmbArea.FormattingEnabled = true;
            resources.ApplyResources(this.CmbArea, "CmbArea");
            this.CmbArea.Name = "CmbArea";
            this.CmbArea.SelectedIndexChanged += new System.EventHandler(this.CmbArea_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // BtnScan
            // 
            resources.ApplyResources(this.BtnScan, "BtnScan");
            this.BtnScan.Name = "BtnScan";
            this.BtnScan.UseVisualStyleBackColor = true;
            this.BtnScan.Click += new System.EventHandler(this.BtnScan_Click);
            // 
            // LstResults
            // 
            resources.ApplyResources(this.LstResults, "LstResults");
            this.LstResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Results});
            this.LstResults.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.LstResults.HideSelection = false;
            this.LstResults.Name = "LstResults";
            this.LstResults.UseCompatibleStateImageBehavior = false;
            this.LstResults.View = System.Windows.Forms.View.Details;
            this.LstResults.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.LstResult_MouseDoubleClick);
            // 
            // Results
            // 
            resources.ApplyResources(this.Results, "Results");
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            // 
            // MemoryScan
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LstResults);
            this.Controls.Add(this.BtnScan);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TxtValue);
            this.Controls.Add(this.CmbValueType);
            this.Controls.Add(this.label2);
            this.Name = "MemoryScan";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox CmbAlignment;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox CmbValueType;
        private System.Windows.Forms.TextBox TxtValue;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button BtnScan;
        private System.Windows.Forms.ListView LstResults;
        private System.Windows.Forms.ComboBox CmbArea;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.ColumnHeader Results;
    }
}
