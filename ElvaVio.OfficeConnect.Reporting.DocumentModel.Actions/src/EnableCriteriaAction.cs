/*
 * Sets the enabled flag of a criteria definition to the value given at construction. Executing
 * again writes the same value.
 */
using System;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Tracker action for enabling or disabling a <see cref="ICriteriaDefinition"/>.
    /// </summary>
    public class EnableCriteriaAction : ReversibleAction
    {
        private readonly ICriteriaDefinition definition;

        private readonly bool enabled;

        public EnableCriteriaAction(ICriteriaDefinition definition, bool enabled)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.enabled = enabled;
        }

        protected override ActionResult ExecuteInternal()
        {
            this.definition.IsCriteriaEnabled = this.enabled;

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }
    }
}
