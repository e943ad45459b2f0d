// Stand-in of the VSTO runtime: creates an add-in's ThisAddIn in a host stand-in, starts it, asks it
// for its ribbon object and task panes, and shuts it down; plus the plain task panes and factory it
// hands to the add-in.
namespace OfficeStandIn.Tools
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.Office.Core;
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Ribbon;

    /// <summary>A custom task pane: the add-in's user control with its title, window, visibility and dock position.</summary>
    public class TaskPane : CustomTaskPane
    {
        private readonly TaskPaneCollection owner;
        private bool visible;

        internal TaskPane(TaskPaneCollection owner, UserControl control, string title, object window)
        {
            this.owner = owner;
            Control = control;
            Title = title;
            Window = window;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; }

        public string Title { get; }

        public object Window { get; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public int Width { get; set; } = 300;

        public int Height { get; set; } = 300;

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                owner.Remove(this);
            }
        }
    }

    public class TaskPaneCollection : CustomTaskPaneCollection
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        public int Count => panes.Count;

        public CustomTaskPane this[int index] => panes[index];

        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            var pane = new TaskPane(this, control, title, window);
            panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!panes.Remove(customTaskPane))
            {
                return false;
            }

            customTaskPane.Dispose();
            return true;
        }

        public void RemoveAt(int index) => Remove(panes[index]);

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            foreach (CustomTaskPane pane in panes.ToList())
            {
                Remove(pane);
            }
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The factory handed to the add-in; it keeps the task pane collections it made, for the host.</summary>
    public class StandInFactory : Factory
    {
        private readonly List<TaskPaneCollection> collections = new List<TaskPaneCollection>();

        private readonly RibbonFactory ribbonFactory = new StandInRibbonFactory();

        /// <summary>All task panes the add-in has added.</summary>
        public IEnumerable<CustomTaskPane> TaskPanes => collections.SelectMany(c => c).ToList();

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            var collection = new TaskPaneCollection();
            collections.Add(collection);
            return collection;
        }

        public RibbonFactory GetRibbonFactory() => ribbonFactory;

        private sealed class StandInRibbonFactory : RibbonFactory
        {
        }
    }

    /// <summary>
    /// Loads an add-in the way the VSTO runtime does: creates its ThisAddIn with the factory and a
    /// service provider that gives the host application, initializes it, asks it for its ribbon,
    /// starts it (Startup), and at the end shuts it down (Shutdown).
    /// </summary>
    public sealed class AddInHost : IDisposable, IServiceProvider
    {
        private readonly object application;

        private AddInHost(StandInFactory factory, object application)
        {
            Factory = factory;
            this.application = application;
        }

        public StandInFactory Factory { get; }

        public AddInBase AddIn { get; private set; }

        /// <summary>The add-in's ribbon object, or null when it has none.</summary>
        public IRibbonExtensibility Ribbon { get; private set; }

        /// <summary>The task panes the add-in has added so far.</summary>
        public IEnumerable<CustomTaskPane> TaskPanes => Factory.TaskPanes;

        /// <summary>Loads the add-in class (the AddInBase subclass, normally ThisAddIn) named in an assembly.</summary>
        public static AddInHost Load(Assembly assembly, StandInFactory factory, object application)
        {
            Type addInType = assembly.GetTypes().Where(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderByDescending(t => t.Name == "ThisAddIn").FirstOrDefault()
                ?? throw new InvalidOperationException("The assembly " + assembly.GetName().Name + " holds no add-in class.");
            return Load(addInType, factory, application);
        }

        public static AddInHost Load(Type addInType, StandInFactory factory, object application)
        {
            if (addInType == null) throw new ArgumentNullException(nameof(addInType));
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            if (application == null) throw new ArgumentNullException(nameof(application));

            var host = new AddInHost(factory, application);
            ConstructorInfo constructor = addInType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(c =>
                {
                    ParameterInfo[] parameters = c.GetParameters();
                    return parameters.Length == 2 && parameters[0].ParameterType.IsInstanceOfType(factory)
                        && parameters[1].ParameterType == typeof(IServiceProvider);
                })
                ?? throw new InvalidOperationException(addInType + " has no constructor (factory, IServiceProvider).");

            host.AddIn = (AddInBase)constructor.Invoke(new object[] { factory, host });
            host.AddIn.RunInitialize();
            host.Ribbon = host.AddIn.RunRequestService(typeof(IRibbonExtensibility).GUID) as IRibbonExtensibility;
            host.AddIn.RunFinishInitialization();
            return host;
        }

        /// <summary>Gives the host application to the add-in (GetHostItem).</summary>
        public object GetService(Type serviceType)
        {
            return serviceType != null && serviceType.IsInstanceOfType(application) ? application : null;
        }

        /// <summary>Shuts the add-in down: Shutdown, then disposal.</summary>
        public void Dispose()
        {
            if (AddIn != null)
            {
                AddInBase addIn = AddIn;
                AddIn = null;
                try
                {
                    addIn.RunShutdown();
                }
                finally
                {
                    addIn.Dispose();
                }
            }
        }
    }
}
