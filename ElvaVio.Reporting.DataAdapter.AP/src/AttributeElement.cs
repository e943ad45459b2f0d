using System;
using System.Diagnostics.CodeAnalysis;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Planning element which represents an actual value of an attribute or an uncategorized
    /// element of an attribute.
    /// </summary>
    public class AttributeElement : PlanningElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeElement"/> class which is an actual
        /// value of an attribute.
        /// </summary>
        /// <param name="responseAttributeValue">Value of an attribute which is converted to a report
        /// element.</param>
        /// <param name="elementType">see <see cref="PlanningElementType"/> object.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reliable Value properties can't be null or empty.")]
        public AttributeElement(AttributeValue responseAttributeValue, PlanningElementType elementType)
            : base(elementType, GeneralUtility.CheckNotNull(responseAttributeValue, "responseAttributeValue").Id.ParseAsInt(), responseAttributeValue.Name, responseAttributeValue.Name)
        {
            // These checks run only after the base initializer has read Id and Name. The name is
            // passed to the base as both name and description.
            if (responseAttributeValue == null)
            {
                throw new ArgumentNullException("responseAttributeValue");
            }

            if (string.IsNullOrEmpty(responseAttributeValue.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", "responseAttributeValue");
            }

            // The element type was already passed to the base constructor, so it is checked only
            // afterwards.
            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeElement"/> class which represents
        /// an uncategorized element.
        /// </summary>
        /// <param name="elementId">The element Id.</param>
        /// <param name="elementName">Uncategorized element's name.</param>
        /// <param name="theType">see <see cref="PlanningElementType"/> object.</param>
        /// <param name="isUncategorized">True if the attribute value is uncategorized.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "PlanningElementType.UniqueName can't be null or empty.")]
        public AttributeElement(int elementId, string elementName, PlanningElementType theType, bool isUncategorized)
            : base(theType, elementId, elementName, elementName, isUncategorized)
        {
            // For uncategorized elements the caller supplies the id. The name serves as both name
            // and description.
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", "elementName");
            }

            if (theType == null)
            {
                throw new ArgumentNullException("theType");
            }
        }
    }
}
