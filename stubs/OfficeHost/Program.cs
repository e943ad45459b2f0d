// OfficeHost: an example host program that does Office's and the VSTO runtime's part in running an
// add-in on the Excel or Word stand-in. It creates the stand-in application, loads the add-in's
// ThisAddIn through the VSTO stand-in, reads the ribbon XML from GetCustomUI, and shows a window with
// the ribbon's and context menus' controls as buttons (label, enabled, visible and pressed state from
// the ribbon callbacks), the active sheet as a grid or the document as text, and the visible task
// panes. Pressing a control calls the add-in's callback. The same steps run from the command line, in
// the order given, so that a run can be scripted:
//
//   OfficeHost excel|word [ADDIN.dll] [--open FILE] [--select A1:B3 | START:END] [--press ID]
//              [--wait MS] [--save FILE] [--print] [--ribbon] [--headless]
//
// --headless runs the steps and exits without a window; --print writes the active sheet or the
// document, --ribbon the controls and their state. Without --open the host starts with a new
// workbook or document, as Office does.
namespace OfficeHost
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Microsoft.Office.Core;
    using OfficeStandIn;
    using OfficeStandIn.Tools;
    using OfficeStandIn.Tools.Excel;
    using OfficeStandIn.Tools.Word;
    using Excel = Microsoft.Office.Interop.Excel;
    using XlApp = OfficeStandIn.Excel.ExcelApplication;
    using WdApp = OfficeStandIn.Word.WordApplication;

    internal static class Program
    {
        private static bool Headless;

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0 || (args[0] != "excel" && args[0] != "word"))
            {
                Console.Error.WriteLine("usage: OfficeHost excel|word [ADDIN.dll] [--open FILE] [--select RANGE] [--press ID] [--wait MS] [--save FILE] [--print] [--ribbon] [--headless]");
                return 2;
            }

            int first = args.Length > 1 && !args[1].StartsWith("--", StringComparison.Ordinal) ? 2 : 1;
            string addInPath = first == 2 ? args[1] : null;

            // The VSTO runtime runs an add-in in a domain of its own, with its folder as the base and its
            // .dll.config as the configuration; the host's own assemblies are found in the host's folder.
            if (AppDomain.CurrentDomain.GetData("HostFolder") is string hostFolder)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    string file = Path.Combine(hostFolder, new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                };
            }
            else if (addInPath != null && File.Exists(Path.GetFullPath(addInPath) + ".config"))
            {
                string addInConfig = Path.GetFullPath(addInPath) + ".config";
                var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(addInConfig), ConfigurationFile = addInConfig };
                AppDomain domain = AppDomain.CreateDomain("AddIn", null, setup);
                domain.SetData("HostFolder", AppDomain.CurrentDomain.BaseDirectory);
                return domain.ExecuteAssembly(Assembly.GetEntryAssembly().Location, args);
            }
            List<string> steps = args.Skip(first).ToList();
            bool headless = steps.Remove("--headless");

            // Office runs the add-ins on its UI thread, with a message loop; headless runs need no display.
            Headless = headless;
            if (!headless)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            Session session = args[0] == "excel" ? (Session)new ExcelSession() : new WordSession();
            AddInHost addIn = null;
            Ribbon ribbon = null;
            int exitCode = 0;
            try
            {
                if (addInPath != null)
                {
                    // The VSTO runtime runs an add-in with its own configuration, whose binding
                    // redirects let it use the newer assemblies it ships with: an assembly asked for
                    // by another version is taken from the add-in's folder.
                    string addInFolder = Path.GetDirectoryName(Path.GetFullPath(addInPath));
                    AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                    {
                        string file = Path.Combine(addInFolder, new AssemblyName(e.Name).Name + ".dll");
                        return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                    };
                    addIn = session.Load(Assembly.LoadFrom(Path.GetFullPath(addInPath)));
                    ribbon = addIn.Ribbon == null ? null : new Ribbon(addIn.Ribbon, session);
                }

                if (!steps.Contains("--open"))
                {
                    session.New();
                }

                for (int i = 0; i < steps.Count; i++)
                {
                    string step = steps[i];
                    string value = step == "--print" || step == "--ribbon" ? null : (i + 1 < steps.Count ? steps[++i] : throw new ArgumentException(step + " needs a value."));
                    try
                    {
                        string output = Run(session, ribbon, step, value);
                        if (output != null)
                        {
                            Console.WriteLine(output);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("error: " + step + " " + value + ": " + ex.Message);
                        exitCode = 1;
                    }
                }

                if (!headless)
                {
                    Application.Run(new HostForm(session, ribbon, addIn));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex);
                exitCode = 1;
            }
            finally
            {
                addIn?.Dispose();
                session.Quit();
            }

            return exitCode;
        }

        internal static string Run(Session session, Ribbon ribbon, string step, string value)
        {
            switch (step)
            {
                case "--open":
                    session.Open(value);
                    return null;
                case "--select":
                    session.Select(value);
                    return null;
                case "--press":
                    string result = (ribbon ?? throw new InvalidOperationException("The add-in has no ribbon.")).Press(value);
                    Pump(200);
                    return result;
                case "--wait":
                    Pump(int.Parse(value, CultureInfo.InvariantCulture));
                    return null;
                case "--save":
                    session.Save(value);
                    return "saved " + Path.GetFullPath(value);
                case "--print":
                    return session.Print();
                case "--ribbon":
                    return ribbon?.Describe() ?? "(no ribbon)";
                default:
                    throw new ArgumentException("unknown option");
            }
        }

        /// <summary>Runs the message loop for a while, so that work the add-in posted to it gets done.</summary>
        internal static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                if (!Headless)
                {
                    Application.DoEvents();
                }

                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
        }
    }

    /// <summary>The ribbon as Office sees it: the add-in's customUI XML and its callbacks, called by name.</summary>
    internal sealed class Ribbon
    {
        private static readonly string[] Pressables = { "button", "toggleButton", "checkBox", "command" };
        private readonly object target;
        private readonly Session session;

        public Ribbon(IRibbonExtensibility extensibility, Session session)
        {
            target = extensibility;
            this.session = session;
            Xml = XDocument.Parse(extensibility.GetCustomUI(session.RibbonId));
            string onLoad = (string)Xml.Root.Attribute("onLoad");
            if (onLoad != null)
            {
                Call(onLoad, UI);
            }
        }

        public XDocument Xml { get; }

        /// <summary>The ribbon object handed to onLoad; the add-in invalidates controls through it.</summary>
        public RibbonUI UI { get; } = new RibbonUI();

        /// <summary>Groups of pressable controls: the ribbon's groups, then the context menus.</summary>
        public IEnumerable<XElement> Groups => Xml.Descendants().Where(e => e.Name.LocalName == "group" || e.Name.LocalName == "contextMenu" || e.Name.LocalName == "commands");

        public IEnumerable<XElement> Controls(XElement group) => group.Descendants().Where(e => Pressables.Contains(e.Name.LocalName) && Id(e) != null);

        public static string Id(XElement e) => (string)e.Attribute("id") ?? (string)e.Attribute("idMso");

        public string Label(XElement e) => Get(e, "getLabel") as string ?? (string)e.Attribute("label") ?? Id(e);

        public bool Enabled(XElement e) => e.AncestorsAndSelf().All(a => Get(a, "getEnabled") as bool? ?? (string)a.Attribute("enabled") != "false");

        public bool Visible(XElement e) => e.AncestorsAndSelf().All(a => Get(a, "getVisible") as bool? ?? (string)a.Attribute("visible") != "false");

        public bool? Pressed(XElement e) => e.Name.LocalName == "toggleButton" || e.Name.LocalName == "checkBox" ? Get(e, "getPressed") as bool? ?? false : (bool?)null;

        /// <summary>Presses a control by id, as a click on it does, and tells what happened.</summary>
        public string Press(string id)
        {
            XElement control = Xml.Descendants().FirstOrDefault(e => Pressables.Contains(e.Name.LocalName) && Id(e) == id)
                ?? throw new ArgumentException("No control " + id + " in the ribbon.");
            string onAction = (string)control.Attribute("onAction") ?? throw new InvalidOperationException(id + " has no action.");
            if (!Visible(control) || !Enabled(control))
            {
                return id + ": not available (hidden or disabled)";
            }

            if (control.Ancestors().Any(a => a.Name.LocalName == "contextMenu"))
            {
                session.BeforeContextMenu();
            }

            bool? pressed = Pressed(control);
            MethodInfo method = Method(onAction, p => p.Length >= 1 && p.Length <= 3);
            var args = new List<object> { RibbonControl(control) };
            foreach (ParameterInfo parameter in method.GetParameters().Skip(1))
            {
                args.Add(parameter.ParameterType.IsByRef ? false : (object)!(pressed ?? false));
            }

            object[] values = args.ToArray();
            Invoke(method, values);
            bool cancelled = method.GetParameters().Last().ParameterType.IsByRef && (bool)values.Last();
            return id + ": " + onAction + (pressed.HasValue ? (!pressed.Value ? " (pressed)" : " (released)") : string.Empty)
                + (control.Name.LocalName == "command" ? (cancelled ? " (built-in command cancelled)" : " (built-in command runs)") : string.Empty);
        }

        public string Describe()
        {
            var text = new StringBuilder();
            foreach (XElement group in Groups)
            {
                text.AppendLine("[" + (group.Name.LocalName == "group" ? Label(group) : group.Name.LocalName + " " + Id(group)) + "]");
                foreach (XElement control in Controls(group))
                {
                    bool? pressed = Pressed(control);
                    text.AppendLine("  " + Id(control) + " \"" + Label(control) + "\""
                        + (Enabled(control) ? string.Empty : " disabled") + (Visible(control) ? string.Empty : " hidden")
                        + (pressed == true ? " pressed" : string.Empty));
                }
            }

            return text.ToString().TrimEnd();
        }

        /// <summary>A get-callback's value; as in Office, a callback that fails leaves the control's default.</summary>
        private object Get(XElement e, string callback)
        {
            string name = (string)e.Attribute(callback);
            try
            {
                return name == null || Id(e) == null ? null : Call(name, RibbonControl(e));
            }
            catch (Exception ex) when (!(ex is MissingMethodException))
            {
                return null;
            }
        }

        private IRibbonControl RibbonControl(XElement e) => new RibbonControl(Id(e), (string)e.Attribute("tag"), session.Context);

        private object Call(string name, params object[] args) => Invoke(Method(name, p => p.Length == args.Length), args);

        private MethodInfo Method(string name, Func<ParameterInfo[], bool> fits)
        {
            return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == name && fits(m.GetParameters()))
                ?? throw new MissingMethodException(target.GetType().Name, name);
        }

        private object Invoke(MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>The stand-in application, as the host drives it.</summary>
    internal abstract class Session
    {
        public abstract string RibbonId { get; }

        /// <summary>What IRibbonControl.Context gives: the active window.</summary>
        public abstract object Context { get; }

        public abstract AddInHost Load(Assembly addIn);

        public abstract void New();

        public abstract void Open(string file);

        public abstract void Select(string range);

        public abstract void Save(string file);

        public abstract string Print();

        public virtual void BeforeContextMenu()
        {
        }

        public abstract Control CreateView();

        public abstract void RefreshView(Control view);

        public abstract void Quit();

        /// <summary>Raised when an add-in quits the application: the host ends, as Office does.</summary>
        public event EventHandler Quitted;

        protected void OnQuitted() => Quitted?.Invoke(this, EventArgs.Empty);
    }

    internal sealed class ExcelSession : Session
    {
        private readonly XlApp app = new XlApp();
        private bool refreshing;

        public ExcelSession()
        {
            app.Quitted += (s, e) => OnQuitted();
        }

        public override string RibbonId => "Microsoft.Excel.Workbook";

        public override object Context => app.ActiveWindow;

        private Excel.Worksheet Sheet => app.ActiveSheet as Excel.Worksheet ?? throw new InvalidOperationException("No worksheet is active.");

        public override AddInHost Load(Assembly addIn) => ExcelApplicationFactory.LoadAddIn(addIn, app);

        public override void New() => ((OfficeStandIn.Excel.ExcelWorkbooks)app.Workbooks).Add();

        public override void Open(string file) => app.Workbooks.Open(Path.GetFullPath(file));

        public override void Select(string range) => Sheet.Range[range].Select();

        public override void Save(string file) => ((OfficeStandIn.Excel.ExcelWorkbook)app.ActiveWorkbook).SaveAs(file);

        public override string Print()
        {
            Excel.Range used = Sheet.UsedRange;
            var text = new StringBuilder(Sheet.Name + " " + used.Address[false, false]);
            for (int row = used.Row; row < used.Row + used.Rows.Count; row++)
            {
                text.AppendLine().Append(row);
                for (int column = used.Column; column < used.Column + used.Columns.Count; column++)
                {
                    text.Append('\t').Append(CellText(row, column));
                }
            }

            return text.ToString();
        }

        public override Control CreateView()
        {
            var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersWidth = 60 };
            app.Changed += (s, e) => RefreshView(grid);
            grid.CellEndEdit += (s, e) =>
            {
                string input = Convert.ToString(grid[e.ColumnIndex, e.RowIndex].Value);
                Excel.Range cell = Sheet.Cells[e.RowIndex + 1, e.ColumnIndex + 1];
                if (input.StartsWith("=", StringComparison.Ordinal))
                {
                    cell.Formula = input;
                }
                else
                {
                    cell.Value = double.TryParse(input, NumberStyles.Float, CultureInfo.CurrentCulture, out double number) ? number : (object)input;
                }
            };
            // What the user selects (by mouse or keys) becomes Excel's selection.
            grid.MouseUp += (s, e) => SelectFromView(grid);
            grid.KeyUp += (s, e) => SelectFromView(grid);
            return grid;
        }

        public override void RefreshView(Control view)
        {
            var grid = (DataGridView)view;
            if (refreshing || grid.IsCurrentCellInEditMode)
            {
                return;
            }

            refreshing = true;
            try
            {
                grid.Rows.Clear();
                grid.Columns.Clear();
                if (!(app.ActiveSheet is Excel.Worksheet sheet))
                {
                    return;
                }

                Excel.Range used = sheet.UsedRange;
                int rows = Math.Max(used.Row + used.Rows.Count, 30), columns = Math.Max(used.Column + used.Columns.Count, 10);
                for (int column = 1; column <= columns; column++)
                {
                    grid.Columns.Add(ColumnName(column), ColumnName(column));
                    grid.Columns[column - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
                }

                for (int row = 1; row <= rows; row++)
                {
                    grid.Rows.Add(Enumerable.Range(1, columns).Select(column => (object)CellText(row, column)).ToArray());
                    grid.Rows[row - 1].HeaderCell.Value = row.ToString(CultureInfo.InvariantCulture);
                    grid.Rows[row - 1].Visible = sheet.Rows[row].Hidden != true;
                }

                grid.ClearSelection();
                Excel.Range selection = app.Selection as Excel.Range;
                if (selection != null && selection.Row <= rows && selection.Column <= columns)
                {
                    grid.CurrentCell = grid[selection.Column - 1, selection.Row - 1];
                    foreach (Excel.Range cell in selection.Cells)
                    {
                        if (cell.Row <= rows && cell.Column <= columns)
                        {
                            grid[cell.Column - 1, cell.Row - 1].Selected = true;
                        }
                    }
                }
            }
            finally
            {
                refreshing = false;
            }
        }

        public override void Quit() => app.Quit();

        private void SelectFromView(DataGridView grid)
        {
            if (refreshing || grid.SelectedCells.Count == 0 || app.ActiveSheet == null)
            {
                return;
            }

            var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            Excel.Worksheet sheet = Sheet;
            sheet.Range[sheet.Cells[cells.Min(c => c.RowIndex) + 1, cells.Min(c => c.ColumnIndex) + 1], sheet.Cells[cells.Max(c => c.RowIndex) + 1, cells.Max(c => c.ColumnIndex) + 1]].Select();
        }

        private string CellText(int row, int column)
        {
            Excel.Range cell = Sheet.Cells[row, column];
            object value = cell.HasFormula == true ? cell.Formula : cell.Value;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }

            return name;
        }
    }

    internal sealed class WordSession : Session
    {
        private readonly WdApp app = new WdApp();

        public override string RibbonId => "Microsoft.Word.Document";

        public override object Context => app.ActiveWindow;

        // The blank document Word opens with, while nothing else has been opened or created.
        private OfficeStandIn.Word.WordDocument startDocument;

        /// <summary>Word opens its window with a blank document before the add-ins start.</summary>
        public override AddInHost Load(Assembly addIn)
        {
            startDocument = app.AddDocument();
            return AddInHost.Load(addIn, new WordApplicationFactory(), app);
        }

        /// <summary>A new document; the first is the blank one Word started with, if there is one.</summary>
        public override void New()
        {
            if (startDocument == null)
            {
                app.AddDocument();
            }

            startDocument = null;
        }

        /// <summary>Opens a file; as in Word, it takes the place of the blank start document.</summary>
        public override void Open(string file)
        {
            // The blank start document is closed without saving even when it has been changed.
            // Word replaces it on open only while it is still unchanged.
            OfficeStandIn.Word.WordDocument blank = startDocument;
            startDocument = null;
            app.OpenDocument(file);
            ((Microsoft.Office.Interop.Word._Document)blank)?.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>Selects the characters START:END of the document.</summary>
        public override void Select(string range)
        {
            string[] parts = range.Split(':');
            app.ActiveDocument.Range(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture)).Select();
        }

        public override void Save(string file) => app.ActiveDocument.SaveAs2(Path.GetFullPath(file));

        public override string Print() => app.ActiveDocument.Name + Environment.NewLine + app.ActiveDocument.Content.Text.Replace("\r\a", "\t").Replace('\r', '\n').TrimEnd('\n');

        /// <summary>A right click: Word's event first, then the context menu's control is pressed.</summary>
        public override void BeforeContextMenu() => app.RaiseRightClick();

        public override Control CreateView()
        {
            var text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, HideSelection = false };
            text.MouseUp += (s, e) => SelectFromView(text);
            text.KeyUp += (s, e) => SelectFromView(text);
            return text;
        }

        public override void RefreshView(Control view)
        {
            var text = (TextBox)view;
            if (app.ActiveWordDocument == null)
            {
                text.Text = string.Empty;
                return;
            }

            string content = app.ActiveDocument.Content.Text;
            text.Text = content.Replace("\r", Environment.NewLine);
            int extra = Environment.NewLine.Length - 1;
            Func<int, int> position = p => p + content.Substring(0, Math.Min(p, content.Length)).Count(c => c == '\r') * extra;
            text.Select(position(app.Selection.Start), position(app.Selection.End) - position(app.Selection.Start));
        }

        public override void Quit() => app.Quit(false);

        // The view shows each paragraph mark as a line break of the view's own length.
        private void SelectFromView(TextBox text)
        {
            if (app.ActiveWordDocument == null)
            {
                return;
            }

            int extra = Environment.NewLine.Length - 1;
            Func<int, int> position = p => p - (text.Text.Substring(0, p).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length - 1) * extra;
            app.ActiveDocument.Range(position(text.SelectionStart), position(text.SelectionStart + text.SelectionLength)).Select();
        }
    }

    /// <summary>The host's window: the ribbon as buttons, the sheet or document, the visible task panes.</summary>
    internal sealed class HostForm : Form
    {
        private readonly Session session;
        private readonly Ribbon ribbon;
        private readonly AddInHost addIn;
        private readonly Control view;
        private readonly Panel taskPanes = new Panel { Dock = DockStyle.Right, Width = 320, Visible = false };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22 };
        private readonly Dictionary<Control, XElement> controls = new Dictionary<Control, XElement>();

        public HostForm(Session session, Ribbon ribbon, AddInHost addIn)
        {
            this.session = session;
            this.ribbon = ribbon;
            this.addIn = addIn;
            Text = "OfficeHost - " + session.RibbonId;
            Size = new Size(1100, 700);
            view = session.CreateView();
            Controls.Add(view);
            Controls.Add(taskPanes);
            Controls.Add(status);
            if (ribbon != null)
            {
                Controls.Add(CreateRibbonBar());
                // Any invalidation re-reads the get-callbacks of every control. Office, on
                // InvalidateControl, calls them again only for the named control.
                ribbon.UI.Invalidated += id => RefreshRibbon();
            }

            // The grid takes its selection only once it is shown.
            Shown += (s, e) => RefreshAll();
            EventHandler quitted = (s, e) => BeginInvoke((Action)Close);
            session.Quitted += quitted;
            FormClosed += (s, e) => session.Quitted -= quitted;
        }

        private Control CreateRibbonBar()
        {
            // One line for each group: its label, then its controls.
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, BorderStyle = BorderStyle.FixedSingle };
            foreach (XElement group in ribbon.Groups)
            {
                Control last = new Label { Text = (group.Name.LocalName == "group" ? ribbon.Label(group) : Ribbon.Id(group) ?? "commands") + ":", AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 8, 3, 3) };
                bar.Controls.Add(last);
                foreach (XElement element in ribbon.Controls(group))
                {
                    ButtonBase button = ribbon.Pressed(element).HasValue
                        ? new CheckBox { Appearance = Appearance.Button, AutoCheck = false }
                        : (ButtonBase)new Button();
                    button.AutoSize = true;
                    button.Click += (s, e) => Press(Ribbon.Id(element));
                    controls.Add(button, element);
                    bar.Controls.Add(last = button);
                }

                bar.SetFlowBreak(last, true);
            }

            return bar;
        }

        private void Press(string id)
        {
            try
            {
                status.Text = ribbon.Press(id);
            }
            catch (Exception ex)
            {
                status.Text = id + ": " + ex.GetType().Name + ": " + ex.Message;
            }

            RefreshAll();
        }

        private void RefreshAll()
        {
            RefreshRibbon();
            session.RefreshView(view);
            var visible = addIn?.TaskPanes.Where(p => p.Visible).Select(p => (Control)p.Control).ToList() ?? new List<Control>();
            foreach (Control pane in taskPanes.Controls.Cast<Control>().Except(visible).ToList())
            {
                taskPanes.Controls.Remove(pane);
            }

            foreach (Control pane in visible.Except(taskPanes.Controls.Cast<Control>()).ToList())
            {
                pane.Dock = DockStyle.Fill;
                taskPanes.Controls.Add(pane);
            }

            taskPanes.Visible = visible.Count > 0;
        }

        private void RefreshRibbon()
        {
            foreach (KeyValuePair<Control, XElement> pair in controls)
            {
                try
                {
                    pair.Key.Text = ribbon.Label(pair.Value);
                    pair.Key.Enabled = ribbon.Enabled(pair.Value);
                    pair.Key.Visible = ribbon.Visible(pair.Value);
                    if (pair.Key is CheckBox toggle)
                    {
                        toggle.Checked = ribbon.Pressed(pair.Value) == true;
                    }
                }
                catch (Exception ex)
                {
                    status.Text = Ribbon.Id(pair.Value) + ": " + ex.Message;
                }
            }
        }
    }
}
