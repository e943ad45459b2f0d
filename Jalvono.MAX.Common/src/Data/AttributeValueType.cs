/*
 * Three-state flag: Undefined (the default, zero), Yes, or No.
 */
namespace Jalvono.MAX.Common.Data
{
    public enum AttributeValueType
    {
        Undefined = 0,
        Yes,
        No
    }
}
