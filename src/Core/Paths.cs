using System;
using System.IO;
using System.Reflection;

namespace EvroLin.Core
{
    /// <summary>
    /// Where everything lives: engines/, pylib/ and extensions/ under the install folder, and
    /// product-owned data folders for machine-wide and per-user settings.
    /// </summary>
    public static class Paths
    {
        public const string ProductName = "CA Tools";

        private static string _installDir;

        /// <summary>Directory holding the loader assembly.</summary>
        public static string LoaderDir
        {
            get { return Path.GetDirectoryName(typeof(Paths).Assembly.Location); }
        }

        /// <summary>
        /// EVROLIN_HOME when it names an existing folder; otherwise the nearest folder, up to four
        /// levels above the loader, that holds engines or pylib; otherwise the default bundle location.
        /// </summary>
        public static string InstallDir
        {
            get
            {
                // The result is cached for the process, so changing EVROLIN_HOME or moving
                // folders later has no effect.
                if (_installDir != null)
                {
                    return _installDir;
                }
                string home = Environment.GetEnvironmentVariable("EVROLIN_HOME");
                // The variable is used only if it names an existing folder; a stale value falls
                // through to the search.
                if (!string.IsNullOrWhiteSpace(home) && Directory.Exists(home))
                {
                    return _installDir = Path.GetFullPath(home);
                }
                DirectoryInfo dir = new DirectoryInfo(LoaderDir);
                // Depth 0 is the loader folder itself, so at most the loader folder and three
                // parents are tried.
                for (int depth = 0; depth < 4 && dir != null; dir = dir.Parent, depth++)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "engines")) || Directory.Exists(Path.Combine(dir.FullName, "pylib")))
                    {
                        return _installDir = dir.FullName;
                    }
                }
                // This fallback is cached too even when the folder does not exist; callers must
                // not assume it is present.
                return _installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "ApplicationPlugins", "CA Tools.bundle", "Contents");
            }
        }

        public static string EnginesDir
        {
            get { return Path.Combine(InstallDir, "engines"); }
        }

        public static string PyLibDir
        {
            get { return Path.Combine(InstallDir, "pylib"); }
        }

        public static string BundledExtensionsDir
        {
            get { return Path.Combine(InstallDir, "extensions"); }
        }

        /// <summary>Machine-wide extensions, for a studio shipping one toolset to many seats.</summary>
        public static string MachineDataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EvroLin"); }
        }

        public static string MachineExtensionsDir
        {
            get { return Path.Combine(MachineDataDir, "Extensions"); }
        }

        public static string UserDataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvroLin"); }
        }

        public static string UserExtensionsDir
        {
            get { return Path.Combine(UserDataDir, "Extensions"); }
        }

        public static string ConfigFile
        {
            get { return Path.Combine(UserDataDir, "config.json"); }
        }

        public static string LogsDir
        {
            get { return Path.Combine(UserDataDir, "Logs"); }
        }

        /// <summary>
        /// Per-script persisted config: every script can keep its own settings here.
        /// </summary>
        public static string ScriptConfigDir
        {
            get { return Path.Combine(UserDataDir, "ScriptConfigs"); }
        }

        /// <summary>Per-user local cache folder.</summary>
        public static string CacheDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvroLin", "Cache"); }
        }

        /// <summary>Version of the loaded loader assembly, without any build metadata after '+'.</summary>
        public static string Version
        {
            get
            {
                AssemblyInformationalVersionAttribute info = typeof(Paths).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (info != null && !string.IsNullOrEmpty(info.InformationalVersion))
                {
                    string raw = info.InformationalVersion;
                    int plus = raw.IndexOf('+');
                    // A '+' at position 0 is not treated as metadata, so the raw string is
                    // returned whole.
                    return plus > 0 ? raw.Substring(0, plus) : raw;
                }
                return typeof(Paths).Assembly.GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Returns the path unchanged so it can be chained; null or empty is passed through without
        /// creating anything.
        /// </summary>
        public static string EnsureDir(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Expands environment variables after trimming whitespace and surrounding quotes.
        /// </summary>
        public static string ExpandPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }
            // Quotes are trimmed after whitespace, so " \"%APPDATA%\\x\" " expands cleanly; inner
            // quotes are left.
            return Environment.ExpandEnvironmentVariables(path.Trim().Trim('"'));
        }
    }
}
