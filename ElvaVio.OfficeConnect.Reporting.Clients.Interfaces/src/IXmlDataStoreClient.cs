/*
 * Gets, stores and removes one content object of an XML-serializable type that has a parameterless
 * constructor.
 */
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
	public interface IXmlDataStoreClient<T> where T : IXmlSerializable, new()
    {
		T GetContent();

        void StoreContent(T content);

        void RemoveContent();
    }
}
