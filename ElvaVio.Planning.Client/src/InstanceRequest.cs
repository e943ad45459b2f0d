/*
 * Builds the "exportInstances" call, whose optional include element comes from an InstanceInclude.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
    [XmlRoot("call")]
    public class InstanceRequest : Request<InstanceResponse>
    {
        protected override string InternalMethodName => "exportInstances";

        [XmlElement("include")]
        public InstanceInclude? Include { get; set; }

        /// <summary>
        /// XmlSerializer consults this method, so the include element is left out entirely while
        /// Include is null, as after the parameterless constructor.
        /// </summary>
        public bool ShouldSerializeInclude() => Include != null;

        public InstanceRequest()
        { }

        public InstanceRequest(bool includeAllInstances)
        {
            // Only the accessible-instances flag is set; the other options keep their defaults.
            this.Include = new InstanceInclude(includeAllInstances);
        }

        public InstanceRequest(bool includeAllInstances, bool displayHierarchy, string? userPermissions,
            bool getPasswordExpired, bool getUserLocked)
        {
            this.Include = new InstanceInclude(includeAllInstances, displayHierarchy, userPermissions, getPasswordExpired, getUserLocked);
        }
    }
}
