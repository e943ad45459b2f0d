/*
 * Builds a DocumentContainerIdentity from the document window's handle, converted to a 32-bit
 * integer.
 */
using ElvaVio.OfficeConnect.Reporting.Clients;

using Microsoft.Office.Interop.Word;
using ElvaVio.Common.Office.Word;

namespace Briterel.Crossfire.WordDesigner
{
    public static class DocumentExtensions
    {
        public static DocumentContainerIdentity GetDocumentContainerIdentity(this _Document document)
        {
            return new DocumentContainerIdentity(document.GetWindowHandle().ToInt32());
        }
    }
}
