/*
 * Describes a command element that always identifies its target by idMso, so it refers to a
 * built-in control. When OnPerformCommand is set, the XML routes the control's onAction to the
 * manager's PerformCommand callback.
 */
using System;
using System.Xml;
namespace ElvaVio.Common.Office.CustomUi
{
    public class CommandControl : GeneratedOfficeControl
    {
        public override string ControlTypeName => "command";

        public Func<bool> OnPerformCommand { get; set; }

        protected override bool UseIdMsoAttribute => true;

        public CommandControl(string id) : base(id)
        {
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (OnPerformCommand != null)
            {
                // PerformCommand stores this delegate's result in cancelDefault, which decides
                // whether the built-in behaviour is cancelled.
                writer.WriteAttributeString("onAction", "PerformCommand");
            }

            base.WriteXml(writer);
        }
    }
}
