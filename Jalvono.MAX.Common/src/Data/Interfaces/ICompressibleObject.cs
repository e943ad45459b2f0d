/*
 * Exposes an object's ObjectType and the library header it is stored with.
 */
namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface ICompressibleObject
    {
        ObjectType MyObjectType { get; }
        LibraryHeaderBase MyHeaderInfo { get; set; }
    }
}
