/*
 * A plain settable record of what is shown for one linked block: its ids, the object and range
 * names and location, the formatting option, and the last update time and message.
 */
using System;

namespace Jalvono.MAX.Common.Data.Linking
{
    public class LinkedFolioDisplayInfo
    {
        public Guid BlockId { get; set; }
        public Guid LinkFolioId { get; set; }
        public Guid SourceId { get; set; }

        public string ObjectRelativeLocation { get; set; }
        public string ObjectName { get; set; }
        public string MyRangeName { get; set; }
        public string MySectionName { get; set; }
        public string Location { get; set; }
        public string FormattingOption { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public string Message { get; set; }
    }
}
