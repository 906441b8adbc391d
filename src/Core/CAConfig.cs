/*
 * Keeps the user's settings in one JSON file: Load reads and repairs a copy, Save writes one back,
 * and Current shares a single cached copy behind a lock until Invalidate drops it so the next read
 * goes to disk. A missing or unreadable file yields defaults rather than an error. Each
 * extension's recorded install and enabled state sits in a map keyed by extension name without
 * regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvroLin.Core
{
    /// <summary>What config.json records about one extension.</summary>
    public sealed class ExtensionState
    {
        /// <summary>
        /// An entry whose JSON omits Enabled stays enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public InstallSource Source { get; set; }
        public string Url { get; set; }
        public string Branch { get; set; }
        public string InstalledPath { get; set; }
        public string Version { get; set; }
        public string CatalogId { get; set; }
        public DateTime? InstalledAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }

    /// <summary>
    /// The user's settings in Paths.ConfigFile. Current is read once and cached until Invalidate;
    /// Load always reads the file again, so a caller can change and Save its own copy.
    /// </summary>
    public sealed class CAConfig
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Shared by every Current read; null means the next read loads from disk.
        /// </summary>
        private static CAConfig _current;

        /// <summary>
        /// Enums such as InstallSource are read and written by name. Comments, trailing commas and
        /// property names in any case are accepted when reading.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public string DefaultEngine { get; set; } = RuntimeInfo.DefaultEngine;
        public List<string> CustomExtensionPaths { get; set; } = new List<string>();
        public List<string> CatalogUrls { get; set; } = new List<string>();
        public string GitExecutable { get; set; } = "git";
        public bool CleanEngineEachRun { get; set; }
        public bool ShowOutputOnError { get; set; }
        public Dictionary<string, ExtensionState> Extensions { get; set; } =
            new Dictionary<string, ExtensionState>(StringComparer.OrdinalIgnoreCase);

        public static CAConfig Current
        {
            get
            {
                lock (Sync)
                {
                    // The first read after start or after Invalidate pays for the file load. Later
                    // reads return the same instance, so a change made to it is seen by every
                    // caller.
                    return _current ?? (_current = Load());
                }
            }
        }

        public static void Invalidate()
        {
            lock (Sync)
            {
                // Only drops the cache; nothing is read again until Current is next used.
                _current = null;
            }
        }

        /// <summary>A fresh copy from disk; a missing or unreadable file gives the defaults.</summary>
        public static CAConfig Load()
        {
            CAConfig cfg = null;
            string path = Paths.ConfigFile;
            try
            {
                if (File.Exists(path))
                {
                    cfg = JsonSerializer.Deserialize<CAConfig>(File.ReadAllText(path, Encoding.UTF8), JsonOptions);
                }
            }
            catch (Exception ex)
            {
                // Bad JSON or an unreadable file is logged and falls through to the defaults
                // below, so Load does not throw for either.
                Logger.Warn("Cannot read " + path + ", using defaults: " + ex.Message);
            }
            cfg = cfg ?? new CAConfig();
            // JSON may hold nulls, and the loaded dictionary compares names with case.
            cfg.CustomExtensionPaths = cfg.CustomExtensionPaths ?? new List<string>();
            cfg.CatalogUrls = cfg.CatalogUrls ?? new List<string>();
            // An empty or blank git path falls back to "git".
            cfg.GitExecutable = string.IsNullOrWhiteSpace(cfg.GitExecutable) ? "git" : cfg.GitExecutable;
            cfg.Extensions = new Dictionary<string, ExtensionState>(
                cfg.Extensions ?? new Dictionary<string, ExtensionState>(), StringComparer.OrdinalIgnoreCase);
            return cfg;
        }

        /// <summary>
        /// Writes this instance only; a copy from Load that is saved does not reach Current until
        /// Invalidate.
        /// </summary>
        public void Save()
        {
            Paths.EnsureDir(Path.GetDirectoryName(Paths.ConfigFile));
            File.WriteAllText(Paths.ConfigFile, JsonSerializer.Serialize(this, JsonOptions), Encoding.UTF8);
        }

        /// <summary>The extension's recorded state; with create, a new enabled one is added when missing.</summary>
        public ExtensionState GetState(string name, bool create)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // For a missing name without create, TryGetValue leaves state null, so the caller gets
            // null.
            if (!Extensions.TryGetValue(name, out ExtensionState state) && create)
            {
                state = new ExtensionState();
                Extensions[name] = state;
            }
            return state;
        }

        /// <summary>
        /// Maps the spellings of an engine id to "ipy2" or "ipy3" ("IronPython 2.7", "ipy27",
        /// "ironpython3"...); anything else gives null.
        /// </summary>
        public static string NormalizeEngine(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            // Example: "IronPython 2.7" is lowercased and loses its space and dot to give
            // "ironpython27", becomes "ipy27", and matches the ipy2 prefix.
            StringBuilder sb = new StringBuilder();
            foreach (char c in id.Trim().ToLowerInvariant())
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            string s = sb.ToString();
            if (s.StartsWith("ironpython", StringComparison.Ordinal))
            {
                s = "ipy" + s.Substring("ironpython".Length);
            }
            // Only the prefix is tested, so "ipy3.4" and "ipy30" both give "ipy3", while plain
            // "ipy" or "python3" gives null.
            if (s.StartsWith("ipy2", StringComparison.Ordinal))
            {
                return "ipy2";
            }
            if (s.StartsWith("ipy3", StringComparison.Ordinal))
            {
                return "ipy3";
            }
            return null;
        }
    }
}
