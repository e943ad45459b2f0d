using System.IO;
using System.Text;

namespace ElvaVio.Common
{
    /// <summary>
    /// A read-only in-memory stream over the UTF-8 bytes of a string, for readers and serializers
    /// that take a stream.
    /// </summary>
    public class StringStream : MemoryStream
    {
        public StringStream(string value)
            : base(Encoding.UTF8.GetBytes(value ?? string.Empty), false)
        {
        }
    }
}
