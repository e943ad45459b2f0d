using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ElvaVio.OfficeConnect.DocumentModel {
    /// <summary>
    /// The repository of the parts that are exports of this extension
    /// </summary>
    internal sealed class ExportFactoryRepository : IDisposable {
        /// <summary>
        /// Lock object that is used to prevent disposing of the class while it's being accessed by multiple parallel threads.  
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
#pragma warning disable SA1401 // Fields must be private
        private static readonly Lazy<ExportFactoryRepository> instance = new Lazy<ExportFactoryRepository>(() => new ExportFactoryRepository());
#pragma warning restore SA1401 // Fields must be private

        /// <summary>
        /// Composition Container for resolving the exported types
        /// </summary>
        private readonly CompositionContainer container;

        /// <summary>
        /// Catalog backing the composition container; it lives as long as the container does.
        /// </summary>
        private readonly AggregateCatalog catalog;

        /// <summary>
        /// Configuration key for retrieving a list of assemblies names that implement sheet definitions
        /// </summary>
        private const string DocumentModelsAssembliesConfigKey = "DocumentModelAssemblies";

        /// <summary>
        /// Delimiter used for splitting assemblies names that implement sheet definitions
        /// </summary>
        private const string Delimiter = ",";

        /// <summary>
        /// Indicating whether or not this instance (uniquely assigned on construction) has been disposed of.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Gets the repository instance.
        /// </summary>
        public static ExportFactoryRepository Instance => instance.Value;

        /// <summary>
        /// Finalizes an instance of the <see cref="ExportFactoryRepository" /> class.
        /// </summary>
        ~ExportFactoryRepository() {
            Dispose(false);
        }

        /// <summary>
        /// The factories of all exported parts that implement the IDocumentDefinition interface.
        /// </summary>
        [ImportMany(typeof(IDocumentDefinition))]
#pragma warning disable CA2227 // Collection properties should be read only
        public IEnumerable<ExportFactory<IDocumentDefinition, ISerializationName>> DocumentDefinitionFactories { get; private set; }
#pragma warning restore CA2227 // Collection properties should be read only

        /// <summary>
        /// The factories of all exported parts that implement the ISheetDefinition interface.
        /// </summary>
        [ImportMany(typeof(ISheetDefinition))]
#pragma warning disable CA2227 // Collection properties should be read only
        public IEnumerable<ExportFactory<ISheetDefinition, ISerializationName>> SheetDefinitionFactories { get; private set; }
#pragma warning restore CA2227 // Collection properties should be read only

        /// <summary>
        /// The factories of all the Parts that are exports of this extension
        /// </summary>
        [ImportMany(typeof(Part))]
#pragma warning disable CA2227 // Collection properties should be read only
        public IEnumerable<ExportFactory<Part, ISerializationName>> PartFactories { get; private set; }
#pragma warning restore CA2227 // Collection properties should be read only

        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose() {
            Dispose(true);
            // After an explicit dispose, the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hide/block the default constructor so nobody instanstiates this class directly.
        /// </summary>
        private ExportFactoryRepository() {
            // A missing or empty setting throws from inside the Lazy factory, and Lazy caches that
            // exception, so every later Instance access rethrows it.
            string config = ConfigurationManager.AppSettings.Get(DocumentModelsAssembliesConfigKey);

            if (string.IsNullOrEmpty(config)) {
                throw new InvalidOperationException(FormattableString.Invariant($"Configuration not found - {DocumentModelsAssembliesConfigKey}."));
            }

            // Each comma-separated entry is used as given as a file search pattern in the
            // application base directory, so "A.dll,B.dll" gives two catalogs.
            IEnumerable<DirectoryCatalog> assemblyCatalogs = config.Split(Delimiter.ToCharArray()).Select(s => new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, s));
            this.catalog = new AggregateCatalog(assemblyCatalogs);
            container = new CompositionContainer(this.catalog);
            // Fills the three ImportMany properties from the catalogs; a composition error
            // surfaces here and so also through Instance.
            container.ComposeParts(this);
        }

        /// <summary>
        /// Dispose of this instance, freeing any resources in use.
        /// </summary>
        /// <param name="disposing">If you are disposing intentionally, set to true.  This prevents pushing onto finalize.</param>
        private void Dispose(bool disposing) {
            // The finalizer path passes false and returns here, leaving the container alone
            // because it may already have been finalized.
            if (!disposing || this.isDisposed) {
                return;
            }

            lock (this.lockObject) {
                // Checked again under the lock so that two threads disposing at once dispose the
                // container only once.
                if (this.isDisposed) {
                    return;
                }

                if (this.container != null) {
                    this.container.Dispose();
                }

                if (this.catalog != null) {
                    this.catalog.Dispose();
                }

                this.isDisposed = true;
            }
        }
    }
}
