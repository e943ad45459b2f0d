/*
 * Contract for sheet-level definitions: XML-serializable, deep-cloneable, and named by an element
 * name.
 */
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    public interface ISheetDefinition : IXmlSerializable, IDeepCloneable<ISheetDefinition>
    {
        string ElementName { get; }
    }
}
