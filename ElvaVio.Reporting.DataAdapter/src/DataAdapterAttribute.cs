using System;
using System.ComponentModel.Composition;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// <para>Attribute used to define the identity of a <see cref="DataAdapter" />.</para>
    /// </summary>
    /// <remarks><para>This can only be added to a class that inherits from DataAdapter</para></remarks>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DataAdapterAttribute : ExportAttribute, IDataAdapterIdentity
    {
        /// <summary>
        /// Initializes a DataAdapterAttribute.
        /// </summary>
        /// <param name="id">The ID of the data adapter.</param>
        /// <param name="name">The name of the data adapter.</param>
        /// <exception cref="ArgumentException"><paramref name="name" /> is an empty string (""), or null</exception>
        public DataAdapterAttribute(int id, string name) : base(typeof(DataAdapter))
        {
            // Export metadata is built from this attribute, so a missing name fails when the
            // adapter type is inspected rather than later when the adapter is used.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", "name");
            }

            // Id is the key GetDataAdapter matches on, so two adapters sharing an id make that
            // lookup throw.
            this.Id = id;
            this.Name = name;
        }

        /// <summary>
        /// Gets the ID of the data adapter.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the name of the data adapter.
        /// </summary>
        public string Name { get; private set; }
    }
}
