/*
 * A serializable operation type with its description, as used in the history lists of ContentData.
 * Equals is value-based: two headers match when Type and Description both pass
 * Utilities.CheckEquals. Clone goes through the copy constructor, so it copies both properties.
 * The parameterless constructor leaves Type at its default and Description null, which lets XML
 * serialization create instances.
 */
using Jalvono.MAX.Common.DataModel;
using System;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    [Serializable]
    public class ActivityHeader : ICloneable
    {
        public ActivityHeader(OperationType type, string description)
        {
            Type = type;
            Description = description;
        }

        public ActivityHeader(ActivityHeader copy)
        {
            Description = copy.Description;
            Type = copy.Type;
        }

        public ActivityHeader()
        {
        }

        public OperationType Type { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            var a = obj as ActivityHeader;
            if (a == null) return false;
            if (!Utilities.CheckEquals(Type, a.Type)) return false;
            if (!Utilities.CheckEquals(Description, a.Description)) return false;

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public object Clone()
        {
            return new ActivityHeader(this);
        }
    }
}
