/*
 * Fails an apply action when the input itself is a time element, or when the first selected node
 * has a child whose identity is a calendar element or a reporting calendar element type.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// Report Groups cannot include time elements.
    /// </summary>
    internal class ReportGroupTimeRule : IBusinessRule {
        private readonly ApplyActionInput input;

        internal ReportGroupTimeRule(ApplyActionInput input) {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public RuleResult IsValid() {
            string message = null;

            // A null node, null children or null child value makes the chain give null or false,
            // so those cases do not fail the rule; only an exact match with true sets the message.
            if (input.IsTimeElement ||
                input.FirstSelectedNode?.Children?.Any(child =>
                    child.Value?.Id is CalendarElementIdentity ||
                    child.Value?.Id is ReportingCalendarElementTypeIdentity) == true) {
                message = Strings.ApplyErrorCannotGroupTimeElements;
            }

            return new RuleResult { IsValid = message.IsNullOrEmpty(), ErrorMessage = message };
        }
    }
}
