using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Legacy
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The user's report settings: zeros for cells with no data, clearing data on refresh, the
    /// expand and refresh options, and the fill colours of element and label cells. OK saves them
    /// through <see cref="SettingsProxy"/>.
    /// </summary>
    public class UserSettingsDialog : BaseForm
    {
        /// <summary>
        /// Decides both whether the groups check box is shown and whether its value is saved.
        /// </summary>
        private readonly bool areGroupsSupported;
        private readonly CheckBox showZeroCheckBox = new CheckBox { Text = Strings.ShowZeroInCellsWithNoDataLabel, AutoSize = true };
        private readonly RadioButton alwaysClearRadioButton = new RadioButton { Text = Strings.AlwaysClearDataLabel, AutoSize = true };
        private readonly RadioButton neverClearRadioButton = new RadioButton { Text = Strings.NeverClearDataLabel, AutoSize = true };
        private readonly CheckBox refreshOnExpandCheckBox = new CheckBox { Text = Strings.RefreshExpandCollapse, AutoSize = true };
        private readonly CheckBox expandColumnsLeftCheckBox = new CheckBox { Text = Strings.ExpandColumns + " " + Strings.Left, AutoSize = true };
        private readonly CheckBox expandRowsBelowCheckBox = new CheckBox { Text = Strings.ExpandRows + " " + Strings.Below, AutoSize = true };
        private readonly CheckBox updateExpandedCheckBox = new CheckBox { Text = Strings.UpdateExpandedElementsOnRefresh, AutoSize = true };
        private readonly CheckBox updateGroupsCheckBox = new CheckBox { Text = Strings.UpdateReportGroupsOnRefreshLabel, AutoSize = true };
        private readonly ColorOptionsUserControl colorOptions = new ColorOptionsUserControl { Dock = DockStyle.Fill };

        public UserSettingsDialog(bool areGroupsSupported)
        {
            this.areGroupsSupported = areGroupsSupported;
            this.Text = Strings.GeneralTabLabel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Width = 460;
            this.Height = 420;

            var general = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            general.Controls.AddRange(new Control[]
            {
                this.showZeroCheckBox, this.alwaysClearRadioButton, this.neverClearRadioButton, this.refreshOnExpandCheckBox,
                this.expandColumnsLeftCheckBox, this.expandRowsBelowCheckBox, this.updateExpandedCheckBox,
            });

            // Report groups have their own setting only where the workbook supports them.
            if (areGroupsSupported)
            {
                general.Controls.Add(this.updateGroupsCheckBox);
            }

            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(new TabPage(Strings.GeneralTabLabel) { Controls = { general } });
            tabs.TabPages.Add(new TabPage(Strings.FormatTabLabel) { Controls = { this.colorOptions } });

            var okButton = new Button { Text = Strings.OKButtonText, DialogResult = DialogResult.OK, Name = "okButton" };
            var cancelButton = new Button { Text = Strings.CancelButtonText, DialogResult = DialogResult.Cancel };
            // A button with DialogResult closes the modal form after its click handlers run.
            // Pressing Enter clicks it as the AcceptButton, so saving happens on either path.
            okButton.Click += (sender, e) => this.SaveSettings();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // With right-to-left flow the first control added sits rightmost, so Cancel ends up to
            // the right of OK.
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });

            // The tabs (Fill) are added before the button bar (Bottom). The fill is then docked
            // last and takes only the space above the buttons.
            this.Controls.Add(tabs);
            this.Controls.Add(buttons);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;

            this.showZeroCheckBox.Checked = SettingsProxy.DisplayZeroForNoDataDefault;
            this.alwaysClearRadioButton.Checked = SettingsProxy.ClearDataOnSave;
            // The two radio buttons represent one stored boolean, and exactly one of them starts
            // checked.
            this.neverClearRadioButton.Checked = !SettingsProxy.ClearDataOnSave;
            this.refreshOnExpandCheckBox.Checked = SettingsProxy.RefreshOnExpand;
            this.expandColumnsLeftCheckBox.Checked = SettingsProxy.ExpandColumnsLeft;
            this.expandRowsBelowCheckBox.Checked = SettingsProxy.ExpandRowsBelow;
            this.updateExpandedCheckBox.Checked = SettingsProxy.UpdateExpandedElementsOnRefresh;
            // Loaded even when the check box is hidden. It is saved only when groups are
            // supported.
            this.updateGroupsCheckBox.Checked = SettingsProxy.UpdateReportGroupsOnRefresh;
        }

        private void SaveSettings()
        {
            SettingsProxy.DisplayZeroForNoDataDefault = this.showZeroCheckBox.Checked;
            // Never-clear is stored as always-clear being unchecked.
            SettingsProxy.ClearDataOnSave = this.alwaysClearRadioButton.Checked;
            SettingsProxy.RefreshOnExpand = this.refreshOnExpandCheckBox.Checked;
            SettingsProxy.ExpandColumnsLeft = this.expandColumnsLeftCheckBox.Checked;
            SettingsProxy.ExpandRowsBelow = this.expandRowsBelowCheckBox.Checked;
            SettingsProxy.UpdateExpandedElementsOnRefresh = this.updateExpandedCheckBox.Checked;
            // Without group support the stored value is left as it was.
            if (this.areGroupsSupported)
            {
                SettingsProxy.UpdateReportGroupsOnRefresh = this.updateGroupsCheckBox.Checked;
            }

            SettingsProxy.ElementCellsFillColor = (int)this.colorOptions.SelectedElementsColor;
            SettingsProxy.LabelCellsFillColor = (int)this.colorOptions.SelectedLabelsColor;
            // Persisted once, after every value is set.
            SettingsProxy.Save();
        }
    }
}
