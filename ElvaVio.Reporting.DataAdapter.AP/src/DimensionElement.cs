using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// A member of a custom dimension. It is built either from a service dimension value or, for
    /// uncategorized members, from an explicit id and name.
    /// </summary>
    public class DimensionElement : PlanningElement
    {
        /// <value>
        /// Original Name of dimension member corresponding to the DimensionElement instance.
        /// </value>
        private string ShortName { get; }

        /// <value>
        /// Whether the Element corresponding to this DimensionElement instance also has a child.
        /// </value>
        public bool HasChildren { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionElement"/> class.
        /// </summary>
        /// <param name="responseDimensionValue">The response dimension value.</param>
        /// <param name="elementType">The type.</param>
        /// <exception cref="ArgumentNullException">Argument 'responseDimensionValue' is null.
        /// or
        /// Argument 'elementType' is null.
        /// </exception>
        /// <exception cref="ArgumentException">Value's name can't be null or empty.</exception>
        public DimensionElement(DimensionValue responseDimensionValue, PlanningElementType elementType) : base(elementType, GeneralUtility.CheckNotNull(responseDimensionValue, nameof(responseDimensionValue)).Id.ParseAsInt(), responseDimensionValue.Name, responseDimensionValue.Name)
        {
            if (responseDimensionValue == null)
            {
                throw new ArgumentNullException(nameof(responseDimensionValue));
            }
            if (string.IsNullOrEmpty(responseDimensionValue.Name))
            {
                throw new ArgumentException("Value's name can't be null or empty.", nameof(responseDimensionValue));
            }
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }
            this.ShortName = responseDimensionValue.ShortName;
            // HasChildren is set only by this constructor. Elements built from an id and name keep
            // false even when the value has children.
            this.HasChildren = responseDimensionValue.DimensionValues.Any();
        }

        /// <summary>
        /// Passes a null short name, so label 10 always shows the full name.
        /// </summary>
        public DimensionElement(int elementId, string elementName, PlanningElementType theType, bool isUncategorized) : this(elementId, elementName, null, theType, isUncategorized)
        {
        }

        /// <summary>
        /// The name serves as both name and description. The short name may be null.
        /// </summary>
        public DimensionElement(int elementId, string elementName, string elementShortName, PlanningElementType theType, bool isUncategorized) : base(theType, elementId, elementName, elementName, isUncategorized)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));
            }
            if (theType == null)
            {
                throw new ArgumentNullException(nameof(theType));
            }
            this.ShortName = elementShortName;
        }

        public override string GetLabelValue(int labelId)
        {
            // Label 10 gives the short name and falls back to the name when the short name is null
            // or empty.
            if (labelId == 10)
            {
                return string.IsNullOrEmpty(this.ShortName) ? (base.Name): this.ShortName;
            }
            return base.GetLabelValue(labelId);
        }
    }
}
