/*
 * Holds a named document made of ContentSection objects, with the lock and activity state that
 * decides who may edit it. AddContentSection and RemoveContentSection shift the Index of siblings
 * to open or close a gap and return the shifted siblings. Lookup by id through GetContentSection
 * only scans the top-level ContentSections list. Lock queries read CurrentActivityInfo and compare
 * user names without regard to case, and an Unavailable activity state takes priority over any
 * lock.
 */
using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Persistence;
using Jalvono.MAX.Common.DataModel;
using ElvaVio.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    [Serializable]
    public class ContentDocument : DtoEntity, ILockableItem
    {
        /// <summary>
        /// Backing field for IsNewItem; the property is XmlIgnore, so the flag is not written by
        /// XmlSerializer.
        /// </summary>
        private bool isNewItem;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ContentDocument()
        {
            // Init gives every instance an empty section list and an activity info with
            // ProgressionStatus None, so later calls can use them without null checks.
            Init();
        }

        /// <summary>
        /// Identifier constructor
        /// </summary>
        public ContentDocument(Guid id)
            : base(id)
        {
            Init();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ContentDocument(ContentDocument copy)
            : base(copy)
        {
            // Init runs first and its values are then overwritten. The copy is handed the source's
            // ContentSections list and CurrentActivityInfo object by reference, so it shares them
            // with the source instead of holding copies.
            Init();
            Name = copy.Name;
            ContentSections = copy.ContentSections;
            CurrentActivityInfo = copy.CurrentActivityInfo;
        }

        public string Name { get; set; }

        public List<ContentSection> ContentSections { get; set; }

        public ContentActivityInfo CurrentActivityInfo { get; set; }

        [XmlIgnore]
        public bool IsNewItem
        {
            get { return isNewItem; }
            set { isNewItem = value; }
        }

        private void Init()
        {
            ContentSections = new List<ContentSection>();
            CurrentActivityInfo = new ContentActivityInfo { ProgressionStatus = ProgressionStatus.None };
        }

        /// <summary>
        /// Creates a section at position index, either under a top-level parent or at the top level
        /// when parentId is not found. Returns the siblings whose Index was moved up, or null when
        /// a top-level section with this id already exists.
        /// </summary>
        public List<ContentSection> AddContentSection(string title, Guid id, Guid parentId, string userName,
            string userEmail, bool locked, int index, bool xbrlOnly, ActivityState state)
        {
            // The duplicate check only covers top-level sections; an id that is used by a child is
            // not detected here.
            var contentSection = ContentSections.Where(x => x.RecId == id).FirstOrDefault();
            if (contentSection != null)
            {
                ElvaVio.Common.Logger.WriteInformation(
                    "ContentDocument.AddContentSection Failed to add Content Section for given entity, it's already exist Date:{0}, Id{1}",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture), id.ToString());
                return null;
            }

            // Guid.Empty or an id that is not a top-level section gives null, and the new section
            // is then placed at the top level.
            ContentSection parent = GetContentSection(parentId);

            // Defaults for a top-level section: the document's own RecId becomes ParentId, and the
            // caller's locked and state values are used.
            var parendTempRecId = RecId;
            var isLocked = locked;
            var activityState = state;

            // Under a parent, the new section takes the parent's lock flag and activity state, and
            // the locked and state arguments are ignored.
            if (parent != null)
            {
                parendTempRecId = parentId;
                isLocked = parent.CurrentActivityInfo.IsEntityLocked;
                activityState = parent.CurrentActivityInfo.ActivityState;
            }

            // ParentId is stored as a string. Each new section gets a fresh Version Guid,
            // IsNewItem true and a create activity with OperationType None.
            contentSection = new ContentSection(id)
            {
                Name = title,
                ParentId = parendTempRecId.ToString(),
                Index = index,
                XbrlOnly = xbrlOnly,
                Version = Guid.NewGuid(),
                IsNewItem = true,
                CurrentActivityInfo = new ContentActivityInfo()
                {
                    Description = ContentActivityInfo.ACTIVITY_CREATE,
                    OperationType = OperationType.None,
                    UserName = userName,
                    UserEmail = userEmail,
                    IsEntityLocked = isLocked,
                    ActivityState = activityState,
                    EntityId = id.ToString()
                }
            };

            List<ContentSection> contentSections = null;

            if (parent != null)
            {
                contentSections = parent.Children;
            }
            else
            {
                contentSections = ContentSections;
            }

            // Siblings are shifted before the new section is added, so it is never among them.
            // Example: siblings at 0, 1 and 2 with index 1 move to 0, 2 and 3, and the new one
            // takes 1.
            List<ContentSection> sectionsToUpdate = contentSections.Where(s => s.Index >= index).ToList();

            foreach (ContentSection section in sectionsToUpdate)
            {
                section.Index = section.Index + 1;
            }

            // The section is appended to the end of the list, so list order does not follow Index.
            contentSections.Add(contentSection);

            // Empty list when no sibling sat at or after index.
            return sectionsToUpdate;
        }

        /// <summary>
        /// Removes content section from content
        /// </summary>
        /// <returns>returns list of content sections to update index</returns>
        public List<ContentSection> RemoveContentSection(Guid id, string userName)
        {
            // Only top-level sections can be found here, as GetContentSection does not search
            // children.
            ContentSection sectionToDelete = GetContentSection(id);
            if (sectionToDelete == null)
            {
                ElvaVio.Common.Logger.WriteInformation(
                    "ContentDocument.RemoveContentSection Failed to remove Content Section for given entity, doesn't exist Date:{0}, Id{1}",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture), id.ToString());
                return null;
            }

            // An empty userName, an unlocked section or the caller's own lock all let removal go
            // on; a lock by another user or an Unavailable state stops it.
            if (sectionToDelete.IsLockedForEditByOtherUser(userName))
            {
                ElvaVio.Common.Logger.WriteInformation(
                    "ContentDocument.RemoveContentSection Failed to remove Content Section for given entity, it's locked Date:{0}, Id{1}",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture), id.ToString());
                return null;
            }

            List<ContentSection> contentSections = null;

            // new Guid throws FormatException on non-Guid text. Top-level sections carry the
            // document RecId as ParentId, which matches no section, so they fall back to
            // ContentSections.
            var parent = string.IsNullOrEmpty(sectionToDelete.ParentId) ? null : GetContentSection(new Guid(sectionToDelete.ParentId));

            if (parent != null)
            {
                contentSections = parent.Children;
            }
            else
            {
                contentSections = ContentSections;
            }

            // Example: siblings at 0, 1, 2 and 3 with the section at 1 removed leave the others at
            // 0, 1 and 2.
            List<ContentSection> sectionsToUpdate = contentSections.Where(s => s.Index > sectionToDelete.Index).ToList();

            foreach (ContentSection section in sectionsToUpdate)
            {
                section.Index = section.Index - 1;
            }

            // List.Remove locates the element through the ContentSection.Equals override.
            contentSections.Remove(sectionToDelete);

            return sectionsToUpdate;
        }

        /// <summary>
        /// Overwrites the section's Index and every activity field with the given values. It
        /// performs no lock check and shifts no siblings. A missing id is only logged.
        /// </summary>
        public bool UpdateSection(Guid id, string userName, string userEmail, string description, bool locked, int index, ActivityState state, OperationType operationType, ProgressionStatus status)
        {
            bool isNameChanged = false;

            ContentSection contentSection = GetContentSection(id);
            if (contentSection == null)
            {
                ElvaVio.Common.Logger.WriteInformation(
                    "ContentDocument.UpdateSection Failed to update Content Section for given entity, doesn't exist Date:{0}, Id{1}",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture), id.ToString());
            }
            else
            {
                // The Index is assigned as given; sibling indices are left as they are.
                contentSection.Index = index;
                contentSection.CurrentActivityInfo.UserName = userName;
                contentSection.CurrentActivityInfo.UserEmail = userEmail;
                contentSection.CurrentActivityInfo.Description = description;
                contentSection.CurrentActivityInfo.OperationType = operationType;
                contentSection.CurrentActivityInfo.IsEntityLocked = locked;
                contentSection.CurrentActivityInfo.ActivityState = state;
                contentSection.CurrentActivityInfo.ProgressionStatus = status;
            }

            return isNameChanged;
        }

        /// <summary>
        /// Guid.Empty returns null at once. Otherwise the first top-level section whose RecId
        /// matches is returned, or null; children are not searched.
        /// </summary>
        public ContentSection GetContentSection(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            ContentSection containerContentSection = ContentSections.Where(y => y.RecId == id).FirstOrDefault();

            return containerContentSection;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality rests on base.Equals plus Name; sections and activity info are not
            // compared.
            var a = obj as ContentDocument;
            if (a == null) return false;
            if (!base.Equals(obj)) return false;
            if (!Utilities.CheckEquals(Name, a.Name)) return false;

            return true;
        }

        /// <summary>
        /// Looks at top-level sections only and matches the user name with case, unlike IsLockedBy,
        /// which ignores case.
        /// </summary>
        public List<Guid> GetSectionsLockedByUser(string username)
        {
            IEnumerable<Guid> sectionRecIds = ContentSections.Where(y => y.IsLocked() && y.CurrentActivityInfo.UserName.Equals(username)).Select(z => z.RecId);
            return sectionRecIds.ToList();
        }

        /// <summary>
        /// Returns if any ObjectInfo is Locked
        /// </summary>
        /// <returns></returns>
        public bool IsLockedForEdit(string userName)
        {
            if (string.IsNullOrEmpty(userName) || CurrentActivityInfo == null || CurrentActivityInfo.UserName == null)
            {
                return true;
            }
            else if (IsUnavailableForEdit())
            {
                return true;
            }
            else if (CurrentActivityInfo.IsEntityLocked && CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else if (CurrentActivityInfo.IsEntityLocked && !CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (!CurrentActivityInfo.IsEntityLocked || IsUnavailableForEdit())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns if given object is Locked
        /// </summary>
        /// <returns></returns>
        public bool IsLocked()
        {
            if (CurrentActivityInfo == null)
            {
                return false;
            }

            return (CurrentActivityInfo.IsEntityLocked);
        }

        /// <summary>
        /// Case-insensitive owner match; a null userName gives false because string.Equals with
        /// null returns false.
        /// </summary>
        public bool IsLockedBy(string userName)
        {
            if (CurrentActivityInfo == null || CurrentActivityInfo.UserName == null)
            {
                return false;
            }

            return CurrentActivityInfo.IsEntityLocked && CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the opposite of IsLockedForEdit for every input: true only when this user holds
        /// the lock and the state is not Unavailable.
        /// </summary>
        public bool IsAllowedForRelease(string userName)
        {
            if (string.IsNullOrEmpty(userName) || CurrentActivityInfo == null || CurrentActivityInfo.UserName == null)
            {
                return false;
            }
            else if (IsUnavailableForEdit())
            {
                return false;
            }
            else if (!CurrentActivityInfo.IsEntityLocked || !CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike IsLockedForEdit, an empty user name or missing activity data gives false here.
        /// Unavailable gives true, and after that only a lock held by a different user gives true.
        /// </summary>
        public bool IsLockedForEditByOtherUser(string userName)
        {
            if (string.IsNullOrEmpty(userName) || CurrentActivityInfo == null || CurrentActivityInfo.UserName == null)
            {
                return false;
            }

            if (IsUnavailableForEdit())
            {
                return true;
            }

            if (!CurrentActivityInfo.IsEntityLocked || CurrentActivityInfo.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns if any ObjectInfo is unavailable for edit
        /// </summary>
        /// <returns></returns>
        public bool IsUnavailableForEdit()
        {
            if (CurrentActivityInfo != null)
            {
                return CurrentActivityInfo.ActivityState.Equals(ActivityState.Unavailable);
            }

            return false;
        }

        /// <summary>
        /// Uses the copy constructor, so the clone shares sections and activity info with the
        /// source.
        /// </summary>
        public override object Clone()
        {
            return new ContentDocument(this);
        }
    }
}
