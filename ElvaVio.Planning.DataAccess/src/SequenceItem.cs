/*
 * An immutable value that pairs a model element's entity type and id with a sequence number,
 * compared by value so it can serve as a dictionary key, a set member or an equality operand.
 */
namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using System;

    public struct SequenceItem : IEquatable<SequenceItem>
    {
        public ModelElementType EntityType { get; }
        public string EntityId { get; }
        public int Sequence { get; }

        public SequenceItem(ModelElementType entityType, string entityId, int sequence)
        {
            this.EntityType = entityType;
            this.EntityId = entityId;
            this.Sequence = sequence;
        }

        #region Implementation of IEquatable<SequenceItem>

        /// <summary>
        /// Two items are equal only when all three fields match; EntityId uses string equality,
        /// which is ordinal and treats two null ids as equal, as in default instances.
        /// </summary>
        public bool Equals(SequenceItem other)
        {
            return this.EntityType == other.EntityType &&
                   this.EntityId == other.EntityId &&
                   this.Sequence == other.Sequence;
        }

        #endregion

        #region Overrides of ValueType

        public override bool Equals(object obj)
        {
            // Returns false for null and for any object that is not a SequenceItem.
            return obj is SequenceItem && this.Equals((SequenceItem)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal items always get equal
            // hashes.
            return new object[]
                   {
                       this.EntityType,
                       this.EntityId,
                       this.Sequence
                   }.CombineHashCodes();
        }

        #endregion

        #region Operator Overloading

        public static bool operator ==(SequenceItem left, SequenceItem right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SequenceItem left, SequenceItem right)
        {
            return !left.Equals(right);
        }

        #endregion
    }
}
