using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Progress window shown while a long job runs; disposing it closes the window.
    /// </summary>
    public interface IProgressClient : IProgress<ProgressStatus>, IDisposable
    {
    }
}
