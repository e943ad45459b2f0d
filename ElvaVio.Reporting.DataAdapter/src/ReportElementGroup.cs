using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a node of an element tree that groups elements, such as "GL Accounts". Two groups are equal when
    /// their identities are equal.
    /// </summary>
    public class ReportElementGroup : IReportElement<EntityIdentity>, IEquatable<ReportElementGroup>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementGroup"/> class.
        /// </summary>
        /// <param name="id">The identity of the group.</param>
        /// <param name="name">The name of the group.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
        public ReportElementGroup(EntityIdentity id, string name)
            : this(id, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementGroup"/> class.
        /// </summary>
        /// <param name="id">The identity of the group.</param>
        /// <param name="name">The name of the group.</param>
        /// <param name="description">The description of the group.</param>
        public ReportElementGroup(EntityIdentity id, string name, string description)
        {
            this.Id = id ?? throw new ArgumentNullException(nameof(id));
            this.Name = name;
            this.Description = description;
        }

        public EntityIdentity Id { get; }

        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the user may add the group itself to a report.
        /// </summary>
        public bool CanAddToTheReport { get; set; }

        public bool NotForDisplay { get; set; }

        public bool Equals(ReportElementGroup other)
        {
            return other != null && this.Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReportElementGroup);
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
