using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel;
using ElvaVio.OfficeConnect.Spreadsheet;
using Microsoft.Office.Interop.Excel;
using OfficeStandIn.Excel;
using Xunit;

namespace ExcelClient.Tests
{
    /// <summary>
    /// The very hidden sheet that maps each report sheet to its six-column region of cell
    /// references.
    /// </summary>
    public class HiddenSheetHelperTests
    {
        private readonly HiddenSheetHelper helper;
        private readonly Workbook workbook;

        public HiddenSheetHelperTests()
        {
            var application = new ExcelApplication();
            workbook = ((ExcelWorkbooks)application.Workbooks).Add();
            helper = new HiddenSheetHelper(application, "LocationMap");
        }

        [Fact]
        public void GetHiddenSheet_AddsOneVeryHiddenSheet()
        {
            // The first call creates the sheet for this category.
            Worksheet hidden = helper.GetHiddenSheet(workbook.FullName, LocationInfo.DefaultLocationCategory);

            Assert.Equal(XlSheetVisibility.xlSheetVeryHidden, hidden.Visible);
            // A second call returns the same sheet rather than adding another.
            Assert.Same(hidden, helper.GetHiddenSheet(workbook.FullName, LocationInfo.DefaultLocationCategory));
            // With false, a category without a sheet yet gives null instead of creating one.
            Assert.Null(helper.GetHiddenSheet(workbook.FullName, LocationInfo.HighlightCategory, false));
        }

        [Fact]
        public void Regions_FollowEachOther_AndSurviveTheCleanUpOfOtherSheets()
        {
            Worksheet hidden = helper.GetHiddenSheet(workbook.FullName, LocationInfo.DefaultLocationCategory);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid(), third = Guid.NewGuid(), fourth = Guid.NewGuid();

            // Regions start at columns 1, 7 and 13, six columns apart. Within a region, the row
            // identity sits at offset 0, the column identity at 2 and the cell identity at 4, so 7
            // + 2 = 9.
            Assert.Equal(1, HiddenSheetHelper.GetRegionStartColumn(first, hidden, LocationInfo.RowLocationInfoIdentity, true));
            Assert.Equal(7 + 2, HiddenSheetHelper.GetRegionStartColumn(second, hidden, LocationInfo.ColumnLocationInfoIdentity, true));
            Assert.Equal(13, HiddenSheetHelper.GetRegionStartColumn(third, hidden, LocationInfo.RowLocationInfoIdentity, true));
            // With false, a sheet id without a region gives null and no region is allocated.
            Assert.Null(HiddenSheetHelper.GetRegionStartColumn(fourth, hidden, LocationInfo.CellLocationInfoIdentity, false));

            // Only the listed sheet ids keep their regions; first and third lose theirs.
            HiddenSheetHelper.CleanUpSheetData(hidden, new[] { second });

            Assert.Null(HiddenSheetHelper.GetRegionStartColumn(first, hidden, LocationInfo.RowLocationInfoIdentity, false));
            Assert.Null(HiddenSheetHelper.GetRegionStartColumn(third, hidden, LocationInfo.RowLocationInfoIdentity, false));
            // The kept region still starts at 7, so its cell identity is at 7 + 4 = 11.
            Assert.Equal(7 + 4, HiddenSheetHelper.GetRegionStartColumn(second, hidden, LocationInfo.CellLocationInfoIdentity, false));
            // The new region takes 13, not the freed column 1: it follows the last region still in
            // use.
            Assert.Equal(13, HiddenSheetHelper.GetRegionStartColumn(fourth, hidden, LocationInfo.RowLocationInfoIdentity, true));
        }
    }
}
