using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Jalvono.MAX.Crossfire.Data
{
    /// <summary>
    /// A selected region of a report together with the saved document it belongs to. Count is the
    /// number of selected areas; an empty region has none.
    /// </summary>
    public class ReportRegion
    {
        public ReportRegion(DocumentData documentData, TemplateRegion selectedRegion)
        {
            DocumentData = documentData;
            SelectedRegion = selectedRegion;
        }

        public DocumentData DocumentData { get; }

        public TemplateRegion SelectedRegion { get; }

        public int Count
        {
            get { return SelectedRegion?.MyRegions?.Count ?? 0; }
        }
    }
}
