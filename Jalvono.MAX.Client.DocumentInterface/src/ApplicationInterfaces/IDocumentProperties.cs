using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
    /// <summary>
    /// Encapsulates the properties of a MAX document types.  Derived classes are created for each 
    /// Office document type.
    /// </summary>
    public interface IDocumentProperties
    {
        ObjectType GetDocumentObjectType();
        ObjectType GetLocalDocumentObjectType();
        string GetLocalFileExtension();
        string GetLocalFileSaveFilterOption();
        string GetLocalFileSaveDefaultExt();
        string GetLocalFileOpenFilterOption();
        string GetLocalFileOpenDefaultExt();

        string GetWorkspaceFileNamePrefix();

        string GetMetaDataCacheName();
        
        /// <summary>
        /// Offset added to node label indexes; differs by document type.
        /// </summary>
        int NodeLableIndexOffset { get; }
        bool SupportsHierarchies { get; }
        bool SupportsQueries { get; }
        bool SupportsOrphans { get; }
        bool SupportsSections { get; }
        bool SupportsRoundBasedWorkFlow { get; }
        bool SupportsExcelLinking { get; }

        bool SupportsQueryViewToolStrip { get; }
        OfficeAppType ApplicationType { get; }

        /// <summary>
        /// The default filename that should be used to save a document
        /// </summary>
        string DefaultFileName { get; }

        /// <summary>
        /// Used by Design templates.  Is null for adapters
        /// </summary>
        DocumentContainerIdentity ContainerId { get; }
    }
}
