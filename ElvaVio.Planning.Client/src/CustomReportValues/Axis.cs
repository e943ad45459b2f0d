using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// One axis of a <see cref="Report"/>. Its members are the union of its segments; each segment
    /// is the cross product of the members of its tiers.
    /// </summary>
    public sealed class Axis
    {
        [XmlAttribute("type")]
        public AxisType AxisType { get; set; }

        [XmlElement("segment")]
        public Collection<Segment> Segments { get; private set; } = new Collection<Segment>();

        /// <summary>
        /// Creates a segment that is not yet part of any axis.
        /// </summary>
        public static Segment CreateSegment()
        {
            return new Segment();
        }

        /// <summary>
        /// Adds a new segment to this axis and returns it so the caller can fill it.
        /// </summary>
        public Segment AddSegment()
        {
            var segment = CreateSegment();
            Segments.Add(segment);
            return segment;
        }

        public void AddSegment(Segment segment)
        {
            Segments.Add(segment);
        }

        /// <summary>
        /// Merges segments that have the same tiers and differ in the members of at most one tier,
        /// so the axis asks for the same members with fewer segments.
        /// </summary>
        public void ConsolidateSegments()
        {
            var consolidated = new List<Segment>();
            foreach (var segment in Segments)
            {
                segment.SortTiers();
                var target = consolidated.FirstOrDefault(s => s.ContentKey == segment.ContentKey && CanCombine(s, segment));
                if (target == null)
                {
                    consolidated.Add(segment);
                    continue;
                }

                for (int i = 0; i < target.Tiers.Count; i++)
                {
                    if (target.Tiers[i].ContentKey != segment.Tiers[i].ContentKey)
                    {
                        target.Tiers[i].Combine(segment.Tiers[i]);
                    }
                }
            }

            Segments = new Collection<Segment>(consolidated);
        }

        private static bool CanCombine(Segment first, Segment second)
        {
            if (first.Tiers.Count != second.Tiers.Count)
            {
                return false;
            }

            int differentTiers = 0;
            for (int i = 0; i < first.Tiers.Count; i++)
            {
                Tier a = first.Tiers[i], b = second.Tiers[i];
                if (a.ElementType != b.ElementType || a.EntityId != b.EntityId)
                {
                    return false;
                }

                if (a.ContentKey != b.ContentKey)
                {
                    differentTiers++;
                }
            }

            return differentTiers <= 1;
        }

        /// <summary>
        /// An axis must have at least one segment, and each segment must be valid.
        /// </summary>
        public void Validate()
        {
            if (Segments.Count == 0)
            {
                throw new ValidationException("An axis must have at least one segment.");
            }

            foreach (var segment in Segments)
            {
                segment.Validate();
            }
        }
    }
}
