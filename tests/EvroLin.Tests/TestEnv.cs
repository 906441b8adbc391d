using System;
using System.IO;
using EvroLin.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvroLin.Tests;

/// <summary>
/// Points Paths at fresh temp folders: the user data under XDG_CONFIG_HOME, the cache under
/// XDG_DATA_HOME, and the install folder under EVROLIN_HOME (fixed for the process, since Paths
/// caches it, and emptied instead).
/// </summary>
public static class TestEnv
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "evrolin-tests-" + Environment.ProcessId, "home");

    public static string Root { get; private set; }

    public static string Fresh()
    {
        Root = Path.Combine(Path.GetTempPath(), "evrolin-tests-" + Environment.ProcessId, Guid.NewGuid().ToString("N").Substring(0, 8));
        // GetFolderPath answers "" for an XDG folder that does not exist, so both are created.
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        Directory.CreateDirectory(Path.Combine(Root, "data"));
        if (Directory.Exists(Home)) Directory.Delete(Home, true);
        Directory.CreateDirectory(Path.Combine(Home, "extensions"));
        Environment.SetEnvironmentVariable("EVROLIN_HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        CAConfig.Invalidate();
        return Root;
    }

    /// <summary>Writes a file, creating its folders; returns its path.</summary>
    public static string Write(string path, string text = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }
}
