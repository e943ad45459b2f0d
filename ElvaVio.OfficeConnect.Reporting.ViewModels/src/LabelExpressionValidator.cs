using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Checks where text may go in a label expression. A token is a "{...}" span; the caret or a
    /// selection edge must not fall inside one, so tokens are only ever inserted or removed whole.
    /// </summary>
    internal static class LabelExpressionValidator
    {
        private const char TokenStart = '{';
        private const char TokenEnd = '}';

        public static LabelInsertionValidationResult ValidateInsertionPoint(string text, int selectionStart)
        {
            return ValidateInsertionPoint(text, selectionStart, 0);
        }

        /// <summary>
        /// A caret or selection that cuts into a token is invalid; the result then holds the
        /// selection widened to the whole token(s). Otherwise the selection is returned as given.
        /// For "a {B} c", caret 3 gives start 2, length 3, invalid; caret 5 is valid.
        /// </summary>
        public static LabelInsertionValidationResult ValidateInsertionPoint(string text, int selectionStart, int selectionLength)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new LabelInsertionValidationResult(0, 0, true);
            }

            var start = Math.Min(Math.Max(0, selectionStart), text.Length);
            var end = Math.Min(Math.Max(start, start + Math.Max(0, selectionLength)), text.Length);
            var validatedStart = start;
            var validatedEnd = end;

            for (int tokenStart = text.IndexOf(TokenStart); tokenStart >= 0; tokenStart = text.IndexOf(TokenStart, tokenStart + 1))
            {
                var tokenEnd = text.IndexOf(TokenEnd, tokenStart + 1);
                if (tokenEnd < 0)
                {
                    break;
                }

                // Positions strictly after the opening brace and up to the closing brace are
                // inside the token.
                if (start > tokenStart && start <= tokenEnd)
                {
                    validatedStart = Math.Min(validatedStart, tokenStart);
                    validatedEnd = Math.Max(validatedEnd, tokenEnd + 1);
                }

                if (end > tokenStart && end <= tokenEnd)
                {
                    validatedStart = Math.Min(validatedStart, tokenStart);
                    validatedEnd = Math.Max(validatedEnd, tokenEnd + 1);
                }

                tokenStart = tokenEnd;
            }

            var isValid = validatedStart == start && validatedEnd == end;
            return new LabelInsertionValidationResult(validatedStart, validatedEnd - validatedStart, isValid);
        }
    }
}
