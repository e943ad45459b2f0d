/*
 * Typed clipboard access; T must be a class with a parameterless constructor.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IClipboardClient<T> where T: class, new()
    {
        bool IsEmpty { get; }

        void SetData(T data);

        T ReadData();

        void Clear();
    }
}
