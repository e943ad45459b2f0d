using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ElvaVio.Common.Office.CustomUi;
using OfficeStandIn;
using Xunit;

namespace Office.Tests
{
    /// <summary>
    /// The ribbon framework both add-ins derive from: the customUI XML it writes, and the callbacks
    /// Office sends back by control id.
    /// </summary>
    public class RibbonFrameworkTests
    {
        private static readonly XNamespace Ui = "http://schemas.microsoft.com/office/2009/07/customui";

        private sealed class TestRibbon : GeneratedCustomUIManager
        {
            public readonly List<string> Calls = new List<string>();
            public bool Marked;

            public TestRibbon(Action<Exception> handler = null)
            {
                UnhandledExceptionHandler = handler;
                RibbonTabs = new[]
                {
                    new RibbonTab("Tab", "Reports", "R", "TabHelp")
                    {
                        Children = new GeneratedOfficeControl[]
                        {
                            new Group("Data", "Data", "Refresh")
                            {
                                Children = new GeneratedOfficeControl[]
                                {
                                    new Button("Login") { GetLabel = () => Marked ? "Log off" : "Log on", OnAction = () => Calls.Add("Login"), IsEnabled = () => !Marked },
                                    new SplitButton("RefreshSplit", "large")
                                    {
                                        Children = new GeneratedOfficeControl[]
                                        {
                                            new Button("Refresh", "Refresh", image: "Refresh", superTip: "Refreshes") { OnAction = () => Calls.Add("Refresh") },
                                            new Menu("RefreshMenu", "More", null, null, "Refresh", "normal")
                                            {
                                                Children = new GeneratedOfficeControl[]
                                                {
                                                    new Button("RefreshAll", "All sheets", superTip: "Every sheet") { OnAction = () => Calls.Add("RefreshAll") },
                                                    new MenuSeparator("Sep"),
                                                    new Button("Fail", "Fail") { OnAction = () => throw new InvalidOperationException("failed") },
                                                }
                                            }
                                        }
                                    },
                                    new ToggleButton("Mark", "Mark", null, null, null, "large") { IsPressed = () => Marked, OnAction = pressed => Marked = pressed },
                                    new CheckBox("Pane", "Pane", null, null),
                                }
                            }
                        }
                    }
                };
                ContextMenuItems = new[] { new ContextMenu("ContextMenuCell") { Children = new GeneratedOfficeControl[] { new Button("CellRefresh", "Refresh cell") { OnAction = () => Calls.Add("CellRefresh") } } } };
                Commands = new[] { new CommandControl("Copy") { OnPerformCommand = () => Marked } };
            }

            public override IEnumerable<RibbonTab> RibbonTabs { get; }

            public override IEnumerable<ContextMenu> ContextMenuItems { get; }

            public override IEnumerable<CommandControl> Commands { get; }

            protected override Action<Exception> UnhandledExceptionHandler { get; }
        }

        private static XElement Find(XDocument xml, string id) => xml.Descendants().Single(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);

        [Fact]
        public void GetCustomUI_WritesTheControlTreeWithItsCallbacks()
        {
            var xml = XDocument.Parse(new TestRibbon().GetCustomUI("Microsoft.Excel.Workbook"));

            Assert.Equal(Ui + "customUI", xml.Root.Name);
            Assert.Equal("InitialRibbonLoadHandler", (string)xml.Root.Attribute("onLoad"));
            Assert.Equal(new[] { "commands", "ribbon", "contextMenus" }, xml.Root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal(
                new[] { "tab", "group", "button", "splitButton", "button", "menu", "button", "menuSeparator", "button", "toggleButton", "checkBox" },
                xml.Root.Element(Ui + "ribbon").Descendants().Skip(1).Select(e => e.Name.LocalName));

            XElement login = Find(xml, "Login");
            Assert.Equal("GetLabel", (string)login.Attribute("getLabel"));
            Assert.Null(login.Attribute("label"));
            Assert.Equal("GetEnabled", (string)login.Attribute("getEnabled"));
            Assert.Equal("PerformAction", (string)login.Attribute("onAction"));

            XElement refresh = Find(xml, "Refresh");
            Assert.Equal("Refresh", (string)refresh.Attribute("imageMso"));
            Assert.Equal("Refreshes", (string)refresh.Attribute("supertip"));
            Assert.Equal("normal", (string)Find(xml, "RefreshMenu").Attribute("itemSize"));
            Assert.Equal("large", (string)Find(xml, "RefreshSplit").Attribute("size"));

            XElement mark = Find(xml, "Mark");
            Assert.Equal("GetPressed", (string)mark.Attribute("getPressed"));
            Assert.Equal("PerformPressAction", (string)mark.Attribute("onAction"));
            Assert.Null(Find(xml, "Pane").Attribute("onAction"));

            Assert.Equal("PerformCommand", (string)Find(xml, "Copy").Attribute("onAction"));
            Assert.Equal("contextMenu", Find(xml, "ContextMenuCell").Name.LocalName);
            Assert.Equal("CellRefresh", (string)Find(xml, "ContextMenuCell").Element(Ui + "button").Attribute("id"));
        }

        [Fact]
        public void Callbacks_AreDispatchedToTheControlWithTheId()
        {
            var ribbon = new TestRibbon();
            ribbon.GetCustomUI("Microsoft.Excel.Workbook");

            ribbon.PerformAction(new RibbonControl("RefreshAll"));
            ribbon.PerformAction(new RibbonControl("CellRefresh"));
            ribbon.PerformAction(new RibbonControl("Unknown"));
            Assert.Equal(new[] { "RefreshAll", "CellRefresh" }, ribbon.Calls);

            Assert.Equal("Log on", ribbon.GetLabel(new RibbonControl("Login")));
            Assert.Equal("All sheets", ribbon.GetLabel(new RibbonControl("RefreshAll")));
            Assert.True(ribbon.GetEnabled(new RibbonControl("Login")));

            ribbon.PerformPressAction(new RibbonControl("Mark"), true);
            Assert.True(ribbon.GetPressed(new RibbonControl("Mark")));
            Assert.Equal("Log off", ribbon.GetLabel(new RibbonControl("Login")));
            Assert.False(ribbon.GetEnabled(new RibbonControl("Login")));
            Assert.False(ribbon.GetPressed(new RibbonControl("Pane")));

            bool cancelDefault = false;
            ribbon.PerformCommand(new RibbonControl("Copy"), ref cancelDefault);
            Assert.True(cancelDefault);
        }

        [Fact]
        public void UnknownIds_GetTheDefaults()
        {
            var ribbon = new TestRibbon();
            ribbon.GetCustomUI("Microsoft.Excel.Workbook");
            var unknown = new RibbonControl("Unknown");

            Assert.Equal(string.Empty, ribbon.GetLabel(unknown));
            Assert.True(ribbon.GetEnabled(unknown));
            Assert.True(ribbon.GetVisible(unknown));
            Assert.False(ribbon.GetPressed(unknown));
        }

        [Fact]
        public void ActionExceptions_GoToTheHandler_OrToOfficeWithoutOne()
        {
            var seen = new List<Exception>();
            var handled = new TestRibbon(seen.Add);
            handled.GetCustomUI("Microsoft.Excel.Workbook");
            handled.PerformAction(new RibbonControl("Fail"));
            Assert.IsType<InvalidOperationException>(Assert.Single(seen));

            var unhandled = new TestRibbon();
            unhandled.GetCustomUI("Microsoft.Excel.Workbook");
            Assert.Throws<InvalidOperationException>(() => unhandled.PerformAction(new RibbonControl("Fail")));
        }

        [Fact]
        public void Invalidation_ReachesTheRibbonGivenToOnLoad()
        {
            var ribbon = new TestRibbon();
            var invalidated = new List<string>();
            var ui = new RibbonUI();
            ui.Invalidated += invalidated.Add;

            ribbon.InvalidateControl("Login");
            ribbon.InitialRibbonLoadHandler(ui);
            ribbon.InvalidateControl("Login");
            ribbon.InvalidateAllControls();

            Assert.Equal(new[] { "Login", null }, invalidated);
        }
    }
}
