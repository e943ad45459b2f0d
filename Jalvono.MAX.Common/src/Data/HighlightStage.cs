/*
 * Steps of a highlighting pass in order, plus a NoHighlightingNeeded outcome.
 */
namespace Jalvono.MAX.Common.Data
{
    public enum HighlightStage
    {
        HighlightStageNotStarted,
        HighlightStageLocatingRegions,
        HighlightStageAnalyzingContent,
        HighlightStageApplyingHighlighting,
        HighlightStageCompleted,
        NoHighlightingNeeded
    }
}
