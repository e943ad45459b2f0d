namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// A separator between the report name and the element name in the names of repeated
    /// report sheets: the name shown in the list and the text put into the sheet name.
    /// </summary>
    public class Delimiter
    {
        public Delimiter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public override string ToString() => this.Name;
    }
}
