/*
 * Maps an "instance" XML element, with any nested "instance" children, onto a read-only tree of
 * Instance objects and writes the same shape back. ReadXml loads the whole current element into an
 * XElement and passes it to FromXElement. FromXElement fills the properties from attributes and
 * recurses into each child element, so one call builds the full tree. WriteXml mirrors this: it
 * puts this instance's attributes on the element the caller has already opened, then wraps each
 * child in its own "instance" element and recurses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using ElvaVio.Common;

namespace ElvaVio.Planning.Client
{
    public class Instance : IXmlSerializable
    {
        #region Constants

        private const string SessionTimeoutAttributeName = "sessionTimeout";
        private const string SystemCurrencyAttributeName = "systemCurrency";
        private const string ProductsAttributeName = "products";
        private const string OptionsAttributeName = "options";
        private const string UserPermissionsAttributeName = "userPermissions";
        private const string PasswordExpiredAttributeName = "passwordExpired";
        private const string UserLockedAttributeName = "userLocked";
        private const string IsDefaultAttributeName = "isDefault";
        private const string InstanceElementName = "instance";

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Backing store for Instances, filled only by FromXElement; no public member adds to it.
        /// </summary>
        private readonly List<Instance> instances = new();

        #endregion Member Variables

        #region Properties

        public string? Code { get; private set; }

        public string? Name { get; private set; }

        public int SessionTimeout { get; private set; }

        public string? SystemCurrencyISOCode { get; private set; }

        public string? Products { get; private set; }

        public string? Options { get; private set; }

        /// <summary>
        /// Holds one flag per comma-separated entry of the userPermissions attribute, in attribute
        /// order, and is null when the attribute is absent.
        /// </summary>
        public IEnumerable<bool>? UserPermissions { get; private set; }

        public bool PasswordExpired { get; private set; }

        public bool UserLocked { get; private set; }

        public bool IsDefault { get; private set; }

        public IEnumerable<Instance> Instances => instances;

        #endregion Properties

        #region IXmlSerialiable Members

        public void ReadXml(XmlReader reader)
        {
            _ = reader ?? throw new ArgumentNullException(nameof(reader));

            // XNode.ReadFrom consumes the current element with all its descendants and leaves the
            // reader after it, so the serializer can continue with the next sibling.
            var rootElement = XNode.ReadFrom(reader) as XElement;
            FromXElement(rootElement);
        }

        private void FromXElement(XElement? element)
        {
            this.Code = element.GetAttributeValue("code");
            this.Name = element.GetAttributeValue("name");
            this.SessionTimeout = element.GetAttributeValue<int>(SessionTimeoutAttributeName);
            this.SystemCurrencyISOCode = element.Attribute(SystemCurrencyAttributeName)?.Value;
            this.Products = element.Attribute(ProductsAttributeName)?.Value;
            this.Options = element.Attribute(OptionsAttributeName)?.Value;
            // A piece becomes true only when it parses as a boolean true; anything else, including
            // an empty piece, becomes false. For example "true,False,yes" yields true, false,
            // false.
            this.UserPermissions = element.Attribute(UserPermissionsAttributeName)?.Value.Split(',')
                .Select(s => bool.TryParse(s, out var value)
                             && value).ToArray();
            this.PasswordExpired = element.GetAttributeValue(PasswordExpiredAttributeName, false);
            this.UserLocked = element.GetAttributeValue(UserLockedAttributeName, false);
            this.IsDefault = element.GetAttributeValue(IsDefaultAttributeName, false);

            // Only direct children named "instance" are read here; deeper levels are reached
            // through their parents, one recursion per level.
            foreach (var instanceElement in element.Elements(InstanceElementName))
            {
                var instance = new Instance();
                instance.FromXElement(instanceElement);
                this.instances.Add(instance);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));

            // Optional attributes are passed as null when their string is empty, when
            // UserPermissions has no entries, or, for isDefault, when the flag is false. Booleans
            // go through XmlConvert as "true" or "false", and permissions are joined with commas,
            // the inverse of the split in FromXElement.
            writer.Write(new XAttribute("code", Code),
                new XAttribute("name", Name),
                new XAttribute(SessionTimeoutAttributeName, XmlConvert.ToString(SessionTimeout)),
                !string.IsNullOrEmpty(SystemCurrencyISOCode) ? new XAttribute(SystemCurrencyAttributeName, SystemCurrencyISOCode) : null,
                !string.IsNullOrEmpty(Products) ? new XAttribute(ProductsAttributeName, Products) : null,
                !string.IsNullOrEmpty(Options) ? new XAttribute(OptionsAttributeName, Options) : null,
                !UserPermissions.IsNullOrEmpty() ? new XAttribute(UserPermissionsAttributeName, string.Join(",", UserPermissions.Select(r => XmlConvert.ToString(r)))) : null,
                new XAttribute(PasswordExpiredAttributeName, XmlConvert.ToString(PasswordExpired)),
                new XAttribute(UserLockedAttributeName, XmlConvert.ToString(UserLocked)),
                IsDefault ? new XAttribute(IsDefaultAttributeName, XmlConvert.ToString(IsDefault)) : null);

            // Children come after all attributes because an XmlWriter accepts attributes only
            // before element content.
            foreach (var instance in Instances)
            {
                writer.WriteStartElement(InstanceElementName);
                instance.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        public XmlSchema? GetSchema()
        {
            return null;
        }

        #endregion IXmlSerialiable Members
    }
}
