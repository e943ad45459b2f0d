namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a service that provides methods for performing report clear operation.</summary>
    public interface IReportValueClearingService
    {
        /// <summary>Clears the values out of reports.</summary>
        void Clear();
    }
}
