using System;
using System.Drawing;
using System.Windows.Forms;

using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.Data;

namespace Briterel.Crossfire.WordDesigner
{
    /// <summary>
    /// Keeps track of a <see cref="TaggingParagraph"/> and <see cref="LinkManager"/>, making sure
    /// that only one is shown at a time.
    /// </summary>
    sealed class DialogsClient
    {
        /// <summary>
        /// Gets or sets the <see cref="FormDetailTaggingParagraphs"/> to use.
        /// </summary>
        public FormDetailTaggingParagraphs TaggingParagraph { get; set; }

        /// <summary>
        /// Gets the <see cref="LinkManagerPresenter"/> to use.
        /// </summary>
        public LinkManagerPresenter LinkManager { get; private set; }
        
        /// <summary>
        /// Gets a value indicating whether this instance is showing a <see cref="FormDetailTaggingParagraphs"/>.
        /// </summary>
        public bool IsShowingTaggingParagraph { get { return TaggingParagraph != null; } }

        /// <summary>
        /// Gets a value indicating whether this instance is showing a <see cref="LinkManagerPresenter"/>.
        /// </summary>
        public bool IsShowingLinkManager { get { return LinkManager != null; } }

        /// <summary>
        /// Closes the <see cref="FormDetailTaggingParagraphs"/>.
        /// </summary>
        /// <returns><c>true</c> if <see cref="TaggingParagraph"/> had a value, otherwise <c>false</c>.</returns>
        public bool CloseTaggingParagraph()
        {   
            if (TaggingParagraph == null)
            {
                return false;   
            }

            // The form is closed before it is disposed. Clearing the property afterwards makes
            // IsShowingTaggingParagraph false, and a second call then returns false.
            TaggingParagraph.Close();
            TaggingParagraph.Dispose();
            TaggingParagraph = null;
            return true;
        }

        /// <summary>
        /// Closes the <see cref="LinkManagerPresenter"/>.
        /// </summary>
        public void CloseLinkManager()
        {
            if (LinkManager == null)
            {
                return;
            }

            LinkManager.Dispose();
            // With the property cleared, IsShowingLinkManager reports false and a repeated call
            // does nothing.
            LinkManager = null;
        }

        /// <summary>
        /// Shows the given <see cref="LinkManagerPresenter"/>.
        /// </summary>
        /// <param name="parentWindow">The parent window that the dialog will be shown with</param>
        /// <param name="linkManagerModel">The model to be used by the <see cref="LinkManagerPresenter"/>.</param>
        /// <param name="linkedFolioDisplayInfo">The list of <see cref="LinkedFolioDisplayInfo"/> to display in the form.</param>
        /// <param name="path">The path to the model document.</param>
        /// <param name="message">The message to display to the user.</param>
        /// <param name="messageColor">The color that the message should be displayed in.</param>
        /// <exception cref="ArgumentNullException"><c>parentWindow</c> is <c>null</c>.</exception>
        public void ShowLinkManager(
            IWin32Window parentWindow, 
            LinkManagerModel linkManagerModel, 
            System.Collections.Generic.IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo,
            string path,
            string message,
            Color messageColor)
        {
            // Only parentWindow is checked. The model, display info, path and message are passed
            // on as given, null included.
            if (parentWindow == null)
            {
                throw new ArgumentNullException("parentWindow");
            }

            // A client holds at most one link manager. Any existing one is disposed before a new
            // one replaces it.
            if (LinkManager != null)
            {
                CloseLinkManager();
            }

            var view = new LinkManagerView() { Path = path };
            // The status text and color are set only for a non-empty message. Otherwise the view
            // keeps its own defaults and messageColor is ignored.
            if (!string.IsNullOrEmpty(message))
            {
                view.StatusMessage = message;
                view.StatusMessageColor = messageColor;
            }
            LinkManager = new LinkManagerPresenter(linkManagerModel, view, DocumentData.MyDesignTemplate);

            // The display info is assigned after the presenter is built and before ShowView, so
            // the view already has the list when it appears.
            view.LinkedFolioDisplayInfo = linkedFolioDisplayInfo;
            LinkManager.ShowView(parentWindow);
        }
    }
}
