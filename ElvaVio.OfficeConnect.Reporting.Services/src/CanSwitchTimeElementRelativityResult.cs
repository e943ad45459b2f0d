namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>An enumeration of results returned by 
    /// <see cref="ISwitchTimeElementRelativityService.CanSwitchTimeElementRelativity"/>
    /// </summary>
    public enum CanSwitchTimeElementRelativityResult
    {
        /// <summary>The result could not be determined.</summary>
        Unknown = 0,

        /// <summary>
        /// The time elements may be switched from relative to non-relative,
        /// or from non-relative to relative.
        /// </summary>
        Allowed,

        /// <summary>
        /// The time elements may be switched from relative to non-relative,
        /// or from non-relative to relative.  However, since they are in a primary member
        /// time group, the user must choose whether to also break the group or maintain it unchanged.
        /// </summary>
        MustPromptForBreakOrKeep,

        /// <summary>
        /// The group element is a primary member in the group and cannot be swapped with another member.
        /// </summary>
        CannotReplaceGroupPrimaryMember,

        /// <summary>
        /// The time elements may be switched from relative to non-relative, or from non-relative to relative,
        /// but there will be a hierarchy rule violation.
        /// The user will be prompted whether to proceed.
        /// </summary>
        MustPromptForHierarchyRuleViolation,

        /// <summary>The element was missing in the Elements view.</summary>
        NotFound
    }
}
