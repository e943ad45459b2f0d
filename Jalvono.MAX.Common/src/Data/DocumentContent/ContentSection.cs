/*
 * A node in a content tree: a named section that sits at an Index among its siblings, holds its
 * own Children, and tracks lock and activity state in CurrentActivityInfo. The lock queries work
 * like those on ContentDocument and test the same fields. The copy constructor clones the activity
 * info and the child list. AssignNewSectionId gives a whole subtree fresh ids and rewrites each
 * child's ParentId, so the parent links stay consistent.
 */
using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.Data.Interfaces;
using Jalvono.MAX.Common.Data.Persistence;
using Jalvono.MAX.Common.DataModel;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    [Serializable]
    public class ContentSection : DtoEntity, ILockableItem
    {
        /// <summary>
        /// Backing field for IsNewItem, which XmlSerializer skips.
        /// </summary>
        private bool isNewItem;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ContentSection()
        {
            // Init gives every instance a non-null activity info with ProgressionStatus None and
            // an empty Children list.
            Init();
        }

        /// <summary>
        /// Identifier constructor
        /// </summary>
        public ContentSection(Guid id)
            : base(id)
        {
            Init();
        }

        /// <summary>
        /// Name constructor
        /// </summary>
        public ContentSection(string name)
        {
            Name = name;
            Init();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ContentSection(ContentSection copy)
            : base(copy)
        {
            // Init runs first and is then overwritten. Activity info is copied through its Clone
            // and children through Utilities.CloneList. IsNewItem is not copied, so the copy
            // starts with false.
            Init();
            Name = copy.Name;
            ParentId = copy.ParentId;
            Index = copy.Index;
            XbrlOnly = copy.XbrlOnly;
            CurrentActivityInfo = copy.CurrentActivityInfo.Clone() as ContentActivityInfo;
            Children = Utilities.CloneList(copy.Children);
        }

        #endregion Constructors

        public string Name { get; set; }

        /// <summary>
        /// Holds the parent section's RecId, or for top-level sections added through
        /// ContentDocument the document's RecId, as a string.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Position among siblings; ContentDocument shifts it when siblings are added or removed.
        /// </summary>
        public int Index { get; set; }

        public bool XbrlOnly { get; set; }

        public List<ContentSection> Children { get; set; }

        [XmlIgnore]
        public bool IsNewItem
        {
            get { return isNewItem; }
            set { isNewItem = value; }
        }

        /// <summary>
        /// XmlIgnore keeps lock state out of XML. After XmlSerializer deserialization it holds the
        /// Init value from the default constructor: unlocked, ProgressionStatus None.
        /// </summary>
        [XmlIgnore]
        public ContentActivityInfo CurrentActivityInfo { get; set; }

        private void Init()
        {
            CurrentActivityInfo = new ContentActivityInfo { ProgressionStatus = ProgressionStatus.None };
            Children = new List<ContentSection>();
        }

        /// <summary>
        /// Lock flag only, whatever the user or the Unavailable state.
        /// </summary>
        public bool IsLocked()
        {
            if (CurrentActivityInfo == null)
            {
                return false;
            }

            return (CurrentActivityInfo.IsEntityLocked);
        }

        /// <summary>
        /// Case-insensitive owner match; a null userName gives false.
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
        /// Returns false only when this user holds the lock, ignoring case, and the state is not
        /// Unavailable. Unlocked, locked by someone else, Unavailable, or missing user data all
        /// give true.
        /// </summary>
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
            else if (!CurrentActivityInfo.IsEntityLocked)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty userName or missing activity data gives false, the reverse of IsLockedForEdit.
        /// Unavailable gives true. After that, true only when another user holds the lock.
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
        /// Gives the opposite of IsLockedForEdit for every input.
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
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // Stands in for a null Name or ParentId. CurrentActivityInfo is formatted through its
            // own ToString.
            string notDefined = "not defined";

            StringBuilder temp = new StringBuilder();
            temp.AppendFormat("ObjectId:{0}, Name:{1}, ParentId:{2}, Index:{3}, ContentActivityInfo:{4}",
                                RecId,
                                Name != null ? Name : notDefined,
                                ParentId != null ? ParentId : notDefined,
                                Index.ToString(),
                                CurrentActivityInfo.ToString());

            return (temp.ToString());
        }

        /// <summary>
        /// Compares base, Name, Children and XbrlOnly. ParentId is compared only when this instance
        /// has one. Index and activity info are ignored. Example: a section with empty ParentId
        /// equals a copy of itself under any other ParentId.
        /// </summary>
        public override bool Equals(object obj)
        {
            var a = obj as ContentSection;
            if (a == null) return false;
            if (!base.Equals(obj))
            {
                return false;
            }

            if (!Utilities.CheckEquals(Name, a.Name))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(ParentId) && !Utilities.CheckEquals(ParentId, a.ParentId))
            {
                return false;
            }
            if (!Utilities.CheckEquals(Children, a.Children))
            {
                return false;
            }
            if (!Utilities.CheckEquals(XbrlOnly, a.XbrlOnly))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Gives this section a new RecId and resets its activity to an unlocked create entry with
        /// no user. Every descendant then goes through the same reset.
        /// </summary>
        public void AssignNewSectionId()
        {
            RecId = Guid.NewGuid();
            CurrentActivityInfo.ActivityState = ActivityState.None;
            CurrentActivityInfo.IsEntityLocked = false;
            CurrentActivityInfo.UserEmail = string.Empty;
            CurrentActivityInfo.UserName = string.Empty;
            CurrentActivityInfo.EntityId = RecId.ToString();
            CurrentActivityInfo.Description = ContentActivityInfo.ACTIVITY_CREATE;
            CurrentActivityInfo.ProgressionStatus = ProgressionStatus.None;

            // Each child's ParentId is set before its own call, which changes only the child's
            // RecId; grandchildren then point at the child's new id. CurrentActivityInfo must be
            // non-null at every level.
            foreach (ContentSection child in Children)
            {
                child.ParentId = RecId.ToString();
                child.AssignNewSectionId();
            }
        }

        /// <summary>
        /// Clones through the copy constructor, which clones the activity info and the children.
        /// </summary>
        public override object Clone()
        {
            return new ContentSection(this);
        }
    }
}
