/*
 * Messages tied to a place in a document: a result message plus sheet name, sheet index and cell
 * address, with a generic form that also carries a sheet key of any type. A message is either
 * built from scratch, where row and column are checked, or made by wrapping an existing
 * ResultMessage, which keeps its text, type and tag but carries no location.
 */
using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Common
{
	public class DocumentMessage : ResultMessage
	{
		public CellAddress Address { get; }
		public int Row => Address.Row;
		public int Column => Address.Column;
		public string Sheet { get; }
		public int SheetIndex { get; set; }

		/// <summary>
		/// A null source gives a message of type None with null text and tag; Sheet stays null and
		/// Address keeps its default.
		/// </summary>
		public DocumentMessage(ResultMessage message)
			: base(message?.Message, message?.MessageType ?? ResultMessageType.None, message?.Tag)
		{
		}

		public DocumentMessage(string message, ResultMessageType type, string sheet, int row, int column) :
			base(message, type)
		{
			if (row < 0)
				throw new ArgumentOutOfRangeException("row", "Value must be greater than or equal to 0.");
			if (column < 0)
				throw new ArgumentOutOfRangeException("column", "Value must be greater than or equal to 0.");

			Sheet = sheet;
			Address = new CellAddress(row, column);
		}
	}

	public class DocumentMessage<T> : DocumentMessage
	{
		public T SheetKey { get; }

		/// <summary>
		/// A row or column of 0 counts as no cell, so only messages with both coordinates nonzero
		/// are cell messages.
		/// </summary>
		public bool IsCellMessage => Row != 0 && Column != 0;

		public bool IsDocumentMessage => SheetKey.Equals(default(T)) && Address.IsEmpty;

		public DocumentMessage(string message, ResultMessageType type, T sheetKey, int row, int column)
			: this(message, type, sheetKey, string.Empty, row, column)
		{
		}

		public DocumentMessage(string message, ResultMessageType type, T sheetKey, string sheet, int row, int column)
			: base(message, type, sheet, row, column)
		{
			// Only the from-scratch constructors reject None; the wrapping constructors take
			// whatever type the source message has.
			if (type == ResultMessageType.None)
				throw new ArgumentException("Value can't be None.", "type");

			SheetKey = sheetKey;
		}

		public DocumentMessage(ResultMessage message, T sheetKey)
			: this(message)
		{
			SheetKey = sheetKey;
		}

		public DocumentMessage(ResultMessage message)
			: base(message)
		{
		}
	}
}
