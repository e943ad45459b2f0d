/*
 * Gives a link-management dialog its actions for one document, mostly by forwarding to the Word
 * interaction manager or to a new LinkManagementProvider built for the stored document identity.
 * The manager is reached either through the
 * ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr
 * instance or through static WordControlsInteractionManager calls. The document identity and note
 * tagger are set once in the constructor and passed along with each call that needs them. The
 * model holds no other state, and list results come back as LinkedFolioDisplayInfo rows for the
 * view to show.
 */
using System.Collections.Generic;
using System.Drawing;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Managers.DataProviders;
using Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public class LinkManagerModel
    {
        private readonly DocumentContainerIdentity documentId;
        private readonly INoteTagger noteTagger;

        public LinkManagerModel(DocumentContainerIdentity documentId, INoteTagger noteTagger)
        {
            this.documentId = documentId;
            this.noteTagger = noteTagger;
        }

        /// <summary>
        /// Forwards the selected source and block ids to the manager, which fills the out list; the
        /// return value tells the caller whether that list is worth using.
        /// </summary>
        public bool TryUpdateSelectedLinks(List<string> sourceIds, List<string> blockIds, out List<LinkedFolioDisplayInfo> results)
        {
            return ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.TryUpdateSelectedLinks(documentId, noteTagger,
                sourceIds, blockIds, out results);
        }

        /// <summary>
        /// Each call builds a fresh provider for this document rather than keeping one, as the
        /// status and checkout methods below also do.
        /// </summary>
        public void ChangeFormatting(System.Guid blockId, System.Guid linkFolioId, System.Guid sourceId, string newFormat)
        {
            var linkMgr = new LinkManagementProvider(documentId);
            linkMgr.ChangeFormatting(blockId, linkFolioId, sourceId, newFormat);
        }

        public void HighlightDestination(System.Guid blockId, string location)
        {
            // The location string is matched against the Table enum name, so any other value,
            // including null, takes the paragraph branch.
            if (location == CrossfireLinkingLocation.Table.ToString())
            {
                ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.HighlightDestination(blockId);
            }
            else
            {
                ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.HighlightDestinationParagraph(blockId);
            }
        }

        /// <summary>
        /// Takes the same table-or-paragraph branch as HighlightDestination, then opens the linked
        /// item; the open call gets no block id, only the document and tagger, so it works from the
        /// current selection.
        /// </summary>
        public void OpenSource(System.Guid blockId, string location)
        {
            if (location == CrossfireLinkingLocation.Table.ToString())
            {
                ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.HighlightDestination(blockId);
            }
            else
            {
                ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.HighlightDestinationParagraph(blockId);
            }
            ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.OpenLinkedItemForCurrentSelection(documentId, noteTagger);
        }

        /// <summary>
        /// Returns an empty list rather than null when the manager returns null, so the view can
        /// always be given the result.
        /// </summary>
        public List<LinkedFolioDisplayInfo> BreakExcelLink(List<string> blockIds)
        {
            var results = new List<LinkedFolioDisplayInfo>();
            var lfis = WordControlsInteractionManager.BreakExcelLink(this.documentId, blockIds);
            if (lfis != null)
            {
                results = new LinkManagementProvider(this.documentId).TransformLinkInfoToLinkDisplay(lfis);
            }
            return results;
        }

        /// <summary>
        /// The manager fills newSourceInfo through the ref argument when it finds a new source; if
        /// that fails or leaves it null, no block is changed and an empty list is returned.
        /// </summary>
        public List<LinkedFolioDisplayInfo> ChangeSource(List<string> blockIds)
        {
            var results = new List<LinkedFolioDisplayInfo>();

            LibraryObjectHeader newSourceInfo = null;
            var success = ControlsInteractionManager<WordControlsInteractionManager, DynamicTabbedActionPane>.TheMgr.GetNewExcelLinkSource(ref newSourceInfo);
            if (success && newSourceInfo != null)
            {
                results = WordControlsInteractionManager.UpdateSourceInfo(this.documentId, blockIds, newSourceInfo);
            }

            return results;
        }

        /// <summary>
        /// True when the document allows document-level operations for this document identity.
        /// </summary>
        public bool DetermineDocumentCheckedOut()
        {
            return DocumentDataManager.TheMgr.AllowDocumentLevelOperations(this.documentId);
        }

        /// <summary>
        /// Asks a provider whether the given block's section is locked for editing by the current
        /// user.
        /// </summary>
        public bool DetermineSectionCheckedOut(System.Guid blockId)
        {
            var linkMgr = new LinkManagementProvider(this.documentId);
            return linkMgr.IsSectionLockedForEditByCurrentUser(blockId);
        }

        public string GetStatusMessage(List<LinkedFolioDisplayInfo> lfdis)
        {
            var linkMgr = new LinkManagementProvider(documentId);
            return linkMgr.GetStatusMessage(lfdis);
        }

        public Color GetStatusMessageColor(List<LinkedFolioDisplayInfo> lfdis)
        {
            var linkMgr = new LinkManagementProvider(documentId);
            return linkMgr.GetStatusMessageColor(lfdis);
        }
    }
}
