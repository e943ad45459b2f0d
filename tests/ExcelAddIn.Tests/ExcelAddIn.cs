using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CrossfireDesigner;
using CrossfireDesigner.Ribbon;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using Microsoft.Office.Core;
using OfficeStandIn;
using OfficeStandIn.Excel;
using OfficeStandIn.Tools;
using OfficeStandIn.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddIn.Tests
{
    /// <summary>The tests that share the one loaded add-in.</summary>
    [Xunit.CollectionDefinition("Excel")]
    public sealed class ExcelCollection : Xunit.ICollectionFixture<ExcelAddIn>
    {
    }

    /// <summary>
    /// Tests of the jobs on a workbook of their own: each logs on with a new workbook, and logs off and
    /// closes it after (see <see cref="DesignSteps"/>).
    /// </summary>
    public abstract class WorkbookTests : IDisposable
    {
        protected readonly ExcelAddIn addIn;
        protected readonly ElvaVio.Common.Identity workbook;

        protected WorkbookTests(ExcelAddIn addIn)
        {
            this.addIn = addIn;
            workbook = addIn.LogOnWithNewWorkbook();
        }

        protected ThisAddIn AddIn => addIn.AddIn();

        protected Excel.Worksheet Sheet => addIn.Sheet;

        public virtual void Dispose()
        {
            addIn.LogOffAndCloseWorkbooks(workbook);
        }
    }

    /// <summary>
    /// The add-in as Excel runs it: ThisAddIn loaded by the VSTO stand-in into the Excel stand-in
    /// with a new workbook, its ribbon pressed by control id as Office does, and a user who answers
    /// the dialogs the add-in opens (the licence agreement, the log-on form, message boxes). As in
    /// Excel, the add-in is loaded once (its Globals are set once), so the tests share it.
    /// </summary>
    public sealed class ExcelAddIn : IDisposable
    {
        private readonly int acceptedLicenseAgreement;

        public ExcelAddIn()
        {
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            acceptedLicenseAgreement = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement);
            Application = new ExcelApplication();
            Host = ExcelApplicationFactory.LoadAddIn(typeof(ThisAddIn).Assembly, Application);

            // Office reads the ribbon's XML, then hands it the loaded ribbon.
            Ribbon.GetCustomUI("Microsoft.Excel.Workbook");
            Ribbon.InitialRibbonLoadHandler(new RibbonUI());
            ((ExcelWorkbooks)Application.Workbooks).Add();
        }

        public ExcelApplication Application { get; }

        public AddInHost Host { get; }

        public RibbonView Ribbon => (RibbonView)Host.Ribbon;

        /// <summary>The type names of the dialogs the user answered, in order.</summary>
        public List<string> Forms { get; } = new List<string>();

        /// <summary>The texts of the other dialogs (message boxes) the user closed.</summary>
        public List<string> Messages { get; } = new List<string>();

        public Excel.Worksheet Sheet => (Excel.Worksheet)Application.ActiveSheet;

        public bool IsEnabled(string id) => Ribbon.GetEnabled(Control(id));

        public string Label(string id) => Ribbon.GetLabel(Control(id));

        /// <summary>Presses a ribbon or context-menu button while the user answers the dialogs it opens.</summary>
        public void Press(string id)
        {
            Assert.True(IsEnabled(id), id + " is disabled.");
            if (id == "UserLoginButton")
            {
                WaitForElementLoads();
            }

            Answering(() => Ribbon.PerformAction(Control(id)));
        }

        /// <summary>
        /// Lets the element loads that the panes started in the background finish: a load still running at log-off
        /// asks for a log-on again from its own thread, as a user would then see.
        /// </summary>
        private void WaitForElementLoads()
        {
            var session = ((ThisAddIn)Host.AddIn).ApplicationViewModel.ApplicationSession;
            var workbook = this.Workbook().Identity;
            DateTime end = DateTime.Now.AddSeconds(30);
            int idle = 0;
            while (session.IsLoggedIn && idle < 5 && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                // The workbooks share the instance whose loads are counted.
                idle = session.IsGettingElements(workbook) ? 0 : idle + 1;
            }
        }

        /// <summary>Logs on as the Mock adapter's user, accepting the licence agreement.</summary>
        public void LogOn()
        {
            Press("UserLoginButton");
        }

        public void Select(string address) => Sheet.Range[address].Select();

        /// <summary>Lets a started refresh finish, as Office's message loop runs on meanwhile.</summary>
        public void WaitForRefresh(IRefreshRunner refreshRunner)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (refreshRunner.IsRefreshInProgress() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            Xunit.Assert.False(refreshRunner.IsRefreshInProgress(), "The refresh did not finish.");
        }

        public void Dispose()
        {
            Host.Dispose();
            Application.Quit();
            ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement, acceptedLicenseAgreement);
        }

        private IRibbonControl Control(string id) => new RibbonControl(id, null, Application.ActiveWindow);

        /// <summary>Does what the user does in Excel (opens a workbook…) while the user answers the dialogs the add-in opens.</summary>
        public void Answering(Action action)
        {
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) => Answer();
                timer.Start();
                action();
            }
        }

        private void Answer()
        {
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            {
                Forms.Add(form.GetType().Name);
                switch (form.GetType().Name)
                {
                    case "LicenseAgreementForm":
                        form.AcceptButton.PerformClick();
                        break;
                    case "LoginForm":
                        var boxes = form.Controls.OfType<TextBox>().ToList();
                        boxes[0].Text = "MockUser";
                        boxes[1].Text = "TopSecret";
                        form.AcceptButton.PerformClick();
                        break;
                    default:
                        Messages.Add(form.Text + ": " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)));
                        form.Close();
                        break;
                }
            }
        }

        private static class Assert
        {
            public static void True(bool condition, string message)
            {
                Xunit.Assert.True(condition, message);
            }
        }
    }
}
