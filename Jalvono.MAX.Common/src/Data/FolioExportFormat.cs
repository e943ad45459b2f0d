/*
 * Output formats a folio can be exported to: Word or HTML variants.
 */
namespace Jalvono.MAX.Common.Data
{
    public enum FolioExportFormat
    {
        Word,
        HTML,
        RenderedHTML,
        PrintedHTML
    }
}
