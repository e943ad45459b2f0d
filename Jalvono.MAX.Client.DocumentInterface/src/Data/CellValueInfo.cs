using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Object to hold information on the contents of a cell
    /// </summary>
    [Serializable]
    public class CellValueInfo
    {
        //Cell address
        private SelectionInfo selectionInfo;
        //Indicates if formula..
        private bool isFormula;
        //The formula contents if a formula...
        private string formula;
        //Text or raw value
        private string value2;
        //Display value...
        private string text;
        //value is numeric?
        private bool isNumeric;
        //Decimal representation of value
        private decimal decimalVal;
        //Currency Prefix
        private string prefixCharacter = string.Empty;
        //Indent Level
        private int indentLevel;
        //The cell number format
        private string numberFormat;

        public CellValueInfo()
        {
        }

        //Used to pass in formating flags to set..
        public bool? WrapText;
        public bool? HAlignCenter;
        public bool? HAlignGeneral;
        public bool? AutoFitforDateHeader;
        public bool? Bold;

        #region Accessors
        /// <summary>
        /// Accessor SelectionInfo
        /// </summary>
        public SelectionInfo SelectionInfo
        {
            get { return selectionInfo;}
            set 
            { 
                selectionInfo = value;
            }
        }
        /// <summary>
        /// Accessor IsFormula
        /// </summary>
        public bool IsFormula
        {
            get { return isFormula;}
            set 
            { 
                isFormula = value;
            }
        }
        /// <summary>
        /// Accessor Formula
        /// </summary>
        public string Formula
        {
            get { return formula;}
            set 
            { 
                formula = value;
            }
        }
        /// <summary>
        /// Accessor Value2
        /// </summary>
        public string Value2
        {
            get { return value2;}
            set
            {
                value2 = value;
            }
        }

        /// <summary>
        /// Accessor Text
        /// </summary>
        public string Text
        {
            get { return text;}
            set 
            {
                text = value;
            }
        }
        /// <summary>
        /// Accessor IsNumeric
        /// </summary>
        public bool IsNumeric
        {
            get { return isNumeric;}
            set 
            {
                    isNumeric = value; 
            }
        }
        /// <summary>
        /// Accessor DecimalVal
        /// </summary>
        public decimal DecimalVal
        {
            get { return decimalVal;}
            set 
            { 
                    decimalVal = value;
            }
        }

        /// <summary>
        /// Accessor PrefixCharacter
        /// </summary>
        public string PrefixCharacter
        {
            get { return prefixCharacter; }
            set { prefixCharacter = value; }
        }
        /// <summary>
        /// Accessor IndentLevel
        /// </summary>
        public int IndentLevel
        {
            get { return indentLevel;}
            set { indentLevel = value;}
        }
        /// <summary>
        /// Accessor NumberFormat
        /// </summary>
        public string NumberFormat
        {
            get { return numberFormat;}
            set { numberFormat = value;}
        }
        #endregion Accessors


    }
}
