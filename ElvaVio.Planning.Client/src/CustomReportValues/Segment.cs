using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    /// <summary>
    /// Defines the Tiers of a Dimension to use in multi-dimensional data reporting.
    /// </summary>
    public sealed class Segment
    {
        /// <summary>
        /// Cached content key, cleared whenever a tier is added.
        /// </summary>
        private	int? contentKey;

        /// <summary>
        /// Gets a unique identifier for the current content of the instance.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method returns a unique value for a specified instance.
        /// If two objects have different content keys the objects are different.
        /// </para>
        /// <para>
        /// The content key is not necessarily unique for every instance.
        /// If two objects have the same content key then one of the following is true:
        /// </para>
        /// <list type="bullet">
        /// <item><description>The objects are equal.</description></item>
        /// <item><description>The objects are different, but their keys coincide by chance.</description></item>
        /// </list>
        /// </remarks>
        public int ContentKey
        {
            get
            {
                if (contentKey == null)
                {
                    // The key is built only from each tier's type and entity ID, not from its
                    // elements. Sorting makes the key independent of tier order.
                    contentKey = GeneralUtility.CombineHashCodes(Tiers.Select(t => GeneralUtility.CombineHashCodes(t.ElementType, t.EntityId)).OrderBy(h => h));
                }
                return contentKey.Value;
            }
        }

        [XmlElement("tier")]
        public Collection<Tier> Tiers { get; private set; }

        public Segment()
        {
            Tiers = new Collection<Tier>();
        }

        /// <summary>
        /// Adds a tier of the specified element type to this segment.
        /// </summary>
        public Tier AddTier(ElementType elementType)
        {
            Tier tier = new Tier { ElementType = elementType };
            Tiers.Add(tier);
            contentKey = null;
            return tier;
        }

        /// <summary>
        /// Adds a tier with the specified element type and entity ID to the segment.
        /// </summary>
        /// <param name="elementType">Element type of the tier to be created.</param>
        /// <param name="entityId">ID of the entity to which the specified element type refers.</param>
        public Tier AddTier(ElementType elementType, string entityId)
        {
            var tier = new Tier { ElementType = elementType, EntityId = entityId };
            Tiers.Add(tier);
            contentKey = null;
            return tier;
        }

        /// <summary>
        /// Applies a canonical sort to the tiers in this instance.
        /// </summary>
        public void SortTiers()
        {
            // Replaces the collection, so references held to the old Tiers collection no longer
            // see changes. The key depends only on tier type and entity ID, so sorting does not
            // change it.
            Tiers = new Collection<Tier>(Tiers.OrderBy(t => t.ElementType).ThenBy(t => t.ContentKey).ToArray());
        }
        public void Validate()
        {
            ValidateAtLeastOneTierPerSegment();
            ValidateNoTiersOfSameType();
            foreach (var t in Tiers)
            {
                t.Validate();
            }
        }

        private void ValidateAtLeastOneTierPerSegment()
        {
            if (Tiers.Count == 0)
            {
                throw new ValidationException("There must be at least one tier per segment.");
            }
        }

        private void ValidateNoTiersOfSameType()
        {
            // Tiers are keyed by type plus entity ID. Two Dimension tiers with different entity
            // IDs are therefore allowed.
            var tiersByKey = new Dictionary<string, Tier>();
            foreach (var t in Tiers)
            {
                var key = GetKeyFor(t);
                if (tiersByKey.ContainsKey(key))
                {
                    throw new ValidationException("A segment should not have two tiers of the same type.");
                }
                tiersByKey.Add(key, t);
            }
        }

        private static string GetKeyFor(Tier tier)
        {
            string result = tier.ElementType.ToString();
            // The entity ID is appended only when it is set. For example, a Dimension tier with
            // entity ID "7" gets the key "Dimension7".
            if (tier.EntityId != Constants.InvalidId)
            {
                result += tier.EntityId.ToString(CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
