/*
 * Checks for a newer release by downloading a small JSON version file, reading its version,
 * download link and notes, and comparing the version with the installed one. Check drives the
 * flow: it fetches the file with Fetch, falls back to the extension installer's downloader if that
 * throws, parses the text with MiniJson, then calls IsNewer. Any failure is caught, recorded as a
 * short reason in UpdateInfo.Error and logged, so callers get an UpdateInfo back rather than an
 * exception. Versions are compared as dotted integer sequences that Parse builds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace EvroLin.Core
{
    /// <summary>
    /// Result of one check. Error is set when fetching or parsing failed, in which case Latest and
    /// DownloadUrl may be null.
    /// </summary>
    public class UpdateInfo
    {
        public string Installed;
        public string Latest;
        public string DownloadUrl;
        public bool UpdateAvailable;
        public string Error;
        /// <summary>
        /// Starts empty and is replaced only when the file has a non-empty notes list, so callers
        /// can iterate it without a null check.
        /// </summary>
        public List<string> Notes = new List<string>();
    }

    /// <summary>
    /// Reads a small version file from the configured update URL. The format is
    /// { "version": "...", "download_url": "...", "notes": [...] }, with a few alternate key names.
    /// </summary>
    public static class UpdateChecker
    {
        public static UpdateInfo Check()
        {
            // Installed is filled before any network work, so even a failed check reports the
            // local version.
            UpdateInfo info = new UpdateInfo { Installed = Paths.Version };
            string text = null;
            try
            {
                text = Fetch(BrandLinks.UpdateUrl);
            }
            catch (Exception primary)
            {
                // Fall back to the installer's downloader before giving up.
                try
                {
                    text = EvroLin.Extensions.ExtensionInstaller.DownloadString(BrandLinks.UpdateUrl);
                }
                catch
                {
                    // The reported reason comes from the first failure, not the fallback's, while
                    // the full primary exception goes to the log.
                    info.Error = Reason(primary);
                    Logger.Warn("Update check failed: " + primary);
                    return info;
                }
            }
            try
            {
                Dictionary<string, object> doc = MiniJson.ParseObject(text);
                if (doc == null)
                {
                    info.Error = "the update file could not be read";
                    return info;
                }
                // Alternate key names are tried in order, with the first present one winning:
                // "version" then "latest", and "download_url", "download", then "url".
                info.Latest = MiniJson.GetString(doc, "version", null) ?? MiniJson.GetString(doc, "latest", null);
                info.DownloadUrl = MiniJson.GetString(doc, "download_url", null) ?? MiniJson.GetString(doc, "download", null) ?? MiniJson.GetString(doc, "url", null);
                List<string> notes = MiniJson.GetStringList(doc, "notes");
                // Notes fall back from "notes" to "whats_new" to "changes", moving on whenever a
                // key is missing or empty.
                if (notes == null || notes.Count == 0)
                {
                    notes = MiniJson.GetStringList(doc, "whats_new");
                }
                if (notes == null || notes.Count == 0)
                {
                    notes = MiniJson.GetStringList(doc, "changes");
                }
                if (notes != null)
                {
                    info.Notes = notes;
                }
                info.UpdateAvailable = IsNewer(info.Latest, info.Installed);
            }
            catch (Exception e)
            {
                info.Error = Reason(e);
                Logger.Warn("Update parse failed: " + e);
            }
            return info;
        }

        /// <summary>
        /// GETs with the system proxy, following up to six redirects by hand.
        /// </summary>
        private static string Fetch(string url)
        {
            string next = url;
            // Makes at most six requests; if every one of them is a redirect, the loop ends and
            // the method throws.
            for (int hop = 0; hop < 6; hop++)
            {
                // A new handler and client are built for each hop because the using blocks dispose
                // both. Auto-redirect is off, so each Location is resolved here.
                HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false };
                try
                {
                    handler.Proxy = WebRequest.GetSystemWebProxy();
                    handler.UseProxy = true;
                }
                catch
                {
                    // No system proxy to ask: the handler's default is right.
                }
                using (handler)
                using (HttpClient client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64) EvroLin/" + Paths.Version);
                    client.DefaultRequestHeaders.Accept.ParseAdd("application/json, text/plain, */*");
                    // Blocks the calling thread until the response arrives, bounded by the
                    // 20-second timeout on each request.
                    using (HttpResponseMessage response = client.GetAsync(next).ConfigureAwait(false).GetAwaiter().GetResult())
                    {
                        int code = (int)response.StatusCode;
                        if (code >= 300 && code < 400)
                        {
                            Uri to = response.Headers.Location;
                            if (to == null)
                            {
                                throw new Exception("HTTP " + code + " redirect with no target");
                            }
                            next = to.IsAbsoluteUri ? to.ToString() : new Uri(new Uri(next), to).ToString();
                            continue;
                        }
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception("HTTP " + code + " " + response.ReasonPhrase);
                        }
                        return response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
            }
            throw new Exception("too many redirects");
        }

        /// <summary>The innermost exception's message, capped at 120 characters.</summary>
        private static string Reason(Exception ex)
        {
            Exception deep = ex;
            // The innermost exception usually carries the specific network or parse cause.
            while (deep.InnerException != null)
            {
                deep = deep.InnerException;
            }
            string text = deep.Message;
            return string.IsNullOrWhiteSpace(text) ? "connection failed" : (text.Length <= 120 ? text : text.Substring(0, 120));
        }

        /// <summary>
        /// Returns true only when latest is strictly greater. For example "v1.2.10" against "1.2.9"
        /// compares 10 with 9 and gives true. "1.2" against "1.2.0" pads with a zero and gives
        /// false. An unreadable latest gives false, and an unreadable installed version gives true.
        /// </summary>
        public static bool IsNewer(string latest, string installed)
        {
            int[] a = Parse(latest);
            int[] b = Parse(installed);
            if (a == null)
            {
                return false;
            }
            if (b == null)
            {
                return true;
            }
            int n = Math.Max(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                int x = i < a.Length ? a[i] : 0;
                int y = i < b.Length ? b[i] : 0;
                if (x != y)
                {
                    return x > y;
                }
            }
            return false;
        }

        private static int[] Parse(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }
            string v = version.Trim();
            if (v.Length > 0 && (v[0] == 'v' || v[0] == 'V'))
            {
                v = v.Substring(1);
            }
            // Splits on dots, dashes and plus signs, and stops at the first part that is not an
            // integer. For example "1.4.0-beta.2" gives [1, 4, 0], while "beta" alone gives null.
            string[] parts = v.Split(new char[] { '.', '-', '+' }, StringSplitOptions.RemoveEmptyEntries);
            List<int> n = new List<int>();
            foreach (string p in parts)
            {
                if (!int.TryParse(p, out int x))
                {
                    break;
                }
                n.Add(x);
            }
            return n.Count > 0 ? n.ToArray() : null;
        }
    }
}
