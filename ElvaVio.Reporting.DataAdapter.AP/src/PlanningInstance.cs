/*
 * Carries a planning instance's identity, name and default currency code. The id and name are
 * passed to the DataInstance base first and validated afterwards.
 */
using System;
using System.Diagnostics;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents a planning instance.
    /// </summary>
    [DebuggerDisplay("{Id}")]
    public class PlanningInstance : DataInstance
    {
        public string DefaultCurrencyCode { get; }

        public PlanningInstance(
            PlanningInstanceIdentity id, 
            string name, 
            int adapterId, 
            string defaultCurrency, 
            bool isDefault,
            bool areElementsSecured) : base(id, name, adapterId, isDefault, areElementsSecured)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            // Stored without validation, so it may be null or empty, whereas
            // PlanningHierarchyResult rejects such a default currency code.
            this.DefaultCurrencyCode = defaultCurrency;
        }
    }
}
