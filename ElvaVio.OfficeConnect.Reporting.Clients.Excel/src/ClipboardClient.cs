namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Client for accessing the clipboard.
    /// </summary>
    public class ClipboardClient : IClipboardClient<CopyDefinitionInfo>
    {
        /// <summary>
        /// The serializer.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(CopyDefinitionInfo));

        /// <summary>
        /// Application defined identifier for the data stored on the clipboard.
        /// </summary>
        private static readonly string clipboardDataFormatName = $"{ProductInfo.ProductNameShort} CopyDefinitionInput";

        /// <summary>
        /// Gets a value indicating whether the clipboard is empty.
        /// </summary>
        public bool IsEmpty => !Clipboard.ContainsData(clipboardDataFormatName);

        /// <summary>
        /// Clear any contents stored in the clipboard.
        /// </summary>
        public void Clear()
        {
            // This empties the entire system clipboard, not only the data stored by this client.
            Clipboard.Clear();
        }

        /// <summary>
        /// Read the serialized data from the clipboard.
        /// </summary>
        /// <returns>the data from the clipboard.</returns>
        public CopyDefinitionInfo ReadData()
        {
            // Returns null when no data of this format is present, so callers must check for null.
            if (this.IsEmpty)
            {
                return null;
            }

            // The stream read back holds the XML bytes written by SetData. A clipboard that hands
            // back the stream itself (as Mono's does) gives it at its end, so it is read from its
            // start and left open for the next paste.
            var memoryStream =
                (System.IO.Stream)Clipboard.GetData(clipboardDataFormatName);
            memoryStream.Position = 0;
            return (CopyDefinitionInfo)serializer.Deserialize(memoryStream);
        }

        /// <summary>
        /// Write the serialized data to the clipboard.
        /// </summary>
        /// <param name="data">data to write to the clipboard.</param>
        public void SetData(CopyDefinitionInfo data)
        {
            // Null data is rejected, so the clipboard is never cleared by mistake through this
            // method.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // After serializing, the stream's position is at the end. The whole buffer is still
            // placed on the clipboard. The stream is not closed: a clipboard may keep the stream
            // itself rather than a copy of its bytes.
            System.IO.MemoryStream memoryStream =
                new System.IO.MemoryStream();
            serializer.Serialize(memoryStream, data);
            Clipboard.SetData(clipboardDataFormatName, memoryStream);
        }
    }
}
