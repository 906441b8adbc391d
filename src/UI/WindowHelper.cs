using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using EvroLin.Core;

namespace EvroLin.UI;

/// <summary>Parents CA Tools windows to the Revit main window.</summary>
public static class WindowHelper
{
    /// <summary>
    /// Revit's main window once the loader has the UIApplication, before that the main window of
    /// this process (which is Revit too).
    /// </summary>
    public static IntPtr RevitHandle
    {
        get
        {
            var handle = LoaderRuntime.UiApp?.MainWindowHandle ?? IntPtr.Zero;
            if (handle != IntPtr.Zero) return handle;
            using var process = Process.GetCurrentProcess();
            return process.MainWindowHandle;
        }
    }

    /// <summary>A zero handle leaves the window unowned; a failure is only logged.</summary>
    public static void SetOwner(Window window, IntPtr owner)
    {
        if (window == null || owner == IntPtr.Zero) return;
        try { new WindowInteropHelper(window).Owner = owner; }
        catch (Exception ex) { Logger.Debug("Window owner not set: " + ex.Message); }
    }
}
