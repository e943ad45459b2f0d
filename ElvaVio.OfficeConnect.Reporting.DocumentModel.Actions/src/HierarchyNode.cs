/*
 * Pairs one child's report criteria with a correlation id and, if the child was expanded, with the
 * expansion info below it. PartExpansionInfo creates these nodes and uses the id as its lookup
 * key.
 */
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Wrapper class to hold reporting criteria and part expansion information
    /// </summary>
    internal class HierarchyNode
    {
        public ReportCriteria Criteria { get; }
        public long CorrelationId { get; }
        public PartExpansionInfo ExpansionInfo { get; }

        /// <summary>
        /// Gets a value indicating whether the node is expanded or collapsed
        /// </summary>
        public bool IsExpanded => ExpansionInfo != null;

        public HierarchyNode(DataInstance instance, ReportCriteria criteria)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            Criteria = criteria ?? throw new ArgumentNullException(nameof(criteria));
            // ReportElementCriteria computes the id from the identities that the criteria return
            // for this instance with every element filter enabled.
            var reportElementCriteria = new ReportElementCriteria(Criteria.GetElementIdentities(instance,
                        ReportElementFilterOptions.AllEnabled));
            CorrelationId = reportElementCriteria.CorrelationId;
        }

        /// <summary>
        /// Runs the two-argument checks first and then requires an expansion info. Only nodes built
        /// this way report IsExpanded as true.
        /// </summary>
        public HierarchyNode(DataInstance instance, ReportCriteria criteria, PartExpansionInfo expansionInfo)
            :this(instance, criteria)
        {
            ExpansionInfo = expansionInfo ?? throw new ArgumentNullException(nameof(expansionInfo));
        }
    }
}
