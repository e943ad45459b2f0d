/*
 * Holds the header record for one nugget: its key, object type, category id within an AauId,
 * description, friendly name, relative location and category text, plus creator, modifier and
 * dates kept in an ObjectInfo. Several LibraryHeaderBase members are aliases rather than separate
 * state: ObjectName is FriendlyName, ObjectUniqueKey is the key's name, and the audit properties
 * forward to the ObjectInfo. ReadXml consumes the wrapper element and hands each child to
 * ReadElement by local name, skipping unknown ones. WriteXml writes only the child elements. The
 * class also acts as an INuggetFolioCacheFactory that builds a cache holding its own key.
 */
using ElvaVio.Common;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Resources;
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using OCLocation = ElvaVio.OfficeConnect.Locations.Location;

#nullable disable

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    [XmlRoot("NI")]
    public class NuggetInfo : LibraryHeaderBase, INuggetFolioCacheFactory, ICloneable, IXmlSerializable
    {

        #region constants

        /// <summary>
        /// Child element names shared by ReadElement and WriteXml; a rename must be made here only,
        /// or written documents stop matching the reader.
        /// </summary>
        private const string ObjectRelativeLocationElementName = "ObjectRelativeLocation";
        private const string ObjectTypeElementName = "MyObjectType";
        private const string ObjectNameElementName = "ObjectName";
        private const string ObjectUniqueKeyElementName = "ObjectUniqueKey";
        private const string DateModifiedElementName = "DateModified";
        private const string ModifiedByUsernameElementName = "ModifiedByUsername";
        private const string DateCreatedElementName = "DateCreated";
        private const string NuggetKeyElementName = "NK";
        private const string AauIdElementName = "AauId";
        private const string CategoryIdElementName = "CI";
        private const string DescriptionElementName = "DESC";
        private const string FriendlyNameElementName = "FN";
        private const string ObjectCategoryElementName = "CAT";

        #endregion
        #region Fields
        /// <summary>
        /// Backing field for MyObjectType, assigned directly by the copy constructors.
        /// </summary>
        private ObjectType myObjectType;
        private string objectRelativeLocation;

        #endregion

        #region Properties

        public override ObjectType MyObjectType
        {
            get => myObjectType;
            set => myObjectType = value;
        }

        /// <summary>
        /// Starts as a key with an empty name, so Name and ObjectUniqueKey return an empty string
        /// rather than null on a freshly built instance.
        /// </summary>
        public NuggetKey Key { get; set; } = new NuggetKey(string.Empty);

        /// <summary>
        /// Built anew on every read from the current type and key, so changing the returned object
        /// does not change this instance.
        /// </summary>
        public ObjectKey MyObjectKey => new ObjectKey(MyObjectType, Key);

        public string Name => Key.Name;

        /// <summary>
        /// Defaults to 1; outside this assembly it can only be set through the constructors or by
        /// reading XML.
        /// </summary>
        public byte AauId { get; internal set; } = 1;

        public ushort CategoryId { get; set; } = 1;

        /// <summary>
        /// Built on each access, so it always reflects the current CategoryId and AauId, e.g.
        /// CategoryId 7 with AauId 1 gives a key of (7, 1).
        /// </summary>
        public CategoryKey MyCategoryKey => new CategoryKey(CategoryId, AauId);

        public string Description { get; set; } = string.Empty;

        public UserKey CreatedBy
        {
            get => myObjectInfo.CreatedBy;
            set => myObjectInfo.CreatedBy = value;
        }

        
        /// <summary>
        /// The setter changes the name inside the existing ModifiedBy UserKey rather than replacing
        /// it, so whoever holds that UserKey instance sees the new name.
        /// </summary>
        public override string ModifiedByUsername
        {
            get => myObjectInfo.ModifiedBy.UserName;
            set => myObjectInfo.ModifiedBy.UserName = value;
        }
        
        public UserKey ModifiedBy
        {
            get => myObjectInfo.ModifiedBy;
            set => myObjectInfo.ModifiedBy = value;
        }

        public override DateTime DateCreated
        {
            get => myObjectInfo.DateCreated;
            set => myObjectInfo.DateCreated = value;
        }

        public override DateTime DateModified
        {
            get => myObjectInfo.DateModified;
            set => myObjectInfo.DateModified = value;
        }

        /// <summary>
        /// Shared store behind CreatedBy, ModifiedBy, ModifiedByUsername, DateCreated and
        /// DateModified; a new ObjectInfo stamps both dates with the current UTC time.
        /// </summary>
        private ObjectInfo myObjectInfo = new ObjectInfo();

        public string FriendlyName { get; set; } = string.Empty;

        public string Objectcategory { get; set; } = string.Empty;

        #region Implementing LibraryHeaderBase

        /// <summary>
        /// ObjectName and FriendlyName are one value; setting either changes both.
        /// </summary>
        public override string ObjectName
        {
            get => FriendlyName;
            set => FriendlyName = value;
        }

        public override string ObjectRelativeLocation
        {
            get => objectRelativeLocation;
            set => objectRelativeLocation = value;
        }

        /// <summary>
        /// Setting this replaces Key with a new NuggetKey, so Name, MyObjectKey and the NK element
        /// all follow the new string.
        /// </summary>
        public override string ObjectUniqueKey
        {
            get => Key.Name;
            set => Key = new NuggetKey(value);
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Fields not given here keep their defaults: AauId 1, CategoryId 1, empty description,
        /// friendly name and category, and a fresh ObjectInfo.
        /// </summary>
        public NuggetInfo(NuggetKey key)
        {
            Key = key;
        }


        public NuggetInfo(NuggetKey key, byte aauId)
        {
            Key = key;
            AauId = aauId;
        }


        public NuggetInfo(string name, byte aauId)
        {
            Key = new NuggetKey(name);
            AauId = aauId;
        }

        /// <summary>
        /// For serialization.
        /// </summary>
        public NuggetInfo()
        {
        }

        //should only be used internally (as constructors are not supported by interfaces)
        public NuggetInfo(NuggetInfo a)
        {
            Key = new NuggetKey(a.Key); // avoid cloning
            myObjectType = a.MyObjectType;
            CategoryId = a.CategoryId;
            AauId = a.AauId;
            Description = a.Description;
            // myObjectInfo is the one field passed through Utilities.GetClone; every other field
            // is assigned directly from the source.
            myObjectInfo = Utilities.GetClone(a.myObjectInfo);
            FriendlyName = a.FriendlyName;
            objectRelativeLocation = a.ObjectRelativeLocation;
            Objectcategory = a.Objectcategory;
        }

        /// <summary>
        /// Takes only the four LibraryHeaderBase values; AauId, CategoryId, description, category
        /// and the audit data keep their defaults rather than coming from the header.
        /// </summary>
        public NuggetInfo(LibraryHeaderBase header)
        {
            FriendlyName = header.ObjectName;
            myObjectType = header.MyObjectType;
            objectRelativeLocation = header.ObjectRelativeLocation;
            Key = new NuggetKey(header.ObjectUniqueKey);
        }

        /// <summary>
        /// Cloning goes through the copy constructor, so it copies the same fields.
        /// </summary>
        public object Clone() => new NuggetInfo(this);

        #endregion

        /// <summary>
        /// Orders by FriendlyName using string.CompareTo, which is culture-sensitive; both
        /// arguments must be NuggetInfo instances with a non-null FriendlyName.
        /// </summary>
        public class NuggetInfoFriendlyNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                NuggetInfo a = x as NuggetInfo;
                NuggetInfo b = y as NuggetInfo;

                return a.FriendlyName.CompareTo(b.FriendlyName);
            }
        }

        /// <summary>
        /// Orders by AauId first and CategoryId second, e.g. (AauId 1, Category 9) sorts before
        /// (AauId 2, Category 1).
        /// </summary>
        public class NuggetInfoCategoryComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                NuggetInfo a = x as NuggetInfo;
                NuggetInfo b = y as NuggetInfo;

                int ret = a.AauId.CompareTo(b.AauId);
                if (ret != 0) return ret;

                return a.CategoryId.CompareTo(b.CategoryId);
            }
        }

        #region Equals

        /// <summary>
        /// Typed overload: it handles null and the same instance at once and leaves everything else
        /// to the object overload.
        /// </summary>
        public bool Equals(NuggetInfo obj)
        {
            // If parameter is null, return false.
            if ((object)obj == null)
            {
                return false;
            }

            // Optimization for a common success case.
            if ((object)this == (object)obj)
            {
                return true;
            }

            return Equals((object)obj);
        }

        /// <summary>
        /// Checks fields in turn and stops at the first difference; AauId is not among them, and
        /// Objectcategory is the only field compared ignoring case, so "Sales" and "SALES" match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is NuggetInfo o))
            {
                return false;
            }

            if (!Key.Equals(o.Key))
            {
                return false;
            }

            if (!MyObjectType.Equals(o.MyObjectType))
            {
                return false;
            }

            if (!CategoryId.Equals(o.CategoryId))
            {
                return false;
            }

            if (!Description.Equals(o.Description))
            {
                return false;
            }

            if (!Utilities.CheckEquals(myObjectInfo, o.myObjectInfo))
            {
                return false;
            }

            if (!FriendlyName.Equals(o.FriendlyName))
            {
                return false;
            }

            if (!string.Equals(ObjectRelativeLocation, o.ObjectRelativeLocation))
            {
                return false;
            }

            if (!string.Equals(Objectcategory, o.Objectcategory, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode() => base.GetHashCode();

        #endregion

        #region INuggetFolioCacheFactory Members

        /// <summary>
        /// To support every object being estimated by creating a really simple NuggetFolioCache.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public NuggetFolioCache GetNuggetFolioCache(CategoryKey key, string keyTypeName, OCLocation location)
        {
            // The returned cache holds exactly one key, this nugget's own.
            NuggetFolioCache nf = new NuggetFolioCache(location);

            nf.AddNuggetKey(Key);

            return nf;
        }

        public string GetFriendlyDescription()
        {
            // E.g. FriendlyName "Revenue" gives "Revenue (X)", where X is the object type's
            // ToString text.
            return $"{FriendlyName} ({MyObjectType})";
        }

        #endregion  

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on this object's wrapper element. Children may come in any order, and
        /// an element that appears twice keeps its last value. Fields with no element keep their
        /// current values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // If the reader is on an attribute, this returns it to the owning element, so the
            // empty-element check below applies to the element itself.
            reader.MoveToElement();

            //If it is an Empty element, return immediately
            if (reader.IsEmptyElement)
            {
                // Skip consumes the empty element, leaving the reader past it just as
                // ReadEndElement would for a full one.
                reader.Skip();
                return;
            }

            reader.ReadStartElement(); // read past the "NuggetInfo" element

            //First check the element type.  If it is not an element,
            //then the attribute does not exist and we're done.
            reader.MoveToContent();
            // None means the input ended, which stops the loop instead of spinning at end of
            // stream.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    ReadElement(reader);
                }
                else
                {
                    reader.Skip(); //has whitespace or something
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement(); // read past the "NuggetInfo" element
        }

        /// <summary>
        /// Each branch must consume its whole element, or ReadXml's loop would see the same node
        /// again. ObjectName and FN both set FriendlyName, and ObjectUniqueKey and NK both set Key.
        /// Whichever comes later in the document wins, and WriteXml emits FN and NK after their
        /// aliases.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            switch (reader.LocalName)
            {
                case ObjectRelativeLocationElementName:
                    ObjectRelativeLocation = reader.ReadElementString();
                    break;
                case ObjectTypeElementName:
                    MyObjectType = reader.GetElementValue<ObjectType>();
                    break;
                case ObjectNameElementName:
                    ObjectName = reader.ReadElementString();
                    break;
                case ObjectUniqueKeyElementName:
                    ObjectUniqueKey = reader.ReadElementString();
                    break;
                case DateModifiedElementName:
                    DateModified = ReadDate(reader);
                    break;
                case ModifiedByUsernameElementName:
                    // Writes the name into the existing ModifiedBy UserKey, the same instance the
                    // ModifiedBy property returns.
                    ModifiedByUsername = reader.ReadElementString();
                    break;
                case DateCreatedElementName:
                    DateCreated = ReadDate(reader);
                    break;
                case NuggetKeyElementName:
                    ReadNuggetKey(reader);
                    break;
                case AauIdElementName:
                    AauId = reader.GetElementValue<byte>();
                    break;
                case CategoryIdElementName:
                    CategoryId = reader.GetElementValue<ushort>();
                    break;
                case DescriptionElementName:
                    Description = reader.ReadElementString();
                    break;
                case FriendlyNameElementName:
                    FriendlyName = reader.ReadElementString();
                    break;
                case ObjectCategoryElementName:
                    Objectcategory = reader.ReadElementString();
                    break;
                default:
                    reader.Skip();
                    break;
            }
        }

        /// <summary>
        /// RoundtripKind keeps the DateTimeKind in the text, matching WriteXml, so a UTC value
        /// written with a trailing Z reads back as UTC.
        /// </summary>
        private static DateTime ReadDate(XmlReader reader) =>
            XmlConvert.ToDateTime(reader.ReadElementString(), XmlDateTimeSerializationMode.RoundtripKind);

        private void ReadNuggetKey(XmlReader reader)
        {
            // we need to reset the Key to Empty first or it will combine the 
            // read in key the with existing Name!
            NuggetKey key = new NuggetKey();
            key.ReadXml(reader);
            // The key is assigned only once the whole NK element has been read into the fresh key.
            Key = key;
        }

        /// <summary>
        /// Writes only the child elements; the enclosing element is left to the caller, while
        /// ReadXml consumes that enclosing element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Omitted when null or empty; reading such a document into a new instance leaves
            // ObjectRelativeLocation null.
            if (!string.IsNullOrEmpty(ObjectRelativeLocation))
                writer.WriteElementString(ObjectRelativeLocationElementName, ObjectRelativeLocation);

            writer.WriteEnumStringElement(ObjectTypeElementName, MyObjectType);
            // Carries the same value as the FN element written below.
            writer.WriteElementString(ObjectNameElementName, ObjectName);
            writer.WriteElementString(ObjectUniqueKeyElementName, ObjectUniqueKey);
            writer.WriteElementString(DateModifiedElementName,
                XmlConvert.ToString(DateModified, XmlDateTimeSerializationMode.RoundtripKind));
            writer.WriteElementString(ModifiedByUsernameElementName, ModifiedByUsername);
            writer.WriteElementString(DateCreatedElementName,
                XmlConvert.ToString(DateCreated, XmlDateTimeSerializationMode.RoundtripKind));
            // Written as an NK element with a nested Name child, which ReadElement reads back
            // through ReadNuggetKey.
            Key.WriteXml(writer, NuggetKeyElementName);
            // XmlConvert writes numbers without culture formatting, so 1 is always written as "1".
            writer.WriteElementString(AauIdElementName, XmlConvert.ToString(AauId));
            writer.WriteElementString(CategoryIdElementName, XmlConvert.ToString(CategoryId));
            writer.WriteElementString(DescriptionElementName, Description);
            writer.WriteElementString(FriendlyNameElementName, FriendlyName);
            writer.WriteElementString(ObjectCategoryElementName, Objectcategory);
        }

        #endregion
    }
}
