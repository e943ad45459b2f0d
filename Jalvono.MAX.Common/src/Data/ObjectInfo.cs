/*
 * Records who created and last modified an object, and when, with short XML element names for each
 * field. A new instance takes the process's user name for both users and the current UTC time for
 * both dates, and deserialization then overwrites whatever the XML supplies. Cloning copies both
 * user keys through Utilities.GetClone and copies the dates as values. Equals compares all four
 * fields.
 */
using System;
using System.Xml.Serialization;

#nullable disable

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    [XmlRoot("OI")]
    public class ObjectInfo : ICloneable
    {
        #region Properties

        [XmlElement("CB")]
        public UserKey CreatedBy
        {
            get => createdBy;
            set => createdBy = value;
        }

        [XmlElement("MB")]
        public UserKey ModifiedBy
        {
            get => modifiedBy;
            set => modifiedBy = value;
        }

        // This is the date the Nugget was originally created.
        [XmlElement("DC")]
        public DateTime DateCreated
        {
            get => dateCreated;
            set => dateCreated = value;
        }

        // This is the date the Nugget was last saved.
        [XmlElement("DM")]
        public DateTime DateModified
        {
            get => dateModified;
            set => dateModified = value;
        }
        #endregion

        #region AccessData

        /// <summary>
        /// new UserKey() fills in the process's environment user name.
        /// </summary>
        private UserKey createdBy = new UserKey();
        private UserKey modifiedBy = new UserKey();
        /// <summary>
        /// Each instance is stamped when it is built, including one built just so it can be
        /// deserialized.
        /// </summary>
        private DateTime dateCreated = DateTime.Now.ToUniversalTime();
        private DateTime dateModified = DateTime.Now.ToUniversalTime();

        #endregion

        #region Constructors

        /// <summary>
        /// For serialization.
        /// </summary>
        public ObjectInfo()
        {
        }

        //should only be used internally (as constructors are not supported by interfaces)
        public ObjectInfo(ObjectInfo copy)
        {
            createdBy = Utilities.GetClone(copy.createdBy);
            modifiedBy = Utilities.GetClone(copy.modifiedBy);
            dateCreated = copy.dateCreated;
            dateModified = copy.dateModified;
        }

        public override bool Equals(object obj)
        {
            // The argument must be a non-null ObjectInfo; the cast is unchecked.
            ObjectInfo o = (ObjectInfo)obj;

            if (!Utilities.CheckEquals(createdBy, o.createdBy))
            {
                return false;
            }

            if (!Utilities.CheckEquals(modifiedBy, o.modifiedBy))
            {
                return false;
            }

            // DateTime.Equals compares ticks only, so a UTC and a Local value with the same ticks
            // count as equal.
            if (!dateCreated.Equals(o.dateCreated))
            {
                return false;
            }

            if (!dateModified.Equals(o.dateModified))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode() => base.GetHashCode();

        public object Clone()
        {
            return new ObjectInfo(this);
        }

        #endregion
    }
}
