/*
 * Declares the ribbon check box, a pressable control whose XML element name is checkBox.
 */
namespace ElvaVio.Common.Office.CustomUi
{
    public class CheckBox : PressableControl
    {
        public override string ControlTypeName => "checkBox";

        public CheckBox(string id, string label, string screenTip, string superTip) : base(id, label, screenTip, superTip)
        {
        }
    }
}
