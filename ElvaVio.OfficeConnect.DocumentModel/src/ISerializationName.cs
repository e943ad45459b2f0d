/*
 * Declares a single read-only Name string for implementers to expose.
 */
namespace ElvaVio.OfficeConnect.DocumentModel
{
    public interface ISerializationName
    {
        string Name { get; }
    }
}
