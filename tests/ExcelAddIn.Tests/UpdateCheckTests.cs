using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrossfireDesigner;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Windows;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The check for update from the ribbon's help menu, on the Excel stand-in with the Mock adapter.
    /// </summary>
    [Collection("Excel")]
    public class UpdateCheckTests : IDisposable
    {
        private readonly ExcelAddIn addIn;
        private readonly List<string> messages = new List<string>();

        public UpdateCheckTests(ExcelAddIn addIn)
        {
            this.addIn = addIn;
        }

        private ThisAddIn AddIn => (ThisAddIn)addIn.Host.AddIn;

        public void Dispose()
        {
            if (AddIn.ApplicationViewModel.ApplicationSession.IsLoggedIn)
            {
                addIn.Press("UserLoginButton");
            }
        }

        [Fact]
        public void CheckForUpdateReadsTheUpdateInfoFromTheConfiguredFolder()
        {
            string folder = ConfigurationInfo.Instance.ProductUpdateUrl.LocalPath;
            Directory.CreateDirectory(folder);
            string info = Path.Combine(folder, "updateInfo.xml");
            File.WriteAllText(info,
                "<updateInfo><version>0.0.0.1</version><userPackageRelativeLocation>OfficeConnectSetup.exe</userPackageRelativeLocation>" +
                "<machinePackageRelativeLocation>OfficeConnectSetup.exe</machinePackageRelativeLocation><allowedPostponement>0</allowedPostponement>" +
                "<maxPostponement>0</maxPostponement><releaseDate>2020-01-01T00:00:00Z</releaseDate></updateInfo>");
            try
            {
                addIn.LogOn();
                Press("UpdateButton");

                // The folder offers an older version than the one running: the user is told so.
                Assert.Contains("no update available", Assert.Single(messages));
            }
            finally
            {
                File.Delete(info);
            }
        }

        /// <summary>
        /// Presses a ribbon control and reads the message boxes it shows. The Excel stand-in's
        /// windows have no native window that Mono's message box can take as its owner, so they
        /// are shown without one; Mono's message box draws its text, so it is read from the form.
        /// </summary>
        private void Press(string id)
        {
            ApplicationMessageBox.DefaultOwner = null;
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                };
                timer.Start();
                addIn.Press(id);
            }
        }
    }
}
