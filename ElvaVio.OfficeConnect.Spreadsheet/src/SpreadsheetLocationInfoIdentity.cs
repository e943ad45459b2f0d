/*
 * Identifies a kind of spreadsheet location by its LocationType and stores it in XML as an integer
 * "type" attribute on an "id" element. Two identities are equal when their types match, and the
 * hash is the enum's integer value, so equal identities hash alike. Because Value is defined as
 * Cell, a Value identity equals a Cell identity.
 */
using System;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public class SpreadsheetLocationInfoIdentity : LocationInfoIdentity
    {
        public const string IdAttributeName = "type";

        public LocationType LocationType { get; private set; }

        internal SpreadsheetLocationInfoIdentity(LocationType locationType)
        {
            LocationType = locationType;
        }

        /// <summary>
        /// Takes a numeric string, so "4" becomes Row. Text such as "Row" fails to parse, and
        /// numbers outside the enum, such as 9, are rejected.
        /// </summary>
        public SpreadsheetLocationInfoIdentity(string locationType)
        {
            int locationTypeValue;
            if (!int.TryParse(locationType, out locationTypeValue))
            {
                throw new ArgumentException("Invalid location type value.", "locationType");
            }

            if (!Enum.IsDefined(typeof(LocationType), locationTypeValue))
            {
                throw new ArgumentException("Undefined location type value.", "locationType");
            }

            LocationType = (LocationType)locationTypeValue;
        }

        public override bool Equals(Identity other)
        {
            var otherIdentity = other as SpreadsheetLocationInfoIdentity;
            return otherIdentity != null && otherIdentity.LocationType == LocationType;
        }

        protected override int GetHashCodeInternal()
        {
            return (int)LocationType;
        }

        public static new SpreadsheetLocationInfoIdentity FromXml(XElement locationInfoIdentityElement)
        {
            // No check for a defined enum value is made here, unlike the string constructor.
            var locationType = locationInfoIdentityElement.GetAttributeValue<int>(IdAttributeName);

            return new SpreadsheetLocationInfoIdentity((LocationType)locationType);
        }

        public override XElement ToXml()
        {
            return new XElement("id", new XAttribute(IdAttributeName, (int)LocationType));
        }
    }
}
