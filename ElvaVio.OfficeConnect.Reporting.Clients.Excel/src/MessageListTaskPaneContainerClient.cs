/*
 * Shows a floating task pane for each workbook, with a WPF message list hosted inside a WinForms
 * control. For a workbook container, it builds a view model bound to that workbook, places the WPF
 * list in an ElementHost inside a UserControl, and stores the view model in ViewModels under the
 * workbook's identity. The view model receives a callback that removes the pane for that identity.
 * When a pane becomes visible, it is centered and that workbook's pane is focused. Styling docks
 * the pane as floating and scales its size to the display.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Office.Tools;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class MessageListTaskPaneContainerClient : TaskPaneContainerClient<MessageListViewModel, ISpreadsheetApplicationClient>
    {
        public override string Title
        {
            get
            {
                return Strings.MessageListTaskPaneTitle;
            }
        }

        public MessageListTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes) : base(applicationClient, customTaskPanes)
        {
        }

        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException("containerClient");
            }
            // Only workbook containers are accepted; any other container kind throws instead of
            // producing a pane.
            var workbookClient = containerClient as IWorkbookClient;
            if (workbookClient == null)
            {
                throw new ArgumentException(FormattableString.Invariant($"Value must be of type {typeof(IWorkbookClient)}"), "containerClient");
            }
            // Kept in a local so the removal callback is tied to this workbook's key.
            var workbookIdentity = containerClient.Identity;

            var viewModel = new MessageListViewModel(workbookClient, () => RemoveTaskPane(workbookIdentity));
            var elementHost = GeneralUtility.SafeDisposableExecute<ElementHost>(host =>
            {
                host.Child = new MessageList
                {
                    DataContext = viewModel
                };
                host.Dock = DockStyle.Fill;
            }, () => new ElementHost());
            // The indexer overwrites any view model stored earlier for the same identity.
            ViewModels[workbookIdentity] = viewModel;

            return GeneralUtility.SafeDisposableExecute<UserControl>(userControl =>
            {
                userControl.Dock = DockStyle.Fill;
                userControl.Controls.Add(elementHost);
            }, () => new UserControl());
        }

        protected override void OnTaskPaneVisibleChanged (Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException("workbookIdentity");
            }
            if (customTaskPane == null)
            {
                throw new ArgumentNullException("customTaskPane");
            }

            // Hiding the pane does nothing here; only becoming visible recenters and refocuses it.
            if (customTaskPane.Visible)
            {
                CenterTaskPane(customTaskPane);
                Focus(workbookIdentity);
            }
        }

        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException("customTaskPane");
            }
            customTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating;
            // The Graphics object is used only to read the scale factor and is disposed
            // afterwards.
            using (var g = customTaskPane.Control.CreateGraphics())
            {
                var factor = GraphicsUtility.GetScaleFactor(g);
                // The cast truncates the scaled size, so a factor of 1.25 gives width 1000 and
                // height 387 (from 387.5).
                customTaskPane.Width = (int)(800 * factor);
                customTaskPane.Height = (int)(310 * factor);
            }
        }
    }
}
