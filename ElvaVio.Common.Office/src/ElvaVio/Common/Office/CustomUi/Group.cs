/*
 * Ribbon group written as a group element. Its constructors choose between a Bitmap image, emitted
 * as a getImage callback, and a built-in imageMso name.
 */
using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    public class Group : GeneratedOfficeControl
    {
        public override string ControlTypeName => "group";

        public Group(string id) : base(id)
        {
        }

        public Group(string id, string label) : base(id, label)
        {
        }

        /// <summary>
        /// Screentip and supertip are passed as null, so only the label and image are set.
        /// </summary>
        public Group(string id, string label, Bitmap image) : base(id, label, null, null, image)
        {
        }

        public Group(string id, string label, string imageMso) : base(id, label)
        {
            ImageMso = imageMso;
        }
    }
}
