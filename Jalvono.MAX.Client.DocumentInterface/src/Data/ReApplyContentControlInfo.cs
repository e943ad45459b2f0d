using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Used to store a list of Bookmarks that need to be converted to Content controls after 
    /// making changes.
    /// </summary>
    public class ReApplyContentControlInfo
    {
        /// <summary>
        /// The BookMark that needs to be converted to a Content Control
        /// </summary>
        public string BookMarkToConvertToContentControl { get; set; }

        /// <summary>
        /// The Nugget information stored off...
        /// </summary>
        public string ContentName { get; set; }

        /// <summary>
        /// Indicates if the content control had content control is locked...
        /// </summary>
        public bool HasContentLockStatus { get; set; }
    }
}
