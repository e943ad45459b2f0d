/*
 * Holds the value computed for one report cell, either as a decimal or as a string; each string
 * constructor chains to the previous one and adds a single flag on top of it.
 */
using System.Diagnostics;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    [DebuggerDisplay("Label:{IsLabel},{StringValue},{DecimalValue}")]
    public class CellResult
    {
        public CellAddress CellAddress { get; }
        public decimal? DecimalValue { get; }
        public string StringValue { get; }
        public bool IsInvalid { get; }
        public bool IsLabel { get; }

        /// <summary>
        /// Looks only at StringValue, so a result built from a decimal, even 0 or 12.5, counts as
        /// empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrWhiteSpace(StringValue);

        public CellResult(CellAddress cellAddress, decimal? value)
        {
            CellAddress = cellAddress;
            DecimalValue = value;
        }

        public CellResult(CellAddress cellAddress, string value)
        {
            CellAddress = cellAddress;
            StringValue = value;
        }

        public CellResult(CellAddress cellAddress, string value, bool isInvalid)
            : this(cellAddress, value)
        {
            IsInvalid = isInvalid;
        }

        public CellResult(CellAddress cellAddress, string value, bool isInvalid, bool isLabel)
            : this(cellAddress, value, isInvalid)
        {
            IsLabel = isLabel;
        }
    }
}
