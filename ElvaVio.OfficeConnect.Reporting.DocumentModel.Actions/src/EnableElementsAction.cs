namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.Reporting.DataAdapter;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An action to enable or disable the specified report element(s).
    /// </summary>
    public class EnableElementsAction : ReversibleAction
    {
        /// <summary>
        /// Both flags together select every element identity in a set, whatever its current state.
        /// </summary>
        private const ReportElementFilterOptions EnabledOrDisabled = ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled;
        private readonly DataSession session;
        private readonly ReportCriteria criteria;
        private readonly IEnumerable<ReportElementIdentity> elements;
        private readonly bool enabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnableElementsAction"/> class.
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="enabled">The value indicating whether the element is to be enabled or disabled.</param>
        /// <param name="criteria">The report element criteria.</param>
        /// <param name="elements">A collection of element identity.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="session"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="criteria"/> is null and <paramref name="enabled"/> is true.</exception>
        /// <exception cref="System.ArgumentException">Thrown if <paramref name="elements"/> is null or empty.</exception>
        public EnableElementsAction(DataSession session, ReportCriteria criteria, IEnumerable<ReportElementIdentity> elements, bool enabled)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));

            // A null criteria is only accepted when disabling, and then an empty criteria is used.
            // Its element set is then expected to be missing, so execution throws rather than
            // silently doing nothing.
            this.criteria = criteria ?? (enabled ? throw new ArgumentNullException(nameof(criteria)) : new ReportCriteria());

            // The elements sequence is stored as given, not copied, so a lazy sequence is
            // enumerated again on each execution.
            if (elements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elements));
            }

            this.elements = elements;
            this.enabled = enabled;
        }

        /// <summary>
        /// Performs the main part of this action.
        /// </summary>
        /// <returns>The result of this action.</returns>
        protected override ActionResult ExecuteInternal()
        {
            // Disabling stale elements first means an identity that no longer resolves in the
            // session cannot stay enabled beside the ones switched here. It runs before the null
            // check below, which is why it tolerates a missing set.
            this.DisableUnknownElements(this.criteria);

            ReportElementSet elementSet = this.GetElementSet(this.criteria);
            if (elementSet == null)
            {
                throw new InvalidOperationException("An element set for the current instance doesn't exist in the specified criteria.");
            }

            foreach (ReportElementIdentity identity in this.elements)
            {
                elementSet.EnableElementIdentity(identity, this.enabled);
            }

            return ActionResult.Success;
        }

        private void DisableUnknownElements(ReportCriteria criteria)
        {
            ReportElementSet elementSet = this.GetElementSet(criteria);

            // Get enabled and disabled elements
            var elements = elementSet?.ElementIdentities(EnabledOrDisabled);

            if (!elements.IsNullOrEmpty())
            {
                ReportElementResult elementResult = this.session.GetElements();

                // Only identities that are enabled and have no node in the current session result
                // are switched off. Disabled ones are left alone, so no redundant change is
                // recorded.
                foreach (var element in elements.Where(i => elementResult.GetElementNode(i) == null && elementSet.IsElementEnabled(i)))
                {
                    elementSet.EnableElementIdentity(element, false);
                }
            }
        }

        /// <summary>
        /// The element set is looked up by the session's current data instance, so the same
        /// criteria can resolve to a different set after the instance changes.
        /// </summary>
        private ReportElementSet GetElementSet(ReportCriteria criteria) => criteria.GetElementSet(this.session.DataInstance);
    }
}
