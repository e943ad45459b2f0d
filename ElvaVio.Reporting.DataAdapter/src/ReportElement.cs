using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents an element of a data instance that can be placed in a report, such as an account, a level or
    /// a calendar period. Two elements are equal when their identities are equal.
    /// </summary>
    public class ReportElement : IReportElement<ReportElementIdentity>, IEquatable<ReportElement>
    {
        /// <summary>
        /// The label id of the element's name.
        /// </summary>
        public const int NameLabelId = 1;

        /// <summary>
        /// The label id of the element's description.
        /// </summary>
        public const int DescriptionLabelId = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElement"/> class.
        /// </summary>
        /// <param name="id">The identity of the element.</param>
        /// <param name="name">The name of the element.</param>
        /// <param name="description">The description of the element; may be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
        public ReportElement(ReportElementIdentity id, string name, string description)
        {
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Gets the identity.
        /// </summary>
        public ReportElementIdentity Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the text shown for the element in the element trees; the name unless a derived class says otherwise.
        /// </summary>
        public virtual string DisplayName => this.Name;

        /// <summary>
        /// Gets the type of the element.
        /// </summary>
        public ReportElementType ElementType => this.Id.ElementType;

        /// <summary>
        /// Gets or sets a value indicating whether the element is used by default when its type is not given.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets a value indicating whether the element stands for its whole type.
        /// </summary>
        public virtual bool IsType => false;

        /// <summary>
        /// Gets or sets a value indicating whether the element and its subtree are left out of the trees shown to the user.
        /// </summary>
        public bool NotForDisplay { get; set; }

        /// <summary>
        /// Gets the value of the label with the specified id: the name, the description, or an empty string for any
        /// other label.
        /// </summary>
        /// <param name="labelId">The label id (see <see cref="ReportElementType.SupportedLabels"/>).</param>
        public virtual string GetLabelValue(int labelId)
        {
            switch (labelId)
            {
                case NameLabelId:
                    return this.Name;
                case DescriptionLabelId:
                    return this.Description;
                default:
                    return string.Empty;
            }
        }

        public bool Equals(ReportElement other)
        {
            return other != null && this.Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReportElement);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
