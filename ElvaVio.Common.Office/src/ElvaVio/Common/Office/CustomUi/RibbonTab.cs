/*
 * Ribbon tab written as a tab element, with a keytip and an optional insertBeforeMso position
 * among built-in tabs.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    public class RibbonTab : GeneratedOfficeControl
    {
        public override string ControlTypeName => "tab";

        public RibbonTab(string id, string label, string keyTip, string insertBeforeMso) 
            : base(id, label)
        {
            KeyTip = keyTip;
            InsertBeforeMso = insertBeforeMso;
        }
    }
}
