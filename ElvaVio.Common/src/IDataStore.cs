namespace ElvaVio.Common
{
    /// <summary>
    /// A place that keeps one block of bytes between sessions.
    /// </summary>
    public interface IDataStore
    {
        void Store(byte[] data);

        /// <summary>
        /// Returns the stored bytes, or null when nothing is stored.
        /// </summary>
        byte[] Restore();

        void Clear();
    }
}
