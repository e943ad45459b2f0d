/*
 * Decides which currency element a report's criteria should carry and injects it. GetOperationInfo
 * inspects the criteria's element set for the given data instance and packs the chosen currency
 * and the option flags into an ElementInjectionOperationInfo. UpdateCriteria later hands that info
 * to AddElement, which swaps the previously injected currency for the new one. GetCurrency makes
 * the choice: a currency the user set explicitly is kept, and otherwise it picks the corporate
 * default or the one currency shared by the organization hierarchy elements in the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class CurrencyHelper : ICriteriaUpdater
    {
        private readonly DataInstance dataInstance;
        private readonly HierarchyResult hierarchyResult;
        /// <summary>
        /// When true, GetCurrency returns the default currency instead of one derived from the
        /// hierarchy elements, provided injection is allowed.
        /// </summary>
        private readonly bool useCorporateCurrency;

        public CurrencyHelper(DataInstance dataInstance, HierarchyResult hierarchyResult,
            bool useCorporateCurrency)
        {
            ElvaVio.Common.GeneralUtility.CheckNotNull(dataInstance, nameof(dataInstance));
            ElvaVio.Common.GeneralUtility.CheckNotNull(hierarchyResult, nameof(hierarchyResult));

            this.dataInstance = dataInstance;
            this.hierarchyResult = hierarchyResult;
            this.useCorporateCurrency = useCorporateCurrency;
        }

        public CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            bool suppressHierarchyCurrencyInjection = options.HasFlag(CriteriaProviderOptions.SuppressOrganizationHierarchyCurrencyInjection);
            bool requiresChanges = !options.HasFlag(CriteriaProviderOptions.SuppressCurrencyInjection);
            bool currencyDisabled = false;
            ReportElementIdentity theCurrency = null;

            ReportElementSet set = criteria.GetElementSet(this.dataInstance);

            if (set != null)
            {
                // The suppress-hierarchy flag doubles as GetCurrency's injectDefaultCurrency
                // argument, the same value AddElement later reads back as RequiresInjection.
                theCurrency = this.GetCurrency(set, suppressHierarchyCurrencyInjection);
                currencyDisabled = theCurrency != null && set.IsElementDisabled(theCurrency);
            }

            // Arguments fill the constructor positionally: currencyDisabled goes to its first
            // flag, the hierarchy flag becomes RequiresInjection and requiresChanges becomes the
            // third flag.
            return new ElementInjectionOperationInfo(currencyDisabled, suppressHierarchyCurrencyInjection, requiresChanges, theCurrency);
        }

        public void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo)
        {
            if (helperInfo == null)
            {
                throw new ArgumentNullException(nameof(helperInfo));
            }

            // A null criteria is ignored here, whereas GetOperationInfo throws on it.
            if (criteria == null)
            {
                return;
            }

            this.AddElement(criteria.GetElementSet(this.dataInstance), helperInfo);
        }

        private void AddElement(ReportElementSet set, CriteriaOperationInfo helperInfo)
        {
            ElementInjectionOperationInfo info = helperInfo as ElementInjectionOperationInfo;

            // Returns without change when the info is not an ElementInjectionOperationInfo or the
            // set is missing or empty.
            if (set == null || info == null || !set.ElementIdentities().Any())
            {
                return;
            }

            // Only an injected currency counts as current, so a currency the user chose stays;
            // SingleOrDefault throws if the set already holds two injected currency elements.
            ReportElementIdentity currentCurrency = set.ElementIdentities(ReportElementFilterOptions.EnabledInjected).SingleOrDefault(i => i.ElementType
                        .Equals(this.hierarchyResult.DefaultCurrency?.Id.ElementType));

            // A currency already found by GetOperationInfo is reused; only when none was recorded
            // is it worked out again.
            ReportElementIdentity newCurrency = info.InjectedIdentity ?? this.GetCurrency(set, info.RequiresInjection);

            bool currentCurrencyEqual = currentCurrency == newCurrency;

            // The old injected currency is dropped whenever it differs from the new one, even when
            // the new one is null, so a stale injected currency does not stay in the set.
            if (currentCurrency != null && !currentCurrencyEqual)
            {
                set.RemoveElementIdentity(currentCurrency);
            }

            if (newCurrency == null || currentCurrencyEqual)
            {
                return;
            }

            set.AddElementIdentity(new InjectedElementIdentity(newCurrency));
        }

        /// <summary>
        /// Returns null as soon as the set holds an enabled currency element that was not injected,
        /// so a currency the user chose is never replaced.
        /// </summary>
        private ReportElementIdentity GetCurrency(ReportElementSet set, bool injectDefaultCurrency)
        {
            List<IOrganizationHierarchyIdentity> hierarchyIdentities = new List<IOrganizationHierarchyIdentity>();
            HashSet<ReportElementIdentity> currencyIdentities = new HashSet<ReportElementIdentity>();

            foreach (var elementIdentity in set.ElementIdentities())
            {
                if (elementIdentity.ElementType.Equals(this.hierarchyResult.DefaultCurrency?.Id.ElementType) &&
                    !(elementIdentity is InjectedElementIdentity) && set.IsElementEnabled(elementIdentity))
                {
                    return null;
                }

                // Each hierarchy element's currency goes into a hash set so duplicates collapse;
                // elements without a currency add nothing.
                if (elementIdentity is IOrganizationHierarchyIdentity hierarchyIdentity)
                {
                    hierarchyIdentities.Add(hierarchyIdentity);

                    ReportElementIdentity currency = this.hierarchyResult.GetCurrency(hierarchyIdentity)
                        ?.Id;

                    if (currency != null)
                    {
                        currencyIdentities.Add(currency);
                    }
                }
            }

            // If injection is not allowed, corporate mode or a set with no hierarchy elements
            // yields no currency.
            if (!injectDefaultCurrency && (this.useCorporateCurrency || hierarchyIdentities.Count == 0))
            {
                return null;
            }

            if (this.useCorporateCurrency)
            {
                return this.hierarchyResult.DefaultCurrency.Id;
            }

            if (currencyIdentities.Count == 0)
            {
                return null;
            }

            // Exactly one distinct currency is used as is; two or more, for example hierarchy
            // elements in currencies A and B, fall back to the corporate default below.
            if (currencyIdentities.Count <= 1)
            {
                return currencyIdentities.First();
            }

            return this.hierarchyResult.DefaultCurrency.Id;
        }
    }
}
