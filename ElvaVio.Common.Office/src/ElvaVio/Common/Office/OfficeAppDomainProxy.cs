using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace ElvaVio.Common.Office
{
    /// <summary>
    /// A host side proxy which wraps the creation of the Office processing stream.
    /// </summary>
    public sealed class OfficeAppDomainProxy : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Gets the paths for assembies that are required in the AppDomain.
        /// </summary>
        public static Collection<string> RequiredAssemblyLocations => new Collection<string>()
        {
            typeof(OfficeAppDomainProxy).Assembly.Location,
            typeof(DocumentFormat.OpenXml.Packaging.OpenXmlPackage).Assembly.Location
        };

        /// <summary>
        /// Dcuments open in the proxy instance domain.
        /// </summary>
        private Lazy<Dictionary<string, OpenXmlDocumentWrapper>> documents = new Lazy<Dictionary<string, OpenXmlDocumentWrapper>>(() => { return new Dictionary<string, OpenXmlDocumentWrapper>(StringComparer.OrdinalIgnoreCase); });

        /// <summary>
        /// Registers the assemblies.
        /// </summary>
        /// <param name="assemblyLocations">The assembly locations.</param>
        /// <exception cref="System.ArgumentNullException">assemblyLocations</exception>
        public void RegisterAssemblies(IEnumerable<string> assemblyLocations)
        { 
            if (assemblyLocations == null)
            {
                throw new ArgumentNullException("assemblyLocations");
            }

            // Each path is loaded into the domain that runs this instance, so types from those
            // assemblies resolve there. A path that cannot be loaded throws and stops the loop,
            // and the earlier ones stay loaded.
            foreach (var location in assemblyLocations)
            {
                Assembly.LoadFrom(location);
            }
        }

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy for this instance.
        /// </summary>
        /// <returns>
        /// An object of type <see cref="T:System.Runtime.Remoting.Lifetime.ILease"/> used to control the lifetime policy for this instance.
        /// This is the current lifetime service object for this instance if one exists; otherwise, a new lifetime service object initialized to the value of the <see cref="P:System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime"/> property.
        /// </returns>
        /// <exception cref="T:System.Security.SecurityException">The immediate caller does not have infrastructure permission.
        /// </exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so the remote object stays alive as long as the host
            // keeps its proxy, instead of being disconnected after the default lease time.
            return null;
        }

        /// <summary>
        /// Gets a stream from Open XML document's custom XML part.
        /// </summary>
        /// <param name="filePath">Office Open XML document's path on which to look the custom XML part.</param>
        /// <param name="documentType">Type of the OpenXML document.</param>
        /// <param name="expectedElement">Expected XML element in the custom XML part node.</param>
        /// <returns>A stream if a custom XML part is found in the document; otherwise, returns <c>null</c>.</returns>
        /// <exception cref="ArgumentNullException">Both <paramref name="filePath"/> and <paramref name="expectedElement"/> can't be null or empty.</exception>
        public Stream GetCustomXmlPartStream(string filePath, int documentType, string expectedElement)
        {
            // The int is cast to OpenXmlDocumentType below. An undefined value would make the
            // wrapper open no package at all, so it is rejected here.
            if (!Enum.IsDefined(typeof(OpenXmlDocumentType), documentType))
            {
                throw new ArgumentOutOfRangeException("documentType", "Value must be convertable to a value of OpenXmlDocumentType.");
            }

            OpenXmlDocumentWrapper doc = null;
            OpenXmlDocumentWrapper newDoc = null;
            try
            {
                // Keys compare ordinal ignoring case, so a path already held in any casing makes
                // Add throw. The new wrapper is then disposed in the finally block, which closes
                // its file handle. A path must be released before it can be opened again.
                newDoc = new OpenXmlDocumentWrapper(filePath, (OpenXmlDocumentType)documentType);
                documents.Value.Add(filePath, newDoc);
                doc = newDoc;
                // Clearing newDoc hands ownership to the dictionary, so the finally block does not
                // dispose a registered document.
                newDoc = null;
            }
            finally
            {
                if (newDoc != null)
                {
                    newDoc.Dispose();
                }
            }

            // The document stays open and registered until ReleaseDocument or Dispose, and the
            // returned stream reads from it.
            return doc.GetCustomXmlPartStream(expectedElement);
        }

        /// <summary>
        /// Releases the document.
        /// </summary>
        /// <param name="filePath">Document's file path.</param>
        public void ReleaseDocument(string filePath)
        {
            OpenXmlDocumentWrapper doc = null;
            if (documents.Value.TryGetValue(filePath, out doc))
            {
                // Removed before disposal so the dictionary never holds a disposed wrapper. An
                // unknown path does nothing.
                documents.Value.Remove(filePath);
                doc.Dispose();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Checking IsValueCreated avoids creating an empty dictionary only to dispose it.
            if (documents.IsValueCreated)
            {
                foreach (var item in documents.Value.Values)
                {
                    item.Dispose();
                }
            }
        }
    }
}
