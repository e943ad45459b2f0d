/*
 * Connects a LinkManagerView to a LinkManagerModel: the constructor subscribes to nine view
 * events, and each handler reads the view's selection or current-row properties, calls the model,
 * and writes the results back to the view. Rows returned by an update or a source change are
 * merged with the rows the view already shows, so blocks that were not touched stay listed.
 * Release and closing both remove the subscriptions, closing also disposes the view, and Dispose
 * disposes the view unless it is already disposed. ShowView needs a non-null parent window and
 * takes the sheet name from the design template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    public sealed class LinkManagerPresenter : ILinkManagerPresenter, IDisposable
    {
        public bool ShowErrorMessageUI = true;
        public string ErrorMessage = null;
        public LinkManagerModel MyModel;
        private LinkManagerView view = null;
        private bool disposedValue;
        private readonly IDesignTemplate provider;

        public LinkManagerPresenter(LinkManagerModel model, LinkManagerView view, IDesignTemplate designTemplate)
        {
            this.view = view;
            MyModel = model;
            provider = designTemplate;
            SubscribeEvents();
        }

        /// <summary>
        /// Rejects a null parent before anything is shown.
        /// </summary>
        public void ShowView(IWin32Window parentWindow)
        {
            if (parentWindow == null)
            {
                throw new ArgumentNullException(nameof(parentWindow));
            }

            view.ShowView(MyModel, provider.GetActiveSheetName(), parentWindow);
        }

        public void Release()
        {
            UnSubscribeEvents();
        }

        /// <summary>
        /// The view is updated only when the model reports success; on failure the status and rows
        /// already shown stay unchanged.
        /// </summary>
        private void ViewUpdateSelected(object sender, EventArgs eventArgs)
        {
            var sourceIds = view.SelectedSourceIds;
            var blockIds = view.SelectedBlockIds;
            
            List<LinkedFolioDisplayInfo> resultsToUse;
            if (MyModel.TryUpdateSelectedLinks(sourceIds, blockIds, out resultsToUse))
            {
                view.StatusMessage = MyModel.GetStatusMessage(resultsToUse);
                view.StatusMessageColor = MyModel.GetStatusMessageColor(resultsToUse);
                view.LinkedFolioDisplayInfo = MergeFolioDisplayItems(resultsToUse);
            }
        }

        /// <summary>
        /// The returned rows replace the view's list directly, without the merge used by update and
        /// change-source.
        /// </summary>
        private void ViewBreakLinkSelected(object sender, EventArgs eventArgs)
        {
            view.LinkedFolioDisplayInfo = MyModel.BreakExcelLink(view.SelectedBlockIds);
        }

        private void ViewChangeSourceSelected(object sender, EventArgs eventArgs)
        {
            view.LinkedFolioDisplayInfo = MergeFolioDisplayItems(MyModel.ChangeSource(view.SelectedBlockIds));
        }

        private void ViewCloseSelected(object sender, EventArgs eventArgs)
        {
            CloseView(DialogResult.OK);
        }

        /// <summary>
        /// Handlers are detached first so that no view event reaches this presenter while the view
        /// closes and is disposed.
        /// </summary>
        private void CloseView(DialogResult dr)
        {
            UnSubscribeEvents();
            view.CloseView(dr);
            view.Dispose();
        }

        private void ViewChangeFormatHandler(object sender, EventArgs eventArgs)
        {
            MyModel.ChangeFormatting(view.CurrentBlockId, view.CurrentLinkFolioId, view.CurrentSourceId, view.NewFormat);
        }

        private void ViewHighlightDestinationHandler(object sender, EventArgs eventArgs)
        {
            MyModel.HighlightDestination(view.CurrentBlockId, view.CurrentLocation); 
        }

        private void ViewOpenSourceHandler(object sender, EventArgs eventArgs)
        {
            MyModel.OpenSource(view.CurrentBlockId, view.CurrentLocation);
        }

        /// <summary>
        /// The view raises this event to pull the checkout state, and the handler answers by
        /// setting the view's flag.
        /// </summary>
        private void ViewDetermineDocumentCheckedOutHandler(object sender, EventArgs eventArgs)
        {
            view.DocumentCheckedOut = MyModel.DetermineDocumentCheckedOut();
        }

        private void ViewDetermineSectionCheckedOutHandler(object sender, EventArgs eventArgs)
        {
            view.SectionCheckedOut = MyModel.DetermineSectionCheckedOut(view.CurrentBlockId);
        }

        private void SubscribeEvents()
        {
            view.UpdateSelected += ViewUpdateSelected;
            view.ChangeSourceSelected += ViewChangeSourceSelected;
            view.BreakLinkSelected += ViewBreakLinkSelected;
            view.CloseSelected += ViewCloseSelected;
            view.ChangeFormatSelected += ViewChangeFormatHandler;
            view.HighlightDestinationSelected += ViewHighlightDestinationHandler;
            view.OpenSourceSelected += ViewOpenSourceHandler;
            view.DetermineDocumentCheckedOut += ViewDetermineDocumentCheckedOutHandler;
            view.DetermineSectionCheckedOut += ViewDetermineSectionCheckedOutHandler;
        }

        private void UnSubscribeEvents()
        {
            view.UpdateSelected -= ViewUpdateSelected;
            view.ChangeSourceSelected -= ViewChangeSourceSelected;
            view.BreakLinkSelected -= ViewBreakLinkSelected;
            view.CloseSelected -= ViewCloseSelected;
            view.ChangeFormatSelected -= ViewChangeFormatHandler;
            view.HighlightDestinationSelected -= ViewHighlightDestinationHandler;
            view.OpenSourceSelected -= ViewOpenSourceHandler;
            view.DetermineDocumentCheckedOut -= ViewDetermineDocumentCheckedOutHandler;
            view.DetermineSectionCheckedOut -= ViewDetermineSectionCheckedOutHandler;
        }

        /// <summary>
        /// Changes and returns the list passed in, appending each currently shown row whose BlockId
        /// is not among the fresh rows. For example, fresh rows for blocks A and B, with A and C
        /// shown, give A and B from the fresh list followed by the old C row.
        /// </summary>
        private List<LinkedFolioDisplayInfo> MergeFolioDisplayItems(List<LinkedFolioDisplayInfo> lfdis)
        {
            var results = lfdis;
            // A copy of the shown rows is taken before the fresh list is extended.
            var existing = view.LinkedFolioDisplayInfo.ToList();
            var freshBlockIds = lfdis.Select(a => a.BlockId).ToList();
            foreach (var lfdi in existing)
            {
                if (!freshBlockIds.Contains(lfdi.BlockId))
                { 
                    results.Add(lfdi);
                }
            }

            return results;
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing; the view may already have been disposed
        /// by CloseView, so it is disposed here only if it is still alive.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (!view.IsDisposed)
                    {
                        view.Dispose();
                        view = null;
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// The class is sealed and has no finalizer, so only this disposing path runs.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
