using System;
using System.Linq;
using Microsoft.Office.Core;
using OfficeStandIn;
using OfficeStandIn.Tools;
using OfficeStandIn.Tools.Word;
using OfficeStandIn.Word;
using Xunit;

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
