namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using ElvaVio.OfficeConnect.Locations;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains report group input that affects the behavior of a group action.
    /// </summary>
    public sealed class ReportGroupInputToAction
    {
        /// <summary>
        /// Gets the display name that is shown as label for the group.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets what action to be applied to the report group elements.
        /// </summary>
        public ReportGroupApplyType GroupApplyType { get; }

        /// <summary>
        /// Gets the starting location where the actions on the report group element will be applied.
        /// </summary>
        public ILocationInfo StartLocation { get; }

        /// <summary>
        /// Gets the total count of group elements that is shown in the group header.
        /// </summary>
        public int TotalCount { get; }

        /// <summary>
        /// Gets the disabled elements to be added in the group.
        /// </summary>
        public IEnumerable<EntityIdentityInfo> DisabledElements { get; }

        /// <summary>
        /// Gets the enabled elements to be added in the group.
        /// </summary>
        public IEnumerable<EntityIdentityInfo> EnabledElements { get; }

        /// <summary>
        /// Gets the parent element of the group.
        /// </summary>
        public ElvaVio.Reporting.DataAdapter.EntityIdentity ParentElement { get; }

        /// <summary>
        /// Gets a value indicating whether the group elements have multiple parents or not.
        /// </summary>
        public bool MultipleParents { get; }

        /// <summary>
        /// This is shared with the caller, not copied. The constructor marks it as a group
        /// sub-action, which changes the caller's instance as well.
        /// </summary>
        internal ApplyActionInput BaseApplyActionInput { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupInputToAction"/> class.
        /// </summary>
        /// <param name="input">The report group apply input.</param>
        /// <param name="parentEntity">The parent element identity.</param>
        /// <param name="enabledElements">The list of enabled elements.</param>
        /// <param name="disabledElements">The list of disabled elements.</param>
        /// <param name="totalCount">The total count.</param>
        /// <param name="hasMultipleParents">The value indicating whether group has multiple parents.</param>
        /// <param name="baseApplyActionInput">The base apply input.</param>
        public ReportGroupInputToAction(ReportGroupApplyInput input, ElvaVio.Reporting.DataAdapter.EntityIdentity parentEntity, IEnumerable<EntityIdentityInfo> enabledElements, IEnumerable<EntityIdentityInfo> disabledElements, int totalCount, bool hasMultipleParents, ApplyActionInput baseApplyActionInput)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            this.DisplayName = input.DisplayName;
            this.GroupApplyType = input.GroupApplyType;
            // Only the first selected location is used as the start. If nothing is selected the
            // start is null.
            this.StartLocation = input.SelectedLocations.FirstOrDefault();
            this.ParentElement = parentEntity;
            // Element lists and the parent are stored unchecked and may be null.
            this.EnabledElements = enabledElements;
            this.DisabledElements = disabledElements;
            this.TotalCount = totalCount;
            this.MultipleParents = hasMultipleParents;
            this.BaseApplyActionInput = baseApplyActionInput ?? throw new ArgumentNullException(nameof(baseApplyActionInput));
            // The flag is set after the null check so the mutation only happens on a valid input.
            this.BaseApplyActionInput.IsReportGroupApplySubAction = true;
        }
    }
}
