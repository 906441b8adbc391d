/*
 * Reads extension catalogs from HTTP sources or local files into one flat list of entries, and
 * compares version strings. LoadAll expands each configured source and hands it to Load, recording
 * each failing source in the caller's error list so the other sources still load. Load gets the
 * JSON text, falling back to a per-URL cache file when an HTTP fetch fails. It accepts either an
 * object holding an "extensions" array or a bare array, and turns each usable item into a
 * CatalogEntry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EvroLin.Core;
using EvroLin.Ribbon;

namespace EvroLin.Extensions
{
    /// <summary>
    /// Fields the JSON lacks stay null; a MinRevit or MaxRevit of 0 means that side has no limit.
    /// </summary>
    public sealed class CatalogEntry
    {
        public string Name;       // extension name
        public string Title;
        public string Description;
        public string Author;
        public string Version;
        public string Url;
        public string Branch;
        public string Homepage;
        public string Type;       // catalog type, extension/ui/lib/library normalized to git
        public string CatalogName;
        public string CatalogUrl;
        public int MinRevit;
        public int MaxRevit;
        public List<string> Tags = new List<string>();

        public bool IsZip
        {
            get
            {
                // Load leaves "zip" unchanged, so an entry counts as zip by its type or by its
                // URL. For example, type "git" with a URL ending ".ZIP" is still zip, because the
                // suffix test ignores case.
                if (string.Equals(Type, "zip", StringComparison.OrdinalIgnoreCase)) return true;
                return (Url ?? string.Empty).EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Title) ? Name : Title; }
        }

        /// <summary>
        /// A year of 0 or less passes every check. Both limits are inclusive: with MinRevit 2021
        /// and MaxRevit 0, the year 2020 fails and 2025 passes.
        /// </summary>
        public bool SupportsRevit(int year)
        {
            if (year <= 0) return true;
            if (MinRevit > 0 && year < MinRevit) return false;
            if (MaxRevit > 0 && year > MaxRevit) return false;
            return true;
        }
    }

    public static class Catalog
    {
        /// <summary>Load entries from every configured catalog URL (empty URLs skipped).</summary>
        public static List<CatalogEntry> LoadAll(IEnumerable<string> catalogUrls, List<string> errors)
        {
            var all = new List<CatalogEntry>();
            foreach (var raw in catalogUrls)
            {
                // Blank entries are skipped only after path expansion, so a value that expands to
                // whitespace is ignored as well.
                var url = Paths.ExpandPath(raw);
                if (string.IsNullOrWhiteSpace(url)) continue;
                try { all.AddRange(Load(url)); }
                catch (Exception ex)
                {
                    var msg = url + ": " + ex.Message;
                    errors.Add(msg);
                    Logger.Warn("Catalog failed " + msg);
                }
            }
            return all;
        }

        /// <summary>Load one catalog URL or local file path (with offline cache).</summary>
        public static List<CatalogEntry> Load(string url)
        {
            string json;
            // Hashing the URL gives each source its own cache file. Only the HTTP branch uses this
            // file.
            var cachePath = Path.Combine(Paths.CacheDir, "catalogs", RibbonNames.Hash(url) + ".json");

            if (ExtensionInstaller.IsHttp(url))
            {
                try
                {
                    json = ExtensionInstaller.DownloadString(url);
                    Paths.EnsureDir(Path.GetDirectoryName(cachePath));
                    // Each successful download overwrites the cached copy, so the fallback holds
                    // the last good fetch.
                    File.WriteAllText(cachePath, json, Encoding.UTF8);
                }
                catch
                {
                    // A failure in the download or in the cache write lands here. With no cache
                    // file, the original exception is rethrown and LoadAll reports it.
                    if (!File.Exists(cachePath)) throw;
                    json = File.ReadAllText(cachePath, Encoding.UTF8);
                }
            }
            else
            {
                var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                    ? new Uri(url).LocalPath : url;
                json = File.ReadAllText(path, Encoding.UTF8);
            }

            var root = MiniJson.Parse(json);
            var dict = root as Dictionary<string, object>;
            IEnumerable<object> list;
            // An object root without an "extensions" key, or with a non-array value there, leaves
            // list null and gives an empty result.
            if (dict != null) list = dict.ContainsKey("extensions") ? dict["extensions"] as List<object> : null;
            else list = root as List<object>;
            // A bare-array root has no name, so its URL doubles as the catalog name.
            var catalogName = dict != null ? MiniJson.GetString(dict, "name", url) : url;

            var result = new List<CatalogEntry>();
            if (list == null) return result;
            foreach (var it in list.OfType<Dictionary<string, object>>())
            {
                // A missing type defaults to "git". The aliases extension, ui, lib and library are
                // folded into it, and other types are kept lower-cased.
                var type = (MiniJson.GetString(it, "type", "git") ?? "git").ToLowerInvariant();
                if (type == "extension" || type == "ui" || type == "lib" || type == "library") type = "git";
                if (MiniJson.GetBool(it, "builtin", false)) continue;

                // Homepage falls back to "website". Each Revit limit tries the camel-case key,
                // then the snake-case key, then 0.
                var e = new CatalogEntry
                {
                    Name = MiniJson.GetString(it, "name", null),
                    Title = MiniJson.GetString(it, "title", null),
                    Description = MiniJson.GetString(it, "description", null),
                    Author = MiniJson.GetString(it, "author", null),
                    Version = MiniJson.GetString(it, "version", null),
                    Url = MiniJson.GetString(it, "url", null),
                    Branch = MiniJson.GetString(it, "branch", null),
                    Homepage = MiniJson.GetString(it, "homepage", null) ?? MiniJson.GetString(it, "website", null),
                    Type = type,
                    CatalogName = catalogName,
                    CatalogUrl = url,
                    MinRevit = MiniJson.GetInt(it, "minRevit", MiniJson.GetInt(it, "min_revit_version", 0)),
                    MaxRevit = MiniJson.GetInt(it, "maxRevit", MiniJson.GetInt(it, "max_revit_version", 0)),
                    Tags = MiniJson.GetStringList(it, "tags")
                };
                // Items without a name or URL are dropped after they are built.
                if (string.IsNullOrWhiteSpace(e.Name) || string.IsNullOrWhiteSpace(e.Url)) continue;
                result.Add(e);
            }
            return result;
        }

        /// <summary>Compares two version strings; 0 if either cannot be parsed.</summary>
        public static int CompareVersions(string a, string b)
        {
            Version va, vb;
            // A result of 0 also means at least one side could not be parsed, so callers cannot
            // tell that case from equal versions.
            if (!TryParse(a, out va) || !TryParse(b, out vb)) return 0;
            return va.CompareTo(vb);
        }

        private static bool TryParse(string s, out Version v)
        {
            v = null;
            if (string.IsNullOrWhiteSpace(s)) return false;
            // "v1.2.3-beta" becomes "1.2.3": whitespace and the leading v are removed, and only
            // the first run of digits and dots is kept.
            string clean = new string(s.Trim().TrimStart('v', 'V').TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            if (clean.Length == 0) return false;
            // Version.TryParse needs at least two parts, so "2" becomes "2.0".
            if (!clean.Contains(".")) clean += ".0";
            return Version.TryParse(clean, out v);
        }
    }

    /// <summary>Outcome of installing or updating one entry.</summary>
    public sealed class InstallResult
    {
        public bool Success;
        public string Message;
        public List<string> Extensions = new List<string>();

        /// <summary>
        /// Extensions stays an empty list rather than null.
        /// </summary>
        public static InstallResult Fail(string message)
        {
            return new InstallResult { Success = false, Message = message };
        }
    }
}
