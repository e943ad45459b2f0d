using System;
using System.Drawing;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// Plain data for one control: fixed id, static texts and optional callbacks.
    /// </summary>
    public class OfficeControl
    {
        public string Id { get; private set; }

        public string Label { get; set; }

        public Bitmap Image { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the body text of a tooltip shown after mouse 
        /// hovers over a control for a short time.
        /// </summary>
        public string ScreenTip { get; set; }

        /// <summary>
        /// Gets or sets an optional, more descriptive screentip. This will normally
        /// replace the value of screenTip if specified.
        /// RECOMMENDATION: For new ribbons, use supertip as the description that appears in your screentip.
        /// </summary>
        public string SuperTip { get; set; }

        /// <summary>
        /// When set, these callbacks replace the matching static text in the written XML.
        /// </summary>
        public Func<string> GetLabel { get; set; }

        public Func<string> GetSuperTip { get; set; }

        public Func<string> GetScreenTip { get; set; }

        /// <summary>
        /// When non-null, getEnabled or getVisible is written, so the host asks for the state
        /// through a callback.
        /// </summary>
        public Func<bool> IsEnabled { get; set; } 

        public Func<bool> IsVisible { get; set; } 

        /// <summary>
        /// Id is set only here; null is not checked.
        /// </summary>
        public OfficeControl(string id)
        {
            Id = id;
        }

        public OfficeControl(string id, string label) : this(id)
        {
            Label = label;
        }

        public OfficeControl(string id, string label, string screenTip) : this(id, label)
        {
            ScreenTip = screenTip;
        }

        /// <summary>
        /// Does not chain through the three-argument constructor; ScreenTip is set directly here.
        /// </summary>
        public OfficeControl(string id, string label, string screenTip, string superTip) : this(id, label)
        {
            ScreenTip = screenTip;
            SuperTip = superTip;
        }

        public OfficeControl(string id, string label, string screenTip, string superTip, Bitmap image) : this(id,
            label, screenTip, superTip)
        {
            Image = image;
        }
    }
}
