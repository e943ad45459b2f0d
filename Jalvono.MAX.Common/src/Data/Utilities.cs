/*
 * Static, stateless helpers for work shared across the data layer. They map a rounding enum, clone
 * single objects, lists and arrays through ICloneable, and compress strings to GZip bytes and back
 * through UTF-8. They also serialize objects to XML strings or binary files (binary reads accept
 * only a fixed set of types), compare arrays, lists and hashtables element by element with
 * null-aware equality, and pull a marked custom XML part out of Word or Excel packages held in
 * memory. The paired methods are meant to invert each other, and null or empty inputs map to null
 * or empty outputs in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

using DocumentFormat.OpenXml.Packaging;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Contains utility methods for cloning and XML serializing/deserializing objects
    /// </summary>
    public static class Utilities
    {
        public const string TOHASHCODESTRING_SEPERATOR = ".";
        /// <summary>
        /// Both custom XML readers choose a part when its raw text contains this string anywhere,
        /// not by matching the part's declared namespace.
        /// </summary>
        public const string CustomXmlNamespace = "www.rivetsoftware.com";

        /// <summary>
        /// Convert to .Net SDK rounding type
        /// </summary>
        /// <param name="roundTo"></param>
        /// <returns></returns>
        public static Rounding ConvertToRounding(RoundTo roundTo)
        {
            // Tens has no counterpart and falls back to no rounding along with None.
            if (roundTo == RoundTo.None || roundTo == RoundTo.Tens)
                return Rounding.None;
            // Every other member is cast by its numeric value, so this relies on the two enums
            // sharing values for the remaining members.
            return (Rounding)roundTo;
        }

        #region Clone

        /// <summary>
        /// Deep copies the ICloneable object
        /// </summary>
        public static object GetClone(ICloneable obj)
        {
            // How deep the copy goes depends on the object's own Clone; a null argument gives null
            // instead of throwing.
            return obj?.Clone();
        }

        /// <summary>
        /// Generic version
        /// </summary>
        public static TCloneable GetClone<TCloneable>(TCloneable obj) where TCloneable : ICloneable
        {
            // Same null handling as the non-generic overload, with the Clone result cast back to
            // the argument type.
            return obj == null ? default(TCloneable) : (TCloneable)obj.Clone();
        }

        /// <summary>
        /// Deep copy an array
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static ArrayList CloneArrayList(ArrayList list)
        {
            if (list == null)
            {
                return null;
            }

            // The new list has the same count and order as the source, and a null element stays
            // null at its index.
            var newList = new ArrayList(list.Count);
            for (var x = 0; x < list.Count; x++)
            {
                object element = null;
                if (list[x] != null)
                {
                    // Boxed values are added as the same boxed object, so they are not cloned.
                    if (list[x] is ValueType)
                    {
                        // Value types pass just fine
                        element = list[x];
                    }
                    else if (list[x] is ICloneable)
                    {
                        // Strings are not value types but do implement ICloneable, so they reach
                        // this branch.
                        element = ((ICloneable)list[x]).Clone();
                    }
                    else
                    {
                        // The first element that is neither a value type nor ICloneable aborts the
                        // whole copy, so no partial list is returned.
                        throw new ApplicationException(
                            $"Utilities.CloneArrayList, objects in arraylist must implement ICloneable, type '{list[x].GetType()}' does not");
                    }
                }
                newList.Add(element);
            }
            return newList;
        }

        /// <summary>
        /// Deep copy a generic list
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> CloneArrayList<T>(List<T> list)
        {
            if (list == null)
            {
                return null;
            }

            // Mirrors the ArrayList overload element for element, but the Clone result is cast
            // back to T.
            var newList = new List<T>(list.Count);
            for (var x = 0; x < list.Count; x++)
            {
                var element = default(T);
                if (list[x] != null)
                {
                    if (list[x] is ValueType)
                    {
                        // Value types pass just fine
                        element = list[x];
                    }
                    else if (list[x] is ICloneable)
                    {
                        element = (T)((ICloneable)list[x]).Clone();
                    }
                    else
                    {
                        throw new ApplicationException(
                            $"Utilities.CloneArrayList, objects in arraylist must implement ICloneable, type '{list[x].GetType()}' does not");
                    }
                }
                newList.Add(element);
            }
            return newList;
        }

        public static Array CloneArray(this Array arr, Type type)
        {
            if (arr == null)
            {
                return null;
            }

            // Elements are collected in an ArrayList first and then copied into a typed array at
            // the end; GetValue with one index expects a one-dimensional array.
            var newList = new ArrayList(arr.Length);
            for (var x = 0; x < arr.Length; x++)
            {
                object element = null;
                if (arr.GetValue(x) != null)
                {
                    if (arr.GetValue(x) is ValueType)
                    {
                        // Value types pass just fine
                        element = arr.GetValue(x);
                    }
                    else if (arr.GetValue(x) is ICloneable)
                    {
                        element = GetClone((ICloneable)arr.GetValue(x));
                    }
                    else
                    {
                        throw new ApplicationException(
                            $"Utilities.CloneArray, objects in array must implement ICloneable, type '{arr.GetValue(x).GetType()}' does not");
                    }
                }
                newList.Add(element);
            }
            // The type argument is the element type of the returned array, so every collected
            // element must be assignable to it or ToArray throws.
            return newList.ToArray(type);
        }

        /// <summary>
        /// Same behaviour as the generic GetClone: null gives default, otherwise Clone is called
        /// and its result cast.
        /// </summary>
        public static SomeClass CloneObject<SomeClass>(SomeClass source)
            where SomeClass : ICloneable
        {
            if (source == null)
            {
                return default(SomeClass);
            }

            return (SomeClass)source.Clone();
        }

        public static List<SomeClass> CloneList<SomeClass>(List<SomeClass> source)
            where SomeClass : ICloneable
        {
            if (source == null)
            {
                return null;
            }

            // Unlike CloneArrayList there is no value-type or null branch, and Clone is called on
            // every element, so every element must be non-null.
            var newList = new List<SomeClass>(source.Count);
            foreach (var element in source)
            {
                newList.Add((SomeClass)element.Clone());
            }
            return newList;
        }

        #endregion Clone

        #region GZipCompression

        /// <summary>
        /// Gzip the given string and return the Gzipped character byte array
        /// </summary>
        public static byte[] GZipCompressString(string strValue)
        {
            // Null and empty are kept distinct: null gives null, and empty gives a zero-length
            // array that is not a GZip stream.
            if (strValue == null)
            {
                return null;
            }

            if (strValue == string.Empty)
            {
                return new byte[0];
            }

            // Compress bytes
            return GZipCompressBytes(Encoding.UTF8.GetBytes(strValue));
        }

        /// <summary>
        /// Ungzip the given character byte array and return the string
        /// </summary>
        public static string GZipDecompressToString(byte[] buffer)
        {
            // A zero-length buffer is read as the empty string, matching what GZipCompressString
            // returns for an empty string.
            if (buffer == null)
            {
                return null;
            }

            if (buffer.Length == 0)
            {
                return string.Empty;
            }

            var decompressedBytes = GZipDecompressBytes(buffer);
            // The bytes are decoded as UTF-8, the same encoding GZipCompressString used.
            return Encoding.UTF8.GetString(decompressedBytes);
        }

        private static byte[] GZipCompressBytes(byte[] buffer)
        {
            var memoryStream = new MemoryStream();
            // The last argument leaves memoryStream open, so it can still be read after the GZip
            // stream is closed.
            var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);

            gzipStream.Write(buffer, 0, buffer.Length);
            // Closing writes the final compressed block and the GZip footer, so ToArray must come
            // after this or the output is cut short.
            gzipStream.Close();

            return memoryStream.ToArray();
        }

        private static byte[] GZipDecompressBytes(byte[] buffer)
        {
            // The limit is on the compressed input size: buffers over one million bytes go to the
            // chunked reader.
            if (buffer.Length > 1000000)
            {
                return GZipDecompressBytesLargeOnly(buffer);
            }
            var memoryStream = new MemoryStream(buffer);
            var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
            var dataWindow = new List<byte>();

            var byteBuffer = new byte[100];

            var total = 0;
            while (true)
            {
                // Read may return fewer than 100 bytes even before the end, and only a return of 0
                // means the stream is exhausted.
                var read = gzipStream.Read(byteBuffer, 0, 100);
                if (read == 0)
                {
                    break;
                }
                // For example, 250 decompressed bytes arrive as reads of 100, 100 and 50; only the
                // first 50 bytes of the buffer are valid on the last read.
                if (read < 100)
                {
                    // Only want the smaller amount read of the buffer
                    for (var i = 0; i < read; i++)
                    {
                        dataWindow.Add(byteBuffer[i]);
                    }
                }
                else
                {
                    // A full read copies all 100 bytes, so the same buffer can safely be reused on
                    // the next pass.
                    dataWindow.AddRange(byteBuffer);
                }
                total += read;
            }

            gzipStream.Close();

            return dataWindow.ToArray();
        }

        private static byte[] GZipDecompressBytesLargeOnly(byte[] buffer)
        {
            // Don't use this one for strings less than 1000000.
            var memoryStream = new MemoryStream(buffer);
            var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
            var dataWindow = new List<byte>();
            // Each read is kept as its own array and only joined into one list after the stream is
            // drained.
            var readChunks = new List<Array>();            var byteBuffer = new byte[100];

            var total = 0;
            while (true)
            {
                var read = gzipStream.Read(byteBuffer, 0, 100);
                if (read == 0)
                {
                    break;
                }
                if (read < 100)
                {
                    // Only want the smaller amount read of the buffer
                    var newBytes = new List<byte>();
                    for (var i = 0; i < read; i++)
                    {
                        newBytes.Add(byteBuffer[i]);
                    }
                    readChunks.Add(newBytes.ToArray());
                }
                else
                {
                    // The buffer itself is stored here rather than copied, which is why a new
                    // buffer is allocated after every read.
                    readChunks.Add(byteBuffer);
                }
                total += read;
                // Without this fresh array, later reads would overwrite chunks already stored in
                // readChunks.
                byteBuffer = new byte[100];
            }
            gzipStream.Close();
            // Count times 100 is an upper bound on the total bytes, so the list does not need to
            // grow while the chunks are appended.
            dataWindow = new List<byte>(readChunks.Count * 100);
            foreach (var bytes in readChunks)
            {
                dataWindow.AddRange((byte[])bytes);
            }
            return dataWindow.ToArray();
        }
        #endregion GZipCompression

        #region Xml Serialization

        /// <summary>
        /// Serialize an object to a xml string
        /// </summary>
        /// <returns></returns>
        public static string XmlSerializeObjectToString(object obj)
        {
            // The serializer is built from the runtime type, so a derived object is written as
            // itself; obj must be non-null for GetType.
            var objSerializer = new XmlSerializer(obj.GetType());
            var memstream = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark, so the returned string does not begin
            // with one.
            var objXmlEncoding = new XmlTextWriter(memstream, new UTF8Encoding(false));

            objSerializer.Serialize(objXmlEncoding, obj);
            // Closing flushes the writer into memstream; MemoryStream.ToArray still works after
            // the stream is closed.
            objXmlEncoding.Close();
            var encoding = new UTF8Encoding();
            var xml = encoding.GetString(memstream.ToArray());

            return xml;
        }

        /// <summary>
        /// Deserialize a an xml string into an object of type type
        /// </summary>
        public static object XmlDeserializeStringToObject(string xml, Type type)
        {
            // The type must match the root element of the XML, and the caller casts the returned
            // object.
            var objSerializer = new XmlSerializer(type);
            var memStream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            var objXmlText = new XmlTextReader(memStream);
            // With no resolver, references to external DTDs or entities are not fetched while
            // reading.
            objXmlText.XmlResolver = null;

            var obj = objSerializer.Deserialize(objXmlText);
            objXmlText.Close();
            return obj;
        }

        #endregion Xml Serialization

        #region Binary

        /// <summary>
        /// Binary serialize an object to a file stream (returns length in bytes of file)
        /// </summary>
        public static long BinarySerializeObjectToFile(FileStream fsWrite, object obj)
        {
            var binaryFormatter = new BinaryFormatter();
            // Simple style writes assembly names without version details, so files written by one
            // build can be read by another.
            binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            binaryFormatter.Serialize(fsWrite, obj);
            // This is the length of the whole stream, which includes anything already in it before
            // this call.
            return fsWrite.Length;
        }

        /// <summary>
        /// Deserialize an object from a file stream. Only the types that the undo stack's files hold
        /// are bound; any other type makes the read throw.
        /// </summary>
        public static object BinaryDeserializeObjectFromFile(FileStream fsRead)
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            // The binder is consulted for each type name in the file before anything is created;
            // see UndoItemsBinder.
            binaryFormatter.Binder = new UndoItemsBinder();
            return binaryFormatter.Deserialize(fsRead);
        }

        /// <summary>
        /// Binds the list of undo items, simple values and undo commands (types derived from
        /// BriterelCmd); throws for any other type.
        /// </summary>
        private sealed class UndoItemsBinder : SerializationBinder
        {
            /// <summary>
            /// These are allowed non-primitive types; decimal is listed because it is not a
            /// primitive type.
            /// </summary>
            private static readonly Type[] valueTypes = { typeof(ArrayList), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is resolved from the assembly name stored in the file, and a name that
                // cannot be resolved gives null and falls through to the throw.
                var type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && (type.IsPrimitive || valueTypes.Contains(type) || IsUndoCommand(type)))
                {
                    return type;
                }

                // Throwing here stops the whole read, so a single unknown type fails the entire
                // file.
                throw new SerializationException("Unexpected type in the binary file: " + typeName);
            }

            private static bool IsUndoCommand(Type type)
            {
                // The walk starts at the base type, so the command class itself is not accepted,
                // only classes derived from it.
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    // Matching by full name lets this assembly test for the command base class
                    // without referencing the assembly that defines it.
                    if (baseType.FullName == "Jalvono.MAX.Crossfire.Data.BriterelCmd")
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion Binary

        #region Compare

        public static bool CheckEquals(object obj1, object obj2)
        {
            // The XOR is true when exactly one side is null, so it returns false then.
            if ((obj1 == null ^ obj2 == null))
            {
                return false;
            }

            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            // This uses obj1's virtual Equals, so arrays or lists passed in as object are compared
            // by their own Equals, not element by element.
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// method to check the equality of two arrays
        /// </summary>
        public static bool CheckEquals(Array obj1Array, Array obj2Array)
        {
            if ((obj1Array == null ^ obj2Array == null))
            {
                return false;
            }

            if (obj1Array == null && obj2Array == null)
            {
                return true;
            }

            if (obj1Array.Length != obj2Array.Length)
            {
                return false;
            }

            for (var i = 0; i < obj1Array.Length; i++)
            {
                // GetValue returns object, so each pair goes through the object overload; nested
                // arrays are therefore compared by their own Equals.
                if (!CheckEquals(obj1Array.GetValue(i), obj2Array.GetValue(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// method to check the equality of two array lists
        /// </summary>
        public static bool CheckEquals(ArrayList obj1ArrayList, ArrayList obj2ArrayList)
        {
            if ((obj1ArrayList == null ^ obj2ArrayList == null))
            {
                return false;
            }

            if (obj1ArrayList == null && obj2ArrayList == null)
            {
                return true;
            }

            if (obj1ArrayList.Count != obj2ArrayList.Count)
            {
                return false;
            }

            for (var i = 0; i < obj1ArrayList.Count; i++)
            {
                // The indexer returns object, so each pair goes through the object overload, and
                // order matters: the same items in a different order give false.
                if (!CheckEquals(obj1ArrayList[i], obj2ArrayList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// method to check the equality of two hashtables
        /// </summary>
        public static bool CheckEquals(Hashtable obj1Hash, Hashtable obj2Hash)
        {
            if ((obj1Hash == null ^ obj2Hash == null))
            {
                return false;
            }

            if (obj1Hash == null && obj2Hash == null)
            {
                return true;
            }

            // With equal counts and unique keys, finding every key of the first table in the
            // second proves the two key sets are the same.
            if (obj1Hash.Count != obj2Hash.Count)
            {
                return false;
            }

            foreach (DictionaryEntry entry in obj1Hash)
            {
                if (!obj2Hash.ContainsKey(entry.Key))
                {
                    return false;
                }
                // Values are compared with Equals directly, not through CheckEquals, and key order
                // does not matter.
                if (!obj2Hash[entry.Key].Equals(entry.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// method to check the equality of two lists of an SomeClass
        /// </summary>
        public static bool CheckEquals<SomeClass>(List<SomeClass> obj1List, List<SomeClass> obj2List)
        {
            if ((obj1List == null ^ obj2List == null))
            {
                return false;
            }

            if (obj1List == null && obj2List == null)
            {
                return true;
            }

            if (obj1List.Count != obj2List.Count)
            {
                return false;
            }

            for (var i = 0; i < obj1List.Count; i++)
            {
                // T is unconstrained, so each pair goes through the object overload.
                if (!CheckEquals(obj1List[i], obj2List[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Compare

        #region Custom XML

        /// <summary>
        /// Returns the first custom XML part in the main document part whose text contains the
        /// marker, or null; with removePart set, that part is also deleted and data is replaced
        /// with the rewritten package.
        /// </summary>
        public static string GetBriterelCustomXMLFromDesignDocument(ref byte[] data, bool removePart)
        {
            var customXml = (string)null;
            using (var m = new MemoryStream(data))
            {
                // The package is opened for editing only when removePart is set; otherwise it is
                // opened read-only.
                using (var doc = WordprocessingDocument.Open(m, removePart))
                {
                    foreach (var customXmlPart in doc.MainDocumentPart.GetPartsOfType<CustomXmlPart>())
                    {
                        using (var sr = new StreamReader(customXmlPart.GetStream()))
                        {
                            try
                            {
                                var str = sr.ReadToEnd();
                                // Only the first part that contains the marker is taken, and the
                                // break stops the search at that part.
                                if (str.Contains(CustomXmlNamespace))
                                {
                                    customXml = str;
                                    if (removePart)
                                    {
                                        doc.MainDocumentPart.DeletePart(customXmlPart);
                                    }
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A part that cannot be read is logged and skipped, and the search
                                // moves on to the next part.
                                Logger.LogException(ex);
                            }
                        }
                    }

                    if (removePart && !string.IsNullOrEmpty(customXml))
                    {
                        // Close writes the changed package back into the memory stream, which must
                        // happen before ToArray copies it out.
                        doc.Close();
                        // data is only replaced when a part was actually removed; otherwise the
                        // caller's array is left as it was.
                        data = m.ToArray();
                    }
                }
            }

            return customXml;
        }

        /// <summary>
        /// Read-only counterpart for Excel workbooks: it returns the first workbook custom XML part
        /// containing the marker, or null, and never changes data.
        /// </summary>
        public static string GetBriterelCustomXMLFromWorkbook(byte[] data)
        {
            using (var m = new MemoryStream(data))
            {
                using (var doc = SpreadsheetDocument.Open(m, false))
                {
                    foreach (var customXmlPart in doc.WorkbookPart.GetPartsOfType<CustomXmlPart>())
                    {
                        using (var sr = new StreamReader(customXmlPart.GetStream()))
                        {
                            try
                            {
                                var str = sr.ReadToEnd();
                                if (str.Contains(CustomXmlNamespace))
                                {
                                    return str;
                                }
                            }
                            catch (Exception ex)
                            {
                                // As with the Word version, an unreadable part is logged and the
                                // search continues with the next part.
                                Logger.LogException(ex);
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion Custom XML
    }
}
