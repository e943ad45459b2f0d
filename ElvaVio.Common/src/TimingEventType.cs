namespace ElvaVio.Common
{
    /// <summary>
    /// The timed operations written by <see cref="CommonTimingEventSource"/>.
    /// </summary>
    public enum TimingEventType
    {
        EffortLogger,
        FilterTree,
        GetReportElementsFromCache,
        GetReportElementsFromLive
    }
}
