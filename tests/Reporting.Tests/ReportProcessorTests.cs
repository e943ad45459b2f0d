using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using Xunit;
using static Reporting.Tests.TestReport;

namespace Reporting.Tests
{
    /// <summary>
    /// Each assertion compares a refreshed cell with the value the adapter gives when asked
    /// directly for the same account, year and scenario.
    /// </summary>
    public class ReportProcessorTests
    {
        [Fact]
        public async Task EachCellGetsTheAdaptersValueForItsRowColumnAndBookCriteria()
        {
            var logOn = new MockLogOn(MockLogOn.GeneratedDataAdapterId, MockLogOn.ValidUser);
            var instance = logOn.Service.GetInstances().Single();
            var session = new DataSession(instance, logOn.Service);
            var elements = session.GetElements(GetElementsOption.MostCurrent);
            // Takes the first two children of the first account that has at least two, so the two
            // rows always hold sibling accounts.
            var accounts = elements.ElementTrees.Single(t => t.Value.Name == "Accounts").Descendants.First(n => n.Children.Count() >= 2).Children.Take(2).Select(IdOf).ToArray();
            var years = elements.ElementTrees.Single(t => t.Value.Name == "Custom Calendar").Children.Take(2).Select(IdOf).ToArray();
            var actual = IdOf(elements.ElementTrees.Single(t => t.Value.Name == "Scenarios").FirstChild);

            var report = new TestReport(instance, new DateTime(2014, 6, 15));
            // The document's criteria fix the scenario for every cell, and AdapterValue passes the
            // same scenario as its default, so both sides ask for the same thing.
            report.Definition.Criteria = report.Criteria(actual);
            report.Definition.IsCriteriaEnabled = true;
            report.AddCriteria(2, 0, accounts[0]);
            report.AddCriteria(3, 0, accounts[1]);
            report.AddCriteria(0, 2, years[0]);
            report.AddCriteria(0, 3, years[1]);
            // A cell's own criteria win over its column's.
            report.AddCriteria(3, 3, years[0]);

            var context = new ReportContext(instance, new ReportElementResultProvider(session));
            var criteriaProvider = new CriteriaProvider(Book, report.Definition, report.LocationManager, session.CalendarManager, context, instance.DataAdapterId);
            var elementHelper = new ReportElementHelper(elements, instance, session.CalendarManager);
            var processor = new ReportProcessor(session, report.Document, criteriaProvider, session.CalendarManager, elementHelper, null, Book, Guid.NewGuid());

            await processor.Execute(CancellationToken.None);

            Assert.True(processor.Success);
            var values = processor.ReportResult.GetResult(report.Sheet.Id).ValueResult;
            // Rebuilds the criteria of one cell from its merged row, column and cell properties,
            // then looks up the processor's value under them.
            decimal ValueAt(int row, int column)
            {
                var properties = criteriaProvider.GetCellProperties(report.Sheet, row, column, false, false);
                var value = values.GetValue(elementHelper.GetFilteredElementCriteria(properties.Properties, report.Definition.ReportDate));
                Assert.True(value.IsValid);
                return value.Value;
            }

            Assert.Equal(AdapterValue(logOn, instance, accounts[0], years[0], actual), ValueAt(2, 2));
            Assert.Equal(AdapterValue(logOn, instance, accounts[0], years[1], actual), ValueAt(2, 3));
            Assert.Equal(AdapterValue(logOn, instance, accounts[1], years[0], actual), ValueAt(3, 2));
            // Year 0, not year 1, because cell (3,3) has a year of its own.
            Assert.Equal(AdapterValue(logOn, instance, accounts[1], years[0], actual), ValueAt(3, 3));
            // Keeps the test meaningful: if both years gave the same value, the checks above could
            // not tell a row's column apart.
            Assert.NotEqual(ValueAt(2, 2), ValueAt(2, 3));
        }

        /// <summary>The value the adapter gives for one account and year, asked for directly.</summary>
        private static decimal AdapterValue(MockLogOn logOn, DataInstance instance, ReportElementIdentity account, ReportElementIdentity year, ReportElementIdentity scenario)
        {
            var request = new ReportValueRequest(Guid.NewGuid(), "direct");
            request.AddAxis(new ReportCoordinate(new[] { account }));
            request.AddAxis(new ReportCoordinate(new[] { year }));
            request.AddDefault(scenario);
            return logOn.Service.GetValues(instance, request, CancellationToken.None, null)
                .GetValue(new ReportElementCriteria(new[] { year, account, scenario })).Value;
        }
    }
}
