using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using OfficeStandIn;
using OfficeStandIn.Tools;
using OfficeStandIn.Tools.Word;
using OfficeStandIn.Word;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    /// <summary>
    /// One Word with the add-in started in it, as the VSTO runtime starts it (the add-in keeps
    /// process-wide state, as in one Word process): Word's blank document is open first.
    /// </summary>
    public sealed class WordAddInFixture : IDisposable
    {
        public WordAddInFixture()
        {
            // What the add-in's binding redirect does in Office: its resources name
            // System.Resources.Extensions 4.0.0.0 and it ships version 8.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                new System.Reflection.AssemblyName(e.Name).Name == "System.Resources.Extensions"
                    ? typeof(System.Resources.Extensions.DeserializingResourceReader).Assembly
                    : null;
            App = new WordApplication();
            App.AddDocument();
            Host = AddInHost.Load(typeof(Briterel.Crossfire.WordDesigner.ThisAddIn).Assembly, new WordApplicationFactory(), App);
            Ribbon = (ElvaVio.Common.Office.CustomUi.CustomUiManager)Host.Ribbon;
        }

        public WordApplication App { get; }

        public AddInHost Host { get; }

        public ElvaVio.Common.Office.CustomUi.CustomUiManager Ribbon { get; }

        /// <summary>Presses a ribbon button, as Office does through the customUI callbacks.</summary>
        public void Press(string id)
        {
            var control = new RibbonControl(id, null, App.ActiveWindow);
            Assert.True(Ribbon.GetVisible(control) && Ribbon.GetEnabled(control), id + " is not available");
            Ribbon.PerformAction(control);
        }

        public bool IsVisible(string id) => Ribbon.GetVisible(new RibbonControl(id, null, App.ActiveWindow));

        public bool IsPressed(string id) => Ribbon.GetPressed(new RibbonControl(id, null, App.ActiveWindow));

        /// <summary>Presses a toggle button or check box.</summary>
        public void Toggle(string id)
        {
            var control = new RibbonControl(id, null, App.ActiveWindow);
            Assert.True(Ribbon.GetEnabled(control), id + " is not available");
            Ribbon.PerformPressAction(control, !Ribbon.GetPressed(control));
        }

        public bool IsEnabled(string id) => Ribbon.GetEnabled(new RibbonControl(id, null, App.ActiveWindow));

        /// <summary>
        /// Runs a job while a timer, ticking in the job's modal loops, notes each window it shows and
        /// closes the modal ones (message boxes and dialogs), each after <paramref name="answer"/> has
        /// filled it in. Gives each window with its owner at the time.
        /// </summary>
        public Dictionary<Form, Form> WatchWindows(Action job, Action<Form> answer = null)
        {
            var shown = new Dictionary<Form, Form>();
            using (var timer = new Timer { Interval = 1 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !shown.ContainsKey(f)).ToList())
                    {
                        shown.Add(form, form.Owner);
                        if (form.Modal)
                        {
                            answer?.Invoke(form);
                            form.Close();
                        }
                    }
                };
                timer.Start();
                job();
            }

            return shown;
        }

        /// <summary>The hidden window that stands for a document's Word window.</summary>
        public static Control WindowOf(W._Document document)
        {
            var window = Control.FromHandle(new IntPtr(document.ActiveWindow.Hwnd));
            Assert.NotNull(window);
            return window;
        }

        public void LogIn()
        {
            if (IsVisible("LogInButton"))
            {
                Press("LogInButton");
            }
        }

        public void LogOut()
        {
            if (IsVisible("LogOutButton"))
            {
                Press("LogOutButton");
            }
        }

        public void Dispose()
        {
            Host.Dispose();
            App.Quit(false);
        }
    }

    [CollectionDefinition("Word add-in")]
    public sealed class WordAddInCollection : ICollectionFixture<WordAddInFixture>
    {
    }
}
