using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElvaVio.Common.Office.Excel;
using Microsoft.Office.Interop.Excel;
using OfficeStandIn.Excel;
using Xunit;
using PowerPointLinkSource = ElvaVio.Common.Office.PowerPoint.LinkSource;

namespace Office.Tests
{
    /// <summary>
    /// 002's Excel helpers over the Excel stand-in: the branches of the range, property and retry
    /// helpers, and the link check.
    /// </summary>
    public class ExcelExtensionMethodsTests
    {
        private readonly ExcelApplication application = new ExcelApplication();
        private readonly Workbook workbook;
        private readonly Worksheet sheet;

        public ExcelExtensionMethodsTests()
        {
            workbook = ((ExcelWorkbooks)application.Workbooks).Add();
            sheet = (Worksheet)workbook.Sheets[1];
        }

        private static string Address(Range range) => range.Address[false, false];

        [Theory]
        [InlineData(0, 3, "C:C")]
        [InlineData(4, 0, "4:4")]
        [InlineData(4, 3, "C4")]
        public void GetRange_ZeroRowOrColumnMeansAWholeColumnOrRow(int row, int column, string expected)
        {
            Assert.Equal(expected, Address(sheet.GetRange(row, column)));
        }

        [Fact]
        public void GetRange_ZeroRowAndColumnMeanTheWholeSheet()
        {
            Range all = sheet.GetRange(0, 0);

            Assert.Equal(1048576, all.Rows.Count);
            Assert.Equal(16384, all.Columns.Count);
        }

        [Fact]
        public void GetRange_JoinsTheTwoCorners()
        {
            Assert.Equal("B2:D5", Address(sheet.GetRange(5, 4, 2, 2)));
            Assert.Equal("2:5", Address(sheet.GetRange(2, 0, 5, 0)));
        }

        [Fact]
        public void GetEndColumnAndStartRow_ReadTheLastAndFirstCell()
        {
            Range range = sheet.Range["B3:E7"];

            Assert.Equal(5, range.GetEndColumn());
            Assert.Equal(3, range.GetStartRow());
        }

        [Fact]
        public void Union_SkipsMissingRanges()
        {
            Range one = sheet.Range["A1"];
            Range two = sheet.Range["C3"];

            Assert.Null(sheet.Union(null, null));
            Assert.Same(two, sheet.Union(null, two));
            Assert.Same(one, sheet.Union(one, null));
            Assert.Equal("A1,C3", Address(sheet.Union(one, two)));
        }

        [Fact]
        public void CustomProperties_AreUpdatedInPlaceAndReplacedOnAdd()
        {
            sheet.SetCustomProperty("Report", "a");
            sheet.SetCustomProperty("Report", "b");
            Assert.Equal(1, sheet.CustomProperties.Count);
            Assert.Equal("b", (string)((_Worksheet)sheet).GetCustomProperty("Report").Value);
            Assert.Throws<ArgumentException>(() => ((_Worksheet)sheet).GetCustomProperty(string.Empty));
            Assert.True(workbook.HasWorksheetWithProperty("Report"));

            Assert.True(workbook.AddCustomProperty("Version", "1"));
            Assert.True(workbook.AddCustomProperty("Version", "2"));
            Assert.Equal("2", (string)workbook.GetCustomProperty("Version").Value);
            Assert.Null(workbook.GetCustomProperty("Missing"));
        }

        [Fact]
        public void ExecuteWithoutScreenUpdates_RestoresTheSettingsWhenTheActionFails()
        {
            application.Calculation = XlCalculation.xlCalculationAutomatic;
            XlCalculation during = 0;
            bool eventsDuring = true;

            Assert.Throws<InvalidOperationException>(() => application.ExecuteWithoutScreenUpdates(() =>
            {
                during = application.Calculation;
                eventsDuring = application.EnableEvents;
                throw new InvalidOperationException();
            }));

            Assert.Equal(XlCalculation.xlCalculationManual, during);
            Assert.False(eventsDuring);
            Assert.Equal(XlCalculation.xlCalculationAutomatic, application.Calculation);
            Assert.True(application.EnableEvents);
            Assert.True(application.ScreenUpdating);
            Assert.False(ExcelCalculationUtility.IsCalculationChanging);
        }

        [Fact]
        public async Task TryExecute_RetriesWhileExcelIsBusy_ThenTimesOut()
        {
            int attempts = 0;
            Action busyTwice = () =>
            {
                if (++attempts <= 2)
                {
                    throw new COMException("busy", ExcelConstants.ApplicationIsBusy1);
                }
            };

            Assert.False(application.TryExecute(busyTwice));
            await application.TryExecute(busyTwice, TimeSpan.FromSeconds(10), null, null);
            Assert.Equal(3, attempts);

            await Assert.ThrowsAsync<ExcelTimeoutException>(() => application.TryGet<int>(() => throw new COMException("busy", ExcelConstants.ApplicationIsBusy2), TimeSpan.FromMilliseconds(300)));
            await Assert.ThrowsAsync<COMException>(() => application.TryGet<int>(() => throw new COMException("other", unchecked((int)0x80004005)), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void VerifyLinks_FindsNamesAndSheetsInTheSourceWorkbook()
        {
            string folder = Path.Combine(Path.GetTempPath(), "office-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                sheet.Name = "Data";
                sheet.Range["B3"].Value = 42;
                ((ExcelWorkbook)workbook).Names.Add("Total", "=Data!$B$3");
                string bookPath = Path.Combine(folder, "source.xlsx");
                ((ExcelWorkbook)workbook).SaveAs(bookPath);

                var found = PowerPointLinkSource.FromSourceFullName(bookPath + "!Data!Total");
                var missingName = PowerPointLinkSource.FromSourceFullName(bookPath + "!Data!Other");
                var missingSheet = PowerPointLinkSource.FromSourceFullName(bookPath + "!Gone!Total");
                LinkSource.VerifyLinks(bookPath, new[] { found, missingName, missingSheet });

                Assert.Equal(LinkSourceType.DefinedName, found.LinkSourceType);
                Assert.Equal(LinkSourceStatus.Found, found.Status);
                Assert.Equal(LinkSourceStatus.LinkSourceNotFound, missingName.Status);
                Assert.Equal(LinkSourceStatus.LinkSourceNotFound, missingSheet.Status);

                string encryptedPath = Path.Combine(folder, "encrypted.xlsx");
                File.WriteAllBytes(encryptedPath, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0, 0, 0 });
                var encrypted = PowerPointLinkSource.FromSourceFullName(encryptedPath + "!Data!Total");
                LinkSource.VerifyLinks(encryptedPath, new[] { encrypted });
                Assert.Equal(LinkSourceStatus.FileIsEncrypted, encrypted.Status);

                var gone = PowerPointLinkSource.FromSourceFullName(Path.Combine(folder, "gone.xlsx") + "!Data!Total");
                LinkSource.VerifyLinks(Path.Combine(folder, "gone.xlsx"), new[] { gone });
                Assert.Equal(LinkSourceStatus.LinkSourceNotFound, gone.Status);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WorksheetRowAndColumnRanges_JoinConsecutiveIndexes()
        {
            Assert.Equal(new[] { "2:4", "7:7" }, Utility.GetWorksheetRowRanges(sheet, new[] { 4, 2, 3, 7 }).Select(Address));
            Assert.Equal(new[] { "A:B", "D:D" }, Utility.GetWorksheetColumnRanges(sheet, new[] { 1, 2, 4 }).Select(Address));
            Assert.Equal("Data (3)", Utility.GetUniqueString("Data", new[] { "data", "Data (2)" }));
            Assert.Equal("AA", Utility.GetExcelColumnName(27));
        }
    }
}
