using System;
using System.Linq;
using System.Threading;
using ElvaVio.Common;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.Tests
{
    /// <summary>
    /// Values through the Mock adapter with generated data (id 0), loaded by MEF like the Mock adapter, and the
    /// building of requests and results.
    /// </summary>
    public class ValueRequestTests
    {
        /// <summary>
        /// Id 0 is the adapter with generated data. LogOn reaches it through its own uri.
        /// </summary>
        private const int GeneratedDataAdapterId = 0;

        private static ReportElementIdentity IdOf(ReportElementNode node) => (ReportElementIdentity)node.Value.Id;

        [Fact]
        public void TwoAxisRequestGivesEachCellAndParentsHoldTheSumOfTheirChildren()
        {
            var (adapter, instance) = MockAdapterTests.LogOn("http://localhost/generated", GeneratedDataAdapterId);
            var elements = adapter.RetrieveReportElements(instance);
            var accounts = elements.ElementTrees.Single(t => t.Value.Name == "Accounts");
            // A parent that has children is taken, so that the sum check compares real values.
            var parent = accounts.Children.First(n => n.HasChildren);
            var year = elements.ElementTrees.Single(t => t.Value.Name == "Custom Calendar").FirstChild;
            var actual = elements.ElementTrees.Single(t => t.Value.Name == "Scenarios").FirstChild;

            var request = new ReportValueRequest(Guid.NewGuid(), "Sheet1");
            var rows = request.AddAxis();
            foreach (var account in new[] { parent }.Concat(parent.Children))
            {
                // Each row coordinate holds one account. The column axis has a single coordinate,
                // so there is one value per row.
                rows.AddCoordinate(new ReportElementCriteria(new[] { IdOf(account) }));
            }

            request.AddAxis(new ReportCoordinate(new[] { IdOf(year) }));
            // The scenario is a default: it applies to every cell instead of lying on an axis.
            request.AddDefault(IdOf(actual));

            var result = adapter.GetValues(instance, request, adapter.GetCalendars(instance), CancellationToken.None);

            Assert.True(result.Success);
            Assert.Equal(rows.Coordinates.Count(), result.Values.Count());
            decimal ValueOf(ReportElementNode account)
            {
                // Criteria ignore order, so year, account and scenario can be given in any order.
                var value = result.GetValue(new ReportElementCriteria(new[] { IdOf(year), IdOf(account), IdOf(actual) }));
                Assert.True(value.IsValid);
                return value.Value;
            }

            Assert.Equal(ValueOf(parent), parent.Children.Sum(ValueOf));
            // A non-zero parent keeps an all-zero tree from passing the sum check.
            Assert.NotEqual(0m, ValueOf(parent));

            // Without a scenario the criteria can't give a value.
            var noScenario = new ReportValueRequest();
            noScenario.AddAxis(new ReportCoordinate(new[] { IdOf(parent) }));
            noScenario.AddAxis(new ReportCoordinate(new[] { IdOf(year) }));
            var invalid = adapter.GetValues(instance, noScenario, adapter.GetCalendars(instance), CancellationToken.None)
                .GetValue(new ReportElementCriteria(new[] { IdOf(year), IdOf(parent) }));
            Assert.False(invalid.IsValid);

            // A request with a single axis is refused before the adapter is asked.
            var oneAxis = new ReportValueRequest();
            oneAxis.AddAxis(new ReportCoordinate(new[] { IdOf(parent) }));
            Assert.Throws<ArgumentException>(() => adapter.GetValues(instance, oneAxis, adapter.GetCalendars(instance), CancellationToken.None));
        }

        [Fact]
        public void ResultsAreFoundByCriteriaInAnyOrderAndCombine()
        {
            var (adapter, instance) = MockAdapterTests.LogOn();
            var ids = adapter.RetrieveReportElements(instance).ElementTrees.First().Descendants
                .Select(n => n.Value.Id).OfType<ReportElementIdentity>().Take(2).ToArray();
            var forward = new ReportElementCriteria(ids);
            var backward = new ReportElementCriteria(ids.Reverse());
            // Criteria act as sets: order changes neither equality nor CorrelationId, but a subset
            // does.
            Assert.Equal(forward, backward);
            Assert.Equal(forward.CorrelationId, backward.CorrelationId);
            Assert.NotEqual(forward.CorrelationId, new ReportElementCriteria(ids.Take(1)).CorrelationId);

            var first = new ReportValueResultBuilder(new RequestProperties(Guid.NewGuid(), "a"));
            first.AddValue(12.5m, forward);
            Assert.Equal(12.5m, first.Result.GetValue(backward).Value);
            // Criteria that were never added give null, not an invalid value.
            Assert.Null(first.Result.GetValue(new ReportElementCriteria(ids.Take(1))));
            // The same ids in another order count as a duplicate and are refused.
            Assert.ThrowsAny<ArgumentException>(() => first.AddValue(1m, backward));

            var second = new ReportValueResultBuilder(new RequestProperties(Guid.NewGuid(), "b"));
            second.AddValueForInvalidCriteria(new ReportElementCriteria(ids.Take(1)));
            second.AddMessage(ResultMessageType.Error, "failed");
            second.SetRequestFailed();
            Assert.True(second.Result.HasErrors);

            // Combine keeps the first result's request properties. It fails if any part failed,
            // and it gathers every value and message, valid or not.
            var combined = ReportValueResult.Combine(new[] { first.Result, second.Result });
            Assert.Same(first.Result.RequestProperties, combined.RequestProperties);
            Assert.False(combined.Success);
            Assert.Equal(2, combined.Values.Count());
            Assert.Equal("failed", combined.Messages.Single().Message);
            // Empty input gives null, not an empty result.
            Assert.Null(ReportValueResult.Combine(Enumerable.Empty<ReportValueResult>()));
        }
    }
}
