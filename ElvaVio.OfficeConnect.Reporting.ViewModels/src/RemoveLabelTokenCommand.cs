/*
 * Deletes the selection, or the token at the caret, in the label expression held by a
 * LabelDefinitionsViewModel.
 */
using System.Windows.Input;


namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
	internal class RemoveLabelTokenCommand : BaseCommand
	{
		private readonly LabelDefinitionsViewModel model;

		public RemoveLabelTokenCommand(LabelDefinitionsViewModel model)
		{
			this.model = model;
		}

		protected override bool CanExecuteInternal(object parameter)
		{
			// This check uses only the caret position, without the selection length.
			return !this.ValidateInsertionPoint().IsValidInsertionPoint;
		}

		protected override void ExecuteInternal(object parameter)
		{
			this.RemoveExpression();
		}

		private void RemoveExpression()
		{
			var validationResults = LabelExpressionValidator.ValidateInsertionPoint(
				this.model.LabelExpressionText,
				this.model.LabelExpressionSelectionStart,
				this.model.LabelExpressionSelectionLength);
			if (!validationResults.IsValidInsertionPoint)
			{
				// The selection is first moved to the validated bounds. When nothing is then
				// selected, the cut removes that range: for text "abcdef" with start 2 and length
				// 3, the result is "ab" + "f", giving "abf".
				this.model.LabelExpressionSelectionStart = validationResults.ValidatedSelectionStart;
				this.model.LabelExpressionSelectionLength = validationResults.ValidatedSelectionLength;
				if (!string.IsNullOrEmpty(this.model.LabelExpressionSelectedText))
				{
					// remove selection
					this.model.LabelExpressionSelectedText = string.Empty;
				}
				else
				{
					// remove token
					this.model.LabelExpressionText =
					  this.model.LabelExpressionText.Substring(0, this.model.LabelExpressionSelectionStart) +
					  this.model.LabelExpressionText.Substring(this.model.LabelExpressionSelectionStart + this.model.LabelExpressionSelectionLength);
				}
			}

			// CanExecuteChanged is wired to RequerySuggested, so this makes WPF re-query
			// CanExecute after the text or selection has changed.
			CommandManager.InvalidateRequerySuggested();
		}

		private LabelInsertionValidationResult ValidateInsertionPoint()
		{
			return LabelExpressionValidator.ValidateInsertionPoint(this.model.LabelExpressionText, this.model.LabelExpressionSelectionStart);
		}
	}
}
