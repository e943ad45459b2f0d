using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Locations.Tests;
using Moq;
using Reporting.Tests;
using Xunit;

namespace Upgrade.Tests
{
    /// <summary>
    /// A workbook saved by the legacy add-in (its document data in the XML property "DocumentDataWrapper") opened through
    /// LegacyDocumentDataStorage, which upgrades it with the tasks that MEF finds in UpgradeTasks/.
    /// </summary>
    public class LegacyWorkbookTests
    {
        private const string Book = "Legacy.xlsx";

        [Fact]
        public void LegacyWorkbookOpensAsAReportDocumentOfTheLatestModel()
        {
            // This replaces the static LocationManager.Instance; test parallelization is disabled
            // for this assembly, so no other test sees it mid-run.
            var (session, account) = MockSession();
            // Version 11, saved before the instance was kept on the folio: the instance is read from the element sets.
            var legacy = LegacyDocument(11, session.DataInstance, account, out var sheet);
            var workbook = Workbook(legacy, sheet);

            DocumentDataOpenResult result = new LegacyDocumentDataStorage().Open(workbook.Object, session);

            // On failure, the messages are joined into the assertion text.
            Assert.True(result.IsSuccessful, string.Join("; ", result.Messages.Select(m => m.Message)));
            var part = Assert.Single(result.Document.GetSheet(sheet.SheetKey).GetDefinition<ReportSheetDefinition>().GetParts());
            // Version 12 moved the part onto a cell reference, version 14 suppresses nulls where zeros were, version 16
            // built the report model.
            Assert.IsType<CellReferenceLocation>(part.Location);
            // The address survives the move from a plain cell location to a cell reference: (3, 2)
            // in, (3, 2) out.
            Assert.Equal(new CellAddress(3, 2), LocationHelper.GetCellAddress(part.Location));
            Assert.Equal(account, Assert.Single(part.Criteria.ElementSets.Single().ElementIdentities()));
            Assert.True(part.Suppressions.SuppressNull);
            // The adapter id on the report settings comes from the session's instance, since
            // version 11 kept none on the folio.
            Assert.Equal(session.DataInstance.DataAdapterId, result.Document.GetDefinition<ReportDocumentDefinition>().ReportSettings.Single().AdapterId);
        }

        [Fact]
        public void DocumentDataNewerThanTheLatestIsRefused()
        {
            var (session, account) = MockSession();
            // One version above the latest must be refused rather than read with a model it may
            // not match.
            var legacy = LegacyDocument(ExcelDocumentData.LatestVersion + 1, session.DataInstance, account, out var sheet);

            DocumentDataOpenResult result = new LegacyDocumentDataStorage().Open(Workbook(legacy, sheet).Object, session);

            Assert.False(result.IsSuccessful);
            Assert.Null(result.Document);
            // The single message names the workbook so the user can tell which file was refused.
            Assert.Contains(Book, Assert.Single(result.Messages).Message);
        }

        [Fact]
        public void ReportDocumentNewerThanTheLatestIsNotLoaded()
        {
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var session = new ApplicationSession(logOn.Service);
            Assert.True(session.Initialize());
            var report = new TestReport(session.CurrentInstance, DateTime.Today);
            report.Definition.Version = ReportDocumentVersion.LatestVersion + 1;
            var dialog = new Mock<IDialogClient>();
            // DefaultValue.Mock makes members that are not set up return mocks rather than null,
            // so the loader can reach them.
            var workbook = new Mock<IWorkbookClient> { DefaultValue = DefaultValue.Mock };
            workbook.Setup(w => w.Identity).Returns(new DocumentContainerIdentity(1));
            workbook.Setup(w => w.FullName).Returns(TestReport.Book);
            workbook.Setup(w => w.IsEditable).Returns(true);
            workbook.Setup(w => w.DialogClient).Returns(dialog.Object);
            // The stored content is the report document whose version is above the latest.
            workbook.Setup(w => w.GetXmlDataStoreClient<Document>()).Returns(Mock.Of<IXmlDataStoreClient<Document>>(c => c.GetContent() == report.Document));
            workbook.Setup(w => w.ContainsWorksheet(report.Sheet.Id)).Returns(true);
            var storage = new ApplicationDataStorage(session, Mock.Of<ISpreadsheetApplicationClient>(), Mock.Of<IReportMessageClient>(), new LegacyDocumentDataStorage());

            // Loading fails, the user is told exactly once, and the document is not registered.
            Assert.False(storage.LoadDocument(workbook.Object));

            dialog.Verify(d => d.ShowMessage(It.IsAny<string>()), Times.Once);
            Assert.False(session.DocumentManager.Exists(report.Document.Id));
            // A document that was not loaded must not stamp the workbook with a new version.
            workbook.Verify(w => w.UpdateVersion(), Times.Never);
        }

        private static (DataSession session, ReportElementIdentity account) MockSession()
        {
            // An in-memory data source, so cell references need no real workbook.
            LocationManager.Instance = new CellReferenceLocationManager(new MemoryCellReferenceDataSource());
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var session = new DataSession(logOn.Service.GetInstances().Single(), logOn.Service);
            var accounts = session.GetElements(GetElementsOption.MostCurrent).ElementTrees.Single(t => t.Value.Name == "Accounts");
            return (session, TestReport.IdOf(accounts.Descendants.First()));
        }

        /// <summary>The legacy document data: one sheet with the account at B3 on a plain cell location, zeros suppressed.</summary>
        private static ExcelDocumentData LegacyDocument(int version, DataInstance instance, ReportElementIdentity account, out WorksheetInfo sheet)
        {
            var legacy = ExcelDocumentData.Create();
            legacy.CurrentVersion = version;
            sheet = new WorksheetInfo("Sheet1");

            var criteria = new ReportCriteria();
            criteria.AddElementSet(instance).AddElementIdentity(account);
            var location = LocationHelper.CreateLocation(LocationHelper.GetCellLocationInfo(null, new SheetInfo(sheet.SheetKey), new CellAddress(3, 2)), false);
            var nugget = new NuggetFolioCache(location)
            {
                MyDataType = NuggetFolioCache.DataType.EditedNameNugget,
                MySuppressionAttributes = new SuppressionAttributes { SuppressIfZero = AttributeValueType.Yes },
            };
            nugget.AddNuggetData(new NuggetData { Criteria = criteria });
            sheet.AddPart(nugget);
            legacy.SetDesignSheets(new[] { sheet }.ToList());
            return legacy;
        }

        /// <summary>A workbook holding the wrapped document data, with the sheet that carries its key.</summary>
        private static Mock<IWorkbookClient> Workbook(ExcelDocumentData legacy, WorksheetInfo sheet)
        {
            var content = new StringWriter();
            // A StringWriter reports UTF-16, so omitting the declaration keeps the XML text free
            // of an encoding claim.
            using (var writer = XmlWriter.Create(content, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // The writer is disposed before the content is read, so all of it has been
                // flushed.
                new XmlSerializer(typeof(DocumentDataWrapper<ExcelDocumentData>)).Serialize(writer, new DocumentDataWrapper<ExcelDocumentData>(legacy));
            }

            var worksheet = new Mock<IWorksheetClient>();
            // The worksheet's id matches the sheet key, so the document's sheet maps onto this
            // worksheet.
            worksheet.Setup(w => w.GetSheetId()).Returns(sheet.SheetKey);
            worksheet.Setup(w => w.SheetName).Returns(sheet.Name);
            var workbook = new Mock<IWorkbookClient>();
            workbook.Setup(w => w.FullName).Returns(Book);
            workbook.Setup(w => w.ContainsXmlProperty("DocumentDataWrapper")).Returns(true);
            workbook.Setup(w => w.GetXmlPropertyValue("DocumentDataWrapper")).Returns(content.ToString());
            workbook.Setup(w => w.WorksheetClients).Returns(new[] { worksheet.Object });
            // The workbook's own (container) version is current: the report document is what this test upgrades.
            workbook.Setup(w => w.IsLatestVersion).Returns(true);
            return workbook;
        }
    }
}
