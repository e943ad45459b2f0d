using System;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Represents a string cell value that was returned as the result of executing a calc.
    /// </summary>
    [Serializable]
    public class CellResultStringValue : ICloneable
    {
        readonly string stringValue;

        /// <summary>
        /// Constructor (MUST be Default Constructor for old version serialization to work)
        /// </summary>
        public CellResultStringValue()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strValue"></param>
        public CellResultStringValue(string strValue)
        {
            this.stringValue = strValue;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public CellResultStringValue(CellResultStringValue copy)
        {
            this.stringValue = copy.stringValue;
        }

        public override bool Equals(object obj)
        {
            CellResultStringValue target = obj as CellResultStringValue;
            // A non-CellResultStringValue argument compares as null, so it equals an instance
            // whose text is null.
            return String.Equals(this.stringValue, target == null ? null : target.stringValue);            
        }

        public override int GetHashCode()
        {
            return this.stringValue == null ? 0 : this.stringValue.GetHashCode();
        }

        /// <summary>
        /// Null text shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            if (stringValue == null)
            {
                return String.Empty;
            }

            return stringValue;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new CellResultStringValue(this);
        }

        #endregion
    }
}
