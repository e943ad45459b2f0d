/*
 * Overlays a 32-bit PE optional header, mapping only Magic and one data directory entry at
 * explicit byte offsets.
 */
using System.Runtime.InteropServices;

namespace ElvaVio.OfficeConnect.Common
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct IMAGE_OPTIONAL_HEADER32
    {
        [FieldOffset(0)]
        public ushort Magic;

        [FieldOffset(96 + 112)]
        public IMAGE_DATA_DIRECTORY DataDirectory;
    }
}
