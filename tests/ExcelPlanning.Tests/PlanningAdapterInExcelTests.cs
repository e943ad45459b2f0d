using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ExcelAddIn.Tests;
using Xunit;
using AddIn = ExcelAddIn.Tests.ExcelAddIn;

namespace ExcelPlanning.Tests
{
    /// <summary>
    /// The add-in with the Planning adapter (id 2), chosen by the user's registry override of DataAdapterId when the
    /// add-in loads, against the Planning API stand-in on the port the add-in's configuration names. The adapter is
    /// chosen once a load, so this runs in a process of its own, beside the Excel tests' Mock one.
    /// </summary>
    public sealed class PlanningAdapterInExcelTests : IDisposable
    {
        private readonly PlanningApiServer.PlanningApiServer server;
        private readonly AddIn addIn;

        public PlanningAdapterInExcelTests()
        {
            server = new PlanningApiServer.PlanningApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planning-data.xml"), 8610);
            server.Start();

            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            string dataAdapterId = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.DataAdapterId);
            ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.DataAdapterId, 2);
            try
            {
                addIn = new AddIn();
            }
            finally
            {
                // A missing value reads as an empty string.
                if (string.IsNullOrEmpty(dataAdapterId))
                {
                    ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.DataAdapterId);
                }
                else
                {
                    ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.DataAdapterId, int.Parse(dataAdapterId));
                }
            }
        }

        public void Dispose()
        {
            addIn.Dispose();
            server.Dispose();
        }

        [Fact]
        public void TheAnalystLogsOnAndGetsThePlanningValuesIntoTheCells()
        {
            Assert.Contains(addIn.Perform("UserLoginButton", LogOn), d => d.StartsWith("LoginForm"));
            Assert.True(addIn.AddIn().ApplicationViewModel.ApplicationSession.IsLoggedIn);

            addIn.ApplyElements("3:4", "Accounts", "Product Sales", "Salaries");
            addIn.ApplyElements("C:C", "Period", "Q1 2024");
            addIn.Refresh("RefreshDataBriterelToolbarButton");

            // The defaults are Total Company, Actuals and USD: the data file's rows of the account and Actuals in the
            // months of Q1 2024 at every level, each in USD at its level currency's rate.
            var data = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planning-data.xml")).Root;
            decimal Rate(string level) => (decimal)data.Descendants("currency").Single(c => (string)c.Attribute("code") ==
                (string)data.Descendants("level").Single(l => (string)l.Attribute("id") == level).Attribute("currency")).Attribute("rate");
            double Expected(string account) => (double)data.Descendants("row")
                .Where(r => (string)r.Attribute("account") == account && (string)r.Attribute("version") == "1"
                         && string.CompareOrdinal((string)r.Attribute("period"), "202401") >= 0 && string.CompareOrdinal((string)r.Attribute("period"), "202403") <= 0)
                .Sum(r => (decimal)r.Attribute("value") * Rate((string)r.Attribute("level")));

            Assert.Equal("Product Sales", addIn.Sheet.Range["A3"].Value);
            Assert.Equal(Expected("111"), addIn.Sheet.Range["C3"].Value);
            Assert.Equal(Expected("121"), addIn.Sheet.Range["C4"].Value);
        }

        /// <summary>The user accepts the licence agreement and signs in as the stand-in's analyst.</summary>
        private static bool LogOn(Form form)
        {
            switch (form.GetType().Name)
            {
                case "LicenseAgreementForm":
                    form.AcceptButton.PerformClick();
                    return true;
                case "LoginForm":
                    var boxes = DesignSteps.All(form).OfType<TextBox>().ToList();
                    boxes[0].Text = "analyst@acme.test";
                    boxes[1].Text = "Planning#1";
                    form.AcceptButton.PerformClick();
                    return true;
                default:
                    return false;
            }
        }
    }
}
