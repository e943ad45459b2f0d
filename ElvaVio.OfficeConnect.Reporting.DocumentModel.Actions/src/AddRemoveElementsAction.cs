/*
 * Adds and removes element identities in the element set that a criteria definition keeps for one
 * data instance, creating the criteria object when it is missing. Executing the action always
 * enables the criteria, even when both lists are empty.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Tracker action for adding elements to and removing elements from a <see cref="ICriteriaDefinition"/>.
    /// </summary>
    public class AddRemoveElementsAction : ReversibleAction
    {
        private readonly DataInstance dataInstance;

        private readonly ICriteriaDefinition definition;

        private readonly IEnumerable<ReportElementIdentity> addElements;

        private readonly IEnumerable<ReportElementIdentity> removeElements;

        public AddRemoveElementsAction(DataInstance dataInstance, ICriteriaDefinition definition, IEnumerable<ReportElementIdentity> addElements,
            IEnumerable<ReportElementIdentity> removeElements)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            // Neither list is null-checked here; execution tests each one with IsNullOrEmpty
            // before using it.
            this.addElements = addElements;
            this.removeElements = removeElements;
        }

        protected override ActionResult ExecuteInternal()
        {
            if (definition.Criteria == null)
            {
                definition.Criteria = new ReportCriteria();
            }

            definition.IsCriteriaEnabled = true;
            var elementSet = definition.Criteria.GetElementSet(dataInstance);

            if (!addElements.IsNullOrEmpty())
            {
                // An element set is created only when there is something to add. A remove-only
                // call for a data instance that has no set therefore changes nothing except
                // enabling the criteria.
                elementSet = elementSet ?? definition.Criteria.AddElementSet(dataInstance);

                foreach (var element in addElements)
                {
                    elementSet.AddElementIdentity(element, false);
                }
            }

            // Removals run after additions, so an identity that appears in both lists is added
            // first and then removed.
            if (elementSet != null && !removeElements.IsNullOrEmpty())
            {
                foreach (var element in removeElements)
                {
                    elementSet.RemoveElementIdentity(element);
                }
            }

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }
    }
}
