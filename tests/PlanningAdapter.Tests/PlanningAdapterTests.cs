using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ElvaVio.Connection;
using ElvaVio.Planning.DataAccess;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.AP.Tests
{
    /// <summary>
    /// Starts the Planning API stand-in on a free port of localhost for the tests, with its shipped data file.
    /// </summary>
    public sealed class PlanningServerFixture : IDisposable
    {
        public PlanningServerFixture()
        {
            // The data file is expected next to the test binaries.
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planning-data.xml");
            this.Server = new PlanningApiServer.PlanningApiServer(dataFile);
            this.Server.Start();
            // The same file is loaded here so that the tests can compute expected values from it,
            // independently of the server.
            this.Data = XDocument.Load(dataFile).Root;
        }

        public PlanningApiServer.PlanningApiServer Server { get; }

        public XElement Data { get; }

        public void Dispose() => this.Server.Dispose();
    }

    /// <summary>
    /// The Planning adapter (id 2) as the program gets it: DataAdapter.CreateInstance loads it by MEF from the
    /// DataAdapters folder, and it sends its calls over HTTP to the stand-in server.
    /// </summary>
    public class PlanningAdapterTests : IClassFixture<PlanningServerFixture>
    {
        private const int PlanningAdapterId = 2;
        private readonly PlanningServerFixture fixture;

        public PlanningAdapterTests(PlanningServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static UserCredential Analyst => new UserCredential("analyst@acme.test", "Planning#1");

        private DataAdapter CreateAdapter(Uri server = null)
        {
            // A relative URI replaces the last segment of the base path, so a base must end with
            // "/" for api/v1 to be appended.
            var uri = new Uri(server ?? this.fixture.Server.BaseUri, "api/v1");
            return DataAdapter.CreateInstance(new ConnectionInfo(uri, PlanningAdapterId), PlanningAdapterId);
        }

        private (DataAdapter Adapter, DataInstance Instance) LogOn()
        {
            var adapter = this.CreateAdapter();
            Assert.True(adapter.ValidateCredential(Analyst));
            // The data file leaves exactly one instance open to this user, so Single fails if
            // another appears.
            return (adapter, adapter.GetDataInstances().Single());
        }

        private static ReportElementIdentity IdOf(ReportElementNode node) => (ReportElementIdentity)node.Value.Id;

        private static ReportElementNode Find(ReportElementNode tree, string name) => tree.Descendants.Single(n => n.Value.Name == name);

        [Fact]
        public void LogOnListsOnlyTheInstancesOpenToTheAddIn()
        {
            var adapter = this.CreateAdapter();
            Assert.Equal("PlanningAdapter", adapter.GetType().Name);
            Assert.Equal("DataAdapters", Path.GetFileName(Path.GetDirectoryName(adapter.GetType().Assembly.Location)));

            Assert.True(adapter.ValidateCredential(Analyst));
            // After a successful validation no credentials are required. After the refused ones
            // below they are.
            Assert.False(adapter.RequiresCredentials());

            // LEGACY lacks the add-in option and SANDBOX the user's permission.
            var instance = adapter.GetDataInstances().Single();
            Assert.Equal("Acme Corporation", instance.Name);
            Assert.Equal(PlanningAdapterId, instance.DataAdapterId);
            Assert.Equal(instance.Id, adapter.DefaultDataInstance.Id);
        }

        [Fact]
        public void RefusedLogOnsFailAndAnUnreachableServerRaisesAConnectionError()
        {
            var adapter = this.CreateAdapter();
            Assert.False(adapter.ValidateCredential(new UserCredential("analyst@acme.test", "wrong")));
            // A locked account is refused as well.
            Assert.False(adapter.ValidateCredential(new UserCredential("locked@acme.test", "Planning#2")));
            Assert.True(adapter.RequiresCredentials());

            int closedPort;
            using (var probe = new PlanningApiServer.PlanningApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planning-data.xml")))
            {
                closedPort = probe.Port;
            }

            var offline = this.CreateAdapter(new Uri("http://localhost:" + closedPort + "/"));
            Assert.Throws<ConnectionException>(() => offline.ValidateCredential(Analyst));
        }

        [Fact]
        public void ElementTreesHoldEachKindOfModelMember()
        {
            var (adapter, instance) = this.LogOn();
            var trees = adapter.RetrieveReportElements(instance).ElementTrees.ToDictionary(t => t.Value.Name);

            // The trees come back in this order.
            Assert.Equal(new[] { "Accounts", "Period", "Levels", "Versions", "Currencies", "Attributes", "Dimension Values" }, trees.Keys);
            Assert.Equal("Revenue", Find(trees["Accounts"], "Services").Parent.Value.Name);
            Assert.Equal(new[] { "Q1 2024", "Q2 2024", "Q3 2024", "Q4 2024" }, Find(trees["Period"], "2024").Children.Select(n => n.Value.Name));
            Assert.Equal("Total Company", Find(trees["Levels"], "Europe").Parent.Value.Name);
            Assert.Equal("Plans", Find(trees["Versions"], "Budget 2024").Parent.Value.Name);
            Assert.Equal(2, trees["Currencies"].Descendants.Count());
            Assert.Equal("Cost Type", Find(trees["Attributes"], "Fixed").Parent.Value.Name);
            Assert.Equal("Hardware", Find(trees["Dimension Values"], "Phones").Parent.Value.Name);
        }

        [Fact]
        public void PeriodsEndOnTheirLastDay()
        {
            var (adapter, instance) = this.LogOn();
            var period = adapter.RetrieveReportElements(instance).ElementTrees.Single(t => t.Value.Name == "Period");

            var january = (ReportCalendarElement)Find(period, "Jan 2024").Value;
            // EndDate is the month's last day, not the first day of the next month, and Contains
            // includes that day.
            Assert.Equal((new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)), (january.StartDate, january.EndDate));
            Assert.True(january.Contains(new DateTime(2024, 1, 31)));
            Assert.Equal(new DateTime(2024, 12, 31), ((ReportCalendarElement)Find(period, "2024").Value).EndDate);
        }

        [Fact]
        public void TwoAxisValuesAreTheSumsOfTheDataRows()
        {
            var (adapter, instance) = this.LogOn();
            var trees = adapter.RetrieveReportElements(instance).ElementTrees.ToDictionary(t => t.Value.Name);
            var accounts = new[] { "Revenue", "Product Sales", "Salaries" }.Select(n => Find(trees["Accounts"], n)).ToArray();
            var periods = new[] { "Q1 2024", "2024" }.Select(n => Find(trees["Period"], n)).ToArray();
            var south = Find(trees["Levels"], "South");
            var budget = Find(trees["Versions"], "Budget 2024");

            var request = new ReportValueRequest(Guid.NewGuid(), "Sheet1");
            var rows = request.AddAxis();
            foreach (var account in accounts)
            {
                rows.AddCoordinate(new ReportElementCriteria(new[] { IdOf(account) }));
            }

            var columns = request.AddAxis();
            foreach (var period in periods)
            {
                columns.AddCoordinate(new ReportElementCriteria(new[] { IdOf(period) }));
            }

            // The defaults fix South and Budget 2024 for every cell of the two axes.
            request.AddDefault(IdOf(south));
            request.AddDefault(IdOf(budget));

            var result = adapter.GetValues(instance, request, adapter.GetCalendars(instance), CancellationToken.None);
            Assert.True(result.Success);

            // The data file's rows of the account (or the accounts below it), South and Budget 2024 in the period's months.
            decimal Expected(string[] accountIds, string firstMonth, string lastMonth) => this.fixture.Data.Descendants("row")
                .Where(r => accountIds.Contains((string)r.Attribute("account")) && (string)r.Attribute("level") == "12" && (string)r.Attribute("version") == "2"
                         && string.CompareOrdinal((string)r.Attribute("period"), firstMonth) >= 0 && string.CompareOrdinal((string)r.Attribute("period"), lastMonth) <= 0)
                .Sum(r => (decimal)r.Attribute("value"));

            // These are the data file's account ids per row: Revenue sums 111 and 112 (the
            // accounts below it), Product Sales is 111, and Salaries is 121.
            var accountIds = new[] { new[] { "111", "112" }, new[] { "111" }, new[] { "121" } };
            // Months are yyyyMM strings compared ordinally: Q1 2024 covers 202401 to 202403, and
            // 2024 covers 202401 to 202412.
            var months = new[] { ("202401", "202403"), ("202401", "202412") };
            for (var row = 0; row < accounts.Length; row++)
            {
                for (var column = 0; column < periods.Length; column++)
                {
                    // Each cell is looked up by all four ids: row, column and both defaults.
                    var value = result.GetValue(new ReportElementCriteria(new[] { IdOf(accounts[row]), IdOf(periods[column]), IdOf(south), IdOf(budget) }));
                    Assert.True(value.IsValid);
                    Assert.Equal(Expected(accountIds[row], months[column].Item1, months[column].Item2), value.Value);
                }
            }
        }

        [Fact]
        public void SecondRetrievalShowsTheCachedElementsBeforeTheLiveOnes()
        {
            var (adapter, instance) = this.LogOn();
            // The cache is cleared so that the first retrieval has nothing cached to show.
            new XmlCache(Analyst, "ACME").Clear();
            var events = new List<ElementResultCompletedEventArgs>();
            adapter.ElementResultCompleted += (sender, e) => events.Add(e);

            var live = adapter.RetrieveReportElements(instance);
            // With an empty cache only the definitive live result is raised.
            Assert.Equal(new[] { true }, events.Select(e => e.IsDefinitiveResult));

            events.Clear();
            var second = adapter.RetrieveReportElements(instance);

            // The calendar and the dimensions, cached as XML by the first retrieval, come first; the live trees follow.
            var cached = events.First();
            // The cached result is marked as not definitive, so it can be replaced by the live
            // one.
            Assert.False(cached.IsDefinitiveResult);
            Assert.Equal(new[] { "Period", "Dimension Values" }, cached.NewResult.ElementTrees.Select(t => t.Value.Name));
            Assert.Equal(live.ElementTrees.Last().Descendants.Select(n => n.Value.Name), cached.NewResult.ElementTrees.Last().Descendants.Select(n => n.Value.Name));
            Assert.True(events.Last().IsDefinitiveResult);
            Assert.Equal(live.ElementTrees.Count(), second.ElementTrees.Count());
        }
    }
}
