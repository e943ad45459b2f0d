using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The label definitions dialog: the label types and their values, the label expression being
    /// written with its caret and selection, and applying the expression as a label to the
    /// selected cells.
    /// </summary>
    public class LabelDefinitionsViewModel : INotifyPropertyChanged
    {
        private readonly ApplicationSession applicationSession;
        private readonly IDialogClient dialogClient;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationProvider locationProvider;
        private LabelTypeInfo selectedLabelType;
        private IEnumerable<LabelDefinitionInfo> selectedLabelTypeValues = Enumerable.Empty<LabelDefinitionInfo>();
        private string labelExpressionText = string.Empty;
        private int labelExpressionSelectionStart;
        private int labelExpressionSelectionLength;

        public LabelDefinitionsViewModel(
            Document document,
            ApplicationSession applicationSession,
            DataSession dataSession,
            ICriteriaProvider criteriaProvider,
            IDialogClient dialogClient,
            ISpreadsheetApplicationClient applicationClient,
            ILocationProvider locationProvider)
        {
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationProvider = locationProvider ?? throw new ArgumentNullException(nameof(locationProvider));

            this.LabelTypes = new LabelDefinitionProvider(dataSession).GetLabelTypes(document, criteriaProvider).ToList();
            // The first label type is selected, or null when there are none; LabelTypeValues is
            // then empty.
            this.selectedLabelType = this.LabelTypes.FirstOrDefault();

            this.AddLabelTokenCommand = new AddLabelTokenCommand(this, false);
            // This is the same command type as the add command; the flag makes it replace the
            // token or selection under the drop.
            this.DropLabelTokenCommand = new AddLabelTokenCommand(this, true);
            this.RemoveLabelTokenCommand = new RemoveLabelTokenCommand(this);
            // Apply is only possible once the expression has text other than whitespace.
            this.ApplyCommand = new RelayCommand(p => this.Apply(), p => !string.IsNullOrWhiteSpace(this.LabelExpressionText));
            // Cancel closes the dialog without applying anything.
            this.CancelCommand = new RelayCommand(p => this.UserRequestedWindowClose(this, EventArgs.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the dialog is done, after a successful apply or on cancel.
        /// </summary>
        public event EventHandler UserRequestedWindowClose = delegate { };

        public IList<LabelTypeInfo> LabelTypes { get; }

        public LabelTypeInfo SelectedLabelType
        {
            get => this.selectedLabelType;
            set
            {
                this.selectedLabelType = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.LabelTypeValues));
                // The old value selection belongs to the previous type, so it is cleared after the
                // new value list is announced.
                this.SelectedLabelTypeValues = Enumerable.Empty<LabelDefinitionInfo>();
            }
        }

        public IEnumerable<LabelDefinitionInfo> LabelTypeValues => this.selectedLabelType?.Labels ?? Enumerable.Empty<LabelDefinitionInfo>();

        public IEnumerable<LabelDefinitionInfo> SelectedLabelTypeValues
        {
            get => this.selectedLabelTypeValues;
            set
            {
                this.selectedLabelTypeValues = value ?? Enumerable.Empty<LabelDefinitionInfo>();
                this.OnPropertyChanged();
            }
        }

        public string LabelExpressionText
        {
            get => this.labelExpressionText;
            set
            {
                // Changing the text keeps the selection fields as they are;
                // LabelExpressionSelectedText clamps them to the new length.
                this.labelExpressionText = value;
                this.OnPropertyChanged();
            }
        }

        public int LabelExpressionSelectionStart
        {
            get => this.labelExpressionSelectionStart;
            set
            {
                this.labelExpressionSelectionStart = value;
                this.OnPropertyChanged();
                // The selected text is derived from the start and the length, so both setters
                // announce it.
                this.OnPropertyChanged(nameof(this.LabelExpressionSelectedText));
            }
        }

        public int LabelExpressionSelectionLength
        {
            get => this.labelExpressionSelectionLength;
            set
            {
                this.labelExpressionSelectionLength = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.LabelExpressionSelectedText));
            }
        }

        /// <summary>
        /// The selected part of the expression; setting it replaces the selection, as typing over a
        /// selection in a text box does, and leaves the new text selected.
        /// </summary>
        public string LabelExpressionSelectedText
        {
            get
            {
                var text = this.LabelExpressionText ?? string.Empty;
                // Start and length are clamped to the text, so stale caret values never make
                // Substring throw. For "abc" with start 5 and length 2, start becomes 3 and length
                // 0, giving "". A negative start becomes 0.
                var start = Math.Min(Math.Max(0, this.labelExpressionSelectionStart), text.Length);
                var length = Math.Min(Math.Max(0, this.labelExpressionSelectionLength), text.Length - start);
                return text.Substring(start, length);
            }

            set
            {
                var text = this.LabelExpressionText ?? string.Empty;
                var start = Math.Min(Math.Max(0, this.labelExpressionSelectionStart), text.Length);
                var length = Math.Min(Math.Max(0, this.labelExpressionSelectionLength), text.Length - start);
                var newText = value ?? string.Empty;
                // Example: "A + B" with start 4 and length 1, set to "CD", gives "A + CD".
                this.LabelExpressionText = text.Substring(0, start) + newText + text.Substring(start + length);
                // The start is left as it is, so setting the length to the new text's length (2 in
                // the example) selects the inserted text.
                this.LabelExpressionSelectionLength = newText.Length;
            }
        }

        public ICommand AddLabelTokenCommand { get; }

        /// <summary>
        /// Adds the dragged values, replacing the token or selection they are dropped on.
        /// </summary>
        public ICommand DropLabelTokenCommand { get; }

        public ICommand RemoveLabelTokenCommand { get; }

        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Turns the expression into a label and applies it to the selected cells. An expression
        /// naming a label that is not listed is refused, as is a selection the label cannot go to.
        /// </summary>
        /// <returns>True when the label was applied.</returns>
        public bool Apply()
        {
            // Null covers both an empty expression and one that does not parse.
            var label = this.CreateLabel();
            if (label == null)
            {
                this.dialogClient.ShowMessage(Strings.UnrecognizedLabelMessage);
                return false;
            }

            var service = new ApplyReportLabelService(this.applicationClient, this.applicationSession.DocumentManager, this.applicationSession);
            // The selection is read once, so validation and apply see the same locations.
            var locations = this.locationProvider.GetSelectedLocations().ToList();
            var ruleResult = service.Validate(locations, label);
            if (!ruleResult.IsValid)
            {
                this.dialogClient.ShowMessage(ruleResult.ErrorMessage);
                return false;
            }

            service.Apply(locations, label);
            // The dialog closes only after a successful apply; every failure leaves it open with a
            // message.
            this.UserRequestedWindowClose(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Null for an empty expression or one naming an unknown label.
        /// </summary>
        internal ReportLabel CreateLabel()
        {
            if (string.IsNullOrWhiteSpace(this.LabelExpressionText))
            {
                return null;
            }

            // Labels are keyed by display text across all types. The indexer overwrites a
            // duplicate instead of throwing, so the last type listed wins.
            var labelsLookup = new Dictionary<string, LabelDefinition>();
            foreach (var labelDefinitionInfo in this.LabelTypes.SelectMany(t => t.Labels))
            {
                labelsLookup[labelDefinitionInfo.DisplayText] = labelDefinitionInfo.LabelDefinition;
            }

            try
            {
                // Leading and trailing blanks are trimmed before parsing.
                return ReportLabel.CreateLabel(this.LabelExpressionText.Trim(), labelsLookup, false);
            }
            catch (LabelParsingException)
            {
                // A parse failure becomes null, which Apply reports as an unrecognized label.
                return null;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
