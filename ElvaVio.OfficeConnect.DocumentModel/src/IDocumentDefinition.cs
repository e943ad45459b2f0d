/*
 * Contract for document-level definitions: XML-serializable, deep-cloneable, exposing element name
 * and version, and notified of sheet additions and removals.
 */
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    public interface IDocumentDefinition : IXmlSerializable, IDeepCloneable<IDocumentDefinition>
    {
        string ElementName { get; }

        int Version { get; }

        void OnSheetAdded(Sheet sheet);
        
        void OnSheetRemoved(Sheet sheet);
    }
}
