/*
 * Inserts the display texts of the selected label type values into the label definition expression
 * held by LabelDefinitionsViewModel, at that expression's caret. The command reads and rewrites
 * the model's expression text together with its selection start and length, so each edit also
 * leaves the model's caret where the next token should go. The caret is first checked with
 * LabelExpressionValidator. When drag-drop replace is on, the first token can replace a selected
 * range instead of being inserted before it.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.ViewModels;
using System.Linq;
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// This class handles the addition of label expression tokens to a label definition expression.
    /// </summary>
    class AddLabelTokenCommand : BaseCommand
    {
        private readonly LabelDefinitionsViewModel model;
        private const char Space = ' ';
        /// <summary>
        /// When true, the first token of a run replaces the validated selection instead of being
        /// inserted at the caret.
        /// </summary>
        private readonly bool supportDragDropReplace;

        public AddLabelTokenCommand(LabelDefinitionsViewModel model, bool supportDragDropReplace)
        {
            this.model = model;
            this.supportDragDropReplace = supportDragDropReplace;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            var labelValues = this.model.SelectedLabelTypeValues;
            // Enabled only when at least one label type value is selected; a null selection counts
            // as none.
            return labelValues == null ? false : labelValues.Any();
        }

        protected override void ExecuteInternal(object parameter)
        {
            AddExpression();
        }

        private void AddExpression()
        {
            // Local copy, so only the first token of a run replaces the selection and later tokens
            // are inserted; the field itself stays set for the next run.
            var dragDropEnabled = supportDragDropReplace;
            var selectedLabelTypes = model.SelectedLabelTypeValues;
            if (selectedLabelTypes == null || !selectedLabelTypes.Any())
            {
                return;
            }

            var insertionPoint = model.LabelExpressionSelectionStart;
            var insertionLength = model.LabelExpressionSelectionLength;

            // If the caret is not a valid insertion point, it is moved to the validated start and
            // the selection is collapsed, so tokens go there.
            var validatedResult = LabelExpressionValidator.ValidateInsertionPoint(model.LabelExpressionText, insertionPoint, insertionLength);
            if (!validatedResult.IsValidInsertionPoint)
            {
                model.LabelExpressionSelectionStart = validatedResult.ValidatedSelectionStart;
                model.LabelExpressionSelectionLength = 0;
            }

            var labelTypes = from l in model.SelectedLabelTypeValues select l.DisplayText;

            foreach (var labelType in labelTypes)
            {
                if (!string.IsNullOrEmpty(labelType))
                {
                    // A null expression becomes empty so that Insert and Substring below have a
                    // string to work on.
                    if (model.LabelExpressionText == null)
                    {
                        model.LabelExpressionText = string.Empty;
                        model.LabelExpressionSelectionLength = 0;
                    }

                    if (dragDropEnabled && validatedResult.ValidatedSelectionLength > 0)
                    {
                        model.LabelExpressionSelectionStart = validatedResult.ValidatedSelectionStart;
                        model.LabelExpressionSelectionLength = validatedResult.ValidatedSelectionLength;

                        // A non-empty selected text is replaced through the model; otherwise the
                        // range is cut out of the text by hand and the token plus a space is
                        // inserted in its place.
                        if (!string.IsNullOrEmpty(model.LabelExpressionSelectedText))
                        {
                            model.LabelExpressionSelectedText = labelType;
                        }
                        else
                        {
                            model.LabelExpressionText = model.LabelExpressionText.Substring(0, model.LabelExpressionSelectionStart) +
                                model.LabelExpressionText.Substring(model.LabelExpressionSelectionStart + model.LabelExpressionSelectionLength);

                            model.LabelExpressionText = model.LabelExpressionText.Insert(Math.Max(0, model.LabelExpressionSelectionStart), labelType + Space);
                        }
                        dragDropEnabled = false;
                    }
                    else
                    {
                        // Math.Max keeps a negative selection start from reaching Insert, which
                        // would throw.
                        model.LabelExpressionText = model.LabelExpressionText.Insert(Math.Max(0, model.LabelExpressionSelectionStart), labelType + Space);
                    }
                    // Moves the caret past the token and one character, so the next token follows
                    // it; e.g. text "A B", start 2 and token "X" give "A X B" and start 4.
                    model.LabelExpressionSelectionStart += labelType.Length + 1;
                }
            }
        }
    }
}
