/*
 * Shows the progress of a job split into named stages, each carrying a share of an overall
 * percentage. Callers add stages with AddStage, then for each one call SetStage, report work with
 * IncrementCompletedUnits and UpdateCurrentActivity, and finish with StageCompleted.
 * StageCompleted adds the stage's share to percentStagesComplete. currentActivityProgressBar
 * tracks units within the current stage, while wipProgressBar shows the overall percent out of
 * 100. Frequent Application.DoEvents calls keep the window painting between calls. Cancel hides
 * the form and sets Canceled.
 */
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// Name is the key in the form's stage dictionary. ProcessingPercentage is this stage's share
    /// of the overall bar, and totals above 100 are capped by StageCompleted.
    /// </summary>
    public class Stage
    {
        public string Name { get; }

        public string CurrentActivity { get; set; }

        public int ProcessingPercentage { get; }

        public Stage(string name, int processingPercentage)
        {
            this.Name = name;
            this.ProcessingPercentage = processingPercentage;
        }
    }

    public partial class WorkInProgressForm : Form
    {
        Rectangle parentFormFrame;

        /// <summary>
        /// WIP form is only interested with parent form frame information to show the WIP form in center of parent form.
        /// </summary>
        public Rectangle ParentFormFrame
        {
            get
            {
                return this.parentFormFrame;
            }
            set
            {
                this.parentFormFrame = value;
                CenterToScreen();
            }
        }

        public bool Canceled
        {
            get;
            set;
        }

        Dictionary<string, Stage> stages;
        Stage currentStage;

        int percentStagesComplete;

        // number of complete to forces display update
        int wipFormChunkSize;


        public int CompletedUnits
        {
            get
            {
                return this.currentActivityProgressBar.Value;
            }
            set
            {
                // Values above Maximum are clamped to it, so incrementing past the end keeps the
                // bar full.
                if (value <= this.currentActivityProgressBar.Maximum)
                {
                    currentActivityProgressBar.Value = value;
                }
                else
                {
                    this.currentActivityProgressBar.Value = this.currentActivityProgressBar.Maximum;
                }
            }
        }

        public int MaximumUnits
        {
            get
            {
                return this.currentActivityProgressBar.Maximum;
            }
            set
            {
                this.currentActivityProgressBar.Maximum = value;
                // The bars redraw every Maximum/400 units, with a minimum of 1. Maximum 2000 gives
                // a redraw every 5 units, and Maximum 100 gives one every unit.
                this.wipFormChunkSize = this.currentActivityProgressBar.Maximum / 400;
                if (this.wipFormChunkSize < 1)
                {
                    this.wipFormChunkSize = 1;
                }
                this.currentActivityProgressBar.Refresh();
                this.Refresh();
                Application.DoEvents();
            }
        }

        public bool CanCancel
        {
            get
            {
                return this.cancelButton.Enabled;
            }
            set
            {
                this.cancelButton.Enabled = value;
                if (this.cancelButton.Enabled == false)
                {
                    this.cancelButton.Hide();
                    this.lblWaitMessage.Text = Strings.ProgressWaitMessage;
                }
                else
                {
                    this.cancelButton.Show();
                    this.lblWaitMessage.Text = Strings.ProgressWaitCancelMessage;
                }
            }
        }

        public void AddStage(Stage stage)
        {
            if (stage == null)
            {
                throw new ArgumentNullException(nameof(stage));
            }

            // Dictionary.Add throws on a duplicate stage name.
            stages.Add(stage.Name, stage);

            // The overall bar, hidden by the constructor, appears once a second stage is added.
            if (stages.Count() > 1)
            {
                this.wipProgressBar.Show();
            }

            this.wipProgressBar.Refresh();
            this.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        ///  Increments a bit of work completed by 1 unit.
        /// </summary>
        public void IncrementCompletedUnits()
        {
            CompletedUnits++;

            // Requires SetStage first, because currentStage is read here. Example: a stage share
            // of 40, percentStagesComplete of 30 and 50 of 100 units done give 30 + (int)(0.5 *
            // 40) = 50 on the overall bar, capped at its Maximum.
            if (this.currentActivityProgressBar.Value % wipFormChunkSize == 0)
            {
                float fractionComplete = (float)this.currentActivityProgressBar.Value / this.currentActivityProgressBar.Maximum;
                
                int fractionalStageCompleted = (int)(fractionComplete * currentStage.ProcessingPercentage);
                this.wipProgressBar.Value = Math.Min(this.percentStagesComplete + fractionalStageCompleted, this.wipProgressBar.Maximum);
                
                this.wipProgressBar.Refresh();
                this.currentActivityProgressBar.Refresh();
                Application.DoEvents();
            }
        }

        public void SetStage(string name)
        {
            // Throws KeyNotFoundException for a name that was not added with AddStage.
            currentStage = this.stages[name];

            this.stageLabel.Text = name;
            this.stageLabel.Refresh();
            this.CurrentActivity.Text = string.Empty;
            
            // A Maximum of 100 makes the chunk size 1, so every unit redraws. Callers wanting
            // another scale must set MaximumUnits after SetStage.
            MaximumUnits = 100; //Force the units to do more often visually
            
            UpdateCurrentActivity(string.Empty);
            CompletedUnits = 0;
            this.Refresh();
            Application.DoEvents();
            
        }

        public void StageCompleted(string name)
        {
            // Fills the rest of the stage unit by unit first, so the overall bar moves through the
            // intermediate values before the full share is added.
            finishCompletedUnits();

            // The share is added on every call, so the running total is capped at the bar's
            // Maximum below.
            percentStagesComplete += stages[name].ProcessingPercentage;
            if (percentStagesComplete <= this.wipProgressBar.Maximum)
            {
                this.wipProgressBar.Value = percentStagesComplete;
            }
            else
            {
                this.wipProgressBar.Value = this.wipProgressBar.Maximum;
            }


            this.currentActivityProgressBar.Refresh();
            this.wipProgressBar.Refresh();
            this.Refresh();
            Application.DoEvents();
        }

        public WorkInProgressForm(string heading)
        {
            this.InitializeComponent();

            this.wipProgressBar.Hide();

            this.Text = ApplicationMessageBox.ApplicationName;
            
            this.CanCancel = false;

            this.Heading.Text = heading;

            this.Load += WorkInProgressFormLoad;

            stages = new Dictionary<string, Stage>();

            this.wipProgressBar.Maximum = 100;

            var screen = Screen.FromControl(this);
            this.ParentFormFrame = screen.WorkingArea;

            CenterToScreen();

            Application.DoEvents(); //This refreshes the window so that it displays.
        }

        private void finishCompletedUnits()
        {
            // After a cancel, the stage bar is left where it stopped.
            if (!this.Canceled)
            {
                for (int i = this.currentActivityProgressBar.Value; i < this.MaximumUnits; i++)
                {
                    IncrementCompletedUnits();
                }

                this.currentActivityProgressBar.Value = this.currentActivityProgressBar.Maximum;
            }
        }

        private void WorkInProgressFormLoad(object sender, EventArgs e)
        {
            this.Activate();
            this.BringToFront();
            this.Focus();
        }

        public void UpdateCurrentActivity(string currentActivity)
        {
            // Needs a current stage. The text is stored on the Stage as well as shown on the form.
            this.currentStage.CurrentActivity = currentActivity;
            this.CurrentActivity.Text = this.currentStage.CurrentActivity;
            Application.DoEvents();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Only sets the flag and hides the window. Stopping the work is left to code that
            // reads Canceled.
            this.Canceled = true;
            Hide();
        }
    }
}
