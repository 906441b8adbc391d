using System.Collections.Generic;

namespace EvroLin.Extensions;

/// <summary>
/// One folder of an extension's ribbon tree (tab, panel, button, pulldown, stack...) or a layout
/// separator or slide-out, with what its files and type.yaml say about it.
/// </summary>
public sealed class UiNode
{
    public NodeKind Kind;
    /// <summary>The bundle folder name without its suffix, e.g. "Export" for Export.pushbutton.</summary>
    public string Name;
    public string Title;
    /// <summary>Stable across reloads and unique: the extension name and the bundle path under it.</summary>
    public string UniqueId;
    public string Directory;
    public List<UiNode> Children = new List<UiNode>();
    public ExtensionInfo Extension;
    public string ScriptPath;
    public string ConfigScriptPath;
    public string IconPath;
    public string IconDarkPath;
    public string Tooltip;
    public string Author;
    public string Context;
    public string HelpUrl;
    public string Hyperlink;
    public string Engine;
    public bool CleanEngine;
    /// <summary>The invoke button's command class and the assembly it is in (relative to Directory or absolute).</summary>
    public string CommandClass;
    public string AssemblyPath;
    public bool DropdownTextOnly;

    public bool IsCommand => Kind == NodeKind.PushButton || Kind == NodeKind.UrlButton || Kind == NodeKind.InvokeButton;
}
