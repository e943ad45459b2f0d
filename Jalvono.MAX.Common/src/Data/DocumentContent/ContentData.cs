/*
 * Plain property bag describing one content item's id, lock owner, position, activity and
 * progression state, with its list of ActivityHeader history entries.
 */
using Jalvono.MAX.Common.DataModel;
using System;
using System.Collections.Generic;

namespace Jalvono.MAX.Common.Data.DocumentContent
{
    public class ContentData
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string Reason { get; set; }
        public bool Locked { get; set; }
        public int Index { get; set; }
        public ActivityState State { get; set; }
        public OperationType OperationType { get; set; }
        public ProgressionStatus Status { get; set; }
        public List<ActivityHeader> ActivityHeaders { get; set; }
    }
}
