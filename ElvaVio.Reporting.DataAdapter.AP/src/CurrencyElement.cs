/*
 * Wraps a currency returned by the planning service as a report planning element, rejecting
 * currencies with an empty code or description and exposing the description and the code through
 * numbered labels.
 */
using System;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class CurrencyElement : PlanningElement
    {
        /// <summary>
        /// The base receives the parsed Id, the currency element type, a display name built from
        /// the code and description, and the description; these arguments are evaluated before the
        /// checks in the body run.
        /// </summary>
        public CurrencyElement(Currency responseCurrency) : base(GeneralUtility.CheckNotNull(responseCurrency, nameof(responseCurrency)).Id.ParseAsInt(), PlanningElementType.CurrencyElementType, GetCurrencyDisplayString(responseCurrency.Code, responseCurrency.Description), responseCurrency.Description)
        {
            if (responseCurrency == null)
            {
                throw new ArgumentNullException(nameof(responseCurrency));
            }
            if (string.IsNullOrEmpty(responseCurrency.Code))
            {
                throw new ArgumentException("Value's code can't be null or empty.", nameof(responseCurrency));
            }
            if (string.IsNullOrEmpty(responseCurrency.Description))
            {
                throw new ArgumentException("Value's description can't be null or empty.", nameof(responseCurrency));
            }
            this.CurrencyCode = responseCurrency.Code;
        }

        public string CurrencyCode { get; }

        /// <summary>
        /// Label 0 gives the description and label 1 the currency code; any other id is answered by
        /// the base class.
        /// </summary>
        public override string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case 0:
                    return this.Description;
                case 1:
                    return this.CurrencyCode;
                default:
                    return base.GetLabelValue(labelId);
            }
        }

        /// <summary>
        /// For code "USD" and description "US Dollar" the result is "USD - US Dollar".
        /// </summary>
        private static string GetCurrencyDisplayString(string code, string description)
        {
            return code + " - " + description;
        }
    }
}
