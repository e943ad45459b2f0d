/*
 * Split button written as a splitButton element. Its size attribute comes from the constructor,
 * and its items go in Children.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    public class SplitButton : GeneratedOfficeControl
    {
        public override string ControlTypeName => "splitButton";

        public SplitButton(string id, string size) : base(id)
        {
            Size = size;
        }
    }
}
