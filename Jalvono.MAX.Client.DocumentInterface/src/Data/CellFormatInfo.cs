using System;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// Object to hold the number format of a cell
    /// </summary>
    [Serializable]
    public class CellFormatInfo
    {
        //Cell address
        private CellAddress address = CellAddress.Empty;
        //The cell number format
        private string numberFormat;
        #region Accessors
        /// <summary>
        /// Accessor Address
        /// </summary>
        public CellAddress Address
        {
            get { return address;}
            set 
            { 
                address = value;
            }
        }
        /// <summary>
        /// Accessor NumberFormat
        /// </summary>
        public string NumberFormat
        {
            get { return numberFormat;}
            set 
            { 

                numberFormat = value;
            }
        }

        #endregion Accessors

        public CellFormatInfo(CellAddress ca, string newFormat)
        {
            address = ca;
            numberFormat = newFormat;
        }

        public CellFormatInfo()
        {
        }
    }
}
