using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Globalization;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Wrapper for CompositionContainer.
    /// </summary>
    internal class CompositionContainerWrapper : IDisposable
    {
        /// <summary>
        /// Creates the directory catalog.
        /// </summary>
        public CompositionContainerWrapper()
        {
            // An empty setting or one naming a directory that does not exist falls back to the
            // relative "DataAdapters" folder, which resolves against the process working directory
            // rather than the configured one.
            string configuredPath = ConfigurationManager.AppSettings.Get("DataAdapterPath");
            string path = !String.IsNullOrEmpty(configuredPath) && Directory.Exists(configuredPath) ? configuredPath : DataAdaptersFolder;
            // The catalog scans the folder once here and is shared by every container created
            // later, so this wrapper owns it and releases it in Dispose.
            directoryCatalog = new DirectoryCatalog(path);
        }

        /// <summary>
        /// Gets the data adapter with the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The data adapter</returns>
        public DataAdapter GetDataAdapter(int id)
        {
            // Each call builds a short-lived container over the shared catalog, so adapter
            // instances are created per call and the container is disposed after the value is
            // read.
            using (var container = new CompositionContainer(directoryCatalog))
            {
                try
                {
                    // Single throws InvalidOperationException when no adapter or more than one
                    // adapter carries this id; only type load failures are wrapped below.
                    return container.GetExports<DataAdapter, IDataAdapterIdentity>().Single(x => x.Metadata.Id == id).Value;
                }
                catch (ReflectionTypeLoadException reflectionTypeLoadLoadException)
                {
                    Logger.LogException(reflectionTypeLoadLoadException);
                    // LoaderExceptions holds the per-type causes, which the outer exception alone
                    // does not show, so each is logged before rethrowing.
                    if (reflectionTypeLoadLoadException.LoaderExceptions != null)
                    {
                        foreach (var exception in reflectionTypeLoadLoadException.LoaderExceptions)
                        {
                            Logger.LogException(exception, "LoaderException exception for ReflectionTypeLoadException:");
                        }
                    }
                    // The invariant culture keeps the id free of culture-specific digit grouping
                    // in the message.
                    throw new DataAdapterException("An error occurred while loading a data adapter (ID: " + id.ToString(CultureInfo.InvariantCulture) + ").", reflectionTypeLoadLoadException);
                }
            }
        }

        /// <summary>
        /// Gets the data adapters.
        /// </summary>
        /// <returns>Enumerable of all data adapters or empty enumerable.</returns>
        /// <exception cref="DataAdapterException">
        /// If a data adapter type could not be loaded.
        /// </exception>
        public IEnumerable<DataAdapter> GetDataAdapters()
        {
            using (var container = new CompositionContainer(directoryCatalog))
            {
                try
                {
                    // ToArray forces every adapter to be created while the container is still
                    // alive; a lazy sequence would be enumerated after disposal.
                    return container.GetExports<DataAdapter, IDataAdapterIdentity>().Select(x => { return x.Value; }).ToArray();
                }
                catch (ReflectionTypeLoadException reflectionTypeLoadLoadException)
                {
                    Logger.LogException(reflectionTypeLoadLoadException);
                    if (reflectionTypeLoadLoadException.LoaderExceptions != null)
                    {
                        foreach (var exception in reflectionTypeLoadLoadException.LoaderExceptions)
                        {
                            Logger.LogException(exception, "LoaderException exception for ReflectionTypeLoadException:");
                        }
                    }
                    // This is thrown only on type load failure; an empty folder yields an empty
                    // array instead.
                    throw new DataAdapterException("No data adapters found..", reflectionTypeLoadLoadException);
                }
            }
        }

        /// <summary>
        /// <para>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</para>
        /// </summary>
        public void Dispose()
        {
            directoryCatalog.Dispose();
        }

        /// <summary>
        /// The directory catalog.
        /// </summary>
        private readonly DirectoryCatalog directoryCatalog;

        /// <summary>
        /// The DataAdapter folder name.
        /// </summary>
        private const string DataAdaptersFolder = "DataAdapters";
    }
}
