/*
 * Menu separator written as a menuSeparator element, optionally placed before a built-in control
 * through insertBeforeMso.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    public class MenuSeparator : GeneratedOfficeControl
    {
        public override string ControlTypeName => "menuSeparator";

        public MenuSeparator(string id) : base(id)
        {
        }

        public MenuSeparator(string id, string insertBeforeMso) : this(id)
        {
            InsertBeforeMso = insertBeforeMso;
        }
    }
}
