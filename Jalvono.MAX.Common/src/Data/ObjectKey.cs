/*
 * Pairs an object type with a nugget key to identify one object. Ordering compares the type first
 * and then the key's name ordinally. Equality and the hash code both use the type and the key
 * name, so equal keys hash the same. Clone copies both parts through the protected copy
 * constructor.
 */
using System;
using System.CodeDom;
using System.Xml.Schema;
using System.Xml.Serialization;

#nullable disable

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public class ObjectKey : ICloneable, IComparable
    {
        #region Properties
        private ObjectType objectType;

        public ObjectType MyObjectType
        {
            get => objectType;
            set => objectType = value;
        }

        /// <summary>
        /// Starts as NuggetKey.Empty, a key with an empty name.
        /// </summary>
        private NuggetKey key = NuggetKey.Empty;

        public NuggetKey MyKey
        {
            get => key;
            set => key = value;
        }

        #endregion
        #region Constructors

        /// <summary>
        /// For serialization.
        /// </summary>
        public ObjectKey()
        {
        }

        /// <summary>
        /// Creates a new object key from the mandatory parameters.
        /// </summary>
        /// <param name="ot"></param>
        /// <param name="nk"></param>
        public ObjectKey(ObjectType ot, NuggetKey nk)
        {
            MyObjectType = ot;
            key = nk;
        }

        protected ObjectKey(ObjectKey copy)
        {
            objectType = copy.objectType;
            // NuggetKey is a struct, so this assignment copies the key.
            key = copy.key;
        }
        public object Clone()
        {
            return new ObjectKey(this);
        }

        #endregion

        /// <summary>
        /// The argument must be a non-null ObjectKey; a tie on type falls through to an ordinal
        /// name comparison.
        /// </summary>
        public int CompareTo(object obj)
        {
            ObjectKey ok = obj as ObjectKey;

            int ret = objectType.CompareTo(ok.objectType);
            if (ret != 0) return ret;

            return key.CompareTo(ok.key);
        }

        public string ToHashCodeString()
        {
            // E.g. a key named "A" gives "<type> : A"; a null name becomes an empty string here.
            return $"{objectType} : {key.ToHashCodeString()}";
        }

        public override int GetHashCode()
        {
            return ToHashCodeString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ObjectKey ok = obj as ObjectKey;
            if (ok == null)
            {
                return false;
            }
            // Both the key name and the object type must match; a null or non-ObjectKey argument
            // gives false.
            return ok.MyKey.Equals(MyKey) && ok.MyObjectType.Equals(MyObjectType);
        }
    }
}
