using System;

namespace EvroLin.Core
{
    /// <summary>
    /// What the host process can do, and therefore which Python runtimes are worth offering.
    /// IronPython 2 is treated as broken on any .NET 9 or newer host, and a setting pointing
    /// at it is read as ipy3 there.
    /// </summary>
    public static class RuntimeInfo
    {
        /// <summary>Whether the host runs on .NET Framework; never in this build.</summary>
        public static bool IsFramework { get { return false; } }

        public static int Major { get { return Environment.Version.Major; } }

        public static bool Ipy2Broken
        {
            // Keyed on the runtime major version, e.g. .NET 10 gives Major 10 and ipy2 is
            // redirected.
            get { return !IsFramework && Major >= 9; }
        }

        /// <summary>ipy3 anywhere it can run, ipy2 where it is the only choice left.</summary>
        public static string DefaultEngine
        {
            get { return IsFramework ? "ipy2" : "ipy3"; }
        }

        /// <summary>
        /// The engine actually used: the normalized request or the default, with ipy2 turned into
        /// ipy3 where ipy2 is broken.
        /// </summary>
        public static string Effective(string requestedId)
        {
            // An id NormalizeEngine cannot map falls back to the default engine rather than
            // failing.
            string id = CAConfig.NormalizeEngine(requestedId) ?? DefaultEngine;
            return Ipy2Broken && id == "ipy2" ? "ipy3" : id;
        }
    }
}
