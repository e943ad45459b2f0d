/*
 * Bundles a sequence of sequence items with the time it was last updated; a null sequence is
 * rejected at construction, while an empty one is accepted.
 */
namespace ElvaVio.Planning.DataAccess
{
    using System;
    using System.Collections.Generic;

    public sealed class SequenceResult
    {
        public IEnumerable<SequenceItem> SequenceItems { get; }

        public DateTime LastUpdated { get; }

        public SequenceResult(IEnumerable<SequenceItem> sequenceItems, DateTime lastUpdated)
        {
            this.SequenceItems = sequenceItems ?? throw new ArgumentNullException(nameof(sequenceItems));
            this.LastUpdated = lastUpdated;
        }
    }
}
