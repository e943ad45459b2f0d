using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// <para>Represents a Data Instance</para>
    /// </summary>
    public class DataInstance : Instance<DataInstance>
    {
        #region Constructors

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="DataInstance"/> class</para>
        /// </summary>
        /// <param name = "id">The id  <see cref="Identity" />.</param>
        /// <param name = "name">The name.</param>
        /// <param name = "dataAdapterId">The data adapter id.</param>
        public DataInstance(Identity id, string name, int dataAdapterId)
            : this(id, name, dataAdapterId, isDefault: false, areElementsSecured: false)
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="DataInstance"/> class</para>
        /// </summary>
        /// <param name = "id">The id  <see cref="Identity" />.</param>
        /// <param name = "name">The name.</param>
        /// <param name = "dataAdapterId">The data adapter id.</param>
        /// <param name = "isDefault">true if is default instance, or false otherwise</param>
        /// <param name = "areElementsSecured">true if are elements secured, or false otherwise</param>
        public DataInstance(Identity id, string name, int dataAdapterId, bool isDefault, bool areElementsSecured)
            : base(id, name, isDefault, areElementsSecured)
        {
            // The base constructor runs first, so this check happens only after the base has
            // already received the name.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            this.DataAdapterId = dataAdapterId;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// <para>Gets the data adapter ID</para>
        /// </summary>
        public int DataAdapterId { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Tells if two instances are equal.
        /// </summary>
        /// <param name="obj">The instance to test.</param>
        /// <returns>true if instances are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Base equality is checked first; DataAdapterId narrows it, so an instance with the
            // same base state but a different adapter is unequal.
            bool areEqual = base.Equals(obj);
            if (!areEqual)
            {
                return areEqual;
            }

            // A base Instance that is not a DataInstance compares unequal here even when
            // base.Equals accepted it.
            DataInstance asDataInstance = obj as DataInstance;
            return (asDataInstance != null) && (this.DataAdapterId == asDataInstance.DataAdapterId);
        }

        /// <summary>
        /// Gets the hash code for this element.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // DataAdapterId is combined into the hash so that the hash code stays consistent with
            // Equals, which also compares it.
            return GeneralUtility.CombineHashCodes(base.GetHashCode(), this.DataAdapterId);
        }

        #endregion
    }
}
