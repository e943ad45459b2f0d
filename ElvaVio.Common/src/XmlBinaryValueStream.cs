using System;
using System.IO;
using System.Xml;

namespace ElvaVio.Common
{
    /// <summary>
    /// A forward-only stream over the base64 content of the current XML element: reading takes the
    /// bytes from an <see cref="XmlReader"/> positioned inside the element, writing sends them as
    /// base64 text to an <see cref="XmlWriter"/>. Disposing it leaves the reader or writer open.
    /// </summary>
    public class XmlBinaryValueStream : Stream
    {
        private readonly XmlReader reader;
        private readonly XmlWriter writer;
        private long position;

        public XmlBinaryValueStream(XmlReader reader)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public XmlBinaryValueStream(XmlWriter writer)
        {
            this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public override bool CanRead => reader != null;

        public override bool CanSeek => false;

        public override bool CanWrite => writer != null;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads decoded bytes; returns 0 once the reader reaches the end of the element's content.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (reader == null)
            {
                throw new NotSupportedException();
            }

            int read = reader.CanReadBinaryContent && reader.NodeType != XmlNodeType.EndElement
                ? reader.ReadContentAsBase64(buffer, offset, count)
                : 0;
            position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (writer == null)
            {
                throw new NotSupportedException();
            }

            writer.WriteBase64(buffer, offset, count);
            position += count;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
