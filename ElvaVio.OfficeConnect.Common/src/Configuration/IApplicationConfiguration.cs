/*
 * Read-only application settings: update location, install scope, build variant, optional timeouts
 * and adapter id, an automation-peer switch and a presentation batch size; null timeouts mean no
 * value was set.
 */
using System;
using System.Configuration;
using System.Runtime.Versioning;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Common.Configuration
{
    interface IApplicationConfiguration
    {
        int? DataAdapterId { get; }

        Uri ProductUpdateUrl { get; }
        string AppNameSuffix { get; }
        bool IsMachineInstallation { get; }
        bool IsInternal { get; }
        BuildVariant BuildVariant { get; }
        TimeSpan? Timeout { get; }
        TimeSpan? RefreshPresentationTimeout { get; }
        TimeSpan? DefaultPresentationTimeout { get; }
        bool AreCustomAutomationPeersEnabled { get; }
        int PresentationBatchCellCount { get; }
    }
}
