namespace ElvaVio.OfficeConnect.Reporting.Windows
{
    using System;

    partial class RepeatingReportsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RepeatingReportsForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.refreshSheetsCheckbox = new System.Windows.Forms.CheckBox();
            this.helpTextLabel = new ElvaVio.OfficeConnect.Windows.Controls.AutoSizeLabel();
            this.comboTree = new ElvaVio.OfficeConnect.Windows.ComboTree();
            this.reportNameComboBox = new System.Windows.Forms.ComboBox();
            this.reportNameLabel = new System.Windows.Forms.Label();
            this.delimiterLabel = new System.Windows.Forms.Label();
            this.delimiterComboBox = new System.Windows.Forms.ComboBox();
            this.elementTypeLabel = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.createButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.elementsTreeElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.elementsTree = new ElvaVio.OfficeConnect.Windows.Wpf.MultipleSelectionSearchTree();
            this.filterCheckBoxToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.refreshSheetsCheckbox, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.helpTextLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboTree, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.reportNameComboBox, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.reportNameLabel, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.delimiterLabel, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.delimiterComboBox, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.elementTypeLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.elementsTreeElementHost, 0, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // refreshSheetsCheckbox
            // 
            resources.ApplyResources(this.refreshSheetsCheckbox, "refreshSheetsCheckbox");
            this.refreshSheetsCheckbox.Name = "refreshSheetsCheckbox";
            this.filterCheckBoxToolTip.SetToolTip(this.refreshSheetsCheckbox, resources.GetString("refreshSheetsCheckbox.ToolTip"));
            this.refreshSheetsCheckbox.UseVisualStyleBackColor = true;
            // 
            // helpTextLabel
            // 
            resources.ApplyResources(this.helpTextLabel, "helpTextLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.helpTextLabel, 2);
            this.helpTextLabel.Name = "helpTextLabel";
            // 
            // comboTree
            // 
            this.comboTree.CloseTreeOnSelect = true;
            this.tableLayoutPanel1.SetColumnSpan(this.comboTree, 2);
            resources.ApplyResources(this.comboTree, "comboTree");
            this.comboTree.FormattingEnabled = true;
            this.comboTree.Name = "comboTree";
            this.comboTree.SelectedNode = null;
            // 
            // reportNameComboBox
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.reportNameComboBox, 2);
            resources.ApplyResources(this.reportNameComboBox, "reportNameComboBox");
            this.reportNameComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.reportNameComboBox.FormattingEnabled = true;
            this.reportNameComboBox.Name = "reportNameComboBox";
            // 
            // reportNameLabel
            // 
            resources.ApplyResources(this.reportNameLabel, "reportNameLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.reportNameLabel, 2);
            this.reportNameLabel.Name = "reportNameLabel";
            // 
            // delimiterLabel
            // 
            resources.ApplyResources(this.delimiterLabel, "delimiterLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.delimiterLabel, 2);
            this.delimiterLabel.Name = "delimiterLabel";
            // 
            // delimiterComboBox
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.delimiterComboBox, 2);
            resources.ApplyResources(this.delimiterComboBox, "delimiterComboBox");
            this.delimiterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.delimiterComboBox.FormattingEnabled = true;
            this.delimiterComboBox.Name = "delimiterComboBox";
            this.delimiterComboBox.Sorted = true;
            this.delimiterComboBox.SelectedIndexChanged += new System.EventHandler(this.delimiterComboBox_SelectedIndexChanged);
            // 
            // elementTypeLabel
            // 
            resources.ApplyResources(this.elementTypeLabel, "elementTypeLabel");
            this.tableLayoutPanel1.SetColumnSpan(this.elementTypeLabel, 2);
            this.elementTypeLabel.Name = "elementTypeLabel";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel2, 2);
            this.tableLayoutPanel2.Controls.Add(this.createButton, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.cancelButton, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // createButton
            // 
            resources.ApplyResources(this.createButton, "createButton");
            this.createButton.Name = "createButton";
            this.createButton.UseVisualStyleBackColor = true;
            this.createButton.Click += new System.EventHandler(this.createButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // elementsTreeElementHost
            // 
            this.elementsTreeElementHost.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.elementsTreeElementHost, "elementsTreeElementHost");
            this.elementsTreeElementHost.Name = "elementsTreeElementHost";
            this.elementsTreeElementHost.Child = this.elementsTree;
            // 
            // RepeatingReportsForm
            // 
            this.filterCheckBoxToolTip.ShowAlways = true;
            this.AcceptButton = this.createButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RepeatingReportsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button createButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ToolTip filterCheckBoxToolTip;
        private System.Windows.Forms.Integration.ElementHost elementsTreeElementHost;
        private ElvaVio.OfficeConnect.Windows.Wpf.MultipleSelectionSearchTree elementsTree;
        private System.Windows.Forms.Label reportNameLabel;
        private ElvaVio.OfficeConnect.Windows.ComboTree comboTree;
        private System.Windows.Forms.ComboBox reportNameComboBox;
        private System.Windows.Forms.Label delimiterLabel;
        private System.Windows.Forms.ComboBox delimiterComboBox;
        private System.Windows.Forms.Label elementTypeLabel;
        private System.Windows.Forms.Label label1;
        private ElvaVio.OfficeConnect.Windows.Controls.AutoSizeLabel helpTextLabel;
        private System.Windows.Forms.CheckBox refreshSheetsCheckbox;
    }
}
