using System;
using Jalvono.MAX.Common.Data.DocumentContent;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// The content sections of the document changed; SectionId names the section, or is empty when
    /// the change is not about one section.
    /// </summary>
    public class ContentSectionChangedArgs : EventArgs
    {
        public ContentSectionChangedArgs(string sectionId)
        {
            SectionId = sectionId;
        }

        public string SectionId { get; }
    }

    public delegate void ContentSectionChangeHandler(object sender, ContentSectionChangedArgs args);

    /// <summary>
    /// The user asked to go to a content section.
    /// </summary>
    public class NavigateContentSectionChangedArgs : EventArgs
    {
        public NavigateContentSectionChangedArgs(ContentSection changedSection)
        {
            ChangedSection = changedSection;
        }

        public ContentSection ChangedSection { get; }
    }

    public delegate void NavigateContentSectionChangeHandler(object sender, NavigateContentSectionChangedArgs args);

    /// <summary>
    /// A content section (or the document) was updated, for example locked or unlocked.
    /// </summary>
    public class ContentSectionUpdatedArgs : EventArgs
    {
        public ContentSectionUpdatedArgs(ILockableItem changedItem)
        {
            ChangedItem = changedItem;
        }

        public ILockableItem ChangedItem { get; }
    }

    public delegate void ContentSectionUpdatedHandler(object sender, ContentSectionUpdatedArgs args);

    /// <summary>
    /// A content section was removed, with or without its content.
    /// </summary>
    public class ContentSectionRemovedArgs : EventArgs
    {
        public ContentSectionRemovedArgs(Guid sectionId, bool removewithContent)
        {
            SectionId = sectionId;
            RemovewithContent = removewithContent;
        }

        public Guid SectionId { get; }

        public bool RemovewithContent { get; }
    }

    public delegate void ContentSectionRemovedHandler(object sender, ContentSectionRemovedArgs args);

    /// <summary>
    /// How the active design document changed.
    /// </summary>
    public enum ActiveDesignDocumentChangedChangeType
    {
        Activated,
        Opened,
        Closed
    }

    public class ActiveDesignDocumentChangedEventArgs : EventArgs
    {
        public ActiveDesignDocumentChangedEventArgs(ActiveDesignDocumentChangedChangeType changeType)
        {
            ChangeType = changeType;
        }

        public ActiveDesignDocumentChangedChangeType ChangeType { get; }
    }

    public delegate void ActiveDesignDocumentChangedHandler(object sender, ActiveDesignDocumentChangedEventArgs args);
}
