/*
 * Shared enumerations for the Office add-in covering notifications, Office versions, products,
 * sheet and task pane kinds, reversible action states, target platforms and visibility actions.
 */
using Microsoft.Win32;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Explicit numbers keep each notification value fixed; None, zero, is the default.
    /// </summary>
    public enum NotificationType
    {
        None = 0,

        SheetTypeChanged = 1,

        ActiveTaskPaneChanged = 2,

        LoggedOut = 3
    }

    public enum OfficeVersion
    {
        NotInstalled,
        Office2003,
        Office2007,
        Office2010,
        Office2013,
        LaterVersion,
        Excel2019,
        X86,
        X86C2R,
        Word
    }

    public enum ProductIdentity
    {
        Reporting,
        Planning
    }

    public enum ReversibleActionStatus
    {
        Unexecuted,
        Executed,
        Reverted
    }

    public enum OfficeAppType
    {
        Excel,
        Word,
        PowerPoint
    }

    public enum SheetType
    {
        None,
        Reporting,
        Planning
    }

    /// <summary>
    /// Values equal the machine field codes of the PE file header, so a value read from a header
    /// casts straight to a member; unknown codes match no named member.
    /// </summary>
    public enum TargetPlatform
    {
        Unknown = 0,
        X86 = 0x014C,
        Itanium = 0x0200,
        X64 = 0x8664
    }

    public enum TaskPaneType
    {
        None,
        Reporting,
        Planning
    }

    public enum VisibilityAction
    {
        None,
        Hide,
        Restore
    }
}
