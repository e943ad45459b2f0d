using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Linking;
using System.Collections.Generic;
using System.Drawing;
namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
    /// <summary>
    /// This interface encapsulates the functions specific to the Word implementation of the MAX Office framework.
    /// </summary>
    public interface IWordDesignTemplate : IDesignTemplate
    {
        void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger);

        /// <summary>
        /// This overload also shows a message in the given colour.
        /// </summary>
        void ShowLinkManager(string path, IEnumerable<LinkedFolioDisplayInfo> linkedFolioDisplayInfo, INoteTagger noteTagger, string message, Color messageColor);

        void CloseLinkManager();
    }
}
