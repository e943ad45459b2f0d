/*
 * Describes one ribbon button and writes its button-specific attributes into the custom UI XML.
 * The constructors forward the id, label, tips and image to the base control, and some also set
 * idMso use or an insert position. WriteXml writes attributes before calling the base class, so
 * the caller must already have opened the element. The onAction value it writes names the
 * manager's PerformAction callback.
 */
using System;
using System.Drawing;
using System.Xml;
namespace ElvaVio.Common.Office.CustomUi
{
    public class Button : GeneratedOfficeControl
    {
        /// <summary>
        /// Stays false unless one of the two constructors that take useIdMso sets it.
        /// </summary>
        private readonly bool useIdMso;

        protected override bool UseIdMsoAttribute => useIdMso;
        
        public override string ControlTypeName => "button";
        
        /// <summary>
        /// Set this to specify the action that will be called when the user clicks this button
        /// </summary>
        public Action OnAction { get; set; }

        /// <summary>
        /// Set this to specify whether the label of this button should be shown
        /// </summary>
        public bool ShowLabel { get; set; }

        public Button(string id) : base(id)
        {
        }

        public Button(string id, bool useIdMso) : base(id)
        {
            this.useIdMso = useIdMso;
        }
        
        public Button(string id, bool useIdMso, string insertAfterMso) : base(id)
        {
            this.useIdMso = useIdMso;
            InsertAfterMso = insertAfterMso;
        }

        public Button(string id, string label) : base(id, label)
        {
        }

        public Button(string id, string label, string screenTip) : base(id, label, screenTip)
        {
        }

        public Button(string id, string label, string screenTip, string superTip) : base(id, label, screenTip, superTip)
        {
        }

        public Button(string buttonId, string label, string screentip, string superTip, Bitmap image) : base(buttonId, label, screentip, superTip, image)
        {
        }

        /// <summary>
        /// The screen tip always goes to the base as null, and the optional super tip fills the
        /// base's fourth argument.
        /// </summary>
        public Button(string buttonId, string label, Bitmap image, string superTip = null) : base(buttonId, label, null, superTip, image)
        {
        }

        /// <summary>
        /// Chains to the five-argument bitmap constructor first, then sets the insert-before
        /// position.
        /// </summary>
        public Button(string id, string label, string screenTip, string superTip, Bitmap image, string insertBeforeIdMso) : this(id, label, screenTip, superTip, image)
        {
            InsertBeforeMso = insertBeforeIdMso;
        }
        
        /// <summary>
        /// The image string is stored as ImageMso, and no bitmap reaches the base. A call with only
        /// an id and a label, or with an id, label and screen tip, binds to the shorter
        /// constructors above, because C# prefers overloads that need no default arguments.
        /// </summary>
        public Button(string buttonId, string label, string screentip = null, string superTip = null, string image = null) : base(buttonId, label, screentip, superTip)
        {
            ImageMso = image;
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if(OnAction != null)
            {
                writer.WriteAttributeString("onAction", "PerformAction");
            }

            // The attribute is written only when ShowLabel is true, so false leaves the attribute
            // out of the XML.
            if (ShowLabel)
            {
                writer.WriteAttributeString("showLabel", "true");
            }

            base.WriteXml(writer);
        }
    }
}
