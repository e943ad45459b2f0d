using System;
using System.Linq;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Client.SessionManager;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using ElvaVio.OfficeConnect.Reporting.Clients;


namespace Jalvono.MAX.Crossfire.Managers.DataProviders
{
    /// <summary>
    /// The FolioProvider class is a data provider for the folio presenter.
    /// </summary>
    public class FolioProvider : BaseProvider, Jalvono.MAX.Crossfire.Presenters.Folio.Interfaces.IFolioProvider
    {
        /// <summary>
        /// Default Class constructor.
        /// </summary>
        public FolioProvider()
        {
            
        }

        public void UpdateContentSection(DocumentContainerIdentity documentContainerId, ContentData data)
        {
            // Content that is not loaded in the document data is skipped without error, and the
            // design template is left as it is.
            if (DocumentDataMgr.GetContentDocument(documentContainerId) != null)
            {
                DocumentDataMgr.UpdateContentSection(documentContainerId, data);

                //if the user changed the title, we need to update this map to it's new Design Data Caption
                if (data.Reason.Equals("Update Title", StringComparison.OrdinalIgnoreCase))
                {
                    //find the Content Section
                    string caption = DocumentDataMgr.GetContentSections(documentContainerId).Where(x => x.RecId == data.Id).Select(x => x.Name).DefaultIfEmpty(String.Empty).FirstOrDefault();
                    // The caption is read back after the update so that the title shown comes from
                    // the stored section. When no section matches, an empty caption is set rather
                    // than skipping the call.
                    DocumentData.MyDesignTemplate.SetContentSectionTitle(data.Id, caption);
                }
            }
        }

        /// <summary>
        /// Determines if the current user has locked the document or content section for editing
        /// </summary>
        /// <param name="documentContainerId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsLockedForEdit(DocumentContainerIdentity documentContainerId, Guid id)
        {
            // This fails closed: a missing document, or a missing section, reports locked so the
            // caller will not allow editing.
            bool locked = true; //default to locked

            ContentDocument document = DocumentDataMgr.GetContentDocument(documentContainerId);

            if (document != null)
            {
                // This takes the user from the session singleton, not from the SessionManager
                // property, so a session manager set on this provider is not used here.
                string user = SessionMgr.TheMgr.CurrentUser.UserName;

                // Guid.Empty means the lock on the whole document; any other id means the lock on
                // that content section.
                if (id == Guid.Empty)
                {
                    locked = document.IsLockedForEdit(user);
                }
                else
                {
                    ContentSection section = document.GetContentSection(id);

                    if (section != null)
                    {
                        locked = section.IsLockedForEdit(user);
                    }
                }
            }

            return locked;
        }


    }
}
