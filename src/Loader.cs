/*
 * Starts the add-in when Revit loads it. OnStartup records the Revit version, creates the CA Tools
 * panel, parses the extensions and builds their ribbon, in that order. Startup scripts wait until
 * Revit raises ApplicationInitialized, when its sender can be wrapped in a UIApplication. Every
 * action goes through Step, which catches and logs.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using EvroLin.Commands;
using EvroLin.Core;
using EvroLin.Extensions;
using EvroLin.Ribbon;
using EvroLin.Scripting;

namespace EvroLin;

/// <summary>
/// The application Revit starts (CATools.addin): the CA Tools tab, the extensions' ribbon, and once
/// Revit is up, the extensions' startup scripts. A failing step is logged and the rest still run.
/// </summary>
public class Loader : IExternalApplication
{
    public Result OnStartup(UIControlledApplication application)
    {
        var host = new ControlledAppHost(application);
        // A version string that does not parse leaves RevitYear at 0.
        Step("read the Revit version", () => LoaderRuntime.RevitYear = int.Parse(application.ControlledApplication.VersionNumber, CultureInfo.InvariantCulture));
        Step("create the CA Tools panel", () => CoreRibbon.Create(host));
        // If parsing throws, LoaderRuntime.Extensions keeps its empty list, so the ribbon build
        // and the startup scripts see no extensions.
        Step("load the extensions", () => LoaderRuntime.Extensions = ExtensionParser.LoadAll());
        Step("build the ribbon", () => RibbonBuilder.Build(host, LoaderRuntime.Extensions));
        application.ControlledApplication.ApplicationInitialized += OnInitialized;
        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;

    private static void OnInitialized(object sender, ApplicationInitializedEventArgs e)
    {
        LoaderRuntime.UiApp = new UIApplication((Application)sender);
        // Each extension gets its own Step, so one throwing startup script leaves the others to
        // run.
        foreach (ExtensionInfo ext in LoaderRuntime.Extensions.Where(x => x.Enabled))
        {
            Step("run the startup script of " + ext.Name, () => ScriptExecutor.RunStartup(ext, LoaderRuntime.UiApp));
        }
    }

    private static void Step(string what, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Logger.Error("CA Tools could not " + what, ex);
        }
    }
}
