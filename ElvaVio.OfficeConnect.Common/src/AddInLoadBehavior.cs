namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Specifies how an Office Add-in is loaded.
    /// </summary>
    public enum AddInLoadBehavior
    {
        /// <summary>
        /// Specifies the add-in is unloaded.
        /// </summary>
        Unloaded = 0,

        /// <summary>
        /// Specifies the add-in is loaded manually, unloaded after the first load.
        /// </summary>
        ManualLoadUnloadedAfterFirstLoad = 1,

        /// <summary>
        /// Specifies the add-in is loaded manually, automatically on startup after the first load.
        /// </summary>
        ManualLoadAutomaticStartupAfterFirstLoad = 2,

        /// <summary>
        /// Specifies the add-in is loaded automatically at startup.
        /// </summary>
        AutomaticLoadAtStartup = 3,

        /// <summary>
        /// Specifies the add-in is loaded manually, on demand after the first load.
        /// </summary>
        ManualLoadLoadOnDemandAfterFirstLoad = 8,

        /// <summary>
        /// Specifies the add-in is loaded on demand.
        /// </summary>
        LoadOnDemand = 9,

        /// <summary>
        /// Specifies the add-in is loaded automatically, on demand after the first load.
        /// </summary>
        AutomaticLoadLoadOnDemandAfterFirstLoad = 16
    };
}
