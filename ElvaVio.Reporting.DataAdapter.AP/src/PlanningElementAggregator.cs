using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Client = ElvaVio.Planning.Client;

using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// Manages all of the AP specific dimensions and provides
    /// scope aware minimum and maximum conversions.
    /// </summary>
    public class PlanningElementAggregator : ReportElementAggregator {
        private readonly PlanningDataProvider provider;
        private readonly string defaultCurrencyCode;
        private readonly Lazy<PlanningElementProvider[]> elementProviders;

        /// <summary>
        /// Concat hashcodes in order to generate a data hash whcih is unique
        /// to a set of data in the planning aggregator
        /// </summary>
        public int RetrievedDataHash {
            get {
                // The hash is seeded with 0 and combined in array order. Reading it creates the
                // providers if they do not exist yet.
                return this.elementProviders.Value.Aggregate(0, (h, p) => h.CombineHashCodes(p.RetrievedDataHash));
            }
        }

        /// <summary>
        /// Initializes an instance of the PlanningElementAggregator class.
        /// </summary>
        /// <param name="provider">The underlying data connection to Adaptive
        /// Planning.</param>
        public PlanningElementAggregator(PlanningDataProvider provider, string defaultCurrencyCode) : base(credential: null, connectionInfo: null) {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
            // defaultCurrencyCode is not checked, so it may be null. It is passed to
            // CurrencyProvider and to the hierarchy result as given.
            this.defaultCurrencyCode = defaultCurrencyCode;
            // Providers are built on first use. With isThreadSafe false the Lazy does no locking,
            // so the first access must not race across threads.
            this.elementProviders = new Lazy<PlanningElementProvider[]>(() => {
                // The sort orders 1 to 7 follow this array order.
                return new PlanningElementProvider[] {
                    new AccountProvider(this.provider, 1),
                    new CalendarProvider(this.provider, 2),
                    new LevelProvider(this.provider, 3),
                    new VersionProvider(this.provider, 4),
                    new CurrencyProvider(this.provider, 5, this.defaultCurrencyCode),
                    new AttributeProvider(this.provider, 6),
                    new DimensionProvider(this.provider, 7),
                };
            }, false);
        }

        /// <summary>
        /// Retrieves the providers which are implemented to represent all
        /// of the supported dimensions in Adaptive Planning.
        /// </summary>
        protected sealed override IEnumerable<ReportElementProvider> ElementProviders {
            get {
                return this.elementProviders.Value;
            }
        }

        /// <summary>
        /// Using the provider get a tree representing the hierarchy.
        /// </summary>
        /// <param name="levelTree">The result from a LevelElementProvider.</param>
        /// <param name="currencyTree">The result from a CurrencyElementProvider.</param>
        public HierarchyResult GetOrganizationHierarchy(ReportElementNode levelTree, ReportElementNode currencyTree) {
            if (levelTree == null) {
                throw new ArgumentNullException(nameof(levelTree));
            }
            if (currencyTree == null) {
                throw new ArgumentNullException(nameof(currencyTree));
            }
            // Descendants that are not LevelElement or CurrencyElement are dropped. This filtering
            // is deferred until the hierarchy result enumerates the sequences.
            var levels = from d in levelTree.Descendants select d.Value as LevelElement into l where l != null select l;
            var currencies = from d in currencyTree.Descendants select d.Value as CurrencyElement into l where l != null select l;
            return this.GetOrganizationHierarchy(levels, currencies);
        }

        /// <summary>
        /// Using the provider get a tree representing the hierarchy.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        public HierarchyResult GetOrganizationHierarchy(DataInstance dataInstance) {
            // These are new providers, separate from elementProviders, so the names they append
            // never reach this aggregator's RetrievedDataHash. GetElementTree runs here on every
            // call; only the filtering is deferred.
            var levels = from d in new LevelProvider(this.provider).GetElementTree(dataInstance).Descendants select d.Value as LevelElement into l where l != null select l;
            var currencies = from d in new CurrencyProvider(provider, this.defaultCurrencyCode).GetElementTree(dataInstance).Descendants select d.Value as CurrencyElement into l where l != null select l;
            return this.GetOrganizationHierarchy(levels, currencies);
        }

        /// <summary>
        /// Using the provider get a tree representing the hierarchy.
        /// </summary>
        /// <param name="levels">The level elements.</param>
        /// <param name="currencies">The currency elements.</param>
        protected HierarchyResult GetOrganizationHierarchy(IEnumerable<LevelElement> levels, IEnumerable<CurrencyElement> currencies) {
            return new PlanningHierarchyResult(levels, currencies, this.defaultCurrencyCode);
        }
    }
}
