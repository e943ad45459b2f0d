namespace Jalvono.MAX.Crossfire.Data
{
    partial class WorkInProgressForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label Heading;
        private System.Windows.Forms.Label CurrentActivity;
        private System.Windows.Forms.ProgressBar currentActivityProgressBar;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ProgressBar wipProgressBar;
        private System.Windows.Forms.Label stageLabel;
        private System.Windows.Forms.Label lblWaitMessage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkInProgressForm));
            this.Heading = new System.Windows.Forms.Label();
            this.CurrentActivity = new System.Windows.Forms.Label();
            this.currentActivityProgressBar = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.wipProgressBar = new System.Windows.Forms.ProgressBar();
            this.stageLabel = new System.Windows.Forms.Label();
            this.lblWaitMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Heading
            // 
            resources.ApplyResources(this.Heading, "Heading");
            this.Heading.Name = "Heading";
            // 
            // CurrentActivity
            // 
            resources.ApplyResources(this.CurrentActivity, "CurrentActivity");
            this.CurrentActivity.Name = "CurrentActivity";
            // 
            // currentActivityProgressBar
            // 
            resources.ApplyResources(this.currentActivityProgressBar, "currentActivityProgressBar");
            this.currentActivityProgressBar.Name = "currentActivityProgressBar";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // wipProgressBar
            // 
            resources.ApplyResources(this.wipProgressBar, "wipProgressBar");
            this.wipProgressBar.Name = "wipProgressBar";
            // 
            // stageLabel
            // 
            resources.ApplyResources(this.stageLabel, "stageLabel");
            this.stageLabel.Name = "stageLabel";
            // 
            // lblWaitMessage
            // 
            resources.ApplyResources(this.lblWaitMessage, "lblWaitMessage");
            this.lblWaitMessage.Name = "lblWaitMessage";
            // 
            // WorkInProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.lblWaitMessage);
            this.Controls.Add(this.stageLabel);
            this.Controls.Add(this.wipProgressBar);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.currentActivityProgressBar);
            this.Controls.Add(this.CurrentActivity);
            this.Controls.Add(this.Heading);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WorkInProgressForm";
            this.Load += new System.EventHandler(this.WorkInProgressFormLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
