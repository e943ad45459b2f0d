using System;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using Xunit;
using static Reporting.Tests.TestReport;

namespace Reporting.Tests
{
    public class DefinitionXmlTests
    {
        [Fact]
        public void ReportWithPartsGroupsLabelsAndSuppressionsReadsBackFromTheDocumentXml()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            var instance = logOn.Service.GetInstances().Single();
            var elements = new DataSession(instance, logOn.Service).GetElements(GetElementsOption.MostCurrent);
            // The parent needs at least two children so that the group can hold two parts.
            var parent = elements.ElementTrees.First().Descendants.First(n => n.Value is ReportElement && n.Children.Count() >= 2);
            var children = parent.Children.Take(2).Select(IdOf).ToArray();
            var year = elements.ElementTrees.Single(t => t.Value.Name == "Time").Descendants.First(n => n.Value is ReportCalendarElement);

            var report = new TestReport(instance, new DateTime(2014, 6, 15));
            report.Definition.Suppressions = ReportSuppressions.ZeroColumns | ReportSuppressions.BlankRows;
            var column = report.AddCriteria(0, 3, IdOf(year));
            column.Suppressions.SuppressZero = true;
            // The suppression location is the cell that also holds the label.
            column.Suppressions.AddSuppressionLocations(new[] { report.At(1, 1) });
            report.SheetDefinition.AddPart(report.At(1, 1), new ReportLabel("As of {0}", new[] { new SystemLabelDefinition(SystemLabel.ReportingDate) }));
            var group = report.SheetDefinition.AddGroup(report.Definition, report.Sheet, instance, (EntityIdentity)parent.Value.Id, children);
            for (int i = 0; i < children.Length; i++)
            {
                group.AddPart(new PrimaryElementSet(new[] { children[i] }), report.AddCriteria(2 + i, 0, children[i]));
            }

            // Disabling children[1] takes its part out of the group, leaving one.
            group.EnableAndDisableElements(Enumerable.Empty<ReportElementIdentity>(), new[] { children[1] });
            Assert.Single(group.Parts);

            var read = report.WrittenAndRead();

            var definition = read.GetDefinition<ReportDocumentDefinition>();
            Assert.Equal(new DateTime(2014, 6, 15), definition.ReportDate);
            Assert.Equal(ReportSuppressions.ZeroColumns | ReportSuppressions.BlankRows, definition.Suppressions);

            var sheetDefinition = read.GetSheet(report.Sheet.Id).GetDefinition<ReportSheetDefinition>();
            // Four parts: the column at (0,3), the label at (1,1) and the two criteria at (2,0)
            // and (3,0). The disabled one stays on the sheet.
            Assert.Equal(4, sheetDefinition.GetParts().Count());
            var readColumn = sheetDefinition.GetPart(report.At(0, 3));
            Assert.Equal(new[] { IdOf(year) }, readColumn.Criteria.GetElementIdentities(instance));
            Assert.True(readColumn.Suppressions.SuppressZero);
            // SuppressNull was never set and reads back as null, not false.
            Assert.Null(readColumn.Suppressions.SuppressNull);
            Assert.Equal(new[] { report.At(1, 1) }, readColumn.Suppressions.SuppressionLocations);

            var label = (ReportLabel)sheetDefinition.GetPart(report.At(1, 1)).Content;
            Assert.Equal("As of {0}", label.Text);
            Assert.Equal(SystemLabel.ReportingDate, ((SystemLabelDefinition)label.LabelDefinitions.Single()).Label);

            var readGroup = sheetDefinition.Groups.Single();
            Assert.Equal(group.Id, readGroup.Id);
            Assert.Equal(new[] { parent.Value.Id }, readGroup.PrimaryEntityIdentities);
            Assert.Equal(new[] { children[0] }, readGroup.ReportGroupTiers.Single().EnabledElements);
            Assert.Equal(new[] { children[1] }, readGroup.ReportGroupTiers.Single().DisabledElements);
            // After reading, the group and the sheet share the same part object.
            Assert.Same(sheetDefinition.GetPart(report.At(2, 0)), readGroup.GetPart(new PrimaryElementSet(new[] { children[0] })));
            Assert.Same(readGroup, sheetDefinition.GetGroup(report.At(2, 0)));
            // The cell whose element was disabled belongs to no group.
            Assert.Null(sheetDefinition.GetGroup(report.At(3, 0)));
        }
    }
}
