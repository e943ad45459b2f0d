namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Interface for acquiring and caching instance data
    /// </summary>
    public interface IInstanceDataService : IInstanceDataProvider, IInstanceDataCache
    { 
        /// <summary>
        /// Invoked when the controller is no longer needed
        /// </summary>
        /// <param name="clearSharedCredentials"></param>
        void CleanUp(bool clearSharedCredentials);

    }
}
