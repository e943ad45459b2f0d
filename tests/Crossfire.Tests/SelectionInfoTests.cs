using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Xunit;

namespace Crossfire.Tests
{
    public class SelectionInfoTests
    {
        [Fact]
        public void SelectionDescription_NamesCellsColumnsRowsAndNoteblocks()
        {
            // Arguments are (row, column); 0 stands for a whole row or column, and column 2 is
            // letter B.
            Assert.Equal("Cell B3", new SelectionInfo(3, 2).GetExcelSelectionDescription());
            Assert.Equal("Column C", new SelectionInfo(0, 3).GetExcelSelectionDescription());
            Assert.Equal("Row 5", new SelectionInfo(5, 0).GetExcelSelectionDescription());
            Assert.Equal("Noteblock: N1", new SelectionInfo(new DetailBlockKey { NoteblockId = "N1" }).GetExcelSelectionDescription());
            Assert.Equal("Invalid Selection", new SelectionInfo().GetExcelSelectionDescription());
        }
    }
}
