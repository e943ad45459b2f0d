using ElvaVio.OfficeConnect.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a copy move sheet service that provides methods for copying and moving worksheets.</summary>
    public interface ICopyMoveSheetService
    {
        /// <summary>Copies information from a source worksheet into a target worksheet.</summary>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo);

        /// <summary>Copies information from a source worksheet into a target workbook.</summary>
        /// <param name="targetBookInfo">The target workbook.</param>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

        /// <summary>Copies information from a source worksheet into a specific location in a target worksheet.</summary>
        /// <param name="beforeSheetInfo">The worksheet before which the copy is placed.</param>
        void Copy(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

        /// <summary>Determines if the transaction is allowed to be performed on this sheet or sheets.</summary>
        /// <returns>A result that describes if the transaction is allowed and is not if it is not.</returns>
        CanCopyMoveResult CanCopy(BookLocationInfo bookInfo, BookLocationInfo targetBookInfo);

        /// <summary>Moves information from a source worksheet into a target worksheet.</summary>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo);

        /// <summary>Moves information from a source worksheet into a target workbook.</summary>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);

        /// <summary>Moves information from a source worksheet into a specific location in a target worksheet.</summary>
        void Move(IEnumerable<SheetLocationInfo> sourceSheetInfo, SheetLocationInfo beforeSheetInfo);

        /// <summary>Determines if the transaction is allowed to be performed on this sheet or sheets.</summary>
        /// <returns>A result that describes if the transaction is allowed and is not if it is not.</returns>
        CanCopyMoveResult CanMove(IEnumerable<SheetLocationInfo> sourceSheetInfo, BookLocationInfo targetBookInfo);
    }
}
