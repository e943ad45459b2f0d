/*
 * Holds a NuggetFolio together with a preset identifier string, both as public fields.
 */
namespace Jalvono.MAX.Common.Data
{
    public class NuggetFolioWrapper
    {
        public NuggetFolio Folio;
        public string FolioIdentifier = "www.solralix.com/Folio/V1";

        public NuggetFolioWrapper()
        {

        }
    }
}
