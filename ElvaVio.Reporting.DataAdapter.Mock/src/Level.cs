using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Represents a Level in the Organizational Hierarchy.
    /// </summary>
    public class Level : ReportElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Level"/> class.
        /// </summary>
        /// <param name="id">A unique identifier for the level.</param>
        /// <param name="name">A friendly name for the level.</param>
        public Level(MockReportElementIdentity id, string name) : this(id, name, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Level"/> class.
        /// </summary>
        /// <param name="id">A unique identifier for the level.</param>
        /// <param name="name">A friendly name for the level.</param>
        /// <param name="description">The description of the level.</param>
        public Level(MockReportElementIdentity id, string name, string description) : base(id, name, description)
        {
            // This runs only after the base constructor has received the id.
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
        }

        /// <inheritdoc />
        public override string GetLabelValue(int labelId)
        {
            // Label 1 gives the name, label 2 the description, and any other label returns an
            // empty string.
            switch (labelId)
            {
                case 1: return Name;
                case 2: return Description;
                default: return string.Empty;
            }
        }
    }
}
