using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// A settings provider that keeps user settings in one XML file of its own,
    /// SettingsFileName in SettingsDirectory, so that several add-ins can share it.
    /// </summary>
    /// <remarks>
    /// The file holds one &lt;setting name="..."&gt; element per setting with its serialized
    /// value. Saving changes only the settings that were changed and keeps the others, including
    /// those written by other programs.
    /// </remarks>
    public abstract class CustomSettingsProvider : SettingsProvider
    {
        private const string RootElementName = "settings";
        private const string SettingElementName = "setting";
        private const string NameAttributeName = "name";

        private static readonly object syncRoot = new object();

        protected abstract string SettingsDirectory { get; }

        protected abstract string SettingsFileName { get; }

        protected string SettingsFilePath => Path.Combine(SettingsDirectory, SettingsFileName);

        /// <summary>
        /// The settings classes initialize their providers without a name.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            Dictionary<string, string> stored;
            lock (syncRoot)
            {
                stored = ReadSettings();
            }

            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                // A setting that isn't in the file takes the property's default value.
                if (stored.TryGetValue(property.Name, out string serialized))
                {
                    value.SerializedValue = property.SerializeAs == SettingsSerializeAs.Binary
                        ? (object)Convert.FromBase64String(serialized)
                        : serialized;
                }

                value.IsDirty = false;
                values.Add(value);
            }

            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            lock (syncRoot)
            {
                var stored = ReadSettings();
                bool changed = false;
                foreach (SettingsPropertyValue value in collection)
                {
                    if (!value.IsDirty)
                        continue;

                    object serialized = value.SerializedValue;
                    if (serialized == null)
                    {
                        stored.Remove(value.Name);
                    }
                    else
                    {
                        stored[value.Name] = serialized is byte[] bytes ? Convert.ToBase64String(bytes) : serialized.ToString();
                    }

                    value.IsDirty = false;
                    changed = true;
                }

                if (changed)
                {
                    WriteSettings(stored);
                }
            }
        }

        private Dictionary<string, string> ReadSettings()
        {
            var settings = new Dictionary<string, string>(StringComparer.Ordinal);
            string path = SettingsFilePath;
            if (!File.Exists(path))
                return settings;

            try
            {
                XDocument document = XDocument.Load(path);
                foreach (XElement element in document.Root?.Elements(SettingElementName) ?? Enumerable.Empty<XElement>())
                {
                    string name = (string)element.Attribute(NameAttributeName);
                    if (!string.IsNullOrEmpty(name))
                    {
                        settings[name] = element.Value;
                    }
                }
            }
            catch (XmlException ex)
            {
                // A damaged file is read as empty; the next save writes it anew.
                Logger.LogException(ex, "Error loading " + path);
            }

            return settings;
        }

        private void WriteSettings(Dictionary<string, string> settings)
        {
            Directory.CreateDirectory(SettingsDirectory);
            var document = new XDocument(
                new XElement(RootElementName,
                    settings.OrderBy(s => s.Key, StringComparer.Ordinal).Select(s =>
                        new XElement(SettingElementName, new XAttribute(NameAttributeName, s.Key), s.Value))));
            document.Save(SettingsFilePath);
        }
    }
}
