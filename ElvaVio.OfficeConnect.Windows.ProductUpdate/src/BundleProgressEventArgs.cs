using System;

namespace ElvaVio.OfficeConnect.Windows.ProductUpdate
{
    /// <summary>
    /// Contains data for a bundle progress event.
    /// </summary>
    [Serializable]
    public class BundleProgressEventArgs : EventArgs
    {
        private int progressPercentage;

        /// <summary>
        /// Gets or sets the progress percentage.
        /// Value is between 0 and 100.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">Value is less than 0 or greater than 100.</exception>
        public int ProgressPercentage
        {
            get
            {
                return this.progressPercentage;
            }

            set
            {
                // Both bounds are inclusive, so 0 and 100 are accepted. A rejected value such as
                // -1 or 101 throws before the assignment and leaves the previous percentage in
                // place.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", "Value must be between 0 and 100.");
                }

                this.progressPercentage = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="BundleResult" /> instance controlling the bundle progress. For instance, cancelling the bootstrapper
        /// application or suspending the update when a reboot is indicated.
        /// </summary>
        public BundleResult Result { get; set; }
    }
}
