/*
 * Turns lists of cell addresses into Excel ranges on one worksheet, and moves cell contents
 * between that sheet and value collections. Addresses are joined with the application's list
 * separator into address strings no longer than the length cap. Each string is resolved to a
 * range, and the ranges are then unioned into one; cancellation stops either loop early and
 * returns what was built so far. Reads take a block's formulas as a two-dimensional array and map
 * them back to sheet coordinates. Writes build a one-based array and assign it to the block's
 * Value2 in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	using Excel = Microsoft.Office.Interop.Excel;

	internal class RangeHelper
	{
		#region Fields

		/// <summary>
		/// Cap on the length of one joined address string; GetCellRanges starts a new chunk
		/// whenever the next address and its separator would push the buffer past it.
		/// </summary>
		internal const int MaximumCellAddressLength = 255;
		private readonly Excel.Worksheet sheet;
		private readonly Lazy<string> excelListSeperator;

		#endregion

		public RangeHelper(Excel.Worksheet sheet)
		{
			this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
			// Lazy defers asking the application for the separator until the first address is
			// joined, then reuses that one value for every later chunk; it is created in
			// non-thread-safe mode.
			this.excelListSeperator = new Lazy<string>(() => sheet.Application.GetListSeparator(), false);
		}

		public Excel.Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses, CancellationTokenSource cancellationTokenSource)
		{
			if (addresses.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(addresses));
			}

			// Each chunk becomes one range here, and CombineRanges then unions them in order, so
			// the result covers every address handled before any cancellation.
			IEnumerable<Excel.Range> cellRanges = this.GetCellRanges(addresses, cancellationTokenSource);
			return this.CombineRanges(cellRanges, cancellationTokenSource);
		}

		public Excel.Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses)
		{
			return this.GetCombinedRangeFromCellAddresses(addresses, null);
		}

		public IEnumerable<Excel.Range> GetCellRanges(IEnumerable<CellAddress> addresses)
		{
			return this.GetCellRanges(addresses, null);
		}

		public IEnumerable<Excel.Range> GetCellRanges(IEnumerable<CellAddress> addresses, CancellationTokenSource cancellationTokenSource)
		{
			if (addresses.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(addresses));
			}

			var retval = new List<Excel.Range>();

			var rangeBuffer = new StringBuilder();
			var chunkAddresses = new List<CellAddress>();

			foreach (CellAddress address in addresses)
			{
				// Cancellation returns only the chunks already flushed; addresses still held in
				// the current buffer are dropped.
				if (cancellationTokenSource?.IsCancellationRequested == true)
				{
					return retval;
				}

				// Each address is stored with its separator appended, e.g. "B7" plus "," gives
				// "B7,", so the length check below counts the separator too.
				var addressString = address.GetAddress() + this.excelListSeperator.Value;

				// Flush when the buffer plus this entry would exceed the cap: with 252 characters
				// buffered, a 3-character entry (total 255) is still appended, but a 4-character
				// one starts a new chunk; the current address then opens that new chunk, so no
				// address is skipped.
				if (rangeBuffer.Length + addressString.Length > RangeHelper.MaximumCellAddressLength)
				{
					var rangeString = rangeBuffer.ToString();
					rangeString = rangeString.Substring(0, rangeString.Length - 1); // Omit the trailing list seperator
					// The chunk's own addresses are passed along so GetRange can union them cell
					// by cell if the joined string is rejected; a null result is left out of the
					// list.
					var range = this.GetRange(rangeString, chunkAddresses);
					if (range != null)
					{
						retval.Add(range);
					}

					rangeBuffer = new StringBuilder();
					rangeBuffer.Append(addressString);
					chunkAddresses = new List<CellAddress>();
					chunkAddresses.Add(address);
				}
				else
				{
					rangeBuffer.Append(addressString);
					chunkAddresses.Add(address);
				}
			}

			// After the loop, the last partly filled chunk is still in the buffer and has to be
			// flushed the same way.
			var finalRangeString = rangeBuffer.ToString();
			if (finalRangeString.Length > 0)
			{
				finalRangeString = finalRangeString.Substring(0, finalRangeString.Length - 1); // Omit the trailing list seperator
				// Like every chunk, the final one gets its own address list, so it can fall back
				// to per-cell union on failure.
				Excel.Range range = this.GetRange(finalRangeString, chunkAddresses);
				if (range != null)
				{
					retval.Add(range);
				}
			}

			return retval;
		}

		public Excel.Range CombineRanges(IEnumerable<Excel.Range> ranges, CancellationTokenSource cancellationTokenSource)
		{
			if (ranges.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
			}

			// The first range is the seed, and each further range is unioned onto the running
			// result in sequence order.
			Excel.Range combinedRange = ranges.First();
			if (ranges.HasMoreThanOneItem())
			{
				var restOfRanges = ranges.Skip(1);

				foreach (Excel.Range range in restOfRanges)
				{
					if (cancellationTokenSource?.IsCancellationRequested == true)
					{
						// On cancellation the union built from the ranges processed so far is
						// returned, not null.
						return combinedRange;
					}

					combinedRange = this.sheet.Union(combinedRange, range);
				}
			}

			return combinedRange;
		}

		/// <summary>
		/// Iterator method: nothing touches Excel until the caller enumerates. Excel's HasFormula
		/// is true when every cell has a formula, false when none has, and null for a mix, so only
		/// the all-false case exits early; SpecialCells then yields just the formula cells.
		/// </summary>
		public static IEnumerable<CellAddress> GetFormulaCells(Excel.Range range)
		{
			if (range.HasFormula.Equals(false))
			{
				yield break;
			}

			Excel.Range formulaRanges = range.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);
			foreach (Excel.Range rangeCell in formulaRanges.Cells.Cast<Excel.Range>())
			{
				yield return new CellAddress(rangeCell.Row, rangeCell.Column);
			}
		}

		public Excel.Range CombineRanges(IEnumerable<Excel.Range> ranges)
		{
			return this.CombineRanges(ranges, null);
		}

		public static Excel.Range[] GetCells(Excel.Range range)
		{
			if (range == null)
			{
				return Array.Empty<Excel.Range>();
			}

			// Cells[i] indexes the range's cells from 1 across rows, so element i-1 of the
			// zero-based array holds cell i; a 2x3 range gives indexes 1..6 stored at 0..5.
			var retval = new Excel.Range[range.Count];

			for (var i = 1; i <= range.Count; i++)
			{
				retval[i - 1] = range.Cells[i];
			}

			return retval;
		}

		public CellValueItemCollection GetCellValues(RangeInfo rangeInfo)
		{
			if (rangeInfo.IsEmpty)
			{
				throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
			}

			// A single-cell range is widened to two columns before reading; with more than one
			// cell, Excel's Formula returns a two-dimensional array, which the cast below relies
			// on.
			rangeInfo = HandleOneCellUpdate(rangeInfo);

			return ToCellValueCollection(rangeInfo, (object[,])this.GetRange(rangeInfo).Formula);
		}

		public void SetCellValues(CellValueItemCollection cellValues)
		{
			if (cellValues is null)
			{
				throw new ArgumentNullException(nameof(cellValues));
			}

			// API expects 1,1-base
			var newValue = (object[,])Array.CreateInstance(typeof(object), new[] { cellValues.RangeInfo.RowCount, cellValues.RangeInfo.ColumnCount }, new[] { 1, 1 });

			// Positions without an item stay null in the array, so the single Value2 assignment
			// below writes the whole block, those cells included.
			foreach (CellValueItem item in cellValues)
			{
				// Adjust the cell address so it is relative to the start address of the collection.
				var adjustedRow = item.CellAddress.Row - cellValues.RangeInfo.StartRow + 1;
				// Example: for a range starting at row 5, column 3, an item at row 7, column 4
				// lands in array slot [3, 2].
				var adjustedColumn = item.CellAddress.Column - cellValues.RangeInfo.StartColumn + 1;
				newValue.SetValue(item.CellValue.GetValue<object>(), adjustedRow, adjustedColumn);
			}

			Excel.Range range = this.GetRange(cellValues.RangeInfo);
			range.Value2 = newValue;
		}

		public Excel.Range GetRange(RangeInfo rangeInfo)
		{
			return this.sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn);
		}

		private static CellValueItemCollection ToCellValueCollection(RangeInfo rangeInfo, object[,] cellValues)
		{
			// Only cells whose value has non-empty text are added; empty and null cells leave no
			// entry.
			var returnValue = new CellValueItemCollection(rangeInfo);

			var adjustedLowerBound0 = cellValues.GetLowerBound(0);
			var adjustedLowerBound1 = cellValues.GetLowerBound(1);
			for (var row = adjustedLowerBound0; row <= cellValues.GetUpperBound(0); row++)
			{
				// Array indexes are mapped back to sheet coordinates by offsetting from the
				// array's own lower bound; with a lower bound of 1 and StartRow 10, array row 1
				// becomes sheet row 10 and array row 3 becomes row 12.
				var adjustedRow = rangeInfo.StartRow + row - adjustedLowerBound0;
				for (var column = adjustedLowerBound1; column <= cellValues.GetUpperBound(1); column++)
				{
					var adjustedColumn = rangeInfo.StartColumn + column - adjustedLowerBound1;
					var cellValue = cellValues[row, column];
					if (!string.IsNullOrEmpty(cellValue?.ToString()))
					{
						returnValue.Add(adjustedRow, adjustedColumn, new CellValue<object>(cellValue));
					}
				}
			}

			return returnValue;
		}

		private static RangeInfo HandleOneCellUpdate(RangeInfo rangeInfo)
		{
			// Only ranges of exactly one cell are changed; the new range keeps the start cell and
			// ends one column further right.
			if (rangeInfo.CellCount != 1)
			{
				return rangeInfo;
			}

			return new RangeInfo(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn + 1);  // API throws a wierd exception if the value can't fit in the cell
		}

		private Excel.Range GetRange(string range)
		{
			return this.GetRange(range, null);
		}

		private Excel.Range GetRange(string range, IEnumerable<CellAddress> addresses)
		{
			return this.GetRange(startAddress: range, endAddress: null, addresses: addresses);
		}

		private Excel.Range GetRange(string startAddress, string endAddress, IEnumerable<CellAddress> addresses)
		{
			if (string.IsNullOrEmpty(startAddress))
			{
				throw new ArgumentException("Value can't be null or empty", nameof(startAddress));
			}

			try
			{
				// Type.Missing leaves the second argument out, so the first string is read as a
				// whole address, which may be a separator-joined list.
				return this.sheet.Range[startAddress, endAddress ?? Type.Missing];
			}
			catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == -2146827284)
			{
				// COMException Error HRESULT E_FAIL has been returned from a call to a COM component.
				// this can happen if the addresses go into Asian range columns, we worked around it
				// by splitting addresses apart
				if (addresses == null || !addresses.Any())
				{
					// Without fallback addresses the rejected string yields null, which
					// GetCellRanges leaves out of its result.
					return null;
				}

				Excel.Range emptyRange = null;
				// Fallback: each address is resolved as a single cell and unioned onto the running
				// result, which starts as null.
				return addresses.Aggregate(emptyRange, (current, cellAddress) => this.sheet.Union(current, this.sheet.GetRange(cellAddress.Row, cellAddress.Column)));
			}
		}
	}
}
