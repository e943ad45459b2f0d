/*
 * Checks an ImmediateChildren apply action: exactly one parent must be selected, and it must have
 * a child whose identity can be applied as a group member.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// Rule is valid when all parent elements have direct children.
    /// </summary>
    internal class ReportGroupChildrenParentValidationRule : IBusinessRule {

        private readonly ApplyActionInput input;

        /// <summary>
        /// Any other apply type is rejected here, so IsValid only runs for immediate-children
        /// input.
        /// </summary>
        internal ReportGroupChildrenParentValidationRule(ApplyActionInput input, ReportGroupApplyType applyType) {
            this.input = input ?? throw new ArgumentNullException(nameof(input));

            if(applyType != ReportGroupApplyType.ImmediateChildren) {
                throw new ArgumentException($"This rule is only applicable for {nameof(ReportGroupApplyType)}.{nameof(ReportGroupApplyType.ImmediateChildren)} actions.");
            }
        }
        public RuleResult IsValid() {
            string message = null;

            // The count check comes first, so a multi-selection reports the multiple-parents error
            // even when children are also missing.
            if (!input.EntityIdentityInfoList.HasOnlyOneItem()) {
                message = Strings.ApplyErrorMultipleParentElementsSelected;
            } else if (input.FirstSelectedNode?.Children?.Any(child => child.Value.Id.CanApplyAsGroupMember()) != true) {
                // A null selected node or null children list counts as having no children, because
                // the null-conditional chain gives null, which is not true.
                message = Strings.ApplyErrorNoChildrenInReportGroup;
            }

            return new RuleResult { IsValid = message.IsNullOrEmpty() , ErrorMessage = message };
        }
    }
}
