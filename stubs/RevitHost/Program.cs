// Stand-in for Revit: reads a .addin manifest, starts the add-in it names, prints the ribbon the
// add-in built and, given a button name, runs that button's command as a click in Revit would.
// As in Revit, all of this runs on one STA UI thread, whose message loop keeps running while
// windows the add-in opened are shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

if (args.Length == 0)
{
    Console.WriteLine("Usage: RevitHost <path to CATools.addin> [button name]");
    return 2;
}
int exitCode = 0;
var uiThread = new Thread(() => exitCode = Host(args));
uiThread.SetApartmentState(ApartmentState.STA);
uiThread.Start();
uiThread.Join();
return exitCode;

static int Host(string[] args)
{
    // The UI thread's message loop; only the host ends it, so a modal dialog closing cannot.
    var wpf = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
    string addinFile = Path.GetFullPath(args[0]);
    XElement addin = XDocument.Load(addinFile).Descendants("AddIn").First();
    string assembly = Path.Combine(Path.GetDirectoryName(addinFile), (string)addin.Element("Assembly"));
    var app = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance((string)addin.Element("FullClassName"));

    var controlled = new ControlledApplication("2026");
    Console.WriteLine("OnStartup: " + app.OnStartup(new UIControlledApplication(controlled)));
    var application = new Application("2026");
    var uiapp = new UIApplication(application);
    controlled.RaiseApplicationInitialized(application);

    string Text(RibbonItem item) => (item.ItemText ?? string.Empty).Replace("\n", " ");
    void Print(RibbonItem item, string indent)
        => Console.WriteLine(indent + item.Name + " \"" + Text(item) + "\"" + (item is PushButton p ? " -> " + p.ClassName : string.Empty));

    var buttons = new List<PushButton>();
    foreach (string tab in RibbonStore.TabNames)
    {
        Console.WriteLine("Tab " + tab);
        foreach (RibbonPanel panel in uiapp.GetRibbonPanels(tab))
        {
            Console.WriteLine("  Panel " + panel.Name);
            foreach (RibbonItem item in panel.GetItems())
            {
                Print(item, "    ");
                if (item is PushButton push)
                {
                    buttons.Add(push);
                }
                foreach (PushButton child in (item as PulldownButton)?.GetItems() ?? new List<PushButton>())
                {
                    Print(child, "      ");
                    buttons.Add(child);
                }
            }
        }
    }

    if (args.Length > 1)
    {
        PushButton button = buttons.FirstOrDefault(b => b.Name == args[1] || Text(b) == args[1]);
        if (button == null)
        {
            Console.WriteLine("No button named " + args[1]);
            return 1;
        }
        var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
        string message = null;
        Result result = command.Execute(new ExternalCommandData { Application = uiapp }, ref message, new ElementSet());
        Console.WriteLine(button.ClassName + ": " + result + (string.IsNullOrEmpty(message) ? string.Empty : " (" + message + ")"));
    }

    // Only shown windows count: one made but never shown (output with only progress) can't be closed.
    bool AnyShown() => wpf.Windows.Cast<System.Windows.Window>().Any(w => w.IsVisible);
    if (AnyShown())
    {
        // Windows left open (script output, toasts, modeless tools) run until the last one closes.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        timer.Tick += (s, e) => { if (!AnyShown()) wpf.Shutdown(); };
        timer.Start();
        wpf.Run();
    }
    return 0;
}
