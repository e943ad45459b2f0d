/*
 * Declares a context menu element that always refers to its target through idMso.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    public class ContextMenu : GeneratedOfficeControl
    {
        public override string ControlTypeName => "contextMenu";
        
        protected override bool UseIdMsoAttribute => true;

        public ContextMenu(string idMso) : base(idMso)
        {
        }
    }
}
