/*
 * Contract for components that hold a TraceSwitch and react to configuration changes.
 */
using System.Diagnostics;

namespace Jalvono.MAX.Common.Data.Interfaces
{
    public interface IDynamicConfig
    {
        TraceSwitch MyTraceSwitch { get; }
        void UpdateTraceSwitch(string val);
        void AppConfigFileChanged();
    }
}
