/*
 * Carries the options of an instance export as attributes of an "include" element, read from and
 * written directly to the XML reader and writer. The constructors set progressively more options;
 * the parameterless one leaves every flag false and UserPermissions null.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public sealed class InstanceInclude : IXmlSerializable
    {
        /// <summary>
        /// IncludeInstances travels under this attribute name rather than its own.
        /// </summary>
        private const string IncludeInstancesAttributeName = "accessibleInstances";
        private const string HierarchyAttributeName = "hierarchy";
        private const string UserPermissionsAttributeName = "userPermissions";
        private const string PasswordExpiredAttributeName = "passwordExpired";
        private const string UserLockedAttributeName = "userLocked";

        public bool IncludeInstances { get; private set; }

        public bool Hierarchy { get; private set; }

        public string? UserPermissions { get; private set; }

        public bool PasswordExpired { get; private set; }

        public bool UserLocked { get; private set; }

        public InstanceInclude() { }

        public InstanceInclude(bool includeInstances)
        {
            this.IncludeInstances = includeInstances;
        }

        public InstanceInclude(bool includeInstances, bool hierarchy, string? userPermissions,
            bool passwordExpired, bool userLocked)
            : this(includeInstances)
        {
            this.Hierarchy = hierarchy;
            this.UserPermissions = userPermissions;
            this.PasswordExpired = passwordExpired;
            this.UserLocked = userLocked;
        }

        public void ReadXml(XmlReader reader)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            // Attributes are read from the element the reader sits on, and a missing boolean
            // attribute falls back to false.
            IncludeInstances = reader.GetAttributeValue(IncludeInstancesAttributeName, false);
            Hierarchy = reader.GetAttributeValue(HierarchyAttributeName, false);
            // Stays null when the attribute is absent.
            UserPermissions = reader.GetAttribute(UserPermissionsAttributeName);
            PasswordExpired = reader.GetAttributeValue(PasswordExpiredAttributeName, false);
            UserLocked = reader.GetAttributeValue(UserLockedAttributeName, false);

            // Skip moves past the whole element and any content, so the surrounding deserializer
            // continues at the next sibling instead of staying on this element.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));

            // All five attributes are written on every call, booleans in XmlConvert form ("true"
            // or "false"), whatever their values.
            writer.WriteAttributeString(IncludeInstancesAttributeName, XmlConvert.ToString(IncludeInstances));
            writer.WriteAttributeString(HierarchyAttributeName, XmlConvert.ToString(Hierarchy));
            writer.WriteAttributeString(UserPermissionsAttributeName, UserPermissions);
            writer.WriteAttributeString(PasswordExpiredAttributeName, XmlConvert.ToString(PasswordExpired));
            writer.WriteAttributeString(UserLockedAttributeName, XmlConvert.ToString(UserLocked));
        }

        public XmlSchema? GetSchema() => null;
    }
}
