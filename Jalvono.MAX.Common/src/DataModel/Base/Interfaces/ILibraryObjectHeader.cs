/*
 * Declares the header members of a library object: relative location, name, unique key, and
 * creation and modification details.
 */
using System;

namespace Jalvono.MAX.Common.DataModel.Base.Interfaces
{
    public interface ILibraryObjectHeader
    {
        string ObjectRelativeLocation { get; set; }
        string ObjectName { get; set; }
        string ObjectUniqueKey { get; set; }
        DateTime DateCreated { get; set; }
        string ModifiedByUsername { get; set; }
        DateTime DateModified { get; set; }
    }
}
