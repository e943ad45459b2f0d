/*
 * Immutable result holding a selection start, a selection length and a flag for whether that point
 * is valid for a label insertion, all fixed once the constructor has run.
 */
namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    internal class LabelInsertionValidationResult
    {
        public int ValidatedSelectionStart { get; }

        public int ValidatedSelectionLength { get; }
        
        public bool IsValidInsertionPoint { get; }

        public LabelInsertionValidationResult(int validatedSelectionStart, int validatedSelectionLength, bool isValidInsertionPoint)
        {
            ValidatedSelectionStart = validatedSelectionStart;
            ValidatedSelectionLength = validatedSelectionLength;
            IsValidInsertionPoint = isValidInsertionPoint;
        }
    }
}
