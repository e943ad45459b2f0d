using System;
using Jalvono.MAX.Common.DataModel.Base.Interfaces;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// A LibraryObjectHeader instance encapsulates information about a book state saved
    /// on local or remote storage. It can use for example to initialize combo boxes in the UI
    /// with a list of the book states available in a library. It's also capable of providing
    /// all that is necessary to construct a PublicLibraryStateRequest WCF call.
    /// </summary>
    [Serializable]
    public class LibraryObjectHeader : LibraryHeaderBase
    {
        /// <summary>
        /// Strings start empty rather than null, so a default header has an empty location and
        /// name, and GetObjectLocation returns an empty string.
        /// </summary>
        private string objectRelativeLocation = string.Empty;
        private string objectName = string.Empty;
        private ObjectType myObjectType;
        private string objectUniqueKey = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
        /// Only declared to make it possible to serialize and send instances
        /// of this type across the wire (Web services remoting default ctor need).
        /// </summary>
        public LibraryObjectHeader()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
        /// We need a copy ctor to help keep application code free and safe from
        /// risks associated with direct assignment to exposed members (reference aliasing).
        /// </summary>
        /// <param name="copy">The copy.</param>
        public LibraryObjectHeader(LibraryObjectHeader copy)
        {
            // A null copy throws here. DateModified, DateCreated and ModifiedByUsername are not
            // copied and keep their defaults.
            objectName = copy.objectName;
            myObjectType = copy.myObjectType;
            objectRelativeLocation = copy.objectRelativeLocation;
            objectUniqueKey = copy.objectUniqueKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryObjectHeader"/> class.
        /// This copy constructor promotes coding with loose coupling, since this example assumes it is given
        /// a LibraryHeaderBase.
        /// </summary>
        /// <param name="copy">The copy.</param>
        public LibraryObjectHeader(LibraryHeaderBase copy)
        {
            // Reads through the abstract properties, so any LibraryHeaderBase subclass can be
            // copied. As above, the dates and username are not carried over.
            objectName = copy.ObjectName;
            myObjectType = copy.MyObjectType;
            objectRelativeLocation = copy.ObjectRelativeLocation;
            objectUniqueKey = copy.ObjectUniqueKey;
        }

        /// <summary>
        /// Returns a value indicating whether the objects are the same.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>True if the objects are the same, false otherwise.</returns>
        public bool SpecialEquals(LibraryObjectHeader other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Unlike Equals, name and location ignore case here, so "Book.MBF1" matches
            // "book.mbf1". Type and unique key must still match exactly.
            return Equals(other.MyObjectType, MyObjectType) && string.Equals(other.ObjectName, ObjectName, StringComparison.OrdinalIgnoreCase) && string.Equals(other.ObjectRelativeLocation, ObjectRelativeLocation, StringComparison.OrdinalIgnoreCase) && Equals(other.ObjectUniqueKey, ObjectUniqueKey);
        }
        /// <summary>
        /// Gets or sets the book relative location. If the book is saved locally, returns a URI location, 
        /// which reflects a url address in the case of CrossfireLibrary. If the book is saved remotely,
        /// it returns a UNC location that is subdirectory below the relative library point;
        /// only remote books can be in subdirectories
        /// </summary>
        /// <value>The book relative location.</value>
        public override string ObjectRelativeLocation
        {
            // No null check is made, so a null can be stored even though the field starts empty.
            get { return objectRelativeLocation; }
            set { objectRelativeLocation = value; }
        }



        /// <summary>
        /// Gets or sets the type of the MyObject.
        /// </summary>
        /// <value>The type of the MyObject.</value>
        public override ObjectType MyObjectType
        {
            get { return myObjectType; }
            set { myObjectType = value; }
        }

        /// <summary>
        /// Gets or sets name of the book this object refers to.
        /// </summary>
        /// <value>The name of the book.</value>
        public override string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Gets or sets a unique key for a MAX book stored remotely in a Library (currently only CrossfireLibrary).
        /// If the book is saved locally, the key is empty; If the book is saved remotely, it's a Guid
        /// </summary>
        /// <value>The object unique key.</value>
        public override string ObjectUniqueKey
        {
            get { return objectUniqueKey; }
            set { objectUniqueKey = value; }
        }

    }
}
