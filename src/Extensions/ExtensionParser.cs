using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    /// <summary>Every extension in the search roots: bundled, machine, user, then the custom paths.</summary>
    public static List<ExtensionInfo> LoadAll()
    {
        throw new NotImplementedException("issue 3");
    }

    /// <summary>Parses one extension folder; what cannot be read becomes a warning on the extension.</summary>
    public static ExtensionInfo Parse(string dir, ExtensionOrigin origin, CAConfig config)
    {
        throw new NotImplementedException("issue 3");
    }
}
