/*
 * Holds what Loader sets during this Revit session and lets Reload refresh it. Reload drops the
 * config cache, parses the extensions again, clears the icon cache and rebuilds the ribbon through
 * a UIAppHost. It then builds a summary by comparing extension names before and after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using EvroLin.Core;
using EvroLin.Extensions;
using EvroLin.Ribbon;

namespace EvroLin;

/// <summary>The loader's state for this Revit session.</summary>
public static class LoaderRuntime
{
    public static int RevitYear { get; set; }

    /// <summary>
    /// Null until Revit raises ApplicationInitialized.
    /// </summary>
    public static UIApplication UiApp { get; set; }

    public static List<ExtensionInfo> Extensions { get; set; } = new List<ExtensionInfo>();

    /// <summary>Reads config and extensions again and rebuilds the ribbon in place.</summary>
    public static ReloadSummary Reload(UIApplication app)
    {
        // Must come first so LoadAll's CAConfig.Current reads the file again, picking up changed
        // enabled flags and custom paths.
        CAConfig.Invalidate();
        List<string> before = Extensions.Select(e => e.Name).ToList();
        Extensions = ExtensionParser.LoadAll();
        IconLoader.ClearCache();
        RibbonBuilder.Build(new UIAppHost(app), Extensions);
        List<string> now = Extensions.Select(e => e.Name).ToList();
        // Names compare without case: before [A, B] and now [b, C] give Added [C] and Removed [A].
        // Warnings include those of disabled extensions.
        return new ReloadSummary
        {
            Enabled = Extensions.Count(e => e.Enabled),
            Tools = RibbonBuilder.VisibleCommandCount,
            Added = now.Except(before, StringComparer.OrdinalIgnoreCase).ToList(),
            Removed = before.Except(now, StringComparer.OrdinalIgnoreCase).ToList(),
            Warnings = Extensions.SelectMany(e => e.Warnings).ToList(),
        };
    }
}

/// <summary>What a reload loaded, compared with the load before it.</summary>
public sealed class ReloadSummary
{
    public int Enabled;
    public int Tools;
    public List<string> Added = new List<string>();
    public List<string> Removed = new List<string>();
    public List<string> Warnings = new List<string>();
}
