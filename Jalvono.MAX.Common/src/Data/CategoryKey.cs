/*
 * An immutable two-part key, a ushort CategoryId paired with a byte AauId, that orders, compares,
 * hashes and prints by both parts and converts to and from an XML element. Equality and the hash
 * string both use the two parts, and the hash string takes the form "AauId.CategoryId", so keys
 * that are equal under Equals also hash alike.
 */
using System;
using System.Text;
using ElvaVio.Common;
using System.Xml;
using System.Xml.Linq;

namespace Jalvono.MAX.Common.Data
{
    #region Category Key type
    [Serializable]
    public struct CategoryKey : IComparable, ICloneable
    {
        public const string XmlElementName = "CategoryKey";
        private const string CategoryIdElementName = "CategoryId";
        private const string AauIdElementName = "AauId";

        public ushort CategoryId { get; }

        public byte AauId { get; }

        public CategoryKey(ushort categoryId, byte aauId)
        {
            CategoryId = categoryId;
            AauId = aauId;
        }

        /// <summary>
        /// Clone Constructor
        /// </summary>
        private CategoryKey(CategoryKey copy)
        {
            CategoryId = copy.CategoryId;
            AauId = copy.AauId;
        }

        /// <summary>
        /// Example: CategoryId 5 with AauId 2 prints as "2.5", with the AAU part first.
        /// </summary>
        public override string ToString()
		{
			StringBuilder key = new StringBuilder();
			key.Append(AauId).Append(".").Append(CategoryId);
			return key.ToString();
		}
		
		/// <summary>
		/// Implements IComparable interface
		/// </summary>
		public int CompareTo(object obj)
		{
			// The argument must be a boxed CategoryKey; any other value, null included, throws on
			// this cast.
			CategoryKey otherKey = (CategoryKey) obj;
			// AauId decides first and CategoryId only breaks ties, e.g. AauId 2 with CategoryId 9
			// sorts before AauId 3 with CategoryId 1.
			int AauIdCompare = AauId.CompareTo(otherKey.AauId);
			if(AauIdCompare == 0)
				return CategoryId.CompareTo(otherKey.CategoryId);
			return AauIdCompare;
		}
		
		/// <summary>
		/// Method readies and returns a string to be used by GetHashCode.
		/// </summary>
		/// <returns>string type, without spaces or brackets</returns>
		public string ToHashCodeString()
		{
			StringBuilder hashKey = new StringBuilder();
			hashKey.Append(AauId).Append(".").Append(CategoryId);

			return hashKey.ToString();
		}

        /// <summary>
        /// Hash Code generation
        /// Override of Hash Code Method
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the same two parts that Equals compares, so dictionary lookups stay
            // consistent with Equals.
            return this.ToHashCodeString().GetHashCode();
        }


		public override bool Equals(object obj)
		{
			// A null or non-CategoryKey argument returns false rather than throwing.
			if (obj is CategoryKey)
			{
				CategoryKey categoryKey = (CategoryKey) obj;
				if (0 == this.AauId.CompareTo(categoryKey.AauId))
				{
					if (0 == this.CategoryId.CompareTo(categoryKey.CategoryId))
					{
						return true;
					}
				}
			}

			return false;
		}

        #region ICloneable Members

        public object Clone()
        {
            return new CategoryKey(this);
        }

        #endregion

        #region Xml Serialization

        public static CategoryKey FromXml(XContainer element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Reads the CategoryId and AauId children of the given container, the same names that
            // ToXml writes.
            return new CategoryKey(
                element.GetElementValue<ushort>(CategoryIdElementName),
                element.GetElementValue<byte>(AauIdElementName));
        }
        public XElement ToXml()
        {
            return ToXml(XmlElementName);
        }
        /// <summary>
        /// Builds e.g.
        /// &lt;name&gt;&lt;CategoryId&gt;5&lt;/CategoryId&gt;&lt;AauId&gt;2&lt;/AauId&gt;&lt;/name&gt;.
        /// The caller picks the name, so a key can sit under any element and FromXml still reads
        /// its children.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            if (string.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty", "elementName");
            }

            return new XElement(elementName,
                new XElement(CategoryIdElementName, XmlConvert.ToString(CategoryId)),
                new XElement(AauIdElementName, XmlConvert.ToString(AauId)));
        }

        #endregion

        public static readonly CategoryKey Empty;
    }
    #endregion 
}
