using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// A single instance of a type of task pane. This is meant to
    /// provide functionality related to the task pane, such as state management
    /// and sync state between multiple instances of a task pane.
    /// For example - there should be a single instance of the Filter manager
    /// controlling filters, and the UI (task pane + grid) shows
    /// a view into the state of the manager.
    /// From a developer's view, consider this an implementation of a singleton pattern that can create objects with cached state, compatible with both a single window and multi window instance of Excel.
    /// 
    /// TaskPaneManager singletons can create task panes of the type T that this class is defined for, and that TaskPane is guaranteed to have the resources of the singleton to interact with.
    /// </summary>
    public interface ITaskPaneContainerClient<T> where T : class
    {
        /// <summary>
        /// Every member is keyed by a container identity, so each window or container can have its
        /// own pane of type T.
        /// </summary>
        bool Exists(Identity containerIdentity);
        void Show(Identity containerIdentity);
        /// <summary>
        /// The persist flag controls whether the visibility change is kept as well as applied.
        /// </summary>
        void Show(Identity containerIdentity, bool persist);
        void Hide(Identity containerIdentity);
        void Hide(Identity containerIdentity, bool persist);
        /// <summary>
        /// Returns the view model for the new pane; GetViewModel returns the view model of a pane
        /// that already exists.
        /// </summary>
        T AddTaskPane(Identity containerIdentity);
        void RemoveTaskPane(Identity containerIdentity);
        T GetViewModel(Identity containerIdentity);
        /// <summary>
        /// Removes the panes of every container; RemoveTaskPane removes only one.
        /// </summary>
        void RemoveAll();
        bool IsVisible(Identity containerIdentity);
    }
}
