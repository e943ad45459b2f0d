/*
 * Kinds of Office Open XML document: Excel, Word and PowerPoint.
 */
namespace ElvaVio.Common.Office
{
    public enum OpenXmlDocumentType
    {
        Excel,
        Word,
        PowerPoint
    }
}
