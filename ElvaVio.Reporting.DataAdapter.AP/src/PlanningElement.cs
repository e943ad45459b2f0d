#region [ Using Directives ]

using System;

#endregion [ Using Directives ]

namespace ElvaVio.Reporting.DataAdapter.AP {
    /// <summary>
    /// Represents a dimension element in the Adaptive Planning
    /// framework.
    /// </summary>
    public class PlanningElement : ReportElement {
        /// <summary>
        /// Initializes an instance of the PlanningElement class.
        /// </summary>
        /// <param name="elementId">The identifier of the elemeent in the
        /// Adaptive Planning framework.</param>
        /// <param name="planningElementType">The type for this element.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description of the element.</param>
        public PlanningElement(int elementId, PlanningElementType planningElementType, string name, string description) :
            base(PlanningElementIdentity.CreateIdentity(elementId, planningElementType, false), name, description) {
            // These checks run only after the base constructor and CreateIdentity have already
            // received the arguments. Unlike the two overloads below, this one accepts a null or
            // empty description.
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (planningElementType == null) {
                throw new ArgumentNullException(nameof(planningElementType));
            }
        }

        /// <summary>
        /// Initializes an instance of the PlanningElement class.
        /// </summary>
        /// <param name="theType">The type for this element.</param>
        /// <param name="elementId">The identifier of the elemeent in the
        /// Adaptive Planning framework.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description of the element.</param>
        public PlanningElement(PlanningElementType theType, int elementId, string name, string description) :
            base(PlanningElementIdentity.CreateIdentity(elementId, theType, false), name, description) {
            // This overload and the next also reject an empty description. This one always creates
            // the identity as not uncategorized.
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (string.IsNullOrEmpty(description)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(description));
            }
            if (theType == null) {
                throw new ArgumentNullException(nameof(theType));
            }
        }

        /// <summary>
        /// Initializes an instance of the PlanningElement class.
        /// </summary>
        /// <param name="theType">The type for this element.</param>
        /// <param name="elementId">The identifier of the elemeent in the
        /// Adaptive Planning framework.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description of the element.</param>
        /// <param name="isUncategorized">Indicates if the element is
        /// the uncategorized element.</param>
        public PlanningElement(PlanningElementType theType, int elementId, string name, string description, bool isUncategorized) :
            base(PlanningElementIdentity.CreateIdentity(elementId, theType, isUncategorized), name, description) {
            // Same checks as above. Only this overload passes isUncategorized through to the
            // identity.
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
            if (string.IsNullOrEmpty(description)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(description));
            }
            if (theType == null) {
                throw new ArgumentNullException(nameof(theType));
            }
        }

        /// <summary>
        /// Initializes an instance of the PlanningElement class.
        /// </summary>
        /// <param name="id">The identifer of the report element.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description of the element.</param>
        internal PlanningElement(ReportElementIdentity id, string name, string description) :
            base(id, name, description) {
            // The base constructor has already received id before this check runs. Any
            // ReportElementIdentity is accepted, so the identity need not be a
            // PlanningElementIdentity.
            if (id == null) {
                throw new ArgumentNullException(nameof(id));
            }
            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
        }

        /// <summary>
        /// Retrieves the identity of the planning element.
        /// </summary>
        internal PlanningElementIdentity PlanningElementIdentity {
            get {
                // The as cast yields null when the identity is not a PlanningElementIdentity,
                // which the internal constructor allows.
                return Id as PlanningElementIdentity;
            }
        }

        /// <summary>
        /// Retrieves the type of the element.
        /// </summary>
        internal PlanningElementType PlanningElementType {
            get {
                // Likewise, this is null when the element type is not a PlanningElementType.
                return Id.ElementType as PlanningElementType;
            }
        }

        /// <summary>
        /// Retrieves the value that represents the requested label.
        /// </summary>
        /// <param name="labelId">The label identifier.</param>
        /// <returns>The string value.</returns>
        public override string GetLabelValue(int labelId) {
            // Label 0 always returns Name. Every other label id is resolved by the base class.
            if (labelId == 0) {
                return Name;
            }
            return base.GetLabelValue(labelId);
        }
    }
}
