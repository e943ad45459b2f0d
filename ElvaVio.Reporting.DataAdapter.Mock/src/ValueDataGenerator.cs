/*
 * Fills a GeneratedValueData with random amounts for every combination of leaf scenario, leaf
 * calendar period and account node found in a ReportElementResult. Account leaves get random
 * decimals, and each parent account stores the sum of its children, so totals stay consistent. All
 * values come from one static generator, so each call continues the same sequence rather than
 * restarting it.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    internal static class ValueDataGenerator
    {
        private const int dataGeneratorSeed = 1000;
        /// <summary>
        /// Built once from a constant seed and shared by all calls; each call continues from where
        /// the previous call stopped.
        /// </summary>
        private static readonly RandomData randomGenerator = new RandomData(dataGeneratorSeed);

        public static GeneratedValueData PopulateData(ReportElementResult elementResult)
        {
            if (elementResult == null)
            {
                throw new ArgumentNullException(nameof(elementResult));
            }
            ReportElementNode accountGroup = null;
            // The account, calendar and scenario groups are expected to be present, since their
            // children are iterated below.
            elementResult.TryGetElementNode(GeneratedAccountProvider.AccountGroupIdentity, out accountGroup);
            ReportElementNode calendarGroup = null;
            elementResult.TryGetElementNode(GeneratedCalendarProvider.CalendarGroupIdentity, out calendarGroup);
            ReportElementNode scenarioGroup = null;
            elementResult.TryGetElementNode(GeneratedScenarioProvider.ScenarioGroupIdentity, out scenarioGroup);

            var valueData = new GeneratedValueData(elementResult);
            // Example: 2 leaf scenarios, 3 leaf periods and an account tree of one parent with 4
            // leaves produce 2 times 3 times 5, or 30, values.
            foreach (var scenarioNode in scenarioGroup.Children)
            {
                PerformActionOnLeafNodes(
                    scenarioNode,
                    scenario =>
                    {
                        foreach (var calendarNode in calendarGroup.Children)
                        {
                            PerformActionOnLeafNodes(
                                calendarNode,
                                calendarDate =>
                                {
                                    foreach (var accountNode in accountGroup.Children)
                                    {
                                        CreateDataForNode(accountNode, valueData, (calendarDate.Value as ReportElement).Id, (scenario.Value as ReportElement).Id);
                                    }
                                });
                        }
                    });
            }
            return valueData;
        }

        /// <summary>
        /// A node without children is itself a leaf and receives the action; parent scenario and
        /// calendar nodes never do.
        /// </summary>
        private static void PerformActionOnLeafNodes(ReportElementNode node, Action<ReportElementNode> action)
        {
            if (!node.HasChildren)
            {
                action(node);
                return;
            }
            foreach (var child in node.Children)
            {
                PerformActionOnLeafNodes(child, action);
            }
        }

        private static ReportElementCriteria CreateElementCriteria(IEnumerable<ReportElementIdentity> baseCriteria, params ReportElementIdentity[] additionalCriteria)
        {
            var list = new List<ReportElementIdentity>(baseCriteria);
            if (additionalCriteria != null)
            {
                list.AddRange(additionalCriteria);
            }
            return new ReportElementCriteria(list);
        }

        private static decimal CreateDataForNode(ReportElementNode node, GeneratedValueData valueData, params ReportElementIdentity[] elementIdentities)
        {
            decimal value;
            if (!node.HasChildren)
            {
                value = randomGenerator.NextDecimal();
                // Criteria order is calendar id, scenario id, then the account id.
                valueData.Add(CreateElementCriteria(elementIdentities, (node.Value as ReportElement).Id), new GeneratedValue(value));
                return value;
            }
            value = 0;
            foreach (var child in node.Children)
            {
                // Children get the same calendar and scenario ids, not the parent's id; for
                // example, leaves of 10 and 5 make this parent's value 15.
                value += CreateDataForNode(child, valueData, elementIdentities);
            }
            valueData.Add(CreateElementCriteria(elementIdentities, (node.Value as ReportElement).Id), new GeneratedValue(value));
            return value;
        }
    }
}
