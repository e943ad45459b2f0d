using System;
using System.ComponentModel.Composition;

namespace ElvaVio.OfficeConnect.DocumentModel
{
    /// <summary>
    ///  This attribute class provides the contract name which is currently 
    ///  used to perform XML deserialization
    /// </summary>
    /// <seealso cref="ExportAttribute" />
    /// <seealso cref="ISerializationName" />
    [MetadataAttribute, AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SerializationNameAttribute : ExportAttribute, ISerializationName
    {
        /// <summary>
        /// Gets the name of the part serialization.
        /// </summary>
        /// <value>The name.</value>
        /// <remarks>Implements <see cref="ISerializationName"/>.</remarks>
        public string Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationNameAttribute" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="contractType">Type of the contract.</param>
        public SerializationNameAttribute(string name, Type contractType) : base(contractType)
        {
            // The name is exposed as metadata so that readers can match an XML element name to
            // this export.
            this.Name = name;
        }
    }    
}
