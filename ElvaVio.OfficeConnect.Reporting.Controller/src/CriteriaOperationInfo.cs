/*
 * An updater's plan for one criteria: CriteriaHelper runs only operations with IsOperationRequired
 * set, and deep-clones the criteria first if any RequiresChanges.
 */
namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public abstract class CriteriaOperationInfo
    {
        public bool RequiresChanges { get; }

        public bool IsOperationRequired { get; }

        protected CriteriaOperationInfo(bool requiresChanges, bool isOperationRequired)
        {
            this.RequiresChanges = requiresChanges;
            this.IsOperationRequired = isOperationRequired;
        }
    }
}
