/*
 * Builds report criteria for a report group by putting every tier's disabled and enabled element
 * identities into one element set tied to the session's data instance. It exposes them to the base
 * criteria service through a definition that is always enabled.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    public class ReportGroupCriteriaService : ReportCriteriaService {
        private class PartCriteriaDefinition : ICriteriaDefinition {
            public bool IsCriteriaEnabled { get; set; } = true;
            public ReportCriteria Criteria { get; set; }
        }

        /// <summary>
        /// The criteria are built on first use and then reused, so later changes to the group's
        /// tiers do not show up in this instance.
        /// </summary>
        private readonly Lazy<ReportCriteria> reportCriteria;
        private readonly ReportGroup reportGroup;
        private readonly DataSession dataSession;
        private readonly string groupName;

        protected override ICriteriaDefinition Definition {
            get {
                // Each read creates a new definition object, but they all share the cached
                // criteria.
                return new PartCriteriaDefinition { Criteria = reportCriteria.Value };
            }
        }

        public ReportGroupCriteriaService(DataSession dataSession, ReportGroup reportGroup, string groupName) : base(dataSession) {
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.reportCriteria = new Lazy<ReportCriteria>(GetGroupCriteria);
            this.groupName = groupName ?? throw new ArgumentNullException(nameof(groupName));
        }

        private ReportCriteria GetGroupCriteria() {
            var criteria = new ReportCriteria();
            var elementSet = criteria.AddElementSet(dataSession.DataInstance);

            // Within each tier, disabled identities go in before enabled ones. For tiers A then B,
            // the order is A-disabled, A-enabled, B-disabled, B-enabled.
            foreach (var tier in reportGroup.ReportGroupTiers) {
                foreach (var element in tier.DisabledElements) {
                    elementSet.AddElementIdentity(element, false);
                }
                foreach (var element in tier.EnabledElements) {
                    elementSet.AddElementIdentity(element, true);
                }
            }
            return criteria;
        }
    }
}
