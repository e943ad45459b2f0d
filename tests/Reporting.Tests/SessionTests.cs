using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Controller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reporting.Tests
{
    /// <summary>
    /// Log-on through ApplicationSession, the program's data service and client, over the Mock adapter.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void RefusedLogOnShowsTheErrorAndAsksAgainUntilTheUserCancels()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, new UserCredential("MockUser", "WrongPassword"));
            var session = new ApplicationSession(logOn.Service);

            // Initialize returns false once the user cancels the prompt that follows the refusal.
            Assert.False(session.Initialize());

            // Two prompts: the first log-on and the one shown again after the error.
            Assert.Equal(new[] { false, true }, logOn.Prompts);
            Assert.Contains("The data adapter did not authenticate.<br />Check your connection logs to diagnose issues.", logOn.Messages);
            Assert.False(session.IsLoggedIn);
            Assert.Null(session.CurrentInstance);
        }

        [Fact]
        public void IdleSessionTimesOutAndAsksForANewLogOn()
        {
            var logOn = new MockLogOn(MockLogOn.MockAdapterId, MockLogOn.ValidUser);
            var session = new ApplicationSession(logOn.Service);
            bool? lastStatus = null;
            session.AuthenticationStatusChanged += (s, e) => lastStatus = e.IsLoggedIn;

            Assert.True(session.Initialize());
            Assert.True(session.IsLoggedIn);
            Assert.Equal("North America", session.CurrentInstance.Name);

            // Another add-in last used the shared session two hours ago.
            logOn.LastActiveStore.Clear();
            // The store holds UTC ticks as invariant-culture UTF-8 text; it is cleared first so
            // this time is all it holds.
            logOn.LastActiveStore.Store(Encoding.UTF8.GetBytes(DateTime.UtcNow.AddHours(-2).Ticks.ToString(CultureInfo.InvariantCulture)));

            // With the shared session idle for two hours, the call asks for a new log-on, and when
            // that is cancelled it returns null and the session is logged out.
            Assert.Null(session.GetInstances());
            Assert.Equal(new[] { false, true }, logOn.Prompts);
            Assert.False(session.IsLoggedIn);
            // The status event must also have reported the log-out.
            Assert.False(lastStatus);
            Assert.Null(session.CurrentInstance);
        }
    }
}
