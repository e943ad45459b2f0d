/*
 * Ribbon menu written as a menu element that adds an optional itemSize attribute before the base
 * attributes and children. Constructors set the image either as a built-in imageMso name or as a
 * Bitmap. The size they take goes to ItemSize, not to the base Size.
 */
using System;
using System.Xml;

namespace ElvaVio.Common.Office.CustomUi
{
    public class Menu : GeneratedOfficeControl
    {
        public string ItemSize { get; }

        public override string ControlTypeName => "menu";

        public Menu(string id, string label) : base(id, label)
        {
        }

        public Menu(string id, string label, string insertBeforeMso) : base(id, label)
        {
            InsertBeforeMso = insertBeforeMso;
        }

        /// <summary>
        /// A call with three strings binds to the insertBeforeMso overload, because C# prefers the
        /// candidate that fills no default parameters. A screenTip reaches this overload only with
        /// four or more arguments or by name.
        /// </summary>
        public Menu(string id, string label, string screenTip = null, string superTip = null, string image = null) : base(
            id, label, screenTip, superTip)
        {
            this.ImageMso = image;
        }

        public Menu(string id, string label, string screenTip, string superTip, string imageMso, string size) : base(
            id, label, screenTip, superTip)
        {
            this.ImageMso = imageMso;
            this.ItemSize = size;
        }

        public Menu(string id, string label, string screenTip, string superTip, System.Drawing.Bitmap image, string size) : base(id, label, screenTip, superTip)
        {
            Image = image;
            ItemSize = size;
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Written before base.WriteXml, because the base ends by writing child elements, after
            // which no attribute can be added.
            if (!string.IsNullOrEmpty(ItemSize))
            {
                writer.WriteAttributeString(CustomUIConstants.ItemSizeId, ItemSize);
            }

            base.WriteXml(writer);
        }
    }
}
