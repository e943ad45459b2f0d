using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// Manages the collection of elements representing a specific dimension.
    /// </summary>
    public abstract class PlanningElementProvider : ReportElementProviderAsync {
        private const int BaseRootUncatId = -2147483645;
        protected PlanningDataProvider PlanningDataProvider { get; }
        public override int SortOrder { get; }
        /// <summary>
        /// The hash of all the member names encountered by the provider.
        /// Names and ordering are the only things that this hash can account for.
        /// In combination with the Planning Mining indexed package timestamp,
        /// theoretically the only way to encounter a collision is to have two
        /// planning mining indexed packages with the same timestamp being used
        /// interchangeably in the same KPI (which should never happen)
        /// It therefore does not take descriptions, work categories etc. etc. into account.
        ///
        /// This doesn't need to be secure in any way and only needs to be consistent within a
        /// single runtime.
        /// </summary>
        public int RetrievedDataHash { get; private set; }

        /// <summary>
        /// Initializes an instance of the PlanningElementProvider class.
        /// </summary>
        /// <param name="provider">Provides access to the underlying Adaptive
        /// Planning data.</param>
        /// <param name="sortOrder">The sort order for this set of members.</param>
        protected PlanningElementProvider(PlanningDataProvider provider, int sortOrder) : base(credential: null, connectionInfo: null) {
            this.PlanningDataProvider = provider;
            this.SortOrder = sortOrder;
        }

        /// <summary>
        /// Appends a node to the parent and manages both the state information for
        /// any data instance associated with the this provider and updates the
        /// <see cref="RetrievedDataHash"/> to account for the node being added.
        /// </summary>
        protected ReportElementNode AppendChild(ReportElementNode parent, IReportElement<EntityIdentity> child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }
            // Only names feed the hash, in append order. It is never reset, so it accumulates over
            // every tree this provider builds. A null Name throws NullReferenceException here,
            // before the node is appended.
            this.RetrievedDataHash = this.RetrievedDataHash.CombineHashCodes(child.Name.GetHashCode());
            return parent.AppendChild(child);
        }

        /// <summary>
        /// Appends a node to the parent and manages both the state information for
        /// any data instance associated with the this provider and updates the
        /// <see cref="RetrievedDataHash"/> to account for the node being added.
        /// </summary>
        protected ReportElementNode AppendChild(ReportElementNode parent, ReportElementNode child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }
            // A node whose Value is null throws here, before it is appended.
            this.RetrievedDataHash = this.RetrievedDataHash.CombineHashCodes(child.Value.Name.GetHashCode());
            return parent.AppendChild(child);
        }

        /// <summary>
        /// Appends a node to the parent and manages both the state information for
        /// any data instance associated with the this provider and updates the
        /// <see cref="RetrievedDataHash"/> to account for the node being added.
        /// </summary>
        protected ReportElementNode AppendChild(ReportElementNode parent, ReportElementGroup child) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            // Casting to object makes this a reference check, bypassing any == overload that
            // ReportElementGroup declares.
            if ((object)child == null) {
                throw new ArgumentNullException(nameof(child));
            }
            this.RetrievedDataHash = this.RetrievedDataHash.CombineHashCodes(child.Name.GetHashCode());
            // The cast selects the IReportElement overload of parent.AppendChild.
            return parent.AppendChild((IReportElement<EntityIdentity>)child);
        }

        /// <summary>
        /// Retrieves a sequence of secured dimensions.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        protected IEnumerable<SecuredDimension> GetSecuredDimensions(Instance<DataInstance> dataInstance) {
            if (dataInstance == null) {
                throw new ArgumentNullException(nameof(dataInstance));
            }
            // Unsecured instances return an empty sequence without submitting any request.
            if (!dataInstance.AreElementsSecured) {
                return Enumerable.Empty<SecuredDimension>();
            }
            var request = new SecuredDimensionsRequest();
            var response = this.PlanningDataProvider.Submit(request, cacheResponse: true);
            // A null response yields an empty sequence. A response whose Output is null throws
            // NullReferenceException.
            return response?.Output.SecuredDimensions ?? Enumerable.Empty<SecuredDimension>();
        }

        /// <summary>
        /// Positive ids are returned unchanged. A value equal to BaseRootUncatId plus typeId maps
        /// to 0; for example, typeId 5 with -2147483640 gives 0. Any other value gives its absolute
        /// value, so -12 gives 12.
        /// </summary>
        protected static int GetUncategorizedElementId(int typeId, int uncategorizedDimensionId) {
            if (uncategorizedDimensionId > 0) {
                return uncategorizedDimensionId;
            } else if (uncategorizedDimensionId - BaseRootUncatId == typeId) {
                return 0;
            }
            // int.MinValue throws OverflowException here; it is caught above only when typeId is
            // -3.
            return Math.Abs(uncategorizedDimensionId);
        }
    }
}
