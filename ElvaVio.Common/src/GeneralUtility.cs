using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Common
{
    /// <summary>
    /// Provides various utility methods.
    /// </summary>
    public static class GeneralUtility
    {
        /// <summary>
        /// Executes a disposable object instantiated via <see cref="Activator.CreateInstance{T}"/>
        /// method. The implementation makes sure the object is disposed in any circumstances.
        /// </summary>
        /// <typeparam name="T">The type of the disposable object to create and execute.</typeparam>
        /// <param name="execute">The method to execute.</param>
        /// <returns>The disposable object instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="execute"/> is <see langword="null"/>.
        /// </exception>
        public static T SafeDisposableExecute<T>(Action<T> execute)
            where T : class, IDisposable, new()
        {
            // A new instance is constructed with the parameterless constructor and not through
            // Activator.
            return SafeDisposableExecute(execute, () => new T());
        }

        /// <summary>
        /// Executes a disposable object returned by <paramref name="createObject"/> method.
        /// The implementation makes sure the object is disposed in any circumstances.
        /// </summary>
        /// <typeparam name="T">The type of the disposable object to create and execute.</typeparam>
        /// <param name="execute">The method to execute.</param>
        /// <param name="createObject">The method to create an object.</param>
        /// <returns>The disposable object instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <paramref name="execute"/> is <see langword="null"/>.
        /// </para>
        /// <para>
        /// -or -
        /// </para>
        /// <para>
        /// <paramref name="createObject"/> is <see langword="null"/>.
        /// </para>
        /// </exception>
        public static T SafeDisposableExecute<T>(Action<T> execute, Func<T> createObject)
            where T : class, IDisposable
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            if (createObject == null)
                throw new ArgumentNullException("createObject");

            T obj = null;
            T result = null;
            try
            {
                // The object is created inside the try block so that an object created by a
                // throwing factory is never partly created and then leaked. Only execute failures
                // lead to disposal.
                obj = createObject();
                execute(obj);
                // Clearing obj before finally hands ownership to the caller: the object is
                // disposed only when execute throws, and the exception still propagates.
                result = obj;
                obj = null;
            }
            finally
            {
                if (obj != null)
                    obj.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Disposes the disposable instance. If the instance has already been disposed,
        /// no exception is thrown.
        /// </summary>
        /// <param name="target">The disposable instance to dispose.</param>
        public static void TryDispose(this IDisposable target)
        {
            // ObjectDisposedException is swallowed; any other exception thrown by Dispose still
            // propagates.
            target.TryDispose(false);
        }

        /// <summary>
        /// Disposes the disposable instance. If the instance has already been disposed,
        /// the exception gets thrown depending upon the specified parameter.
        /// </summary>
        /// <param name="target">The disposable instance to dispose.</param>
        /// <param name="throwException">
        /// <see langword="true" /> if the client code requires the exception to be thrown again;
        /// otherwise, <see langword="false" />.
        /// </param>
        public static void TryDispose(this IDisposable target, bool throwException)
        {
            if (target == null)
                return;

            try
            {
                target.Dispose();
            }
            catch (ObjectDisposedException)
            {
                if (throwException)
                    throw;
            }
        }

        /// <summary>
        /// Calculates a combined hash code for the specified hash codes
        /// of two items.
        /// </summary>
        /// <param name="hash">The hash code of the first item.</param>
        /// <param name="hash2">The hash code of the second item.</param>
        /// <returns>The combined hash code.</returns>
        public static int CombineHashCodes(this int hash, int hash2)
        {
            // (hash << 5) + hash is hash * 33, in unchecked wrap-around arithmetic. For example,
            // hash 2 and hash2 1 give 66 ^ 1 = 67.
            return ((hash << 5) + hash) ^ hash2;
        }

        /// <summary>
        /// Calculates a combined hash code for the specified hash codes
        /// of two items.
        /// </summary>
        /// <param name="items">The items to get hash codes from.</param>
        /// <returns>The combined hash code.</returns>
        public static int CombineHashCodes(params object[] items)
        {
            // A null params array, as from passing null explicitly, throws ArgumentNullException
            // in the generic overload.
            return CombineHashCodes<object>(items);
        }

        /// <summary>
        /// Calculates a combined hash code for the specified hash codes
        /// of two items.
        /// </summary>
        /// <typeparam name="T">The type of item to calculate the code for.</typeparam>
        /// <param name="items">The items to get hash codes from.</param>
        /// <returns>The combined hash code.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        public static int CombineHashCodes<T>(this IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // The seed is 0, so an empty sequence and a sequence holding only null or zero-hash
            // items both return 0. Order matters: (1,2) gives 33^2=35, but (2,1) gives 66^1=67.
            var hashCode = 0;

            foreach (var item in items)
                hashCode = CombineHashCodes(hashCode, item != null ? item.GetHashCode() : 0);

            return hashCode;
        }

        /// <summary>
        /// Calculates a unique identifier based on the affine transformation algorithm.
        /// </summary>
        /// <param name="items">The identifiers to get a unique number from.</param>
        /// <returns>The resulting unique identifier.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        public static long CreateDeterministicUniqueIdentifier(IEnumerable<long> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            unchecked
            {
                // Both constants are used as they are; changing either one changes every
                // identifier already produced.
                var result = 3074457345618258791UL;
                foreach (var item in items)
                {
                    // Each long is cut to its low 32 bits and then sign-extended. Inputs that
                    // differ only in the upper 32 bits give the same result, and -1 becomes
                    // ulong.MaxValue.
                    var i = (int)item;
                    result += (ulong)i;
                    // Multiplication wraps modulo 2^64 under unchecked. An empty sequence returns
                    // the seed reinterpreted as a long.
                    result *= 3074457345618258799UL;
                }

                return (long)result;
            }
        }

        /// <summary>
        /// Calculates a unique identifier based on the affine transformation algorithm.
        /// </summary>
        /// <param name="items">The identifiers to get a unique number from.</param>
        /// <returns>The resulting unique identifier.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="items"/> is <see langword="null"/>.
        /// </exception>
        public static long CreateDeterministicUniqueIdentifier(params object[] items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // GetHashCode values are used, so a null element throws NullReferenceException, and
            // string results can differ between processes or runtimes.
            return CreateDeterministicUniqueIdentifier(items.Select(i => (long)i.GetHashCode()));
        }

        /// <summary>
        /// Check that a specified parameter isn't <see langword="null" />.
        /// </summary>
        /// <typeparam name="T">The type of parameter to check.</typeparam>
        /// <param name="value">The parameter to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the checked parameter.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value" /> is <see langword="null" />.
        /// </exception>
        public static T CheckNotNull<T>([ValidatedNotNull]this T value, string parameterName)
        {
            if (value == null)
                throw new ArgumentNullException(parameterName);

            return value;
        }

        /// <summary>
        /// Check that the specified parameter isn't <see langword="null" /> or empty.
        /// </summary>
        /// <typeparam name="T">The type of enumerable parameter to check.</typeparam>
        /// <param name="value">The parameter to check.</param>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <returns>The value of the checked parameter.</returns>
        /// <exception cref="ArgumentException">
        /// The specified value is <see langword="null" /> or empty.
        /// </exception>
        public static IEnumerable<T> CheckNotNullOrEmpty<T>([ValidatedNotNull] this IEnumerable<T> value, string parameterName)
        {
            // IsNullOrEmpty may enumerate the sequence once, which a lazy or single-use sequence
            // would then repeat or lose.
            if (value.IsNullOrEmpty())
                throw new ArgumentException("Value can't be null or empty.", parameterName);

            return value;
        }

        /// <summary>
        /// Deserializes the specified type from the XML file.
        /// </summary>
        /// <typeparam name="T">The type of items to deserialize.</typeparam>
        /// <param name="filePath">The source XML file path.</param>
        /// <returns>The result deserialized object.</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="filePath"/> is <see langword="null" />, empty or doesn't exist.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during deserialization. The original exception is available using the
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static T DeserializeData<T>(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            // The file can still vanish between this check and the open, in which case FileStream
            // throws.
            if (!File.Exists(filePath))
                throw new ArgumentException("Specified file path doesn't exist.", "filePath");

            // The stream is disposed once deserialization finishes, and also if it throws.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                return DeserializeData<T>(fs);
        }

        /// <summary>
        /// Deserializes a value of the specified type from the XML file asynchronously.
        /// </summary>
        /// <typeparam name="T">The type of items to deserialize.</typeparam>
        /// <param name="filePath">The source XML file path.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> that can
        /// be used to cancel the operation.</param>
        /// <returns>The result deserialized object.</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="filePath"/> is <see langword="null" />, empty or doesn't exist.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during deserialization. The original exception is available using the
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static Task<T> DeserializeDataAsync<T>(string filePath, CancellationToken cancellationToken)
        {
            // A token that is already cancelled stops the task from starting. Once deserialization
            // has begun, the token is not observed.
            return Task.Run(() => DeserializeData<T>(filePath), cancellationToken);
        }
        
        /// <summary>
        /// Deserializes a value of the specified type from a <see cref="Stream"/>.
        /// </summary>
        /// <typeparam name="T">The type of items to deserialize.</typeparam>
        /// <param name="stream">The <see cref="Stream"/> to read the serialized data from.</param>
        /// <returns>The result deserialized object.</returns>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during deserialization. The original exception is available using the
        /// <see cref="Exception.InnerException"/> property.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The stream can't be null or not readable.
        /// </exception>
        public static T DeserializeData<T>(Stream stream)
        {
            // Stream.Null is rejected because deserializing it would always fail on an empty
            // document.
            if (stream == null || stream == Stream.Null || !stream.CanRead)
                throw new ArgumentException("The stream can't be null or not readable.", "stream");

            // The serializer is built from the declared type T, so a derived runtime type needs
            // XmlInclude or it fails.
            var serializer = new XmlSerializer(typeof(T));

            // The stream is read from its current position and is not disposed here.
            return (T)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Deserializes a value of the specified type from a <see cref="Stream"/>.
        /// </summary>
        /// <typeparam name="T">The type of items to deserialize.</typeparam>
        /// <param name="stream">The <see cref="Stream"/> to read the serialized data from.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> that can
        /// be used to cancel the operation.</param>
        /// <returns>The result deserialized object.</returns>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during deserialization. The original exception is available using the
        /// <see cref="Exception.InnerException"/> property.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The stream can't be null or not readable.
        /// </exception>
        public static Task<T> DeserializeDataAsync<T>(Stream stream, CancellationToken cancellationToken)
        {
            // The caller must keep the stream open until the task completes, since it is read on a
            // thread-pool thread.
            return Task.Run(() => DeserializeData<T>(stream), cancellationToken);
        }

        /// <summary>
        /// Serializes the specified data to the XML file.
        /// </summary>
        /// <typeparam name="T">The type of items to serialize.</typeparam>
        /// <param name="filePath">The XML file path to serialize data to.</param>
        /// <param name="data">The items to serialize.</param>
        /// <exception cref="ArgumentException">
        /// <paramref name="filePath"/> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during serialization. The original exception is available using the 
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static void SerializeData<T>(string filePath, T data)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentException("Value can't be null or empty.", "filePath");

            // A null data value with a reference type T is serialized by XmlSerializer as a nil
            // element rather than rejected.
            var serializer = new XmlSerializer(typeof(T));
            var settings = new XmlWriterSettings { Indent = true };
            // XmlWriter.Create creates the file or overwrites an existing one, and a missing
            // directory throws.
            using (var writer = XmlWriter.Create(filePath, settings))
                serializer.Serialize(writer, data);
        }

        /// <summary>
        /// Serializes the specified data to the XML file.
        /// </summary>
        /// <param name="filePath">The XML file path to serialize data to.</param>
        /// <param name="data">The items to serialize.</param>
        /// <exception cref="ArgumentException">
        /// <paramref name="filePath"/> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="data"/> is <see langword="null" />.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during serialization. The original exception is available using the 
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static void SerializeData(string filePath, object data)
        {
            SerializeData(filePath, data, true);
        }

        /// <summary>
        /// Serializes the specified data to the XML file.
        /// </summary>
        /// <param name="filePath">The XML file path to serialize data to.</param>
        /// <param name="data">The items to serialize.</param>
        /// <param name="writeEndDocumentOnClose"><see langword="true" /> to write the XML around the root
        /// item; otherwise, <see langword="false" />.</param>
        /// <exception cref="ArgumentException">
        /// <paramref name="filePath"/> is <see langword="null" /> or empty.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="data"/> is <see langword="null" />.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during serialization. The original exception is available using the 
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static void SerializeData(string filePath, object data, bool writeEndDocumentOnClose)
        {
            if (String.IsNullOrEmpty(filePath))
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            if (data == null)
                throw new ArgumentNullException("data");

            // The runtime type is used, so derived types serialize without XmlInclude, unlike the
            // generic overload.
            var serializer = new XmlSerializer(data.GetType());
            var settings = new XmlWriterSettings { Indent = true, WriteEndDocumentOnClose = writeEndDocumentOnClose };
            using (var writer = XmlWriter.Create(filePath, settings))
            {
                serializer.Serialize(writer, data);
                writer.Flush();
            }
        }

        /// <summary>
        /// Serializes an object to a <see cref="Stream"/>.
        /// </summary>
        /// <typeparam name="T">The type of items to serialize.</typeparam>
        /// <param name="stream">The the <see cref="Stream"/> to read the serialized
        /// data to.</param>
        /// <param name="data">The data to serialize.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="stream" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// An error occurred during serialization. The original exception is available using the 
        /// <see cref="Exception.InnerException" /> property.
        /// </exception>
        public static void SerializeData<T>(Stream stream, T data)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var serializer = new XmlSerializer(typeof(T));
            // CloseOutput=false leaves the caller's stream open after the writer is disposed. The
            // writer's dispose still flushes the buffered XML into it.
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
                serializer.Serialize(writer, data);
        }

        /// <summary>
        /// Indicates whether the current logged user has the administrative privileges.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the current logged user has administrative privileges;
        /// otherwise, <see langword="false" />.
        /// </returns> 
        public static bool IsUserAdmin()
        {
            // This checks the token's enabled membership in the built-in Administrators group. Under UAC
            // a filtered token may lack it, so a non-elevated administrator can return false.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent())
                .IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Concatenates the specified sequences into one flat sequence.
        /// </summary>
        /// <typeparam name="T">The type of item contained by the sequences.</typeparam>
        /// <param name="sequences">The sequences to join.</param>
        /// <returns>The resulting flat sequence.</returns>
        public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] sequences)
        {
            // A null array throws when the sequence is enumerated; a null inner sequence throws at
            // that point too.
            return sequences.SelectMany(x => x);
        }
        
        /// <summary>
        /// Gets the file version of the currently executing assembly.
        /// </summary>
        /// <returns>The version of the currently executing assembly.</returns>
        public static string GetExecutingAssemblyFileVersion()
        {
            // Assembly.Location is empty for assemblies loaded from bytes, and GetVersionInfo then
            // throws.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
