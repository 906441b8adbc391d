using System.Collections.Generic;
using System.Linq;
using EvroLin.Core;

namespace EvroLin.Extensions;

/// <summary>
/// One extension folder as parsed from disk: its metadata, its enabled state from CAConfig and its
/// tabs. A library extension (*.lib) has no tabs and only adds its lib folder to scripts.
/// </summary>
public sealed class ExtensionInfo
{
    /// <summary>The folder name without its .extension or .lib suffix.</summary>
    public string Name;
    public string Title;
    public string Directory;
    public ExtensionOrigin Origin;
    public bool IsLibrary;
    public bool Enabled = true;
    public ExtensionState State;
    public string Version;
    public string Author;
    public string Category;
    public string DefaultEngine;
    /// <summary>The lib folder when the extension has one, else null.</summary>
    public string LibDir;
    /// <summary>startup.py when the extension has one, else null.</summary>
    public string StartupScript;
    public List<UiNode> Tabs = new List<UiNode>();
    public List<string> Warnings = new List<string>();

    public string DisplayName => string.IsNullOrWhiteSpace(Title) ? Name : Title;

    /// <summary>Every push, url and invoke button in the extension's tabs.</summary>
    public int ButtonCount => Tabs.Sum(CountCommands);

    private static int CountCommands(UiNode node)
        => (node.IsCommand ? 1 : 0) + node.Children.Sum(CountCommands);
}
