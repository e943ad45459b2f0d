/*
 * Keeps one byte payload in a named shared memory block of fixed size. Any store opened with the
 * same map name sees the same bytes. Store writes the payload at offset 0 and zero-fills the rest
 * of the view. Restore reads the whole view and cuts it after the last non-zero byte, returning
 * null when every byte is zero. Clear zero-fills the view, so a Restore after Clear returns null.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace ElvaVio.Common
{
    public sealed class MemoryMappedDataStore : IDataStore, IDisposable
    {
        private MemoryMappedFile memoryMappedFile;
        private readonly long bufferSize;
        private bool disposed = false;

        public MemoryMappedDataStore(string mapName, long bufferSize)
        {
            if (string.IsNullOrEmpty(mapName))
            {
                throw new ArgumentNullException("mapName", "The map name cannot be null or empty.");
            }

            this.bufferSize = bufferSize;

            // CreateOrOpen attaches to an existing map of that name if there is one; otherwise it
            // creates one of bufferSize bytes.
            this.memoryMappedFile = MemoryMappedFile.CreateOrOpen(mapName, this.bufferSize);
        }

        public void Store(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("The data must not be null or empty.", "data");
            }
            else if (data.Length >= this.bufferSize)
            {
                // The payload must be strictly shorter than bufferSize. With a bufferSize of 16, a
                // 15-byte array is accepted and a 16-byte array throws.
                throw new ArgumentException("The data cannot contain more data than the memory map has allocated.", "data");
            }

            // Writing starts at offset 0 and the rest of the view is zeroed, so no bytes from an
            // earlier longer write remain past the end of a shorter one for Restore to return.
            using (var stream = this.memoryMappedFile.CreateViewStream(0, this.bufferSize))
            {
                stream.Write(data, 0, data.Length);

                // This is new byte[] and so already all zeros; it overwrites the rest of the view
                // after the payload.
                var tail = new byte[this.bufferSize - data.Length];
                stream.Write(tail, 0, tail.Length);
            }
        }

        public byte[] Restore()
        {
            byte[] restoredData = null;

            long nonNullPosition = 0;

            using (var stream = this.memoryMappedFile.CreateViewStream(0, this.bufferSize))
            {
                using (var reader = new BinaryReader(stream))
                {
                    restoredData = new byte[stream.Length];

                    for (var i = 0; i < stream.Length; ++i)
                    {
                        restoredData[i] = reader.ReadByte();

                        if (restoredData[i] != 0)
                        {
                            nonNullPosition = i;
                        }
                    }
                }
            }

            // An index of 0 is ambiguous, because it is also the starting value, so checking byte
            // 0 tells an all-zero view apart from a payload whose only non-zero byte is the first
            // one.
            if (nonNullPosition == 0 && restoredData[0] == 0)
            {
                return null;
            }

            // This trims everything after the last non-zero byte, including zero bytes that
            // belonged to the stored payload. For example, a view holding {5, 0, 7, 0, 0} is
            // restored as {5, 0, 7}.
            var newLength = nonNullPosition + 1;

            if (newLength == restoredData.Length)
            {
                return restoredData;
            }

            var data = new byte[newLength];
            Array.Copy(restoredData, data, newLength);
            return data;
        }

        public void Clear()
        {
            using (var stream = this.memoryMappedFile.CreateViewStream(0, this.bufferSize))
            {
                var bits = new byte[this.bufferSize];
                
                Array.Clear(bits, 0, bits.Length);

                stream.Write(bits, 0, bits.Length);
            }
        }

        public void Dispose()
        {
            if (this.memoryMappedFile != null)
            {
                this.memoryMappedFile.Dispose();
            }
        }

        public void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.memoryMappedFile != null)
                    {
                        this.memoryMappedFile.Dispose();
                    }
                }

                this.disposed = true;
            }
        }
    }
}
