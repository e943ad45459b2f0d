/*
 * Holds a serializable header that lists the objects a document depends on. Each object is
 * identified by name, object key and alternate id, and short XML element names keep the stored
 * form small.
 */
using System;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Folio;

// ReSharper disable CheckNamespace
namespace Jalvono.MAX.Crossfire.Data
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Crossfire DD Header cache.
    /// </summary>
    [Serializable]
    [XmlRoot("DDH")]
    public class DocumentDataHeader
    {

        [Serializable]
        [XmlRoot("DDHOI")]
        public class DocumentObjectInfo : IComparable<DocumentObjectInfo>
        {

            private string name;
            [XmlElement("N")]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            private ObjectKey objectKey;
            [XmlElement("K")]
            public ObjectKey Key
            {
                get { return objectKey; }
                set { objectKey = value; }
            }
            private int alternateId;
            [XmlElement("AI")]
            public int AlternateId
            {
                get { return alternateId; }
                set { alternateId = value; }
            }

            /// <summary>
            /// Orders by object key first and uses the alternate id only to break ties, so two
            /// entries with equal keys and alternate ids 2 and 5 sort 2 before 5; the name plays no
            /// part.
            /// </summary>
            public int CompareTo(DocumentObjectInfo other)
            {
                int result = objectKey.CompareTo(other.objectKey);
                if (result != 0)
                {
                    return result;
                }

                return alternateId.CompareTo(other.alternateId);
            }

        }

        /// <summary>
        /// Null until assigned; the array is serialized as repeated DOI elements.
        /// </summary>
        private DocumentObjectInfo[] dependentObjectInfos;

        [XmlElement("DOI")]
        public DocumentObjectInfo[] DependentObjectInfos
        {
            get { return dependentObjectInfos; }
            set { dependentObjectInfos = value; }
        }
    }
}
