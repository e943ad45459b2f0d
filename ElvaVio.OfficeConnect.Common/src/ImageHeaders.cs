/*
 * Mirrors Portable Executable header layouts so raw bytes of an unmanaged binary can be mapped
 * onto structs: the DOS header gives the file offset of the NT headers, whose fields follow in
 * file order.
 */
namespace ElvaVio.OfficeConnect.Common
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Structures for PE headers for parsing unmanaged files
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct IMAGE_DOS_HEADER
    {
        /// <summary>
        /// Offset 60 is where the PE format stores the file offset of the NT headers.
        /// </summary>
        [FieldOffset(60)]
        public Int32 e_lfanew;
    }

    /// <inheritdoc/>
    internal struct IMAGE_FILE_HEADER
    {
        public UInt16 Machine;
        public UInt16 NumberOfSections;
        public UInt32 TimeDateStamp;
        public UInt32 PointerToSymbolTable;
        public UInt32 NumberOfSymbols;
        public UInt16 SizeOfOptionalHeader;
        public UInt16 Characteristics;
    }

    /// <inheritdoc/>
    internal struct IMAGE_DATA_DIRECTORY
    {
        public UInt32 VirtualAddress;
        public UInt32 Size;
    }

    /// <inheritdoc/>
    internal struct IMAGE_NT_HEADERS32
    {
        public UInt32 Signature;
        public IMAGE_FILE_HEADER FileHeader;
        public IMAGE_OPTIONAL_HEADER32 OptionalHeader;
    }
}
