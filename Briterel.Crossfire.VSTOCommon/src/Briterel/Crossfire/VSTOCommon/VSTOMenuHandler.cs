/*
 * Serves as the COM-visible ribbon callback handler for Word. GetCustomUI builds the ribbon XML
 * from embedded resources, and InitialRibbonLoadHandler stores the ribbon object and records, for
 * each control ID in the shared ribbon resource, the IDs of its descendants. InvalidateControl
 * uses that lookup so that refreshing one ID refreshes everything beneath it, and it does nothing
 * until the ribbon has been stored. Menu callbacks send cut, copy, paste and table edits to
 * VSTOController.TheMgr while a session is logged in. The highlighting callbacks keep the active
 * document's CurrentHighlightTypes and the predefined review filter in step, using FilterType to
 * convert between the two.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using ElvaVio.Common;
using ElvaVio.Common.Office;
using ElvaVio.Common.Office.CustomUi;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Service.Contract;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Crossfire.Data.Document;
using Microsoft.Office.Core;
using Briterel.Crossfire.VSTOCommon.Interfaces;

namespace Briterel.Crossfire.VSTOCommon
{
    // ReSharper disable once UnusedMember.Global
    [ComVisible(true)]
    public class VSTOMenuHandler : CustomUiManager
    {
        /// <summary>
        /// Maps a control ID to the IDs of every descendant reachable through child elements that
        /// carry an id. Only controls with at least one such descendant get an entry, and it is
        /// filled once, during InitialRibbonLoadHandler.
        /// </summary>
        private readonly Dictionary<string, List<string>> ribbonControls =
            new Dictionary<string, List<string>>();

        /// <summary>
        /// Holds the package returned by the most recent filter run in ShowLinkedResults. It is
        /// null if that call returned null.
        /// </summary>
        private FilterParameterPackage lastPredefinedFilterPackage;

        //Retrieve the objectReference of the Ribbon Object for Ribbon refreshing (Use to disable Ribbon objects
        //and to set up specific button configurations
        protected IRibbonUI ApplicationRibbon { get; private set; }

  
        public void TaskPaneVisibleChanged(object sender, EventArgs e)
        {
            // Makes Word query the pane button's callbacks again, so its state follows the task
            // pane's real visibility.
            InvalidateControl("ShowLinksPane");
        }

        public override string GetCustomUI(string RibbonID)
        {
            Logger.WriteVerbose("GetCustomUI called by Word");

            var officeVersion = OfficeHelper.GetApplicationVersion(OfficeAppType.Word);
            var resourceAssembly = Assembly.GetExecutingAssembly();
            //source, context menu
            VSTOController.TheMgr.IsOffice2010OrHigher = true;
            string fileName = null;
            // Only Office 2010 gets the 2010 template; every other detected version falls through
            // to the 2013 template.
            if (officeVersion == OfficeVersion.Office2010)
            {
                fileName = "Briterel.Crossfire.VSTOCommon.RibbonResources.Crossfire.2010.xml";
            }
            else
            {
                fileName = "Briterel.Crossfire.VSTOCommon.RibbonResources.Crossfire.2013.xml";
            }

            XmlDocument source = new XmlDocument();
            XmlDocument contextMenu = new XmlDocument();

            using (var sourceStream = resourceAssembly.GetManifestResourceStream(fileName))
            using (var contextMenuStream = resourceAssembly.GetManifestResourceStream("Briterel.Crossfire.VSTOCommon.RibbonResources.Crossfire.Ribbon.xml"))
            {
                // The version template supplies the outer customUI document, and the shared
                // Ribbon.xml supplies the ribbon content and context menus merged into it.
                source.Load(sourceStream);
                contextMenu.Load(contextMenuStream);

                // Both documents are queried under the 2009 customUI namespace with the prefix
                // "office". Elements in any other namespace do not match, and the merge steps that
                // depend on them are skipped.
                var namespaceManager = new XmlNamespaceManager(source.NameTable);
            namespaceManager.AddNamespace("office", "http://schemas.microsoft.com/office/2009/07/customui");

            var ribbon = source.SelectSingleNode("//office:ribbon", namespaceManager);
            var contextMenuRibbon = contextMenu.SelectSingleNode("//office:ribbon", namespaceManager);

            // replace xml/ribbon nodes from context menu with equivalent nodes from
            if (ribbon != null && contextMenuRibbon != null)
            {
                // Swaps everything inside the template's ribbon element for the shared content,
                // while the template's own ribbon element and its attributes stay in place.
                ribbon.InnerXml = contextMenuRibbon.InnerXml;
            }

            var source_contextMenus = contextMenu.SelectSingleNode("//office:contextMenus", namespaceManager);
            var target_contextMenus = source.SelectSingleNode("//office:contextMenus", namespaceManager);

            // Context menus are copied only when the template has none of its own; an existing
            // contextMenus element in the template is left as it is.
            if (source_contextMenus != null && target_contextMenus == null)
            {
                target_contextMenus = source.SelectSingleNode("//office:customUI", namespaceManager);
                // ImportNode makes a deep copy owned by the target document, which AppendChild
                // requires when moving nodes between documents.
                var importedContextMenu = source.ImportNode(source_contextMenus, true);
                target_contextMenus.AppendChild(importedContextMenu);
            }
          }
            // Word receives the merged template as one XML string.
            return source.OuterXml;
        }

        public void InitialRibbonLoadHandler(IRibbonUI ribbon)
        {
            Logger.WriteVerbose("OnLoad method called by Word");

            // A null ribbon is only logged and is still stored, so later InvalidateControl calls
            // log and return without effect.
            Logger.WriteIf(ribbon == null, TraceEventType.Error, "Ribbon object is null, but shouldn't be.");

            //Initialize the Ribbon and store the reference
            LoadRibbonIDs();
            ApplicationRibbon = ribbon;
        }

        //load the list of ribbon control IDs that need to be refreshed for dynamic updates (e.g. checkbox state)
        private void LoadRibbonIDs()
        {
            // Any failure while reading the resource is logged and swallowed, which can leave the
            // lookup partly built. InvalidateControl then invalidates the single requested ID for
            // controls that have no entry.
            try
            {
                var file = "Briterel.Crossfire.VSTOCommon.RibbonResources.Crossfire.Ribbon.xml";

                var xmldoc = new XmlDocument();

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file))
                    xmldoc.Load(stream);

                // build a dictionary of available controls and a semicolon delimited list of supported child controls
                var allControls = xmldoc.SelectNodes("//*[ @id ]"); //select child nodes with ID

                // Every element with an id, at any depth, is visited. A control already filled as
                // someone's descendant is answered from the lookup instead of being walked again.
                foreach (XmlNode control in allControls)
                    LoadRibbonControl(control);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns all descendant IDs of the node by recursing into child elements that have an id.
        /// A child element without an id is not descended into, so controls nested under it are not
        /// found. Example: a group G holding button A and menu M, where M holds button B, gives G
        /// -&gt; {A, M, B} and M -&gt; {B}, and A gets no entry.
        /// </summary>
        private string[] LoadRibbonControl(XmlNode node)
        {
            // The dictionary is used as a set: the value 1 means nothing, and the keys drop an ID
            // reached twice.
            var controls = new Dictionary<string, int>();
            var results = new string[] { };
            var nodeIdAttribute = node.Attributes["id"];

            // Elements with no id or an empty id produce an empty array and are not stored.
            if (nodeIdAttribute == null || string.IsNullOrEmpty(nodeIdAttribute.Value))
                return results;
            // Memoization: a node already computed returns a copy of its stored list.
            if (ribbonControls.ContainsKey(nodeIdAttribute.Value))
                return ribbonControls[nodeIdAttribute.Value].ToArray();

            var allControls = node.SelectNodes("*[ @id ]"); //find child nodes with an id attribute;

            if (allControls != null)
                foreach (XmlNode control in allControls)
                {
                    var child = control.Attributes["id"];
                    if (child != null)
                    {
                        controls[child.Value] = 1;

                        var childcontrols = LoadRibbonControl(control);
                        foreach (var subcontrol in childcontrols)
                            controls[subcontrol] = 1;
                    }
                }

            // Leaves are not stored, so they never enter the lookup.
            if (controls.Count == 0) return results;
            results = new string[controls.Count];
            controls.Keys.CopyTo(results, 0);
            ribbonControls[nodeIdAttribute.Value] = new List<string>(results);

            return results;
        }

        public void MenuToggleEventHandler(IRibbonControl ribbonEventControl, bool pressed, ref bool cancelDefault)
        {
            if (ribbonEventControl == null)
                return;
            var EventControl = ribbonEventControl.Id;
            // The ID is compared ignoring case; other toggle controls pass through with
            // cancelDefault left untouched.
            if (string.Compare(EventControl, "ReviewTrackChanges", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                //set track changes based on toggle button
                if (!VSTOController.TheMgr.IsProtected())
                {
                    // A protected document keeps its tracking state, but Word's own toggle is
                    // still cancelled below, so the press has no effect.
                    VSTOController.TheMgr.DocumentTrackChanges = pressed;
                    VSTOController.TheMgr.InvalidateRibbonControl("TrackChangesToggleButton");
                }

                cancelDefault = true;
            }
        }

        public bool GetEnabledEventHandler(IRibbonControl ribbonControl)
        {
            // Controls bound to this callback are enabled only while no one is logged in.
            return !VSTOController.TheMgr.IsLoggedIn;
        }

        /*
         * Dispatch event handling for Crossfire Ribbon Menu actions
         */
        public void MenuEventHandler(IRibbonControl ribbonEventControl, ref bool cancelDefault)
        {
            if (ribbonEventControl == null)
                return;

            var EventControl = ribbonEventControl.Id;
            // Word's own command runs by default; a case sets cancelDefault to true only when it
            // takes over the action.
            cancelDefault = false;

            try
            {
                // if we ever see a warning/exception about a control id here then it needs to be added to the control file somewhere. The controls we call out
                //  in this list should not be in other standard menus that we are not handling. For example the menu tables insert/rows/ ... are not in this list
                //  and thus call through this event handler but nothing gets executed.
                switch (EventControl)
                {
                    case "Cut":
                        if (VSTOController.TheMgr.IsLoggedIn)
                        {
                            // Word's cut goes ahead only when the controller confirms it. A
                            // refusal cancels it.
                            cancelDefault = VSTOController.TheMgr.ConfirmCutOperation() ? false : true;
                        }
                        break;
                    case "Copy":
                        if (VSTOController.TheMgr.IsLoggedIn)
                        {
                            // Same rule as Cut: a refused copy cancels Word's copy.
                            cancelDefault = VSTOController.TheMgr.ConfirmCopyOperation() ? false : true;
                        }
                        break;
                    case "Paste":
                        if (VSTOController.TheMgr.IsLoggedIn)
                        {
                            // While logged in, the controller always performs the paste itself and
                            // Word's paste is always suppressed.
                            VSTOController.TheMgr.Paste();
                            cancelDefault = true;
                        }
                        break;
                    //-----------------------------------  Word 'table' Controls ---------------------------------
                    case "TableRowsInsertAboveWord":
                    case "TableRowsInsertBelowWord":
                    case "TableColumnsInsertLeft":
                    case "TableColumnsInsertRight":
                    case "TableRowsDelete":
                    case "TableColumnsDelete":
                    case "TableRowsOrColumnsOrCellsDelete":
                    case "TableDelete":
                        if (VSTOController.TheMgr.IsLoggedIn)
                        {
                            // Word's table edit is suppressed before the tags are updated, so it
                            // stays cancelled even when the update fails.
                            cancelDefault = true;
                            // Convert the tag to the operation we expect to see i.e. "TableColumnInsertRight" --> InsertRowBelow
                            var inputTableShift = (ShiftTableType) Enum.Parse(typeof(ShiftTableType), EventControl, true);
                            var response = VSTOController.TheMgr.UpdateTableTags(inputTableShift, true);
                            if (!response.Header.Status)
                            {
                                // Failure descriptions are joined one per line, and a dialog
                                // appears only if at least one description was non-empty.
                                var messageResult = string.Empty;
                                foreach (var message in response.Header.Messages)
                                {
                                    messageResult += message.Description + Environment.NewLine;
                                }
                                if (!string.IsNullOrEmpty(messageResult))
                                {
                                    ApplicationMessageBox.Show(
                                        messageResult,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // All menu handlers should catch and log exceptions. Call back from Word is where exceptions fall into oblivion
                Logger.LogException(ex, "Exception caught while handling a menu event.");
                // Rethrowing after logging lets Word see the failure, and the log keeps the
                // details.
                throw;
            }
        }

        public static void RefreshLinkList()
        {
            VSTOController.TheMgr.RefreshReviewFilter();
        }

        public static void CreateNewExcelLink()
        {
            // The detail paragraph control is closed before the link dialog opens. Each link
            // command passes the active document container and the active note tagger.
            TurnOffTaggingViewEditors();

            VSTOController.TheMgr.GetApplicationControlsInterface().InitiateNewExcelLink(
                VSTOController.TheMgr.DesignApplication.GetDocumentContainerIdentity(),
                VSTOController.TheMgr.GetActiveNoteTagger());
        }

        public static void ShowLinkManager()
        {
            TurnOffTaggingViewEditors();

            VSTOController.TheMgr.GetApplicationControlsInterface().ShowLinkManager(
                VSTOController.TheMgr.DesignApplication.GetDocumentContainerIdentity(),
                VSTOController.TheMgr.GetActiveNoteTagger());
        }

        public static void UpdateLinks(UpdateLinkOptions updateOption)
        {
            TurnOffTaggingViewEditors();

            VSTOController.TheMgr.GetApplicationControlsInterface().UpdateLinks(
                VSTOController.TheMgr.DesignApplication.GetDocumentContainerIdentity(),
                VSTOController.TheMgr.GetActiveNoteTagger(), updateOption);
        }

        private static void TurnOffTaggingViewEditors()
        {
            VSTOController.TheMgr.CloseDetailParagraphControl();
        }

        public static void ToggleTaskPaneVisibility()
        {
            VSTOController.TheMgr.SetTaskPaneVisibility(
                VSTOController.TheMgr.DesignApplication.GetDocumentContainerIdentity(), TaskPaneVisibility.ToggleVisibility);
        }

        public void ToggleHighlighting()
        {
            var designDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();

            if (designDocument == null)
                return;

            try
            {
                // Enabling reapplies the stored highlight types through ShowLinkedResults with
                // isReapplyHighlight set. If the stored types are None, the conversion gives null
                // and GetValueOrDefault passes the enum default, but reapply keeps None, so the
                // filter is simply cleared.
                designDocument.IsHighlightingEnabled = !designDocument.IsHighlightingEnabled;

                //When toggled, show results using the current active filter
                if (designDocument.IsHighlightingEnabled)
                    ShowLinkedResults(FilterType.ConvertFilterType(designDocument.CurrentHighlightTypes).GetValueOrDefault(), true);
                else
                    VSTOController.TheMgr.ClearHighlighting();
            }
            finally
            {
                // Runs in finally so the checkbox is refreshed even when applying or clearing the
                // highlight throws.
                InvalidateControl("HighlightResultsCheckBox");
            }
        }

        public string ProductNameGetLabelEventHandler(IRibbonControl ribbonEventControl)
        {
            // The name is upper-cased with the current culture only for Office 2013; other
            // versions show it unchanged.
            var productName = StringResourceUtility.GetString("Ribbon.Tab.Name");
            // Product name always displays in all caps in 2013 ribbon
            return OfficeHelper.GetApplicationVersion(OfficeAppType.Word) ==
                   OfficeVersion.Office2013
                ? productName.ToUpper(CultureInfo.CurrentCulture)
                : productName;
        }

        // ReSharper disable once UnusedMember.Global
        public static void ShowDetailTaggingParagraph()
        {
            VSTOController.TheMgr.OnShowDetailTaggingParagraph();
        }

        public void InvalidateControl(string controlID)
        {
            Logger.WriteVerbose("Invalidating ribbon control with ID " + controlID);
            Logger.WriteIf(ribbonControls == null, TraceEventType.Error,
                "ribbonControls lookup is null, but shouldn't be.");

            // Called before the ribbon has loaded, the method only logs and returns.
            if (ApplicationRibbon == null)
            {
                Logger.WriteInformation("ApplicationRibbon reference is null, but shouldn't be.");
                return;
            }

            // A control with recorded descendants invalidates each descendant instead of its own
            // ID. A control without an entry invalidates just itself.
            if (ribbonControls.ContainsKey(controlID))
                foreach (var control in ribbonControls[controlID])
                    ApplicationRibbon.InvalidateControl(control);
            else
                ApplicationRibbon.InvalidateControl(controlID);
        }

        public void InvalidateAllControls()
        {
            Logger.WriteVerbose("Invalidating all ribbon controls.");
            Logger.WriteIf(ApplicationRibbon == null, TraceEventType.Error,
                "ApplicationRibbon reference is null, but shouldn't be.");

            // The null-conditional call makes this a no-op, apart from the logged error, before
            // the ribbon is stored.
            ApplicationRibbon?.Invalidate();
        }

        public Bitmap GetBitmapResource(string resourcePath)
        {
            // The path must be the full manifest resource name inside this assembly.
            var source = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);
            return new Bitmap(source);
        }

        public void ShowLinkedResults(PredefinedFilterType filterType, bool isReapplyHighlight)
        {
            var designDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            if (designDocument == null)
                return;
            try
            {
                // Button presses have no effect while highlighting is turned off, apart from the
                // control refresh in finally.
                if (designDocument.IsHighlightingEnabled)
                {
                    var highlightTypes = designDocument.CurrentHighlightTypes;
                    // On reapply the stored types are reused as they are and the pressed filter is
                    // ignored. Example: stored Table plus a Paragraphs press gives
                    // Table|Paragraph, which converts to LinkedAll, while a second Tables press on
                    // stored Table gives None.
                    if (!isReapplyHighlight)
                    {
                        switch (filterType)
                        {
                            case PredefinedFilterType.LinkedAll:
                                // All replaces the selection, while Tables and Paragraphs toggle
                                // their flag with XOR so those buttons act as on/off switches.
                                highlightTypes = HighlightTypes.Paragraph | HighlightTypes.Table;
                                break;
                            case PredefinedFilterType.LinkedTable:
                                highlightTypes ^= HighlightTypes.Table;
                                break;
                            case PredefinedFilterType.LinkedNarrative:
                                highlightTypes ^= HighlightTypes.Paragraph;
                                break;
                        }
                    }

                    // Tables and Paragraphs both set convert to the all-links filter; None gives null
                    // and is not run.
                    PredefinedFilterType? applyHighlightType = FilterType.ConvertFilterType(highlightTypes);

                    // Value is read only when the flags are not None; each of the three flag
                    // combinations converts to a non-null filter.
                    if (highlightTypes != HighlightTypes.None)
                    {
                        lastPredefinedFilterPackage =
                            VSTOController.TheMgr.RunPredefinedReviewFilter(applyHighlightType.Value);
                        // If the filter run returns null, the stored highlight types are left
                        // unchanged.
                        if (lastPredefinedFilterPackage != null)
                        {
                            //update the current highlighting
                            if (lastPredefinedFilterPackage.PredefinedFilterType != null)
                            {
                                // The new selection is recorded only when the returned package
                                // names a predefined filter.
                                designDocument.CurrentHighlightTypes = highlightTypes; //mark with appropriate types
                            }
                            else if (designDocument.CurrentHighlightTypes != HighlightTypes.None)
                            {
                                // Otherwise, the filter for the previously stored types is run
                                // again, so the earlier highlighting stays in effect.
                                VSTOController.TheMgr.RunPredefinedReviewFilter(
                                    FilterType.ConvertFilterType(designDocument.CurrentHighlightTypes).Value);
                            }
                        }
                    }
                    else
                    {
                        // No flags left means no filter. On reapply the stored types are kept;
                        // only a button press records None.
                        VSTOController.TheMgr.ClearReviewFilter();

                        if (!isReapplyHighlight)
                        {
                            designDocument.CurrentHighlightTypes = HighlightTypes.None;
                        }
                    }
                }
            }
            finally
            {
                // Refreshes both link buttons and the checkbox so their pressed state matches
                // CurrentHighlightTypes, even after an exception.
                InvalidateControl("ShowTableLinksButton");
                InvalidateControl("ShowParagraphLinksButton");
                InvalidateControl("HighlightResultsCheckBox");
            }
        }

        // Method called by ribbon to determine if a filter is toggled
        public bool IsFilterActive(PredefinedFilterType filterType)
        {
            var designDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            if (designDocument != null)
            {
                // HasFlag requires every flag of the button's filter. LinkedAll is active only
                // when both Table and Paragraph are set.
                var buttonFilter = FilterType.ConvertFilterType(filterType);

                return designDocument.CurrentHighlightTypes.HasFlag(buttonFilter);
            }

            // With no active document, every filter button reports as not pressed.
            return false;
        }

        public void ProcessSaveOnLogout()
        {
            // A null document list ends the method before anything is cleared or saved.
            var designDocuments = VSTOController.TheMgr.DesignApplication.GetAllDesignDocuments();
            if (designDocuments == null)
            {
                return;
            }

            foreach (var designDocument in designDocuments)
            {
                if (designDocument == null)
                {
                    continue;
                }

                // Each document's review highlighting is cleared before its folio is saved, and
                // null entries are skipped.
                designDocument.ClearReviewHighlighting(true);

                // First call save before we log out. Some managers use SessionManager.TheManager which is nulled during logout.
                VSTOController.TheMgr.GetApplicationControlsInterface().SaveFolio(
                    designDocument.GetDocumentContainerIdentity(),
                    designDocument.FullName,
                    false);
            }
        }

        public bool IsHighlightingEnabled()
        {
            var activeDesignDocument = VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            // Reports false when there is no active document.
            return activeDesignDocument?.IsHighlightingEnabled ?? false;
        }
    }
}
