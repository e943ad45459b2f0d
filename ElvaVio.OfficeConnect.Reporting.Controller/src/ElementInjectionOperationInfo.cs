/*
 * Carries GetOperationInfo's findings to UpdateCriteria: two flags for the CriteriaOperationInfo
 * base, whether the default currency may be injected, and any currency identity already chosen,
 * which may be null.
 */
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class ElementInjectionOperationInfo : CriteriaOperationInfo
    {
        public bool RequiresInjection { get; }

        public ReportElementIdentity InjectedIdentity { get; }

        public ElementInjectionOperationInfo(bool requiresChanges, bool requiresInjection, bool operationRequired,
            ReportElementIdentity injectedIdentity)
            : base(requiresChanges, operationRequired)
        {
            this.RequiresInjection = requiresInjection;
            this.InjectedIdentity = injectedIdentity;
        }
    }
}
