namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// One way of naming the repeated report sheets: report name or element name first, joined by
    /// the delimiter; DisplayText shows an example.
    /// </summary>
    public class ReportNameOption
    {
        public ReportNameOption(bool sheetNameFirst, Delimiter delimiter, string displayText)
        {
            this.SheetNameFirst = sheetNameFirst;
            this.Delimiter = delimiter;
            this.DisplayText = displayText;
        }

        public bool SheetNameFirst { get; }

        public Delimiter Delimiter { get; }

        public string DisplayText { get; }

        public override string ToString() => this.DisplayText;
    }
}
