using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Base of the task pane clients: at most one VSTO task pane, with its view model, per
    /// document container (workbook). A derived client builds the pane's control and view model
    /// (<see cref="CreateUserControl"/>, which stores the view model in <see cref="ViewModels"/>),
    /// styles the pane and reacts to its visibility and disposal.
    /// </summary>
    public abstract class TaskPaneContainerClient<TViewModel, TApplicationClient> : ITaskPaneContainerClient<TViewModel>, IDisposable
        where TViewModel : class
        where TApplicationClient : class, IApplicationClient<IRibbonClient, IDocumentContainerClient>
    {
        private readonly CustomTaskPaneCollection customTaskPanes;
        /// <summary>
        /// Keyed by container identity; a container has an entry here only while its pane is
        /// attached.
        /// </summary>
        private readonly Dictionary<Identity, CustomTaskPane> taskPanes = new Dictionary<Identity, CustomTaskPane>();
        /// <summary>
        /// The exact delegates are kept because Detach can only unsubscribe the same instances, and
        /// a new lambda would not match.
        /// </summary>
        private readonly Dictionary<Identity, EventHandler> visibleChangedHandlers = new Dictionary<Identity, EventHandler>();
        private readonly Dictionary<Identity, EventHandler> disposedHandlers = new Dictionary<Identity, EventHandler>();

        protected TaskPaneContainerClient(TApplicationClient applicationClient, CustomTaskPaneCollection customTaskPanes)
        {
            this.ApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.customTaskPanes = customTaskPanes ?? throw new ArgumentNullException(nameof(customTaskPanes));
        }

        /// <summary>
        /// The pane's title.
        /// </summary>
        public abstract string Title { get; }

        protected TApplicationClient ApplicationClient { get; }

        /// <summary>
        /// The view models of the panes, by container identity.
        /// </summary>
        protected IDictionary<Identity, TViewModel> ViewModels { get; } = new Dictionary<Identity, TViewModel>();

        public bool Exists(Identity containerIdentity)
        {
            // A null identity gives false rather than an exception.
            return containerIdentity != null && this.taskPanes.ContainsKey(containerIdentity);
        }

        public void Show(Identity containerIdentity)
        {
            this.Show(containerIdentity, true);
        }

        public void Show(Identity containerIdentity, bool persist)
        {
            this.SetVisible(containerIdentity, true, persist);
        }

        public void Hide(Identity containerIdentity)
        {
            this.Hide(containerIdentity, true);
        }

        public void Hide(Identity containerIdentity, bool persist)
        {
            this.SetVisible(containerIdentity, false, persist);
        }

        public bool IsVisible(Identity containerIdentity)
        {
            // False for a null identity, an unknown container or a hidden pane.
            return containerIdentity != null && this.taskPanes.TryGetValue(containerIdentity, out CustomTaskPane pane) && pane.Visible;
        }

        /// <summary>
        /// Creates the (hidden) pane of the container and returns its view model; a container that
        /// already has a pane keeps it.
        /// </summary>
        public TViewModel AddTaskPane(Identity containerIdentity)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }

            // A repeated call returns the existing view model and never adds a second pane.
            if (this.taskPanes.ContainsKey(containerIdentity))
            {
                return this.GetViewModel(containerIdentity);
            }

            IDocumentContainerClient containerClient = this.ApplicationClient.GetContainerClient(containerIdentity);
            // CreateUserControl must put the view model into ViewModels, or the return value below
            // is null.
            UserControl control = this.CreateUserControl(containerClient);
            CustomTaskPane pane = this.customTaskPanes.Add(control, this.Title);
            this.taskPanes[containerIdentity] = pane;
            this.StyleCustomTaskPane(pane);

            // Both lambdas capture this identity and pane, so each pane reports only its own
            // container.
            EventHandler visibleChanged = (sender, e) => this.OnTaskPaneVisibleChanged(containerIdentity, pane);
            EventHandler disposed = (sender, e) => this.OnTaskPaneControlDisposed(containerIdentity);
            this.visibleChangedHandlers[containerIdentity] = visibleChanged;
            this.disposedHandlers[containerIdentity] = disposed;
            pane.VisibleChanged += visibleChanged;
            control.Disposed += disposed;

            return this.GetViewModel(containerIdentity);
        }

        /// <summary>
        /// Closes and removes the pane of the container and drops its view model.
        /// </summary>
        public virtual void RemoveTaskPane(Identity containerIdentity)
        {
            if (containerIdentity == null || !this.taskPanes.TryGetValue(containerIdentity, out CustomTaskPane pane))
            {
                return;
            }

            // Runs while the pane is still registered and its handlers are still attached.
            this.OnBeforeTaskPaneClose(pane);
            // Detach comes before Remove and Dispose, so disposing the control does not re-enter
            // OnTaskPaneControlDisposed and closing raises no visibility callback.
            UserControl control = this.Detach(containerIdentity, pane);
            this.customTaskPanes.Remove(pane);
            // A pane without a control gives null here.
            control?.Dispose();
            this.RemoveViewModel(containerIdentity);
        }

        public TViewModel GetViewModel(Identity containerIdentity)
        {
            return containerIdentity != null && this.ViewModels.TryGetValue(containerIdentity, out TViewModel viewModel) ? viewModel : null;
        }

        public void RemoveAll()
        {
            // A copy of the keys is needed because RemoveTaskPane removes entries from taskPanes
            // during the loop.
            foreach (Identity identity in this.taskPanes.Keys.ToList())
            {
                this.RemoveTaskPane(identity);
            }
        }

        public void Dispose()
        {
            this.RemoveAll();
        }

        protected abstract UserControl CreateUserControl(IDocumentContainerClient containerClient);

        protected virtual void StyleCustomTaskPane(CustomTaskPane customTaskPane)
        {
        }

        protected virtual void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
        }

        protected virtual void OnBeforeTaskPaneClose(CustomTaskPane customTaskPane)
        {
        }

        /// <summary>
        /// The pane's control was disposed from outside (its window closed): the pane is taken
        /// out of the collection.
        /// </summary>
        protected virtual void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            // Unlike RemoveTaskPane, this keeps the view model in ViewModels and does not dispose
            // the control again.
            if (workbookIdentity != null && this.taskPanes.TryGetValue(workbookIdentity, out CustomTaskPane pane))
            {
                this.Detach(workbookIdentity, pane);
                this.customTaskPanes.Remove(pane);
            }
        }

        protected virtual void RemoveViewModel(Identity workbookIdentity)
        {
            this.ViewModels.Remove(workbookIdentity);
        }

        /// <summary>
        /// Centers a floating pane on the screen that shows it.
        /// </summary>
        protected void CenterTaskPane(CustomTaskPane customTaskPane)
        {
            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            // Docked panes keep their place.
            if (customTaskPane.DockPosition != MsoCTPDockPosition.msoCTPDockPositionFloating)
            {
                return;
            }

            Form form = customTaskPane.Control?.FindForm();
            if (form != null)
            {
                Rectangle area = Screen.FromControl(form).WorkingArea;
                // Integer division; e.g. a working area of 0,0 and 1920×1040 with a 400×300 form
                // puts it at (760, 370).
                form.Location = new Point(area.Left + (area.Width - form.Width) / 2, area.Top + (area.Height - form.Height) / 2);
            }
        }

        /// <summary>
        /// Moves the keyboard focus into the container's pane.
        /// </summary>
        protected void Focus(Identity workbookIdentity)
        {
            // Nothing happens for an unknown container or a hidden pane.
            if (workbookIdentity != null && this.taskPanes.TryGetValue(workbookIdentity, out CustomTaskPane pane) && pane.Visible)
            {
                pane.Control?.Focus();
            }
        }

        /// <summary>
        /// The pane keeps the visibility it is given; persist changes nothing more here.
        /// </summary>
        private void SetVisible(Identity containerIdentity, bool visible, bool persist)
        {
            if (containerIdentity == null)
            {
                throw new ArgumentNullException(nameof(containerIdentity));
            }

            // A container without a pane is ignored, but a null identity throws.
            if (this.taskPanes.TryGetValue(containerIdentity, out CustomTaskPane pane))
            {
                pane.Visible = visible;
            }
        }

        private UserControl Detach(Identity containerIdentity, CustomTaskPane pane)
        {
            // Removed first, so Exists and IsVisible report false from here on.
            this.taskPanes.Remove(containerIdentity);
            UserControl control = pane.Control;
            if (this.visibleChangedHandlers.TryGetValue(containerIdentity, out EventHandler visibleChanged))
            {
                pane.VisibleChanged -= visibleChanged;
                this.visibleChangedHandlers.Remove(containerIdentity);
            }

            if (this.disposedHandlers.TryGetValue(containerIdentity, out EventHandler disposed))
            {
                // With no control, the Disposed entry is still dropped.
                if (control != null)
                {
                    control.Disposed -= disposed;
                }

                this.disposedHandlers.Remove(containerIdentity);
            }

            return control;
        }
    }
}
