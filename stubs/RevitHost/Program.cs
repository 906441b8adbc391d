// Stand-in for Revit: reads a .addin manifest, starts the add-in it names, prints the ribbon the
// add-in built and, given a button name, runs that button's command as a click in Revit would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

if (args.Length == 0)
{
    Console.WriteLine("Usage: RevitHost <path to CATools.addin> [button name]");
    return 2;
}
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
return 0;
