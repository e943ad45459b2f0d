/*
 * Serializable holder for a detail block id, a table-link flag and a range name.
 */
using System;

namespace Jalvono.MAX.Common.Data.Linking
{ 
    [Serializable]
    public class ReviewFilterLinkedFolioInfo
    {
        public string DetailBlockId { get; set; }
        public bool IsTableLink { get; set; }
        public string RangeName { get; set; }
  }
}
