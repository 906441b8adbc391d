using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using EvroLin.Extensions;

namespace EvroLin;

/// <summary>The loader's state for this Revit session.</summary>
public static class LoaderRuntime
{
    public static int RevitYear { get; set; }

    public static UIApplication UiApp { get; set; }

    public static List<ExtensionInfo> Extensions { get; set; } = new List<ExtensionInfo>();

    public static ReloadSummary Reload(UIApplication app)
    {
        throw new NotImplementedException("issue 3");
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
