namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;

    /// <summary>
    /// Represents a collection of ReportGroupTier objects.
    /// </summary>
    internal class ReportGroupTierCollection : DualKeyedCollection<GroupEntity, int, ReportGroupTier>, IDeepCloneable<ReportGroupTierCollection>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupTierCollection"/> class.
        /// </summary>
        /// <param name="items">A value to initialize the collection.</param>
        public ReportGroupTierCollection(IEnumerable<ReportGroupTier> items)
        {
            // Items are added one by one, so a duplicate group entity or level fails as the base
            // collection's Add does.
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            foreach (var item in items)
            {
                this.Add(item);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets if the collection has an item for the given primary entity identity.
        /// </summary>
        /// <param name="entityIdentity">The entity identity to locate.</param>
        /// <returns>True if the collection has an ReportGroupTier for the given primary entity identity.</returns>
        public bool ContainsPrimaryEntityIdentity(GroupEntity entityIdentity)
        {
            // The base dictionary can be null, so a missing dictionary gives false instead of
            // throwing.
            return this.Dictionary?.ContainsKey(entityIdentity) ?? false;
        }

        /// <summary>
        /// Searches for and returns an item in the collection by its primary entity identity.
        /// </summary>
        /// <param name="entityIdentity">The entity identity corresponding to the element expected in the collection.</param>
        /// <returns>The expected ReportGroupTier object if it was found; otherwise, null.</returns>
        public ReportGroupTier GetByPrimaryEntityIdentity(GroupEntity entityIdentity)
        {
            ReportGroupTier value = null;
            // Stays null if the dictionary is missing or the key is absent.
            this.Dictionary?.TryGetValue(entityIdentity, out value);

            return value;
        }

        /// <summary>
        /// Searches for and returns an item in the collection by its level.
        /// </summary>
        /// <param name="level">The level corresponding to the element expected in the collection.</param>
        /// <returns>The expected ReportGroupTier object if it was found; otherwise, null.</returns>
        public ReportGroupTier GetByLevel(int level)
        {
            ReportGroupTier value = null;
            // Levels are the second key, so each level maps to at most one tier.
            this.SecondKeyDictionary?.TryGetValue(level, out value);

            return value;
        }

        #endregion

        /// <summary>
        /// Retrieves the key of the element that is being used to index the collection.
        /// </summary>
        /// <param name="item">The element from which to retrieve the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override GroupEntity GetKeyForItem(ReportGroupTier item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The tier's key is its group entity. Changing it through UpdateGroupEntityIdentity
            // after the tier is added does not re-key the collection.
            return item.GroupEntity;
        }

        /// <summary>
        /// Retrieves the level of the element.
        /// </summary>
        /// <param name="item">The element from which to retrieve the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override int GetSecondKeyForItem(ReportGroupTier item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return item.Level;
        }

        /// <summary>
        /// Provides a deep clone of the report group tier collection.
        /// </summary>
        /// <returns>A deep clone of this report group tier collection.</returns>
        public ReportGroupTierCollection DeepClone()
        {
            // Each tier is cloned first, so the new collection shares no tier objects with this
            // one.
            return new ReportGroupTierCollection(this.Items.Select(i => i.DeepClone()));
        }
    }
}
