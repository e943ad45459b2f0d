namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    partial class TaskPaneHostControl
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(TaskPaneHostControl));
            this.TaskPaneControlHost = new System.Windows.Forms.Integration.ElementHost();
            this.taskPaneControl1 = new ElvaVio.OfficeConnect.Reporting.Windows.Wpf.TaskPaneControl();
            this.SuspendLayout();
            // 
            // TaskPaneControlHost
            // 
            resources.ApplyResources(this.TaskPaneControlHost, "TaskPaneControlHost");
            this.TaskPaneControlHost.Name = "TaskPaneControlHost";
            this.TaskPaneControlHost.Child = this.taskPaneControl1;
            // 
            // TaskPaneControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TaskPaneControlHost);
            this.Name = "TaskPaneControl";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost TaskPaneControlHost;
        private Wpf.TaskPaneControl taskPaneControl1;
    }
}
