namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    partial class ApplyMasterData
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
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplyMasterData));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonRow = new System.Windows.Forms.Button();
            this.buttonColumn = new System.Windows.Forms.Button();
            this.buttonCell = new System.Windows.Forms.Button();
            this.autoSizeLabel1 = new ElvaVio.OfficeConnect.Windows.Controls.AutoSizeLabel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackColor = System.Drawing.SystemColors.Control;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonRow
            // 
            this.buttonRow.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonRow, "buttonRow");
            this.buttonRow.Name = "buttonRow";
            this.buttonRow.UseVisualStyleBackColor = true;
            this.buttonRow.Click += new System.EventHandler(this.buttonRow_Click);
            // 
            // buttonColumn
            // 
            this.buttonColumn.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonColumn, "buttonColumn");
            this.buttonColumn.Name = "buttonColumn";
            this.buttonColumn.UseVisualStyleBackColor = true;
            this.buttonColumn.Click += new System.EventHandler(this.buttonColumn_Click);
            // 
            // buttonCell
            // 
            this.buttonCell.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonCell, "buttonCell");
            this.buttonCell.Name = "buttonCell";
            this.buttonCell.UseVisualStyleBackColor = true;
            this.buttonCell.Click += new System.EventHandler(this.buttonCell_Click);
            // 
            // autoSizeLabel1
            // 
            resources.ApplyResources(this.autoSizeLabel1, "autoSizeLabel1");
            this.tableLayoutPanel1.SetColumnSpan(this.autoSizeLabel1, 2);
            this.autoSizeLabel1.Name = "autoSizeLabel1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.autoSizeLabel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.buttonRow, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonCell, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonColumn, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // ApplyMasterData
            // 
            this.AcceptButton = this.buttonCancel;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplyMasterData";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonRow;
        private System.Windows.Forms.Button buttonColumn;
        private System.Windows.Forms.Button buttonCell;
        private ElvaVio.OfficeConnect.Windows.Controls.AutoSizeLabel autoSizeLabel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}
