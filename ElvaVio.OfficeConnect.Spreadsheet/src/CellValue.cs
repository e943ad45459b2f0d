/*
 * Wraps a typed cell value behind a non-generic base. GetValue casts the boxed value, so the
 * requested type must match: a CellValue<int> read as long throws InvalidCastException.
 */
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    [DebuggerDisplay("{value}")]
    public class CellValue<T> : CellValue
    {
        readonly T value;
        protected internal override object InternalValue => value;

        public CellValue(T value)
        {
            this.value = value;
        }
    }

    public abstract class CellValue
    {
        public T GetValue<T>()
        {
            return (T)InternalValue;
        }

        protected internal abstract object InternalValue
        {
            get;
        }
    }
}
