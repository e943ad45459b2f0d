/*
 * Property type codes for Office document properties. The explicit numbers fix each value, so
 * declaration order here doesn't matter.
 */
namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoDocProperties")]
    public enum MsoDocProperties
    {
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeFloat = 5,
        msoPropertyTypeNumber = 1,
        msoPropertyTypeString = 4
    }
}
