using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using Moq;
using Reporting.Tests;
using Xunit;
using static Reporting.Tests.TestReport;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Upgrade.Tests
{
    /// <summary>
    /// DocumentUpgrader running the upgrade tasks that MEF finds in UpgradeTasks/ (the appSettings
    /// DocumentTasksFolder and DocumentContainerTasksFolder), where the build copies 014's assembly.
    /// </summary>
    public class DocumentUpgraderTests
    {
        [Fact]
        public void OlderDocumentGetsDefaultHierarchyOptionsAndTheLatestVersion()
        {
            var (report, session) = ReportWithHierarchies();
            // Set below the latest so that the document needs upgrading.
            report.Definition.Version = 21;

            UpgradeResults results = DocumentUpgrader.UpgradeDocument(session, new UpgradeDocument(report.Document));

            Assert.True(results.WasUpgraded);
            Assert.True(results.Success);
            // Both hierarchies expand to level 1; only the row hierarchy expands after.
            AssertOptions(report.SheetDefinition.GetHierarchyOptions(report.At(2, 0)), HierarchyType.ExpandToLevel, 1, true);
            AssertOptions(report.SheetDefinition.GetHierarchyOptions(report.At(0, 2)), HierarchyType.ExpandToLevel, 1, false);
            // Both version and revision are raised to the latest.
            Assert.Equal(ReportDocumentVersion.LatestVersion, report.Definition.Version);
            Assert.Equal(ReportDocumentVersion.LatestRevision, report.Definition.Revision);
        }

        [Fact]
        public void LatestDocumentIsLeftAsItIs()
        {
            var (report, session) = ReportWithHierarchies();

            UpgradeResults results = DocumentUpgrader.UpgradeDocument(session, new UpgradeDocument(report.Document));

            Assert.False(results.WasUpgraded);
            // A current document gets no default options added.
            Assert.Null(report.SheetDefinition.GetHierarchyOptions(report.At(2, 0)));
        }

        [Fact]
        public void ContainerRunsOnlyTheTasksAtOrAboveTheWorkbooksVersion()
        {
            var workbook = new Mock<IWorkbookClient>();
            // The workbook reports version 4, so tasks from version 4 upward run.
            workbook.Setup(w => w.CurrentVersion).Returns(4);

            UpgradeResults results = DocumentUpgrader.UpgradeDocumentContainer(workbook.Object, new Document { Name = Book });

            Assert.True(results.WasUpgraded);
            // Version 4 removes the hidden suppressions sheet; the tasks of versions 0 to 3 (sheet keys,
            // cell references) do not run.
            workbook.Verify(w => w.DeleteLocationMap(LocationInfo.SuppressionCategory), Times.Once);
            workbook.Verify(w => w.InitializeLocationMap(), Times.Never);
            workbook.Verify(w => w.GetWorksheetClient(It.IsAny<string>()), Times.Never);
            // The container version is stamped once, after the tasks have run.
            workbook.Verify(w => w.UpdateVersion(), Times.Once);
        }

        [Fact]
        public void AnErrorMessageFailsTheUpgradeAndAWarningDoesNot()
        {
            var warned = new UpgradeResult(Guid.NewGuid(), 1, 1);
            warned.Add("Identity 'Account42' was not found", ResultMessageType.Warning);
            var failed = new UpgradeResult(Guid.NewGuid(), 2, 1);
            failed.Add("Invalid Calendar Element found.", ResultMessageType.Error);

            // Warnings leave Success true; a single Error message in any result makes the whole
            // set fail.
            Assert.True(Results(warned).Success);
            Assert.False(Results(warned, failed).Success);
            // An empty message text is rejected.
            Assert.Throws<ArgumentException>(() => warned.Add(string.Empty, ResultMessageType.Info));
        }

        [Fact]
        public void UpgradeNeedsADocumentAndASession()
        {
            var (report, session) = ReportWithHierarchies();

            Assert.Throws<ArgumentNullException>(() => DocumentUpgrader.UpgradeDocument(null, new UpgradeDocument(report.Document)));
            Assert.Throws<ArgumentNullException>(() => DocumentUpgrader.UpgradeDocument(session, (IUpgradeDocument)null));
            Assert.Throws<ArgumentNullException>(() => DocumentUpgrader.UpgradeDocumentContainer(null, report.Document));
        }

        /// <summary>A report with a row hierarchy at A2 over A3 and a column hierarchy at B1 over C1, saved without options.</summary>
        private static (TestReport report, DataSession session) ReportWithHierarchies()
        {
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var instance = logOn.Service.GetInstances().Single();
            var session = new DataSession(instance, logOn.Service);
            var accounts = session.GetElements(GetElementsOption.MostCurrent).ElementTrees
                .Single(t => t.Value.Name == "Accounts").Descendants.First(n => n.Children.Count() >= 2);
            var parent = new[] { (EntityIdentity)IdOf(accounts) };

            var report = new TestReport(instance, DateTime.Today);
            report.AddCriteria(2, 0, IdOf(accounts.Children.First()));
            report.AddCriteria(3, 0, IdOf(accounts.Children.Last()));
            report.AddCriteria(0, 2, IdOf(accounts.Children.First()));
            report.AddCriteria(0, 3, IdOf(accounts.Children.Last()));
            // The row hierarchy runs down column 0 and the column hierarchy across row 0, both
            // under the same parent account.
            report.SheetDefinition.CreateHierarchy(report.At(2, 0), parent, new[] { report.At(3, 0) });
            report.SheetDefinition.CreateHierarchy(report.At(0, 2), parent, new[] { report.At(0, 3) });
            return (report, session);
        }

        private static void AssertOptions(HierarchyOptions options, HierarchyType type, int depth, bool expandAfter)
        {
            // With null options, the ?. makes this assertion fail with a clear message instead of
            // a NullReferenceException below.
            Assert.Equal(type, options?.Type);
            Assert.Equal(depth, options.Depth);
            Assert.Equal(expandAfter, options.ExpandAfter);
        }

        private static UpgradeResults Results(params UpgradeResult[] results)
        {
            var upgradeResults = new UpgradeResults();
            foreach (UpgradeResult result in results)
            {
                upgradeResults.Add(result);
            }

            return upgradeResults;
        }
    }
}
