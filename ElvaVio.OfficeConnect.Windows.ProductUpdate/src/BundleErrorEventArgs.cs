using System;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Contains data for a bundle error event.
    /// </summary>
    [Serializable]
    public class BundleErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the error code returned from the detect, plan, or apply phase. Look for
        /// this value in the bundle log file for more context.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Gets or sets the error message as formatted for the client.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="MessageBoxStyles"/> instance indicating the recommended UI behavior.
        /// </summary>
        public int UiHint { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="BundleResult"/> instance that controls how the engine handles
        /// the failure.
        /// </summary>
        public BundleResult Result { get; set; }
    }
}
