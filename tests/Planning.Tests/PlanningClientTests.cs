/*
 * Drives PlanningClient against a LocalServer whose handler records the parsed XML body and the
 * Authorization header of each call, then answers with a canned XML response. The tests check the
 * method and credentials the client sent and how each response is read back into typed output. One
 * test builds a custom report request from axes, segments and tiers and checks it on both sides of
 * the wire. The last test works on the request model alone, with no server.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.CustomReportValues;
using ElvaVio.Planning.Common;
using Xunit;

namespace ElvaVio.Planning.Tests
{
    public class PlanningClientTests
    {
        /// <summary>
        /// Content type handed back with every canned response body.
        /// </summary>
        private const string Xml = "text/xml";

        [Fact]
        public void LogOnWithUserCredentialPostsCredentialsAndReadsInstances()
        {
            // Filled by the server handler so the asserts can run after Submit returns; they stay
            // null if no request arrives.
            XElement call = null;
            string authorization = null;
            using (var server = new LocalServer((request, body) =>
            {
                call = XElement.Parse(body);
                authorization = request.Headers["Authorization"];
                return (Xml, "<response success=\"true\"><output><instances>" +
                             "<instance code=\"ACME1\" name=\"Acme\" sessionTimeout=\"30\" userPermissions=\"true,false\" isDefault=\"true\"/>" +
                             "</instances></output></response>");
            }))
            {
                // With a user credential, the login and password travel inside the XML body, as
                // the asserts below check, and no Authorization header is sent.
                var client = new PlanningClient(server.Uri, new UserCredential("ann@acme.test", "secret"), false);

                var response = new InstanceRequest(true).Submit(client);

                Assert.Equal("exportInstances", (string)call.Attribute("method"));
                Assert.Equal("ann@acme.test", (string)call.Element("credentials").Attribute("login"));
                Assert.Equal("secret", (string)call.Element("credentials").Attribute("password"));
                Assert.Null(authorization);
                var instance = response.Output.Instances.Single();
                // One tuple compares the code, the session timeout parsed from the attribute "30"
                // and the isDefault flag.
                Assert.Equal(("ACME1", 30, true), (instance.Code, instance.SessionTimeout, instance.IsDefault));
            }
        }

        [Fact]
        public void RefusedLogOnThrowsAuthenticationException()
        {
            // The server answers with success false and an ERROR message; the client turns that
            // into a PlanningAuthenticationException carrying the message's key attribute.
            using (var server = new LocalServer((request, body) => (Xml,
                "<response success=\"false\"><messages><message type=\"ERROR\" key=\"invalid-credentials\">Invalid login.</message></messages></response>")))
            {
                var client = new PlanningClient(server.Uri, new UserCredential("ann@acme.test", "wrong"), false);

                var e = Assert.Throws<PlanningAuthenticationException>(() => new InstanceRequest(true).Submit(client));
                Assert.Equal("invalid-credentials", e.MessageKey);
            }
        }

        [Fact]
        public void TokenGoesInHeaderAndVersionTreeIsRead()
        {
            XElement call = null;
            string authorization = null;
            using (var server = new LocalServer((request, body) =>
            {
                call = XElement.Parse(body);
                authorization = request.Headers["Authorization"];
                return (Xml, "<response success=\"true\"><output><versions seqNo=\"7\">" +
                             "<version id=\"1\" name=\"Actuals\" type=\"ACTUALS\"/>" +
                             "<version id=\"10\" name=\"Plans\" type=\"VERSION_FOLDER\">" +
                             "<version id=\"11\" name=\"Budget 2026\" type=\"PLANNING\" isDefaultVersion=\"true\" startVersion=\"202601\" endVersion=\"202612\"/>" +
                             "</version></versions></output></response>");
            }))
            {
                // With a token credential, the ticket goes out as a Bearer Authorization header,
                // and the body's credentials keep the instance code but no ticket attribute.
                var credential = new PlanningTokenCredential("TICKET-1", "ann@acme.test", TimeSpan.FromMinutes(30));
                var client = new PlanningClient(server.Uri, credential, true, 0, "ACME1");

                var response = new VersionRequest().Submit(client);

                Assert.Equal("Bearer TICKET-1", authorization);
                Assert.Equal("exportVersions", (string)call.Attribute("method"));
                Assert.Equal("ACME1", (string)call.Element("credentials").Attribute("instanceCode"));
                Assert.Null(call.Element("credentials").Attribute("ticket"));
                // The seqNo attribute on the versions element becomes the container's
                // SequenceNumber.
                Assert.Equal(7, response.Output.VersionsContainer.SequenceNumber);
                // The ACTUALS type maps to IsActualsVersion, VERSION_FOLDER to VersionType.Group
                // with its nested versions under Versions, and PLANNING to OperativePlan.
                Assert.True(response.Output.Versions[0].IsActualsVersion);
                var folder = response.Output.Versions[1];
                Assert.Equal(VersionType.Group, folder.VersionType);
                var budget = folder.Versions.Single();
                Assert.Equal((VersionType.OperativePlan, true, "202612"), (budget.VersionType, budget.IsDefaultVersion, budget.EndVersion));
            }
        }

        [Fact]
        public void CustomReportValuesRequestIsSentAsServerReadsItAndCellsComeBackOnTheRequestedElements()
        {
            var request = new CustomReportValuesRequest();
            request.Report.SuppressDataOption = SuppressDataOption.NonZero;
            var rows = request.Report.AddYAxis();
            rows.AddSegment().AddTier(ElementType.Account).AddElement("100", RollupMode.Independent);
            rows.AddSegment().AddTier(ElementType.Account).AddElement("200", RollupMode.Independent);
            // Merges the two single-tier account segments into one segment whose tier holds both
            // elements; the received rows are checked below for a single segment with ids 100 and
            // 200.
            rows.ConsolidateSegments();
            var columns = request.Report.AddXAxis().AddSegment();
            // An as-of period of 202603 with stratum 1; the response echoes these as a ptd element
            // with as-of and stratum-id attributes, and the ContentKey comparisons tie the two
            // together.
            var ytd = columns.AddTier(ElementType.Time).AddTimeElement("202603", "1");
            var plans = columns.AddTier(ElementType.Version).AddRollup(new[] { "11", "12" });

            CustomReportValuesRequest received = null;
            XElement call = null;
            using (var server = new LocalServer((httpRequest, body) =>
            {
                call = XElement.Parse(body);
                // The body is also deserialized with XmlSerializer, showing that the wire form
                // reads back as the same request type.
                received = (CustomReportValuesRequest)new XmlSerializer(typeof(CustomReportValuesRequest)).Deserialize(new StringReader(body));
                return (Xml, "<response success=\"true\"><output><report>" +
                             "<cols><col id=\"c1\"><coords>" +
                             "<coord type=\"period\"><el complex-type=\"ptd\" as-of=\"202603\" stratum-id=\"1\"/></coord>" +
                             "<coord type=\"ver\"><el id=\"11\"/><el id=\"12\"/></coord>" +
                             "</coords></col></cols>" +
                             "<rows><row><coords><coord type=\"acct\"><el id=\"200\" rollup-mode=\"R\"/></coord></coords><cell col=\"c1\" value=\"1234.5\"/></row></rows>" +
                             "</report></output></response>");
            }))
            {
                var response = request.Submit(new PlanningClient(server.Uri, new UserCredential("ann@acme.test", "secret"), false));

                Assert.Equal("customReportValues", (string)call.Attribute("method"));
                // SuppressDataOption.NonZero is written as suppress-zeroes="2".
                Assert.Equal("2", (string)call.Element("report").Attribute("suppress-zeroes"));
                received.Validate();
                var receivedRows = received.Report.Axes.Single(a => a.AxisType == AxisType.Y);
                // The order is not asserted, so the ids are sorted before comparing.
                Assert.Equal(new[] { "100", "200" }, receivedRows.Segments.Single().Tiers.Single().Elements.Cast<Element>().Select(e => e.Id).OrderBy(id => id));
                var receivedColumns = received.Report.Axes.Single(a => a.AxisType == AxisType.X).Segments.Single();
                Assert.Equal(ytd.ContentKey, receivedColumns.Tiers.Single(t => t.ElementType == ElementType.Time).Elements.Single().ContentKey);
                Assert.Equal(plans.ContentKey, receivedColumns.Tiers.Single(t => t.ElementType == ElementType.Version).Elements.Single().ContentKey);

                var report = response.Output.Report;
                var row = report.Rows.Single();
                // Cells are matched to columns by id: the cell's col attribute c1 equals the only
                // column's id.
                Assert.Equal(1234.5m, row.Cells.Single(c => c.Column == report.Columns.Single().Id).Value);
                var time = report.Columns.Single().Coordinates.First();
                // The period coordinate type reads back as CalendarPeriod, and its element's
                // ContentKey matches the time element that was sent.
                Assert.Equal(ElementType.CalendarPeriod, time.ElementType);
                Assert.Equal(ytd.ContentKey, time.CoordinateElements.Single().ContentKey);
                // The rollup-mode R attribute reads back as RollupMode.Independent, the mode the
                // rows were added with.
                Assert.Equal(RollupMode.Independent, row.Coordinates.Single().CoordinateElements.Single().RollupMode);
            }
        }

        [Fact]
        public void ElementsFilledAfterTheyAreAddedStayInTheTierOnceEach()
        {
            var time = new Tier(ElementType.Time);
            // Both timespan elements are added while still empty, so they start out alike; their
            // Start and End are set only afterwards.
            var first = time.AddTimespanElement();
            var second = time.AddTimespanElement();
            (first.Start, first.End, second.Start, second.End) = ("202601", "202603", "202604", "202606");
            var rows = new CustomReportValuesRequest().Report.AddYAxis();
            // The third segment repeats the first rollup of 100 and 110.
            foreach (var ids in new[] { new[] { "100", "110" }, new[] { "200", "210" }, new[] { "100", "110" } })
            {
                rows.AddSegment().AddTier(ElementType.Account).AddRollup(ids);
            }

            rows.ConsolidateSegments();

            // Both filled elements are still in the tier and are told apart by their starts.
            Assert.Equal(new[] { "202601", "202604" }, time.Elements.Cast<TimeElement>().Select(e => e.Start).OrderBy(s => s));
            // After consolidation the repeated rollup counts once, giving two elements rather than
            // three.
            Assert.Equal(2, rows.Segments.Single().Tiers.Single().Elements.Count);
        }
    }
}
