/*
 * Builds a one-level report tree of the currencies the planning service returns, listing the
 * configured default currency first and the others by code.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class CurrencyProvider : PlanningElementProvider
    {
        /// <summary>
        /// Compared with each currency's Code by exact, case-sensitive string equality to choose
        /// the currency sorted to the top.
        /// </summary>
        private readonly string defaultCurrencyCode;

        public CurrencyProvider(PlanningDataProvider provider, string defaultCurrencyCode) : this(provider, int.MaxValue, defaultCurrencyCode)
        {
            this.defaultCurrencyCode = defaultCurrencyCode;
        }

        public CurrencyProvider(PlanningDataProvider provider, int sortOrder, string defaultCurrencyCode) : base(provider, sortOrder)
        {
            this.defaultCurrencyCode = defaultCurrencyCode;
        }

        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            CurrencyResponse response = await this.PlanningDataProvider.SubmitAsync(new CurrencyRequest(), cancellationToken).ConfigureAwait(false);
            // A null response makes the left side null, and null != false is true, so it returns
            // null just as a missing or empty currency list does.
            if (response?.Output.Currencies.IsNullOrEmpty() != false)
            {
                return null;
            }
            ReportElementTypeGroup typeGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Currency), Strings.CurrencyGroupName);
            ReportElementNode result = new ReportElementNode(typeGroup);
            // With exactly one currency the group is marked NotForDisplay, but its single element
            // is still appended below it.
            if (response.Output.Currencies.Count == 1)
            {
                typeGroup.NotForDisplay = true;
            }
            // In descending order true sorts above false, so with default "EUR" and codes USD,
            // EUR, GBP the order becomes EUR, GBP, USD.
            foreach (Currency item in from c in response.Output.Currencies
                                orderby this.IsDefaultCurrency(c) descending, c.Code
                                select c)
            {
                this.AppendChild(result, new CurrencyElement(item));
            }
            return result;
        }

        private bool IsDefaultCurrency(Currency c)
        {
            return c.Code == this.defaultCurrencyCode;
        }
    }
}
