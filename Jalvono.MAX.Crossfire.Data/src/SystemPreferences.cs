/*
 * Holds serializable user preferences together with their default values, plus the form-state and
 * Excel colour types they use. Panel height and width turn a value of 0 into fixed defaults.
 * ColorPreferences exposes each colour through two properties over one field, and its Clone builds
 * a copy through the copy constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Reporting.Common;
using Jalvono.MAX.Common.Data;


namespace Jalvono.MAX.Crossfire.Data
{
    [Serializable]
    public class SystemPreferences
    {
        private RoundTo myRoundTo = RoundTo.Millions;
        public RoundTo MyRoundTo1 { get { return myRoundTo; } set { myRoundTo = value; } }

        private string defaultBlockText = "n/a";
        public string DefaultBlockText { get { return defaultBlockText; } set { defaultBlockText = value; } }

        public bool DisplayZeroForNoDataDefault { get; set; } = true;

        private string defaultLocalLibraryDirectory = String.Empty;

        public string DefaultLocalLibraryDirectory { get { return defaultLocalLibraryDirectory; } set { defaultLocalLibraryDirectory = value; } }

        private ColorPreferences myColorPreferences = new ColorPreferences();
        public ColorPreferences MyColorPreferences { get { return myColorPreferences; } set { myColorPreferences = value; } }

        private FormProperty myLabelDefinitionFormProperties = new FormProperty();
        public FormProperty MyLabelDefinitionFormProperties { get { return myLabelDefinitionFormProperties; } set { myLabelDefinitionFormProperties = value; } }

        public MessagesSettings MessagesSettings { get; set; } = new MessagesSettings(true, true, true);
            
        private bool isSuppressionMode;
        public bool IsSuppressionMode { get { return isSuppressionMode; } set { isSuppressionMode = value; } }

        private int crossfirePanelHeight = 0;
        /// <summary>
        /// A height of 0 means unset: both get and set turn it into 520, so a stored 0 reads back
        /// as 520.
        /// </summary>
        public int CrossfirePanelHeight { get
        {
            if (crossfirePanelHeight == 0)
                crossfirePanelHeight = 520;

            return crossfirePanelHeight;
        } set
        {
            if (value == 0)
                crossfirePanelHeight = 520;
            else
                crossfirePanelHeight = value;
        }
        }

        public const int DefaultTaskPaneWidth = 320;

        private int crossfirePanelWidth = 0;
        /// <summary>
        /// Unlike the height, the getter returns the raw field, so it reads 0 until a value is set;
        /// setting 0 stores DefaultTaskPaneWidth, which is 320.
        /// </summary>
        public int CrossfirePanelWidth { get { return crossfirePanelWidth; }
            set
        {
            if (value == 0)
                crossfirePanelWidth = DefaultTaskPaneWidth;
            else
                crossfirePanelWidth = value;

        } }

        private int crossfirePanelDockPosition;
        public int CrossfirePanelDockPosition { get { return crossfirePanelDockPosition; } set { crossfirePanelDockPosition = value; } }

    }

    [Serializable]
    public class FormProperty
    {
        /// <summary>
        /// Public fields that hold an empty size and location until a form state is saved.
        /// </summary>
        public bool maximized = false;
        public Size formSize = Size.Empty;
        public Point formLocation = Point.Empty;
    }

    [Serializable]
    public class ColorPreferences : ICloneable
    {
        int excelMetaDataColor = 37;
        /// <summary>
        /// Ignored by XmlSerializer; the ExcelMetaDataColorXml twin below reads and writes the same
        /// field, so the value is serialized only once.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ExcelMetaDataColor { get { return excelMetaDataColor; } set { excelMetaDataColor = value; } }
        public int ExcelMetaDataColorXml { get { return excelMetaDataColor; } set { excelMetaDataColor = value; } }

        int excelLabelColor = 4;
        [System.Xml.Serialization.XmlIgnore]
        public int ExcelLabelColor { get { return excelLabelColor; } set { excelLabelColor = value; } }
        public int ExcelLabelColorXml { get { return excelLabelColor; } set { excelLabelColor = value; } }

        public ColorPreferences()
        {
        }

        /// <summary>
        /// Copies both colour fields directly; Clone relies on this to return an independent
        /// instance.
        /// </summary>
        public ColorPreferences(ColorPreferences copy)
        {
            excelMetaDataColor = copy.excelMetaDataColor;
            excelLabelColor = copy.excelLabelColor;
        }

        public object Clone()
        {
            return new ColorPreferences(this);
        }
    }
}
