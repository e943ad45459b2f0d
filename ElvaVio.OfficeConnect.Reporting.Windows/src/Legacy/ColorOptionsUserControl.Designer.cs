namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    using System.ComponentModel;
    using System.Windows.Forms;

    partial class ColorOptionsUserControl
    {
        private Container components = null;

        private System.Windows.Forms.Label elementsLabel;

        private System.Windows.Forms.Label labelsLabel;
        
        private TableLayoutPanel tableLayoutPanel1;
        
        private System.Windows.Forms.Integration.ElementHost elementsColorHost;

        private ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker elementsColorPicker;

        private System.Windows.Forms.Integration.ElementHost labelsColorHost;

        private ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker labelsColorPicker;

        private ElvaVio.OfficeConnect.Windows.Controls.GroupLine highlightColorSettingsGroupLine;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ColorOptionsUserControl));
            this.labelsLabel = new System.Windows.Forms.Label();
            this.elementsLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.highlightColorSettingsGroupLine = new ElvaVio.OfficeConnect.Windows.Controls.GroupLine();
            this.elementsColorHost = new System.Windows.Forms.Integration.ElementHost();
            this.elementsColorPicker = new ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker();
            this.labelsColorHost = new System.Windows.Forms.Integration.ElementHost();
            this.labelsColorPicker = new ElvaVio.OfficeConnect.Windows.Wpf.ColorPicker();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelsLabel
            // 
            resources.ApplyResources(this.labelsLabel, "labelsLabel");
            this.labelsLabel.Name = "labelsLabel";
            // 
            // elementsLabel
            // 
            resources.ApplyResources(this.elementsLabel, "elementsLabel");
            this.elementsLabel.Name = "elementsLabel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.highlightColorSettingsGroupLine, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.elementsLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelsLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.elementsColorHost, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelsColorHost, 0, 4);
            this.tableLayoutPanel1.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // highlightColorSettingsGroupLine
            // 
            resources.ApplyResources(this.highlightColorSettingsGroupLine, "highlightColorSettingsGroupLine");
            this.highlightColorSettingsGroupLine.Name = "highlightColorSettingsGroupLine";
            // 
            // elementsColorHost
            // 
            resources.ApplyResources(this.elementsColorHost, "elementsColorHost");
            this.elementsColorHost.Name = "elementsColorHost";
            this.elementsColorHost.Child = this.elementsColorPicker;
            // 
            // labelsColorHost
            // 
            resources.ApplyResources(this.labelsColorHost, "labelsColorHost");
            this.labelsColorHost.Name = "labelsColorHost";
            this.labelsColorHost.Child = this.labelsColorPicker;
            // 
            // ColorOptionsUserControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ColorOptionsUserControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
