using System;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// The saved web browser sizes, one per address.
    /// </summary>
    [Serializable]
    public sealed class WebBrowserSizeCollection : KeyedCollection<Uri, WebBrowserSize>
    {
        protected override Uri GetKeyForItem(WebBrowserSize item)
        {
            return item.Url;
        }
    }
}
