namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// A defined name read from the clipboard, with the formula it refers to (for example
    /// "=Sheet1!R1C1:R2C2").
    /// </summary>
    public class DefinedName
    {
        public string Name { get; }

        public string Formula { get; }

        public DefinedName(string name, string formula)
        {
            Name = name;
            Formula = formula;
        }
    }
}
