/*
 * Resolves the currency of each organization level by matching the level's currency code against a
 * list of currencies, and picks the default currency from the same list. The level-to-currency map
 * built in the constructor backs both GetCurrency and IsKnownHierarchyElement.
 */
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class PlanningHierarchyResult : HierarchyResult
    {
        readonly Dictionary<IOrganizationHierarchyIdentity, CurrencyElement> levelIdentityToCurrencyElementMap;

        public PlanningHierarchyResult(IEnumerable<LevelElement> levels, IEnumerable<CurrencyElement> currencies, string defaultCurrencyCode)
        {
            if (levels == null)
            {
                throw new System.ArgumentNullException("levels");
            }

            if (currencies == null)
            {
                throw new System.ArgumentNullException("currencies");
            }

            if (string.IsNullOrEmpty(defaultCurrencyCode))
            {
                throw new System.ArgumentException("Value can't be null or empty.", "defaultCurrencyCode");
            }

            // Duplicate currency codes make Dictionary.Add throw, so the constructor fails on
            // them. If defaultCurrencyCode matches no currency, DefaultCurrency is not set here.
            Dictionary<string, CurrencyElement> currencyMap = GetCurrencyMap(currencies);

            CurrencyElement defaultCurrency;
            if (currencyMap.TryGetValue(defaultCurrencyCode, out defaultCurrency))
            {
                DefaultCurrency = defaultCurrency;
            }

            levelIdentityToCurrencyElementMap = new Dictionary<IOrganizationHierarchyIdentity, CurrencyElement>();

            // Levels whose currency code matches no currency are left out, so
            // IsKnownHierarchyElement reports them as unknown. A level id repeated in levels makes
            // Add throw.
            foreach (LevelElement level in levels)
            {
                CurrencyElement currencyElement;
                if (currencyMap.TryGetValue(level.CurrencyCode, out currencyElement))
                {
                    levelIdentityToCurrencyElementMap.Add(level.Id as IOrganizationHierarchyIdentity, currencyElement);
                }
            }
        }

        public override ReportElement GetCurrency(IOrganizationHierarchyIdentity organizationHierarchyIdentity)
        {
            CurrencyElement currencyElement;
            // An unknown level leaves currencyElement null, and that null is returned as is.
            levelIdentityToCurrencyElementMap.TryGetValue(organizationHierarchyIdentity, out currencyElement);
            return currencyElement;
        }

        public override bool IsKnownHierarchyElement(IOrganizationHierarchyIdentity identity)
        {
            return levelIdentityToCurrencyElementMap.ContainsKey(identity);
        }

        static Dictionary<string, CurrencyElement> GetCurrencyMap(IEnumerable<CurrencyElement> currencies)
        {
            Dictionary<string, CurrencyElement> results = new Dictionary<string, CurrencyElement>();

            foreach (CurrencyElement currency in currencies)
            {
                // Codes are keyed with the default ordinal, case-sensitive comparer, so "usd" and
                // "USD" are different keys.
                results.Add(currency.CurrencyCode, currency);
            }

            return results;
        }
    }
}
