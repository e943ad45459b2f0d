using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Lets changes run with auto filters turned off, then reapply them.
    /// </summary>
    public interface IFilterClient
    {
        bool IsAutoFilterEnabled();

        /// <summary>
        /// Execute the specified action with auto filters disabled.
        /// </summary>
        void ExecuteWithoutFilters(Action action);

        /// <summary>
        /// Recalculate and reapply the auto filter range.
        /// </summary>
        void ApplyFilter();
    }
}
