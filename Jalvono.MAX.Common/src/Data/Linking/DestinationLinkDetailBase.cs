/*
 * Base for one destination end of a link, tied to its source through MySourceLinkId. Every
 * instance gets a new MyId from the field initializer. Equals compares MyId, so two separately
 * created objects with the same data are not equal. Clone uses MemberwiseClone, which keeps the
 * same MyId, so a clone equals its source. XmlInclude lets XmlSerializer read and write the Word
 * subclass through this base type.
 */
using System;
namespace Jalvono.MAX.Common.Data.Linking
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(DestinationWordLinkDetail))]
    public abstract class DestinationLinkDetailBase : System.ICloneable
    {
        public Guid MyId = Guid.NewGuid();

        public Guid MySourceLinkId = Guid.Empty;
        public bool UseDestinationFormating;
        public DateTime DateLastUpdate;
        public string MyStatus = string.Empty;

        public abstract bool Found(string name);

        public override bool Equals(object obj)
        {
            var a = obj as DestinationLinkDetailBase;
            if (a == null)
                return false;

            if (!MyId.Equals(a.MyId))
                return false;

            if (!MySourceLinkId.Equals(a.MySourceLinkId))
                return false;

            if (UseDestinationFormating != a.UseDestinationFormating)
                return false;

            if (!DateLastUpdate.Equals(a.DateLastUpdate))
                return false;

            if (MyStatus != a.MyStatus)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Based on MyId, which Equals also compares, so equal copies share a hash code.
            return MyId.GetHashCode();
        }

        /// <summary>
        /// Shallow copy: reference fields are shared, and a subclass's own fields come along too.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
