using System;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// The designer's event hub: handlers register with it and subscribe to its events, and the
    /// host and the panes raise the events through its On methods.
    /// </summary>
    public interface IDesignerEventRouter
    {
        /// <summary>
        /// DesignerHandlerBase registers before connecting its events and unregisters before
        /// disconnecting them.
        /// </summary>
        void RegisterEventHandler(IDesignerHandler handler);

        void UnRegisterEventHandler(IDesignerHandler handler);

        /// <summary>
        /// Each event comes with an On method, because code outside the implementing class cannot
        /// raise an interface event directly.
        /// </summary>
        event SelectedRegionChangedHandler SelectedRegionChanged;
        void OnSelectedRegionChanged(object sender, SelectedRegionChangedArgs args);

        event SelectionChangedHandler SelectionChanged;
        void OnSelectionChanged(object sender, SelectionChangedArgs args);

        event SelectedSectionChangedHandler SelectedSectionChanged;
        void OnSelectedSectionChanged(object sender, SelectedSectionChangedArgs args);

        event MetaDataChangedHandler MetaDataChanged;
        void OnMetaDataChanged(object sender, MetaDataChangedArgs args);

        event ContentSectionChangeHandler ContentSectionChanged;
        void OnContentSectionChanged(object sender, ContentSectionChangedArgs args);

        event NavigateContentSectionChangeHandler NavigateContentSectionChanged;
        void OnNavigateContentSectionChanged(object sender, NavigateContentSectionChangedArgs args);

        event ContentSectionUpdatedHandler ContentSectionUpdated;
        void OnContentSectionUpdated(object sender, ContentSectionUpdatedArgs args);

        event ContentSectionRemovedHandler ContentSectionRemoved;
        void OnContentSectionRemoved(object sender, ContentSectionRemovedArgs args);

        event ActiveDesignDocumentChangedHandler ActiveDesignDocumentChanged;
        void OnActiveDesignDocumentChanged(object sender, ActiveDesignDocumentChangedEventArgs args);

        /// <summary>
        /// BeforeSave is the only event that uses the plain EventHandler and EventArgs instead of
        /// its own delegate and argument type.
        /// </summary>
        event EventHandler BeforeSave;
        void OnBeforeSave(object sender, EventArgs eventArgs);
    }
}
