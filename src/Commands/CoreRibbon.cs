/*
 * Builds the fixed core panel of the add-in's ribbon tab and defines the four commands its buttons
 * launch. Create gets the panel from RibbonBuilder and describes each button with a PushButtonData
 * that points Revit at this assembly's file and a command class name, then adds the buttons in
 * display order. Two of the commands open the same modal manager window on different pages through
 * ManagerLauncher. After that window closes, ManagerLauncher reloads extensions if the window
 * asked for it and shows a short summary toast. The other two commands open their own dialogs.
 */
using System;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Ribbon;
using EvroLin.UI;

namespace EvroLin.Commands;

/// <summary>
/// The core buttons that always exist on the CA Tools tab, independent of extensions:
/// Extensions manager, Settings, Update and the About window.
/// </summary>
public static class CoreRibbon
{
    /// <summary>
    /// Button names such as CAT_Core_Settings are Revit's internal identifiers for the buttons, so
    /// they must not collide with other items added to the same panel.
    /// </summary>
    public static void Create(IRibbonHost host)
    {
        var panel = RibbonBuilder.EnsureCorePanel(host, "CA Tools", "CA Tools");
        // Revit finds each button's command from an assembly path plus a full class name. All four
        // buttons point at the file this code runs from, so the command classes below must stay in
        // this assembly.
        string asm = Assembly.GetExecutingAssembly().Location;
        // Revit creates the class named here to decide whether a button is enabled, and all four
        // core buttons share the same one.
        string availability = typeof(AvailableAlways).FullName!;

        // The newline in the label splits the text over two lines on the large button.
        var manager = new PushButtonData(
            "CAT_Core_Extensions",
            "Tools\nManager",
            asm,
            typeof(CmdExtensionManager).FullName!)
        {
            ToolTip = "Open the CA Tools Tools Manager: install, update, enable, disable, remove and reload extensions.",
            LongDescription = "Install extensions from a local folder, a ZIP file, a Git/GitHub repository or an online catalog. "
                              + "Use \"Reload Revit ribbon\" in the Tools Manager to apply changes without restarting Revit.",
            LargeImage = Icon("extensions", 32, "Ext"),
            Image = Icon("extensions", 16, "Ext"),
            AvailabilityClassName = availability
        };

        var settings = new PushButtonData(
            "CAT_Core_Settings",
            "Settings",
            asm,
            typeof(CmdSettings).FullName!)
        {
            ToolTip = "CA Tools settings (default Python engine, extension folders, catalogs).",
            LargeImage = Icon("settings", 32, "Se"),
            Image = Icon("settings", 16, "Se"),
            AvailabilityClassName = availability
        };

        var update = new PushButtonData(
            "CAT_Core_Update",
            "Update",
            asm,
            typeof(CmdUpdate).FullName!)
        {
            ToolTip = "Check for a newer version of CA Tools.",
            LongDescription = "Shows the installed version, the latest version published at toolsite.example, what's new, and a link to download the update.",
            LargeImage = Icon("update", 32, "Up"),
            Image = Icon("update", 16, "Up"),
            AvailabilityClassName = availability
        };

        var about = new PushButtonData(
            "CAT_Core_About",
            "CA Tools",
            asm,
            typeof(CmdAbout).FullName!)
        {
            ToolTip = "CA Tools - version, website, GitHub, LinkedIn and YouTube",
            LongDescription = "Opens About CA Tools.",
            LargeImage = LogoIcon(32),
            Image = LogoIcon(16),
            AvailabilityClassName = availability
        };

        // Items appear in the order they are added, so the About button comes first even though it
        // was built last.
        panel.AddItem(about);
        panel.AddItem(manager);
        panel.AddItem(settings);
        panel.AddItem(update);
    }

    /// <summary>
    /// Prefers the bundled logo.png. Only when that resource yields null does it fall back to the
    /// themed "about" icon and, after that, a placeholder labelled "CA".
    /// </summary>
    static System.Windows.Media.ImageSource? LogoIcon(int size)
        => IconLoader.FromResource("logo.png", size) ?? Icon("about", size, "CA");

    /// <summary>
    /// Fallback chain: the dark variant (dark theme only), then the plain name.png, then a
    /// placeholder drawn from the short fallback text. For example, Icon("update", 16, "Up") in the
    /// light theme skips the dark lookup, tries update.png, and ends at the "Up" placeholder.
    /// </summary>
    static System.Windows.Media.ImageSource? Icon(string name, int size, string fallback)
    {
        // Pick the ".dark" icon when Revit's UI is in dark mode, otherwise the normal one.
        System.Windows.Media.ImageSource? dark = null;
        if (IconLoader.IsDarkTheme)
        {
            dark = IconLoader.FromResource($"{name}.dark.png", size);
        }

        return dark ?? IconLoader.FromResource($"{name}.png", size)
               ?? IconLoader.Placeholder(fallback, size);
    }
}

[Transaction(TransactionMode.Manual)]
public class CmdExtensionManager : IExternalCommand
{
    /// <summary>
    /// Opens the manager window at page index 0; CmdSettings opens page 2 of the same window.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        => ManagerLauncher.Show(commandData.Application, 0);
}

[Transaction(TransactionMode.Manual)]
public class CmdSettings : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        => ManagerLauncher.Show(commandData.Application, 2);
}

[Transaction(TransactionMode.Manual)]
public class CmdAbout : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Unlike CmdUpdate, this command catches nothing, so an exception from the About window
        // propagates to Revit.
        AboutWindow.ShowDialog(commandData.Application);
        return Result.Succeeded;
    }
}

[Transaction(TransactionMode.Manual)]
public class CmdUpdate : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Errors from the update window are logged and shown to the user, but the command still
        // reports Succeeded, so Revit adds no failure dialog of its own.
        try
        {
            UpdateWindow.ShowDialog(commandData.Application);
        }
        catch (Exception ex)
        {
            Core.Logger.Error("Update window failed", ex);
            TaskDialog.Show("CA Tools", $"Could not open the update window:\n{ex.Message}");
        }

        return Result.Succeeded;
    }
}

/// <summary>Opens the Extensions manager window modally and applies a reload if one was requested.</summary>
public static class ManagerLauncher
{
    /// <summary>
    /// The page index is passed straight to the window constructor.
    /// </summary>
    public static Result Show(UIApplication uiapp, int page)
    {
        try
        {
            var window = new ExtensionManagerWindow(page);
            WindowHelper.SetOwner(window, uiapp.MainWindowHandle);
            // ShowDialog blocks until the window closes, so ReloadRequested is read only after the
            // user is done. The owner set just before keeps the window in front of Revit's main
            // window.
            window.ShowDialog();

            if (window.ReloadRequested)
            {
                // The reload runs only after the modal window has closed, and it uses the same
                // UIApplication.
                ShowReloadResult(LoaderRuntime.Reload(uiapp));
            }

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            Core.Logger.Error("Tools Manager failed", ex);
            TaskDialog.Show("CA Tools", $"Tools Manager error:\n{ex.Message}");
            // Failed covers exceptions from the window and from the reload alike, since both run
            // inside the same try.
            return Result.Failed;
        }
    }

    public static void ShowReloadResult(ReloadSummary summary)
    {
        // Example: 3 enabled extensions with 12 tools, one added extension "A" and two warnings
        // give "Reloaded 3 extension(s), 12 tool(s)", then "Added: A", then "2 warning(s) - see
        // Extensions > Logs", each on its own line.
        string msg = $"Reloaded {summary.Enabled} extension(s), {summary.Tools} tool(s)";
        if (summary.Added.Count > 0)
        {
            msg += $"\nAdded: {string.Join(", ", summary.Added)}";
        }

        if (summary.Removed.Count > 0)
        {
            msg += $"\nRemoved: {string.Join(", ", summary.Removed)}";
        }

        if (summary.Warnings.Count > 0)
        {
            msg += $"\n{summary.Warnings.Count} warning(s) - see Extensions > Logs";
        }

        // Empty Added, Removed or Warnings lists add no line, so a reload with none of them shows
        // only the first line.
        Toast.Show(msg, 3500);
    }
}
