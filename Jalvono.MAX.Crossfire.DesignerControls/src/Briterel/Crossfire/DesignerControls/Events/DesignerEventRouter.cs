/*
 * Routes designer notifications from publishers to subscribers. A publisher calls an On... method,
 * which synchronously raises the matching event with the sender and arguments it was given. The
 * router also keeps a list of registered handler objects, each held at most once. No state is
 * shared between the events, so they can be raised in any order.
 */
using System.Collections.Generic;
using Briterel.Crossfire.Presenters.Events;

namespace Briterel.Crossfire.DesignerControls.Events
{
    #region DesignerEventRouter

    public class DesignerEventRouter : IDesignerEventRouter
    {
        /// <summary>
        /// Each handler appears at most once, because RegisterEventHandler checks Contains before
        /// adding. Matching uses the handler's Equals.
        /// </summary>
        private List<IDesignerHandler> RegisteredHandlers { get; set; }
        public DesignerEventRouter()
        {
            RegisteredHandlers = new List<IDesignerHandler>();
        }

        /// <summary>
        /// Registering the same handler twice leaves a single entry. A later UnRegisterEventHandler
        /// call therefore removes it completely.
        /// </summary>
        public void RegisterEventHandler(IDesignerHandler handler)
        {
            //avoid multiple hookups
            if (!(RegisteredHandlers.Contains(handler)))
            {
                RegisteredHandlers.Add(handler);
            }
        }

        /// <summary>
        /// IndexOf returns -1 for a handler that was never registered, so unregistering it does
        /// nothing instead of throwing. Only the first match is removed, which is enough since
        /// duplicates are never stored.
        /// </summary>
        public void UnRegisterEventHandler(IDesignerHandler handler)
        {
            var index = RegisteredHandlers.IndexOf(handler);
            if (index >= 0)
            {
                RegisteredHandlers.RemoveAt(index);
            }
        }



        //Region
        public event SelectedRegionChangedHandler SelectedRegionChanged;
        /// <summary>
        /// An event field is null while it has no subscribers, so the null check makes raising with
        /// no listeners a no-op. Subscribers run in subscription order on the caller's thread
        /// before this method returns. The following On... methods work the same way.
        /// </summary>
        public void OnSelectedRegionChanged(object sender, SelectedRegionChangedArgs args)
        {
            if (SelectedRegionChanged != null) { SelectedRegionChanged(sender, args); }
        }
      
        //Selection
        public event SelectionChangedHandler SelectionChanged;
        public void OnSelectionChanged(object sender, SelectionChangedArgs args)
        {
            if (SelectionChanged != null) { SelectionChanged(sender, args); }
        }

        //Section
        public event SelectedSectionChangedHandler SelectedSectionChanged;
        public void OnSelectedSectionChanged(object sender, SelectedSectionChangedArgs args)
        {
            if (SelectedSectionChanged != null) { SelectedSectionChanged(sender, args); }
        }

        //MetaData
        public event MetaDataChangedHandler MetaDataChanged;
        public void OnMetaDataChanged(object sender, MetaDataChangedArgs args)
        {
            if (MetaDataChanged != null) { MetaDataChanged(sender, args); }
        }

        //ContentSection
        public event ContentSectionChangeHandler ContentSectionChanged;
        public void OnContentSectionChanged(object sender, ContentSectionChangedArgs args)
        {
            if (ContentSectionChanged != null) { ContentSectionChanged(sender, args); }
        }

        //NavigateContentSection
        public event NavigateContentSectionChangeHandler NavigateContentSectionChanged;
        public void OnNavigateContentSectionChanged(object sender, NavigateContentSectionChangedArgs args)
        {
            if (NavigateContentSectionChanged != null) { NavigateContentSectionChanged(sender, args); }
        }

        //ContentSectionUpdated
        public event ContentSectionUpdatedHandler ContentSectionUpdated;
        public void OnContentSectionUpdated(object sender, ContentSectionUpdatedArgs args)
        {
            if (ContentSectionUpdated != null) { ContentSectionUpdated(sender, args); }
        }

        //ContentSectionRemoved
        public event ContentSectionRemovedHandler ContentSectionRemoved;
        public void OnContentSectionRemoved(object sender, ContentSectionRemovedArgs args)
        {
            if (ContentSectionRemoved != null) { ContentSectionRemoved(sender, args); }
        }

        //ActiveDesignDocumentChanged 
        public event ActiveDesignDocumentChangedHandler ActiveDesignDocumentChanged;
        public void OnActiveDesignDocumentChanged(object sender, ActiveDesignDocumentChangedEventArgs args)
        {
            if (ActiveDesignDocumentChanged != null) { ActiveDesignDocumentChanged(sender, args); }
        }

        //BeforeSave
        public event System.EventHandler BeforeSave;
        public void OnBeforeSave(object sender, System.EventArgs eventArgs)
        {
            // OnBeforeSave differs from the other raisers: it throws ArgumentNullException for a
            // null sender or null arguments, even when nobody is subscribed.
            if (sender == null) throw new System.ArgumentNullException(nameof(sender));
            if (eventArgs == null) throw new System.ArgumentNullException(nameof(eventArgs));

            // The null-conditional call reads the delegate once, then invokes it only if it is
            // non-null.
            BeforeSave?.Invoke(sender, eventArgs);
        }

    }

    #endregion
}
