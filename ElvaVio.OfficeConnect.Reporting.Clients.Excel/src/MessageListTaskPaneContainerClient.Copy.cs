/*
 * Shows a per-workbook message list in a task pane that always floats. CreateUserControl builds a
 * MessageListViewModel and hosts the WPF MessageList in an ElementHost inside a plain UserControl.
 * It registers the view model under the workbook identity and gives the view model a callback that
 * removes this workbook's pane. Each time the pane becomes visible it is centred and focused. Its
 * size is fixed at 800 by 310 scaled by the display factor.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Wpf;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class MessageListTaskPaneContainerClient : TaskPaneContainerClient<MessageListViewModel, ISpreadsheetApplicationClient>
    {
        public MessageListTaskPaneContainerClient(ISpreadsheetApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes) :
            base(applicationClient, customTaskPanes)
        {
        }

        /// <inheritdoc/>
        public override string Title => Strings.MessageListTaskPaneTitle;

        /// <inheritdoc /> 
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            // The container must be non-null and also an IWorkbookClient, or an exception is
            // thrown before any control exists.
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            var workbookClient = containerClient as IWorkbookClient;
            if (workbookClient == null)
            {
                throw new ArgumentException("Value must be of type " + typeof(IWorkbookClient), nameof(containerClient));
            }

            Identity workbookIdentity = containerClient.Identity;
            // The identity is captured in a local, so the close callback removes this workbook's
            // pane whenever the view model invokes it.
            var viewModel = new MessageListViewModel(workbookClient, () => this.RemoveTaskPane(workbookIdentity));
            // The WPF MessageList is bound to the view model through DataContext and wrapped in an
            // ElementHost so that Windows Forms can host it.
            ElementHost elementHost = GeneralUtility.SafeDisposableExecute(
                host =>
                {
                    host.Child = new MessageList { DataContext = viewModel };
                    host.Dock = DockStyle.Fill;
                },
                () => new ElementHost());

            // The view model is registered before the outer UserControl is created, unlike the
            // elements pane, which registers inside its configure step.
            this.ViewModels[workbookIdentity] = viewModel;
            return GeneralUtility.SafeDisposableExecute(
                userControl => {
                    userControl.Dock = DockStyle.Fill;
                    userControl.Controls.Add(elementHost);
                }, 
                () => new UserControl());
        }

        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Only a change to visible centres and focuses the pane; hiding it does nothing.
            if (customTaskPane.Visible)
            {
                CenterTaskPane(customTaskPane);
                this.Focus(workbookIdentity);
            }
        }

        /// <inheritdoc/>
        protected override void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Saved settings are ignored here. The pane always floats at a scaled size: a factor
            // of 1.25 gives 1000 by 387, because the int cast drops the fraction of 387.5.
            customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionFloating;

            using (var graphics = customTaskPane.Control.CreateGraphics())
            {
                float scale = GraphicsUtility.GetScaleFactor(graphics);
                customTaskPane.Width = (int)(800 * scale);
                customTaskPane.Height = (int)(310 * scale);
            }
        }
    }
}
