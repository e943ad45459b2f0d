/*
 * Wraps an organisation level from the planning service as a report planning element keyed by an
 * organisation-hierarchy identity, carrying the level's currency code and an optional short name
 * used for label 10.
 */
using System;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class LevelElement : PlanningElement
    {
        /// <summary>
        /// The name serves as both name and description; the level must have a non-empty name and
        /// currency, and both are checked only after the base call has already used the name.
        /// </summary>
        public LevelElement(Level responseLevel) : base(new OrganizationHierarchyIdentity(GeneralUtility.CheckNotNull(responseLevel, nameof(responseLevel)).Id.ParseAsInt(), PlanningElementType.LevelElementType), responseLevel.Name, responseLevel.Name)
        {
            if (responseLevel == null)
            {
                throw new ArgumentNullException(nameof(responseLevel));
            }
            if (string.IsNullOrEmpty(responseLevel.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", nameof(responseLevel));
            }
            if (string.IsNullOrEmpty(responseLevel.Currency))
            {
                throw new ArgumentException("Value's currency can't be null or empty.", nameof(responseLevel));
            }
            this.CurrencyCode = responseLevel.Currency;
            this.ShortName = responseLevel.ShortName;
        }

        /// <summary>
        /// Builds uncategorized levels: the isUncategorized flag travels in the identity, and no
        /// short name is set, so label 10 falls back to the name.
        /// </summary>
        public LevelElement(int elementId, string elementName, string currencyCode, bool isUncategorized) : base(new OrganizationHierarchyIdentity(elementId, PlanningElementType.LevelElementType, isUncategorized), elementName, elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));
            }
            if (string.IsNullOrEmpty(currencyCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(currencyCode));
            }
            this.CurrencyCode = currencyCode;
        }

        public string CurrencyCode { get; private set; }

        private string ShortName { get; }

        public override string GetLabelValue(int labelId)
        {
            // A null or empty short name falls back to Name, e.g. ShortName "" and Name "Sales"
            // give "Sales".
            if (labelId == 10)
            {
                return string.IsNullOrEmpty(this.ShortName) ? (base.Name): this.ShortName;
            }
            return base.GetLabelValue(labelId);
        }
    }
}
