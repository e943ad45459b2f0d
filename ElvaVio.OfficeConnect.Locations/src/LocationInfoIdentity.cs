using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Identifies a kind of location (and of location info). The location manager in use turns
    /// the XML written by <see cref="Identity.ToXml"/> back into an identity.
    /// </summary>
    public abstract class LocationInfoIdentity : Identity
    {
        /// <summary>
        /// Reads an identity from the element written by <see cref="Identity.ToXml"/>, through
        /// <see cref="LocationManager.Instance"/>.
        /// </summary>
        public static LocationInfoIdentity FromXml(XElement locationInfoIdentityElement)
        {
            return LocationManager.Instance.CreateIdentity(locationInfoIdentityElement);
        }
    }
}
