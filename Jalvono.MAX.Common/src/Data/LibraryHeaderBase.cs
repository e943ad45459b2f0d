using System;
using System.IO;
using System.Security.Permissions;
using Jalvono.MAX.Common.DataModel.Base.Interfaces;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Base class for book header and state objects. It's an abstract class, due to
    /// its role as a base class for other objects, one of which you actually instatiate,
    /// that's this object's job, to encapsulate properties the series of types have in common.
    /// </summary>
    [Serializable]
    public abstract class LibraryHeaderBase : ILibraryObjectHeader
    {

        /// <summary>
        /// Gets or sets the book relative location. If the book is saved locally, returns a URI location, 
        /// which reflects a url address in the case of CrossfireLibrary. If the book is saved remotely,
        /// it returns a UNC location that is subdirectory below the relative library point;
        /// only remote books can be in subdirectories
        /// </summary>
        /// <value>The book relative location.</value>
        public abstract string ObjectRelativeLocation { get; set; }


        /// <summary>
        /// Gets or sets the type of the MyObject.
        /// </summary>
        /// <value>The type of the MyObject.</value>
        public abstract ObjectType MyObjectType { get; set; }

        /// <summary>
        /// Gets or sets the object's name.
        /// </summary>
        /// <value>The object name.</value>
        public abstract string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets a unique key for a MAX book stored remotely in a Library (currently only CrossfireLibrary).
        /// If the book is saved locally, the key is empty; If the book is saved remotely, it's a Guid
        /// </summary>
        /// <value>The object unique key.</value>
        public abstract string ObjectUniqueKey { get; set; }

        /// <summary>
        /// Gets or sets the object's last-changed date.
        /// </summary>
        /// <value>The date modified.</value>
        public virtual DateTime DateModified { get; set; }


        /// <summary>
        /// Gets or sets the username to who last changed this object.
        /// </summary>
        /// <value>The name of the modified by username.</value>
        public virtual string ModifiedByUsername { get; set; }

        /// <summary>
        /// Gets or sets the date the object was created in the library.
        /// </summary>
        /// <value>The date created.</value>
        public virtual DateTime DateCreated { get; set; }


        /// <summary>
        /// Gets the object location.
        /// A rooted location is joined to the name with the directory separator, any other location with '/'.
        /// </summary>
        /// <returns>URL of the object.</returns>
        /// <example>Examples: "C:\\Archive\\Books.mbf1" OR "http://library.example/Archive/Books.mbf1"</example>
        public virtual string GetObjectLocation()
        {
            // With no location, the result is the bare name. With no name, the result is the bare
            // location, with no separator added.
            if (string.IsNullOrEmpty(ObjectRelativeLocation))
            {
                return ObjectName;
            }
            if (string.IsNullOrEmpty(ObjectName))
            {
                return ObjectRelativeLocation;
            }
            string dirSeparator = string.Empty;
            if (Path.IsPathRooted(ObjectRelativeLocation))
            {
                dirSeparator = Path.DirectorySeparatorChar.ToString();
            }
            else
            {
                dirSeparator = "/";
            }
            // No separator is removed or collapsed, so a location that already ends with one gives
            // a doubled separator.
            return string.Format("{0}{1}{2}", ObjectRelativeLocation, dirSeparator, ObjectName);
        }

        /// <summary>
        /// Fills the header's location and name, with extension, from the given file path.
        /// </summary>
        /// <param name="header">The empty header.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <example>(header, "c:\\example.mbf1") would set the following details on the header given
        /// ObjectRelativeLocation = "c:\\", ObjectName = "example.mbf1";</example>
        /// <example>A URL is interpreted just like a local file path:
        /// ("c:\\this.mbf1") and ("http://library.example/this.mbf1") both produce the name "this.mbf1".</example>
        public static void BuildLocalHeaderWithExtension(LibraryHeaderBase header, string localFilePath)
        {
            // The http: and https: prefixes are matched case-insensitively. A null path throws
            // here before the header is touched.
            if (localFilePath.StartsWith("http:", StringComparison.CurrentCultureIgnoreCase)
                || localFilePath.StartsWith("https:", StringComparison.CurrentCultureIgnoreCase))
            {
                header.ObjectRelativeLocation = localFilePath.Substring(0, localFilePath.LastIndexOf("/"));
            }
            else
            {
                // For "c:\\example.mbf1" this gives "c:\\".
                header.ObjectRelativeLocation = Path.GetDirectoryName(localFilePath);
            }
            header.ObjectName = Path.GetFileName(localFilePath);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="obj"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(LibraryHeaderBase obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Equality uses type, name, location and unique key, compared case-sensitively. The
            // dates and ModifiedByUsername are ignored, so two headers that differ only in those
            // are equal.
            return Equals(obj.MyObjectType, MyObjectType) && Equals(obj.ObjectName, ObjectName) && Equals(obj.ObjectRelativeLocation, ObjectRelativeLocation) && Equals(obj.ObjectUniqueKey, ObjectUniqueKey);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any subclass instance is accepted, so headers of different derived types compare
            // equal when the four key fields match.
            if (obj is LibraryHeaderBase == false) return false;
            return Equals(obj as LibraryHeaderBase);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Overflow from the multiply wraps instead of throwing. The hash uses the same four
            // fields as Equals, so equal headers hash alike.
            unchecked
            {
                int result = MyObjectType.GetHashCode();
                result = (result * 397) ^ (ObjectName != null ? ObjectName.GetHashCode() : 0);
                result = (result * 397) ^ (ObjectRelativeLocation != null ? ObjectRelativeLocation.GetHashCode() : 0);
                result = (result * 397) ^ (ObjectUniqueKey != null ? ObjectUniqueKey.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(LibraryHeaderBase a, LibraryHeaderBase b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(LibraryHeaderBase a, LibraryHeaderBase b)
        {
            return !(a == b);
        }
    }
}
