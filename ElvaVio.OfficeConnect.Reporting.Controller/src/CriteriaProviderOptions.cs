using System;

using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Options for the <see cref="ReportCriteria">SheetCriteria.GetSheetCriteria</see> method.
    /// </summary>
    [Flags]
    public enum CriteriaProviderOptions
    {
        /// <summary>
        /// No suppression: missing parents and currencies are injected and restricted types are
        /// kept.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// When attributes to child elements are asked for via the cell sheet criteria
        /// if an value is missing its parent's organization root elements are injected to
        /// make a valid hierarchy.
        /// If this option is supplied then a stub element is injected instead.
        /// </summary>
        SuppressOrganizationHierarchyCurrencyInjection = 0x01,

        /// <summary>
        /// When attributes to child elements are asked for via the coordinate sheet criteria
        /// if the default is missing its parent's default currency is injected to
        /// make a valid hierarchy.
        /// If this option is supplied then a stub element is injected instead.
        /// </summary>
        SuppressDefaultCurrencyInjection = 0x02,

        /// <summary>
        /// List of <see cref="ElvaVio.Reporting.DataAdapter.ReportElementType"/> types which cannot be
        /// placed in the sheet contexts, e.g. on drivers sheets.
        /// If this option is supplied then restricted type elements will be replaced with stub elements.
        /// </summary>
        SuppressRestrictedTypeElements = 0x04,

        /// <summary>
        /// Convenience option for suppressing both the Organization Hierarchy and Default Currency injection.
        /// </summary>
        SuppressCurrencyInjection = SuppressOrganizationHierarchyCurrencyInjection | SuppressDefaultCurrencyInjection
    }
}
