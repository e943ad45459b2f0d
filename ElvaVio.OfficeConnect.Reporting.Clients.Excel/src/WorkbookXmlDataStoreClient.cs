using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Office.Core;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Contains logic for getting and storing known data structures as XML in custom xml parts in workbooks.
    /// </summary>
    /// <typeparam name="T">
    ///  The type of data to get and set, should be a class AND implement IXmlSerializable with a default constructor.
    /// </typeparam>
    internal class WorkbookXmlDataStoreClient<T> : IXmlDataStoreClient<T>
        where T : class, IXmlSerializable, new()
    {
        private const string CustomXmlPartIdPropertyName = @"AdaptiveCustomXmlPartId";

        private readonly CustomXMLParts customXMLParts;
        private readonly Excel.Workbook workbook;
        private readonly ICustomPropertiesClient workbookPropertiesClient;
        private readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
        private readonly string uniqueXPath;

        /// <summary>
        /// Initializes a new instance of the WorkbookXmlDataStoreClient class.
        /// </summary>
        /// <param name="workbook">the Excel workbook to get the custom xml parts from.</param>
        public WorkbookXmlDataStoreClient(Excel.Workbook workbook, CustomXMLParts customXMLParts)
        {
            this.customXMLParts = customXMLParts ?? throw new ArgumentNullException("customXMLParts");
            this.workbook = workbook ?? throw new ArgumentNullException("workbook");

            workbookPropertiesClient = new WorkbookPropertiesClient(this.workbook.CustomDocumentProperties);
        }

        /// <summary>
        /// Initializes a new instance of the WorkbookXmlDataStoreClient class.
        /// </summary>
        /// <param name="workbook">the Excel workbook to get the custom xml parts from.</param>
        /// <param name="uniqueXPath">the XPath to use for locating unique content in custom xml parts.</param>
        public WorkbookXmlDataStoreClient(Excel.Workbook workbook, CustomXMLParts customXMLParts, string uniqueXPath)
            : this(workbook, customXMLParts)
        {
            if (string.IsNullOrEmpty(uniqueXPath))
            {
                throw new ArgumentException(@"Value can't be null or empty", "uniqueXPath");
            }

            this.uniqueXPath = uniqueXPath;
        }

        /// <summary>
        /// Stores the content in a custom xml part in the workbook with the stored custom xml part id (if it exists).
        /// Adds custom xml part and stores the new id in the workbook if it didn't exist.
        /// </summary>
        /// <param name="content">the content (T) to store.</param>
        public void StoreContent(T content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            // Debug copies are written only when debug features are on and the configured folder
            // exists; a random file name keeps earlier copies from being overwritten.
            var debugOutputPath = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DebugDefinitionOutputPath);
            if (ApplicationRegistry.GetBooleanValue(ApplicationRegistry.Entry.EnableDebugFeatures)
                && !string.IsNullOrEmpty(debugOutputPath)
                && Directory.Exists(debugOutputPath))
            {
                // Store definition xml for debugging purposes
                GeneralUtility.SerializeData(Path.ChangeExtension(Path.Combine(debugOutputPath, Path.GetRandomFileName()), ".xml"), content);
            }

            XDocument newXmlToStore = new XDocument();
            using (XmlWriter xmlWriter = newXmlToStore.CreateWriter())
            {
                this.xmlSerializer.Serialize(xmlWriter, content);
            }

            // When no id is stored, GetValue yields the default Guid, which is expected to match
            // no part, so a new part is added.
            var customXmlPart = this.customXMLParts.GetCustomXmlPart(this.workbookPropertiesClient.GetValue<Guid>(CustomXmlPartIdPropertyName));

            // Check if the custom xml part already exists, if so update it with the new content.
            if (customXmlPart != null)
            {
                // Replaces the existing part's content in place, so the stored id stays valid and
                // the property needs no update.
                customXmlPart.ReplaceXml(newXmlToStore);
                Logger.WriteVerbose("Custom xml part with id " + customXmlPart.Id + " was updated in workbook " + this.workbook.FullName);
            }
            else
            {
                // Create the custom xml part to store our xml in.
                customXmlPart = this.customXMLParts.Add(newXmlToStore.ToString());

                // The new part's id is remembered in a document property so later reads can skip
                // the XPath search.
                this.workbookPropertiesClient.SetValue(CustomXmlPartIdPropertyName, Guid.Parse(customXmlPart.Id));

                Logger.WriteVerbose("Custom xml part with id " + customXmlPart.Id + " added in workbook " + this.workbook.FullName);
            }
        }

        /// <summary>
        /// Gets the content from the custom xml parts in the workbook. 
        /// First uses the id stored in the workbook properties, then uses the configured XPath to find it.
        /// This is done for "backwards compatibility", when previous features didn't store this id.
        /// </summary>
        /// <returns>the content (T) for the workbook; null if no content was found.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031: DoNotCatchGeneralExceptionTypes", Justification = @"Xml exceptions should be swallowed.")]
        public T GetContent()
        {
            var storedCustomXmlPartId = this.workbookPropertiesClient.GetValue<Guid>(CustomXmlPartIdPropertyName);
            string workbookFullName = this.workbook.FullName;

            // If we have the custom xml part id try to use that to get content for the workbook.
            Logger.WriteVerbose("Getting content for workbook custom xml part id {0} in workbook {1}", storedCustomXmlPartId, workbookFullName);

            string content = null;
            CustomXMLPart customXmlPartResult = null;
            // An empty Guid means no id was ever stored or it was removed, so the direct lookup is
            // skipped.
            if (!storedCustomXmlPartId.Equals(Guid.Empty))
            {
                customXmlPartResult = this.customXMLParts.GetCustomXmlPart(storedCustomXmlPartId);
                if (customXmlPartResult != null)
                {
                    content = customXmlPartResult.XML;
                    Logger.WriteVerbose("Found content for workbook in custom xml part id {0} in workbook {1}", storedCustomXmlPartId, workbookFullName);
                }
                else
                {
                    Logger.WriteWarning("Can't find content for workbook in custom xml part id {0} in workbook {1}", storedCustomXmlPartId, workbookFullName);
                }
            }

            // If we didn't find the custom xml part try to use the configured XPath (as a "backup") to find the definition in the workbook.
            // This is done to make v0.7.0 work with old definitions (which didn't have the id in the workbook properties) and to "support" customers messing with the workbook and its custom document properties.
            if (content == null && !string.IsNullOrEmpty(this.uniqueXPath))
            {
                Logger.WriteVerbose("Custom xml part id {0} wasn't found in workbook {1}", storedCustomXmlPartId, workbookFullName);

                // Takes the first part with any node matching the XPath; if several parts match,
                // later ones are ignored.
                customXmlPartResult = (from p in this.customXMLParts.OfType<CustomXMLPart>()
                                       where p.SelectNodes(this.uniqueXPath).Count > 0
                                       select p).FirstOrDefault();

                if (customXmlPartResult != null)
                {
                    content = customXmlPartResult.XML;
                    Logger.WriteVerbose("Found content for workbook by searching for the \"document\" root element in workbook {0}", workbookFullName);
                }
                else
                {
                    Logger.WriteWarning("Can't find content for workbook by searching for the \"document\" root element in workbook {0}", workbookFullName);
                }
            }

            if (!string.IsNullOrEmpty(content))
            {
                using (TextReader textReader = new StringReader(content))
                {
                    using (XmlReader xmlReader = XmlReader.Create(textReader))
                    {
                        // If the XML is not of type T, the cast yields null and the method returns
                        // null; deserialization errors are not caught here and reach the caller.
                        var definition = xmlSerializer.Deserialize(xmlReader) as T;
                        if (definition != null)
                        {
                            Logger.WriteVerbose("Content found for workbook {0}", workbookFullName);

                            // Check if custom xml part id is up to date, if not update it
                            Guid customXmlPartId = Guid.Parse(customXmlPartResult.Id);
                            // Writes the found id back when it differs, so a workbook found
                            // through the XPath search is read directly by id next time.
                            if (!storedCustomXmlPartId.Equals(customXmlPartId))
                            {
                                Logger.WriteInformation("Setting custom property '{0}' to '{1}' on workbook {2}", CustomXmlPartIdPropertyName, customXmlPartId, workbookFullName);
                                this.workbookPropertiesClient.SetValue(CustomXmlPartIdPropertyName, customXmlPartId);
                            }

                            return definition;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the custom xml part stored in the workbook.
        /// </summary>
        public void RemoveContent()
        {
            var customXmlPartId = this.workbookPropertiesClient.GetValue<Guid>(CustomXmlPartIdPropertyName);
            // The property is removed only when a non-empty id was stored; with no id, nothing is
            // changed.
            if (RemoveCustomXmlPart(customXmlPartId))
            {
                //Remove stored id
                this.workbookPropertiesClient.RemoveProperty(CustomXmlPartIdPropertyName);

                Logger.WriteVerbose("Custom xml part id " + customXmlPartId + " removed from workbook properties. " + this.workbook.FullName);
            }
        }

        private bool RemoveCustomXmlPart(Guid customXmlPartId)
        {
            if (customXmlPartId.Equals(Guid.Empty))
                return false;

            //Remove definition xml
            var dataStoreCustomXmlPart = this.customXMLParts.GetCustomXmlPart(customXmlPartId);

            //Delete definition
            dataStoreCustomXmlPart?.Delete();

            Logger.WriteVerbose("Custom xml part " + customXmlPartId + " removed from workbook " + this.workbook.FullName);

            return true;
        }
    }
}
