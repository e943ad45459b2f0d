namespace ElvaVio.OfficeConnect.Spreadsheet
{
	using ElvaVio.Common;
	using Common;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Updates locations on the spreadsheet.
	/// </summary>
	public abstract class RangeUpdater
	{
		/// <summary>
		/// Gets the max number of cells to update in a single call to <see cref="SetCellValues"/>.
		/// </summary>
		public int MaxCellCount { get; }

		/// <summary>
		/// Gets or sets a value indicating whether to overwrite <see cref="CellValue"/>s already in this range.
		/// This is <see langword="false" /> by default.
		/// </summary>
		public bool Overwrite { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RangeUpdater" /> class.
		/// </summary>
		/// <param name="maxCellCount">
		/// The maximum number of cells in a range.using spreadsheet.
		/// This determines the number of calls to <see cref="GetCellValues" />.
		/// 0 for no limit.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">Value can't be negative.</exception>
		protected RangeUpdater(int maxCellCount)
		{
			if (maxCellCount < 0)
			{
				throw new ArgumentOutOfRangeException("maxCellCount", "Value can't be negative.");
			}

			this.MaxCellCount = maxCellCount;
		}

		/// <summary>
		/// Gets the cell values identified by <paramref name="rangeInfo"/> using spreadsheet.
		/// </summary>
		/// <param name="rangeInfo">Specifies a range of cells.</param>
		/// <returns>The cell values for <paramref name="rangeInfo"/></returns>
		protected abstract CellValueItemCollection GetCellValues(RangeInfo rangeInfo);

		/// <summary>
		/// Sets <paramref name="cellValues"/> on the spreadsheet.
		/// </summary>
		/// <param name="cellValues">Values to update in the spreadsheet. They may not all be changed.</param>
		/// <param name="changedCellAddresses">The cell addresses that were changed.</param>
		protected abstract void SetCellValues(CellValueItemCollection cellValues, IEnumerable<CellAddress> changedCellAddresses);

		/// <summary>
		/// Updates cells on the spreadsheet.
		/// </summary>
		/// <param name="newCellValues">
		/// New values to set in the spreadsheet.
		/// They may not all be changed depending on implementation.
		/// Use <see cref="CellValueItemCollection.RangeInfo" /> to specify the location of these cells in the spreadsheet.
		/// </param>
		/// <exception cref="ArgumentException">Value can't be null or empty.</exception>
		public void Update(CellValueItemCollection newCellValues)
		{
			// A null collection is rejected through the same ArgumentException as an empty one.
			if (newCellValues.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", "newCellValues");
			}

			RangeInfo range = newCellValues.RangeInfo;

			// If no max cell count set, update all cells at once.
			if (this.MaxCellCount == 0)
			{
				this.UpdateRange(range, newCellValues);
				return;
			}

			// Split into sub ranges and update each range separately.
			int maxRangeSize = range.RowCount == 1 || range.ColumnCount == 1 ? this.MaxCellCount : (int)Math.Sqrt(this.MaxCellCount);
			// This rounds up so that the last, shorter block is still covered. For example, 25
			// rows in steps of 10 gives 3 row steps.
			int rangeStepRowCount = range.RowCount > maxRangeSize ? (int)Math.Ceiling((float)range.RowCount / maxRangeSize) : 1;
			int rangeStepColumnCount = range.ColumnCount > maxRangeSize ? (int)Math.Ceiling((float)range.ColumnCount / maxRangeSize) : 1;

			int currentStartRow = range.StartRow;
			// Min clips the last block to the range end.
			int currentEndRow = Math.Min(range.EndRow, currentStartRow + maxRangeSize - 1);
			int currentStartColumn = range.StartColumn;
			int currentEndColumn = Math.Min(range.EndColumn, currentStartColumn + maxRangeSize - 1);

			for (int rowStep = 1; rowStep <= rangeStepRowCount; rowStep++)
			{
				for (int columnStep = 1; columnStep <= rangeStepColumnCount; columnStep++)
				{
					// Each block reads and writes the sheet separately, so a failure part-way
					// leaves earlier blocks already written.
					var currentRange = new RangeInfo(currentStartRow, currentStartColumn, currentEndRow, currentEndColumn);
					this.UpdateRange(currentRange, newCellValues);

					currentStartColumn += maxRangeSize;
					currentEndColumn = Math.Min(range.EndColumn, currentStartColumn + maxRangeSize - 1);
				}

				currentStartRow += maxRangeSize;
				currentEndRow = Math.Min(range.EndRow, currentStartRow + maxRangeSize - 1);
				// Columns are reset to the range start for each new row band.
				currentStartColumn = range.StartColumn;
				currentEndColumn = Math.Min(range.EndColumn, currentStartColumn + maxRangeSize - 1);
			}
		}

		private void UpdateRange(RangeInfo rangeToUpdate, CellValueItemCollection newCellValues)
		{
			// The existing values are fetched first so that occupied cells can be kept when
			// Overwrite is false.
			CellValueItemCollection existingValues = this.GetCellValues(rangeToUpdate);

			var changedCellAddresses = new List<CellAddress>();
			for (int row = rangeToUpdate.StartRow; row <= rangeToUpdate.EndRow; row++)
			{
				for (int column = rangeToUpdate.StartColumn; column <= rangeToUpdate.EndColumn; column++)
				{
					CellValue newCellValue = newCellValues.GetCellValue(row, column);
					if (newCellValue == null)
					{
						// This will happen if changing a partial range on the spreadsheet.
						continue;
					}

					// Without Overwrite, only empty target cells take the new value.
					if (this.Overwrite || existingValues.GetCellValue(row, column) == null)
					{
						changedCellAddresses.Add(new CellAddress(row, column));
						// The merged collection is written back whole; the list of changed
						// addresses tells the writer which cells actually changed.
						existingValues.AddOrUpdate(row, column, newCellValue);
					}
				}
			}

			// A block with no changes makes no write call at all.
			if (changedCellAddresses.Count > 0)
			{
				this.SetCellValues(existingValues, changedCellAddresses);
			}
		}
	}
}
