using System;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Represents a Mock DataInstance
    /// </summary>
    public class MockDataInstance : DataInstance
    {
        /// <summary>
        /// Initializes a new instance of <see cref="MockDataInstance"/>.
        /// </summary>
        /// <param name="identifier">The Identity associated with this instance of the DataInstance.</param>
        /// <param name="name">The name assigned this instance of the DataInstance.</param>
        /// <param name="dataAdapterId">The Data Adapter Id associated with this data instance.</param>
        public MockDataInstance(DataInstanceIdentity identifier, string name, int dataAdapterId) : base(identifier, name, dataAdapterId)
        {
            // These checks run after the base constructor has been given the arguments.
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MockDataInstance"/>.
        /// </summary>
        /// <param name="identifier">The Identity associated with this instance of the DataInstance.</param>
        /// <param name="name">The name assigned this instance of the DataInstance.</param>
        /// <param name="dataAdapterId">The Data Adapter Id associated with this data instance.</param>
        /// <param name="areElementsEnabled">Indicates that elements are enabled in the then instance.</param>
        public MockDataInstance(DataInstanceIdentity identifier, string name, int dataAdapterId, bool areElementsEnabled) : base(identifier, name, dataAdapterId, false, areElementsEnabled)
        {
        }
    }
}
