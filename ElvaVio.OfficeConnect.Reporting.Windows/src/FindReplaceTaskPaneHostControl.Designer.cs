using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    partial class FindReplaceTaskPaneHostControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindReplaceTaskPaneHostControl));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.findReplaceControl1 = new ElvaVio.OfficeConnect.Reporting.Windows.Wpf.FindReplaceControl();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            resources.ApplyResources(this.elementHost, "elementHost");
            this.elementHost.Name = "elementHost";
            this.elementHost.Child = this.findReplaceControl1;
            // 
            // FindReplaceTaskPaneHostControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost);
            this.Name = "FindReplaceTaskPaneHostControl";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost elementHost;
        private ElvaVio.OfficeConnect.Reporting.Windows.Wpf.FindReplaceControl findReplaceControl1;
    }
}
