using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElvaVio.Connection;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.Tests
{
    /// <summary>
    /// The Mock adapter (id 1) as the program gets it: DataAdapter.CreateInstance loads it by MEF from the
    /// DataAdapters folder. Its user names are those of MockDataAdapter.
    /// </summary>
    public class MockAdapterTests
    {
        /// <summary>
        /// The same id goes into the connection info and into CreateInstance, and every listed
        /// instance must carry it back as its DataAdapterId.
        /// </summary>
        internal const int MockAdapterId = 1;

        internal static DataAdapter CreateAdapter(string uri = "http://localhost/mock", int adapterId = MockAdapterId)
        {
            return DataAdapter.CreateInstance(new ConnectionInfo(new Uri(uri), adapterId), adapterId);
        }

        /// <summary>Logs on as the mock's user and lists the instances, as DataAdapterManager does.</summary>
        internal static (DataAdapter Adapter, DataInstance Instance) LogOn(string uri = "http://localhost/mock", int adapterId = MockAdapterId)
        {
            var adapter = CreateAdapter(uri, adapterId);
            // A refused log-on fails here, at its cause, rather than at a later data call. Single
            // throws if the mock lists no instance or more than one.
            Assert.True(adapter.ValidateCredential(new UserCredential("MockUser", "TopSecret")));
            return (adapter, adapter.GetDataInstances().Single());
        }

        [Fact]
        public void LogOnLoadsTheAdapterFromTheDataAdaptersFolderAndListsItsInstance()
        {
            var adapter = CreateAdapter();
            Assert.Equal("MockDataAdapter", adapter.GetType().Name);
            // The type must come from a file in a folder named DataAdapters, not from an assembly
            // the test references.
            Assert.Equal("DataAdapters", Path.GetFileName(Path.GetDirectoryName(adapter.GetType().Assembly.Location)));
            Assert.True(adapter.RequiresCredentials());

            Assert.True(adapter.ValidateCredential(new UserCredential("MockUser", "TopSecret")));
            // Once a credential is accepted, RequiresCredentials turns false.
            Assert.False(adapter.RequiresCredentials());

            var instance = adapter.GetDataInstances().Single();
            Assert.Equal("North America", instance.Name);
            Assert.Equal(MockAdapterId, instance.DataAdapterId);
            Assert.Same(instance, adapter.DefaultDataInstance);
        }

        [Fact]
        public void RefusedUsersFailOrRaiseTheirErrors()
        {
            var adapter = CreateAdapter();
            Assert.False(adapter.ValidateCredential(new UserCredential("MockUser", "WrongPassword")));
            Assert.False(adapter.ValidateCredential(new UserCredential("WrongUser", "WrongPassword")));
            // Refused credentials leave the adapter still asking for them.
            Assert.True(adapter.RequiresCredentials());

            // These user names make the mock throw instead of returning false.
            Assert.Throws<AuthenticationException>(() => adapter.ValidateCredential(new UserCredential("AuthenticationExceptionUser", "x")));
            Assert.Throws<AuthorizationException>(() => adapter.ValidateCredential(new UserCredential("AuthorizationExceptionUser", "x")));
            Assert.Throws<SessionTimeoutException>(() => adapter.ValidateCredential(new UserCredential("SessionTimeoutExceptionUser", "x")));

            // Without a session no data call is made.
            var instance = new DataInstance(new SimpleCalendarIdentity("x"), "x", MockAdapterId);
            var exception = Assert.Throws<DataAdapterException>(() => adapter.GetCalendars(instance));
            // The session error is wrapped: callers see DataAdapterException with the
            // InvalidOperationException inside.
            Assert.IsType<InvalidOperationException>(exception.InnerException);
        }

        [Fact]
        public void ElementTreeHoldsTheProvidersTreesInSortOrder()
        {
            var (adapter, instance) = LogOn();
            var result = adapter.RetrieveReportElements(instance);

            // This is compared as a sequence, so the trees must come back in this order.
            Assert.Equal(new[] { "Accounts", "Time", "Levels", "Custom Dimensions", "Currency" }, result.ElementTrees.Select(t => t.Value.Name));

            var accounts = result.ElementTrees.First();
            var swissBank = accounts.Descendants.Single(n => n.Value.Name == "Swiss Bank");
            Assert.Equal("Other Account", swissBank.Parent.Value.Name);
            // The lookup by id returns the same node object, not a copy.
            Assert.Same(swissBank, result.GetElementNode(swissBank.Value.Id));
            Assert.Equal("Account", result.GetElementType(((ReportElementIdentity)swissBank.Value.Id).ElementType.Id).Name);

            // The first level is the default; the values of the restricted dimension go to its own list.
            Assert.Equal(new[] { "Corporate" }, result.Defaults.Select(d => d.Name));
            var department = result.RestrictedTypes.Single();
            Assert.Equal("Department", department.Name);
            Assert.Equal(new[] { "Sales", "Marketing" }, result.GetRestrictedElements(department).Select(e => e.Name));
            Assert.Equal("Currency", result.SingeElementPerCoordinateTypes.Single().Name);
        }

        [Fact]
        public void EnumeratingANodeWalksItsOwnSubtreeButNotItsSiblings()
        {
            var (adapter, instance) = LogOn();
            var accounts = adapter.RetrieveReportElements(instance).ElementTrees.First();
            var otherAccount = accounts.Descendants.Single(n => n.Value.Name == "Other Account");

            Assert.Equal("Accts Receivable", otherAccount.NextSibling.Value.Name);
            // Enumerating a node yields the node itself and then its descendants. Its NextSibling
            // is left out.
            Assert.Equal(new[] { "Other Account", "Swiss Bank" }, otherAccount.Select(n => n.Value.Name));
        }

        [Fact]
        public void TwoElementTypesWithOneNameAreRefused()
        {
            var (adapter, instance) = LogOn("http://www.nonuniquetype.com/");
            var exception = Assert.Throws<ElementTypeException>(() => adapter.RetrieveReportElements(instance));
            // The message names the duplicated type in quotes.
            Assert.Contains("'Account'", exception.Message);
        }

        [Fact]
        public void CalendarsFindPeriodsByDateAndOffset()
        {
            var (adapter, instance) = LogOn();
            var calendars = adapter.GetCalendars(instance);

            var calendar = calendars.Calendars.Single();
            // Any date inside a month finds it: 15 March 2014 gives 1 to 31 March.
            var march = calendars.GetElement(calendar.Id, CalendarDurationType.Month, new DateTime(2014, 3, 15));
            Assert.Equal(new DateTime(2014, 3, 1), march.StartDate);
            Assert.Equal(new DateTime(2014, 3, 31), march.EndDate);

            // An offset of -1 steps one quarter back: 15 March 2014 is in January to March, so the
            // quarter before ends 31 December 2013.
            var previousQuarter = calendars.GetElement(calendar.Id, CalendarDurationType.Quarter, new DateTime(2014, 3, 15), -1);
            Assert.Equal(new DateTime(2013, 12, 31), previousQuarter.EndDate);
            // March is the third month of its quarter, so month ordinals within a quarter start at
            // 1.
            Assert.Equal(3, calendar.GetElementOrdinal(CalendarDurationType.Month, CalendarDurationType.Quarter, new DateTime(2014, 3, 15)));
        }

        [Fact]
        public void ADateWithATimeOfDayOnAPeriodsLastDayIsInThatPeriod()
        {
            var (adapter, instance) = LogOn();
            var calendars = adapter.GetCalendars(instance);
            var calendar = calendars.Calendars.Single();
            // 15:00 on 31 March must still count as March, although it is later than an EndDate at
            // midnight.
            var lastDayAfternoon = new DateTime(2014, 3, 31, 15, 0, 0);

            Assert.Equal(new DateTime(2014, 3, 1), calendars.GetElement(calendar.Id, CalendarDurationType.Month, lastDayAfternoon).StartDate);
            Assert.Equal(new DateTime(2013, 12, 31), calendars.GetElement(calendar.Id, CalendarDurationType.Quarter, lastDayAfternoon, -1).EndDate);
        }

        [Fact]
        public void IdentitiesRoundTripThroughXmlAndTheAdapter()
        {
            var (adapter, instance) = LogOn();
            var result = adapter.RetrieveReportElements(instance);
            var calendarElement = adapter.GetCalendars(instance).Calendars.Single()
                .GetElementByOrdinal(CalendarDurationType.Year, 1);

            // SelectMany walks each tree whole, root included, so every element identity is tried.
            var identities = result.ElementTrees.SelectMany(t => t).Select(n => (ElvaVio.Common.Identity)n.Value.Id)
                .Concat(new ElvaVio.Common.Identity[] { instance.Id, calendarElement.Id, calendarElement.CalendarId })
                .ToList();
            // Both kinds of identity must be present, so the loop covers both.
            Assert.Contains(identities, i => i is ReportElementIdentity);
            Assert.Contains(identities, i => !(i is ReportElementIdentity) && i is EntityIdentity);

            foreach (var identity in identities)
            {
                var copy = DataAdapter.CreateIdentity(MockAdapterId, identity.ToXml());
                Assert.Equal(identity, copy);
                // The hash code must survive the round trip as well, or copies would not work as
                // dictionary keys.
                Assert.Equal(identity.GetHashCode(), copy.GetHashCode());
            }

            // A label of an element type is saved with the type's identity and read back through the adapter.
            var accountType = ((ReportElementIdentity)result.ElementTrees.First().Descendants.First(n => n.Value is ReportElement).Value.Id).ElementType;
            var label = accountType.SupportedLabels.First();
            var saved = new System.Text.StringBuilder();
            using (var writer = System.Xml.XmlWriter.Create(saved))
            {
                // The test writes the enclosing element itself and leaves the label to write
                // inside it.
                writer.WriteStartElement("labelDefinition");
                label.WriteXml(writer);
                writer.WriteEndElement();
            }

            var read = new ReportElementLabelDefinition();
            using (var reader = System.Xml.XmlReader.Create(new StringReader(saved.ToString())))
            {
                // MoveToContent skips the XML declaration so that ReadXml starts on
                // labelDefinition.
                reader.MoveToContent();
                read.ReadXml(reader);
            }

            Assert.Equal(label, read);
            Assert.Equal(accountType.Id, read.ElementTypeId);

            // A known element name with a missing attribute can't be read.
            Assert.Throws<IdentityCreationException>(() => DataAdapter.CreateIdentity(MockAdapterId, new System.Xml.Linq.XElement("mockElement")));
        }
    }
}
