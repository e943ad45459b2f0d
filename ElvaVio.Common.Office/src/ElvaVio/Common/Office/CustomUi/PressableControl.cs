/*
 * Base for controls with a pressed state. It adds getPressed and onAction callback attributes,
 * writes them first, then calls the base to write the remaining attributes and children. Its
 * element name is empty, so a subclass such as ToggleButton supplies the real one.
 */
using System;
using System.Drawing;
using System.Xml;

namespace ElvaVio.Common.Office.CustomUi
{
    public class PressableControl : GeneratedOfficeControl
    {
        public Action<bool> OnAction { get; set; }
        public Func<bool> IsPressed { get; set; }

        public override string ControlTypeName => string.Empty;

        public PressableControl(string buttonId, string label, string screentip = null, string superTip = null) : base(buttonId, label, screentip, superTip)
        {
        }

        public PressableControl(string buttonId, string label, string screentip, string superTip, Bitmap image) : base(buttonId, label, screentip, superTip, image)
        {
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (IsPressed != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetPressedId,
                    CustomUIConstants.GetPressedDelegateValue);
            }

            if (OnAction != null)
            {
                // onAction is given the PerformPressAction callback name, distinct from the plain
                // PerformAction value, to go with this Action<bool> delegate.
                writer.WriteAttributeString(CustomUIConstants.OnActionId,
                    CustomUIConstants.PerformPressActionDelegateValue);
            }

            base.WriteXml(writer);
        }
    }
}
