// A stand-in for Outlook: it loads a COM add-in and does Outlook's part for it, and no more.
// Outlook can't run here, so this hosts the add-in in plain Windows Forms windows, calls it by
// member name as Outlook does through IDispatch, and prints what each call gave.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    /// <summary>Outlook's application object, its window list, its pane factory and its ribbon.</summary>
    public sealed class Host : Outlook.Application, Outlook.Explorers, ICTPFactory, IRibbonUI
    {
        // The assembly that COM would find the add-in's ProgIds registered from.
        private const string AddinAssembly = "DordeZo.OutlookAddin";

        private readonly TextWriter _out;
        private readonly List<Window> _windows = new List<Window>();
        private readonly List<Pane> _panes = new List<Pane>();
        private object _addin;
        private XElement _ribbon;
        private int _opened;

        public Host(TextWriter output)
        {
            _out = output;
        }

        public event Outlook.ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public Outlook.Explorers Explorers => this;

        public IEnumerator GetEnumerator() => _windows.ToList().GetEnumerator();

        /// <summary>The panes in the open windows, for a reader of this stand-in.</summary>
        public IReadOnlyList<Pane> Panes => _panes;

        /// <summary>Loads the add-in as Outlook does at its start, with one window open.</summary>
        public void Start(string progId)
        {
            _addin = Activator.CreateInstance(ClassOf(progId));
            Open();
            Array custom = new object[0];
            Call("OnConnection", this, 1 /* ext_cm_Startup */, _addin, custom);

            var xml = Call("GetCustomUI", "Microsoft.Outlook.Explorer") as string;
            _ribbon = string.IsNullOrEmpty(xml) ? new XElement("customUI") : XElement.Parse(xml);
            var onLoad = (string)_ribbon.Attribute("onLoad");
            if (onLoad != null)
                Call(onLoad, this);
            foreach (var control in _ribbon.Descendants().Where(e => e.Attribute("getImage") != null))
            {
                var picture = Call((string)control.Attribute("getImage"), ControlFor(control));
                Print($"{control.Attribute("id")?.Value}: {(picture == null ? "no picture" : "a picture")}");
            }
            Call("CTPFactoryAvailable", this);
            Call("OnStartupComplete", custom);
            LayOut();
        }

        /// <summary>Runs one typed command, then lays out the panes; false once the command was quit.</summary>
        public bool Run(string line)
        {
            try
            {
                return Command(line);
            }
            finally
            {
                LayOut();
            }
        }

        private bool Command(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case null:
                    return true;
                case "click" when words.Length > 1:
                    Click(words[1], words.Length > 2 ? words[2] : "");
                    return true;
                case "new":
                    NewExplorer?.Invoke(Open());
                    return true;
                case "close" when words.Length > 1 && WindowAt(words[1]) != null:
                    WindowAt(words[1]).Close();
                    return true;
                case "drag" when words.Length > 2 && WindowAt(words[1]) != null && Pane.Edges.ContainsKey(words[2]):
                    var window = WindowAt(words[1]);
                    foreach (var pane in _panes.Where(p => p.Window == window))
                        pane.DockPosition = Pane.Edges[words[2]];
                    Print($"{window.Text}: dragged to {words[2]}");
                    return true;
                case "panes":
                    foreach (var pane in _panes)
                        Print(pane.ToString());
                    Print($"{_panes.Count} panes");
                    return true;
                case "quit":
                    Quit();
                    return false;
                default:
                    Print("unknown command: " + line.Trim());
                    return true;
            }
        }

        /// <summary>Outlook's shutdown: the add-in is told, then let go.</summary>
        public void Quit()
        {
            Array custom = new object[0];
            Call("OnBeginShutdown", custom);
            Call("OnDisconnection", 0 /* ext_dm_HostShutdown */, custom);
            foreach (var window in _windows.ToList())
                window.Close();
            Print("quit");
        }

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var window = (Window)CTPParentWindow;
            var pane = new Pane(window, CTPTitle, (System.Windows.Forms.Control)Activator.CreateInstance(ClassOf(CTPAxID)));
            _panes.Add(pane);
            pane.Deleted += () => _panes.Remove(pane);
            return pane;
        }

        /// <summary>Outlook redraws the add-in's toggles, asking each whether it is pressed.</summary>
        public void Invalidate()
        {
            var states = _ribbon.Descendants().Where(e => e.Name.LocalName == "toggleButton")
                .Select(e => $"{e.Attribute("id")?.Value} {(Pressed(e) ? "on" : "off")}");
            Print("ribbon: " + string.Join(", ", states));
        }

        /// <summary>Lays out the panes until the add-in, answering their resizes, sizes none again.</summary>
        private void LayOut()
        {
            for (int round = 0; round < 10 && _panes.ToList().Count(p => p.LayOut()) > 0; round++)
            {
            }
        }

        private void Click(string id, string text)
        {
            var control = _ribbon.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id);
            var onAction = (string)control?.Attribute(control.Name.LocalName == "editBox" ? "onChange" : "onAction");
            if (onAction == null)
            {
                Print($"no control {id} with an action");
                return;
            }
            Print($"{id}: {onAction}");
            switch (control.Name.LocalName)
            {
                case "toggleButton": Call(onAction, ControlFor(control), !Pressed(control)); break;
                case "editBox": Call(onAction, ControlFor(control), text); break;
                default: Call(onAction, ControlFor(control)); break;
            }
        }

        private bool Pressed(XElement toggle)
        {
            var getPressed = (string)toggle.Attribute("getPressed");
            return getPressed != null && Call(getPressed, ControlFor(toggle)) is bool pressed && pressed;
        }

        /// <summary>The control a callback is for: a ribbon control has the first window as its context, a
        /// context-menu one would have the selection, and this stand-in has no mail to select.</summary>
        private IRibbonControl ControlFor(XElement control)
        {
            var inMenu = control.Ancestors().Any(e => e.Name.LocalName == "contextMenus");
            return new RibbonControl((string)control.Attribute("id"), inMenu ? null : _windows.FirstOrDefault());
        }

        private Window Open()
        {
            var window = new Window(this, "Outlook " + ++_opened);
            _windows.Add(window);
            window.Show();
            Print($"{window.Text}: open");
            return window;
        }

        /// <summary>A window has closed: the add-in hears of it, and deletes the panes it made there.</summary>
        internal void Closed(Window window)
        {
            window.RaiseClose();
            _windows.Remove(window);
            Print($"{window.Text}: closed");
        }

        private Window WindowAt(string number)
        {
            return _windows.FirstOrDefault(w => w.Text == "Outlook " + number);
        }

        /// <summary>Calls the add-in by member name, as Outlook does through IDispatch; a failure is printed.</summary>
        private object Call(string member, params object[] args)
        {
            try
            {
                var method = _addin.GetType().GetMethod(member);
                if (method == null)
                    throw new MissingMethodException(_addin.GetType().Name, member);
                var parameters = method.GetParameters();
                for (int i = 0; i < args.Length && i < parameters.Length; i++)
                {
                    // IDispatch passes an enum as its number.
                    var type = parameters[i].ParameterType;
                    if (type.IsEnum)
                        args[i] = Enum.ToObject(type, args[i]);
                }
                return method.Invoke(_addin, args);
            }
            catch (Exception e)
            {
                Print($"{member} failed: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}");
                return null;
            }
        }

        /// <summary>The add-in's public class with this ProgId, as COM would find it registered.</summary>
        private static Type ClassOf(string progId)
        {
            return Assembly.Load(AddinAssembly).GetExportedTypes()
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId)
                ?? throw new COMException("Class not registered: " + progId);
        }

        private void Print(string line)
        {
            _out.WriteLine(line);
            _out.Flush();
        }

        private sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id, object context)
            {
                Id = id;
                Context = context;
            }

            public string Id { get; }
            public object Context { get; }
        }
    }
}
