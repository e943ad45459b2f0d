namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Used for elements that have been injected into the report to support criteria filtering.
    /// </summary>
    public class InjectedElementIdentity : WrappedReportElementIdentity
    {
        /// <summary>
        /// An element identity class for injected elements.
        /// </summary>
        /// <param name="wrappedElementId">The element to wrap.</param>
        public InjectedElementIdentity(ReportElementIdentity wrappedElementId)
            : base(wrappedElementId)
        {
        }
    }
}
