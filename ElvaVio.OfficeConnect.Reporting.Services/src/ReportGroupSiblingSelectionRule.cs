/*
 * Validates a Siblings apply action. Mixed parents get one message, and every other rejected
 * selection gets a second message.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// Rule for ApplyActions with <see cref="ReportGroupApplyType.Siblings"/>.
    /// Rule is valid when:
    /// 1. All selected elements have same parent
    /// 2. No selected element is Bold or unselectable
    /// 3. The parent exists
    /// </summary>
    internal class ReportGroupSiblingSelectionRule : IBusinessRule {
        private readonly ApplyActionInput input;

        internal ReportGroupSiblingSelectionRule(ApplyActionInput input, ReportGroupApplyType groupApplyType) {
            this.input = input ?? throw new ArgumentNullException(nameof(input));

            // Any other apply type is refused, so the rule cannot be built for the wrong kind of
            // action.
            if(groupApplyType != ReportGroupApplyType.Siblings) {
                throw new ArgumentException($"This rule is only applicable for {nameof(ReportGroupApplyType)}.{nameof(ReportGroupApplyType.Siblings)} actions.");
            }
        }
        public RuleResult IsValid() {
            string errorMessage = string.Empty;
           
            // Mixed parents are tested first and take precedence over the other checks.
            if (input.MultipleParents) {
                errorMessage = Strings.ApplyErrorNotAllGroupElementsHaveSameParent;
            } else if (input.EntityIdentityInfoList.IsNullOrEmpty() || input.EntityIdentityInfoList.Any(e => e.IsGroup || !e.IsSelectable)
                 || input.FirstParent == null) {
                // One message covers an empty or null selection, any group or unselectable entity,
                // and a missing first parent. For example, three selectable leaves under one
                // parent pass, while adding one group entity fails.
                errorMessage = Strings.ApplyErrorBoldNodeNotAllowedAsSibling;
            }

            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }
    }
}
