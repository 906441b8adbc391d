using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvroLin.Core;

namespace EvroLin.Extensions;

/// <summary>
/// Finds extension folders in the search roots and parses each into an ExtensionInfo.
/// </summary>
public static class ExtensionParser
{
    /// <summary>The running Revit's year, as LoaderRuntime holds it.</summary>
    public static int RevitYear => LoaderRuntime.RevitYear;

    /// <summary>An existing folder named *.extension or *.lib.</summary>
    public static bool IsExtensionDir(string dir)
    {
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
        {
            return false;
        }
        string name = Path.GetFileName(dir.TrimEnd('\\', '/'));
        return name.EndsWith(".extension", StringComparison.OrdinalIgnoreCase)
               || name.EndsWith(".lib", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The root itself when it is an extension folder, else its extension subfolders in name order.</summary>
    public static IEnumerable<string> EnumerateExtensionDirs(string root)
    {
        if (IsExtensionDir(root))
        {
            return new[] { root };
        }
        if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
        {
            return Enumerable.Empty<string>();
        }
        return Directory.GetDirectories(root).Where(IsExtensionDir).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>The folder suffixes and the node kinds they give.</summary>
    private static readonly Dictionary<string, NodeKind> Kinds = new Dictionary<string, NodeKind>(StringComparer.OrdinalIgnoreCase)
    {
        { ".tab", NodeKind.Tab }, { ".panel", NodeKind.Panel }, { ".pushbutton", NodeKind.PushButton },
        { ".pulldown", NodeKind.Pulldown }, { ".splitbutton", NodeKind.SplitButton },
        { ".splitpushbutton", NodeKind.SplitPushButton }, { ".stack", NodeKind.Stack },
        { ".urlbutton", NodeKind.UrlButton }, { ".invokebutton", NodeKind.InvokeButton },
    };

    /// <summary>Every extension in the search roots: bundled, machine, user, then the custom paths.</summary>
    public static List<ExtensionInfo> LoadAll()
    {
        CAConfig config = CAConfig.Current;
        var roots = new List<(string Dir, ExtensionOrigin Origin)>
        {
            (Paths.BundledExtensionsDir, ExtensionOrigin.Bundled),
            (Paths.MachineExtensionsDir, ExtensionOrigin.Machine),
            (Paths.UserExtensionsDir, ExtensionOrigin.User),
        };
        roots.AddRange(config.CustomExtensionPaths.Select(p => (Paths.ExpandPath(p), ExtensionOrigin.Custom)));

        var result = new List<ExtensionInfo>();
        foreach (var root in roots)
        {
            foreach (string dir in EnumerateExtensionDirs(root.Dir))
            {
                // The first root that holds a name wins, so a user copy cannot shadow a bundled one.
                ExtensionInfo first = result.FirstOrDefault(e => string.Equals(e.Name, NameOf(dir), StringComparison.OrdinalIgnoreCase));
                if (first != null)
                {
                    Logger.Warn("Extension " + dir + " skipped: '" + first.Name + "' is already loaded from " + first.Directory);
                    continue;
                }
                result.Add(Parse(dir, root.Origin, config));
            }
        }
        return result;
    }

    /// <summary>Parses one extension folder; what cannot be read becomes a warning on the extension.</summary>
    public static ExtensionInfo Parse(string dir, ExtensionOrigin origin, CAConfig config)
    {
        var ext = new ExtensionInfo
        {
            Name = NameOf(dir),
            Directory = dir,
            Origin = origin,
            IsLibrary = Path.GetExtension(dir.TrimEnd('\\', '/')).Equals(".lib", StringComparison.OrdinalIgnoreCase),
            LibDir = Directory.Exists(Path.Combine(dir, "lib")) ? Path.Combine(dir, "lib") : null,
            StartupScript = FileIn(dir, "startup.py"),
        };
        ext.State = config.GetState(ext.Name, false);
        ext.Enabled = ext.State == null || ext.State.Enabled;

        Dictionary<string, object> meta = ReadMap(ext, Path.Combine(dir, "extension.json"), MiniJson.Parse);
        ext.Version = MiniJson.GetString(meta, "version", null);
        ext.Title = MiniJson.GetString(meta, "title", null);
        ext.Author = MiniJson.GetString(meta, "author", null);
        ext.Category = MiniJson.GetString(meta, "category", null);
        ext.DefaultEngine = Engine(meta);

        if (!ext.IsLibrary)
        {
            ext.Tabs = SubDirs(dir).Where(d => KindOf(d) == NodeKind.Tab).Select(d => ParseNode(ext, d, ext.Name)).ToList();
        }
        return ext;
    }

    private static UiNode ParseNode(ExtensionInfo ext, string dir, string parentId)
    {
        NodeKind kind = KindOf(dir).Value;
        Dictionary<string, object> yaml = ReadMap(ext, Path.Combine(dir, "type.yaml"), MiniYaml.Parse);
        var node = new UiNode
        {
            Kind = kind,
            Name = NameOf(dir),
            Title = MiniJson.GetString(yaml, "title", NameOf(dir)),
            UniqueId = parentId + "/" + Path.GetFileName(dir),
            Directory = dir,
            Extension = ext,
            ScriptPath = FileIn(dir, "script.py"),
            ConfigScriptPath = FileIn(dir, "config.py"),
            IconPath = FileIn(dir, "icon.png"),
            IconDarkPath = FileIn(dir, "icon.dark.png"),
            Tooltip = MiniJson.GetString(yaml, "tooltip", null),
            Author = MiniJson.GetString(yaml, "author", null),
            Context = MiniJson.GetString(yaml, "context", null),
            HelpUrl = MiniJson.GetString(yaml, "help_url", null),
            Hyperlink = MiniJson.GetString(yaml, "hyperlink", null),
            Engine = Engine(yaml),
            CleanEngine = MiniJson.GetBool(yaml, "clean_engine", false),
            CommandClass = MiniJson.GetString(yaml, "command_class", null),
            AssemblyPath = MiniJson.GetString(yaml, "assembly", null),
            DropdownTextOnly = MiniJson.GetBool(yaml, "text_only", false),
        };

        // A tab holds panels; a panel, pulldown, split button or stack holds bundles; a button holds nothing.
        bool container = kind == NodeKind.Panel || kind == NodeKind.Pulldown || kind == NodeKind.SplitButton
                         || kind == NodeKind.SplitPushButton || kind == NodeKind.Stack;
        List<UiNode> children = SubDirs(dir)
            .Where(d => kind == NodeKind.Tab ? KindOf(d) == NodeKind.Panel : container && KindOf(d) > NodeKind.Panel)
            .Select(d => ParseNode(ext, d, node.UniqueId)).ToList();

        // The layout names children in order, "---" and ">>>" add a separator and a slide-out;
        // children it leaves out follow in name order.
        foreach (string entry in MiniJson.GetStringList(yaml, "layout"))
        {
            if (entry == "---" || entry == ">>>")
            {
                NodeKind mark = entry == "---" ? NodeKind.Separator : NodeKind.SlideOut;
                node.Children.Add(new UiNode { Kind = mark, Name = entry, Title = entry, Directory = dir, Extension = ext });
                continue;
            }
            UiNode child = children.FirstOrDefault(c => string.Equals(c.Name, entry, StringComparison.OrdinalIgnoreCase)
                                                        || string.Equals(Path.GetFileName(c.Directory), entry, StringComparison.OrdinalIgnoreCase));
            if (child != null)
            {
                node.Children.Add(child);
                children.Remove(child);
            }
        }
        node.Children.AddRange(children);
        return node;
    }

    /// <summary>
    /// The file's map (empty when the file is missing or empty); a file that cannot be read or
    /// is not a map gives a warning and an empty map.
    /// </summary>
    private static Dictionary<string, object> ReadMap(ExtensionInfo ext, string path, Func<string, object> parse)
    {
        if (!File.Exists(path))
        {
            return MiniJson.NewObject();
        }
        try
        {
            object value = parse(File.ReadAllText(path, Encoding.UTF8)) ?? MiniJson.NewObject();
            return value as Dictionary<string, object> ?? throw new FormatException("not a map of keys and values");
        }
        catch (Exception ex)
        {
            string message = "Cannot read " + path + ": " + ex.Message;
            ext.Warnings.Add(message);
            Logger.Warn(message);
            return MiniJson.NewObject();
        }
    }

    /// <summary>A known engine spelling as "ipy2"/"ipy3"; an unknown one is kept so running it reports the bad id.</summary>
    private static string Engine(Dictionary<string, object> map)
    {
        string engine = MiniJson.GetString(map, "engine", null);
        return CAConfig.NormalizeEngine(engine) ?? engine;
    }

    private static NodeKind? KindOf(string dir)
        => Kinds.TryGetValue(Path.GetExtension(dir), out NodeKind kind) ? kind : null;

    private static string NameOf(string dir) => Path.GetFileNameWithoutExtension(dir.TrimEnd('\\', '/'));

    private static string FileIn(string dir, string file)
        => File.Exists(Path.Combine(dir, file)) ? Path.Combine(dir, file) : null;

    private static IEnumerable<string> SubDirs(string dir)
        => Directory.GetDirectories(dir).OrderBy(d => Path.GetFileName(d), StringComparer.OrdinalIgnoreCase);
}
