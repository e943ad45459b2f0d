/*
 * Persists one serializable object per worksheet in the workbook's custom XML parts, wrapped in a
 * CompressedXmlContainer, and keeps the part's id through ISheetContentId. StoreContent serializes
 * to a temporary file, then either replaces the XML of the part whose id is recorded or adds a new
 * part and records its id. GetContent deserializes that part, and RemoveContent deletes it and
 * clears the stored id. When the id holder is read-only, new part ids are not recorded and removal
 * leaves the id in place.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
   using System;
   using System.IO;
   using System.Xml;
   using System.Xml.Linq;
   using System.Xml.Serialization;

   using Interop = Microsoft.Office.Interop.Excel;
   using Office = Microsoft.Office.Core;

   using ElvaVio.Common;
   using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

   internal class WorksheetXmlDataStoreClient<T> : IXmlDataStoreClient<T>
      where T : class, IXmlSerializable, new()
   {
      private readonly Office.CustomXMLParts customXMLParts;
      private readonly ISheetContentId sheetContentId;

      /// <summary>
      /// Built once per instance for the container type and shared by storing and reading.
      /// </summary>
      private readonly XmlSerializer compressedXmlContainerSerializer =
         new XmlSerializer(typeof(CompressedXmlContainer<T>));

      public WorksheetXmlDataStoreClient(Office.CustomXMLParts customXMLParts, ISheetContentId sheetContentId)
      {
         this.customXMLParts = customXMLParts ?? throw new ArgumentNullException(nameof(customXMLParts));
         this.sheetContentId = sheetContentId ?? throw new ArgumentNullException(nameof(sheetContentId));
      }

      public void StoreContent(T content)
      {
         if (content == null)
         {
            throw new ArgumentNullException(nameof(content));
         }

         var customXmlContainer = new CompressedXmlContainer<T>(content);
         // Serialization goes through a file on disk, which both branches below then load from.
         string tempFileName = Path.GetTempFileName();
         XDocument xDocument;
         using(var writer = XmlWriter.Create(tempFileName, new XmlWriterSettings{ Indent = true }))
         {
            compressedXmlContainerSerializer.Serialize(writer, customXmlContainer);
         }

         // A recorded id that matches no part falls through to creating a new part.
         Office.CustomXMLPart xmlPart = customXMLParts.GetCustomXmlPart(sheetContentId.Get());
         if (xmlPart != null)
         {
            using (StreamReader streamReader = File.OpenText(tempFileName))
            {
               xDocument = XDocument.Load(streamReader);
            }
            xmlPart.ReplaceXml(xDocument);
            Logger.WriteVerbose("Custom xml part updated for sheet with part id " + xmlPart.Id);
         }
         else
         {
            // Added empty, then filled from the file; its generated Id is parsed into the Guid
            // that later lookups use.
            xmlPart = this.customXMLParts.Add(string.Empty, System.Type.Missing);
            xmlPart.Load(tempFileName);

            if (!sheetContentId.IsReadOnly)
            {
               sheetContentId.Set(Guid.Parse(xmlPart.Id));
            }
            Logger.WriteVerbose("Custom xml part added for sheet with part id " + xmlPart.Id);
         }

         // Reached after either branch, once the part holds the content.
         File.Delete(tempFileName);
      }

      public T GetContent()
      {
         var id = sheetContentId.Get();
         Logger.WriteVerbose("Getting content for worksheet custom xml part id " + id);

         Office.CustomXMLPart xmlPart = customXMLParts.GetCustomXmlPart(id);

         if (xmlPart != null)
         {
            using (var reader = new StringReader(xmlPart.XML))
            {
               if (compressedXmlContainerSerializer.Deserialize(reader) is CompressedXmlContainer<T>
                   customXmlContainer)
               {
                  Logger.WriteVerbose("Found content for worksheet custom xml part id " + id);
                  return customXmlContainer.Content;
               }
            }
         }

         // Null both when no part matches the id and when the deserialized object is not a
         // CompressedXmlContainer<T>.
         return null;
      }

      public void RemoveContent()
      {
           var id = sheetContentId.Get();
           if (RemoveCustomXmlPart(id))
           {
               if (!sheetContentId.IsReadOnly)
               {
                   sheetContentId.Remove();
                   Logger.WriteVerbose("Custom xml part id removed from sheet properties. Part id " + id);
               }
           }
      }

      private bool RemoveCustomXmlPart(Guid customXmlPartId)
      {
         // An empty id is treated as no content: nothing is deleted and RemoveContent leaves the
         // id holder untouched.
         if (customXmlPartId.Equals(Guid.Empty))
         {
            return false;
         }

         Office.CustomXMLPart xmlPart = customXMLParts.GetCustomXmlPart(customXmlPartId);

         if (xmlPart != null)
         {
            xmlPart.Delete();
         }

         Logger.WriteVerbose("Custom xml part removed for sheet. Part id " + customXmlPartId);

         // Returns true even when no part matched, so RemoveContent still clears a stale id.
         return true;
      }
   }
}
