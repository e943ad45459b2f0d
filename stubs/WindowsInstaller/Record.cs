// Stand-in for the Windows Installer DTF Record: a row of fields, numbered from 1, used for query results,
// query parameters and inserted rows.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Globalization;
    using System.IO;

    public class Record : IDisposable
    {
        private readonly object[] fields;

        public Record(params object[] fields)
        {
            this.fields = (object[])(fields ?? new object[] { null }).Clone();
        }

        public int FieldCount => this.fields.Length;

        internal object this[int field]
        {
            get
            {
                if (field < 1 || field > this.fields.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(field));
                }

                return this.fields[field - 1];
            }
        }

        /// <summary>
        /// A null field reads as the empty string, a number as its invariant text.
        /// </summary>
        public string GetString(int field)
        {
            var value = this[field];
            if (value is byte[])
            {
                throw new InstallerException("Field " + field.ToString(CultureInfo.InvariantCulture) + " holds a stream, not a string.");
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Writes the stream held in the field to a file.
        /// </summary>
        public void GetStream(int field, string filePath)
        {
            if (!(this[field] is byte[] data))
            {
                throw new InstallerException("Field " + field.ToString(CultureInfo.InvariantCulture) + " holds no stream.");
            }

            File.WriteAllBytes(filePath, data);
        }

        public void Dispose()
        {
        }
    }
}
