/*
 * Lock contract shared by ContentDocument and ContentSection: checks against a user name, the
 * CurrentActivityInfo they read, and the id, name and new-item flag that identify the item.
 */
using ElvaVio.Reporting.Common;
using Jalvono.MAX.Common.Data.Activity;
using Jalvono.MAX.Common.DataModel;
using System;

namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface ILockableItem
    {
        bool IsLocked();

        bool IsLockedBy(string userName);

        bool IsLockedForEdit(string userName);

        bool IsAllowedForRelease(string userName);

        bool IsLockedForEditByOtherUser(string userName);

        bool IsUnavailableForEdit();

        ContentActivityInfo CurrentActivityInfo { get; set; }

        Guid RecId { get; set; }

        bool IsNewItem { get; set; }

        string Name { get; set; }
    }
}
