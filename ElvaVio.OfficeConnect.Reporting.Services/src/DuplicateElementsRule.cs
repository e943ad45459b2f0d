/*
 * Checks a sequence of report element identities for repeats and returns a failed rule result at
 * the first repeat found.
 */
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    public class DuplicateElementsRule : IBusinessRule {
        private IEnumerable<ReportElementIdentity> elements;

        public DuplicateElementsRule(IEnumerable<ReportElementIdentity> elements) {
            this.elements = elements;
        }

        public RuleResult IsValid() {
            string errorMessage = String.Empty;
            // The loop stops at the first identity already in the set, compared by the type's
            // default equality. An empty sequence passes.
            HashSet<ReportElementIdentity> idenitiesSet = new HashSet<ReportElementIdentity>();
            foreach (var element in elements) {
                if (!idenitiesSet.Contains(element)) {
                    idenitiesSet.Add(element);
                }else {
                    errorMessage = Strings.CreateGroupsDuplicateElementsError;
                    break;
                }
            }
            // Validity is read from whether a message was set, so the duplicate error string has
            // to be non-empty for a repeat to fail.
            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }

    }
}
