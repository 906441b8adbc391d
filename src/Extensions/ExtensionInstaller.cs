/*
 * Installs, updates, removes and toggles extensions by placing their folders on disk and recording
 * each one's source, path, version and enabled flag in the configuration loaded through CAConfig.
 * Local folders are either linked as search paths or copied. ZIPs are downloaded to a private temp
 * folder, extracted and copied in through InstallFromExtractedDir. Git URLs are shallow-cloned
 * with the configured git executable and moved into place, or, without git, fetched as host
 * archives and handled like ZIPs. Each change runs in the same order: load the config, modify
 * states and search paths, Save, then Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvroLin.Core;

namespace EvroLin.Extensions
{
    /// <summary>
    /// Installs extensions from the three supported sources:
    ///   1. Local directory  - LinkFolder (link; picks up updates) or CopyFolder (frozen copy)
    ///   2. ZIP              - local file or http(s) URL
    ///   3. Git              - clone via git.exe, or a github/gitlab/bitbucket archive download
    /// </summary>
    public static class ExtensionInstaller
    {
        /// <summary>
        /// One client serves every download in the class, so connections and handler settings are
        /// reused; it is built once, when the class is first used.
        /// </summary>
        static readonly HttpClient Http = CreateHttpClient();

        static HttpClient CreateHttpClient()
        {
            // Redirects are followed, so a download URL that answers with a redirect still reaches
            // the file; proxy use and default credentials let requests pass a system proxy that
            // asks for the logged-on user's identity.
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = true,
                UseProxy = true,
                UseDefaultCredentials = true
            };
            // Five minutes leaves room for large archives; a request that runs longer throws, and
            // this class's installers turn that into a failed result or a skipped archive URL.
            var c = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
            // Sends the application name and Paths.Version as the User-Agent, so servers can see
            // which client and version is downloading.
            c.DefaultRequestHeaders.UserAgent.ParseAdd("EvroLin/" + Paths.Version);
            return c;
        }

        /// <summary>Directory holding the repositories we cloned and linked (beside the user's own).</summary>
        public static string ReposDir { get { return Path.Combine(Paths.UserDataDir, "Repos"); } }

        // =====================================================================
        #region Link / Copy a local folder

        /// <summary>
        /// Link: add the folder to the custom extension search paths, so changes made in
        /// that folder are picked up on the next reload.
        /// </summary>
        public static InstallResult LinkFolder(string folder)
        {
            // ExpandPath runs first, so the existence check sees the same form of the path that is
            // stored later.
            folder = Paths.ExpandPath(folder);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return InstallResult.Fail("Folder not found: " + folder);

            // Normalized to a full path with no trailing separator, so it matches the form
            // compared against existing search paths below; for example 'D:\Tools\' becomes
            // 'D:\Tools'.
            folder = Path.GetFullPath(folder).TrimEnd('\\', '/');
            // The folder must hold extension folders as children, because linking adds this folder
            // itself as a search path.
            var dirs = ExtensionParser.EnumerateExtensionDirs(folder).ToList();
            if (dirs.Count == 0)
            {
                // maybe the user pointed at the extension folder itself
                if (LooksLikeExtensionContent(folder))
                    return InstallResult.Fail("This folder contains *.tab folders but its name does not end with \".extension\".\n" +
                                              "Rename it to \"" + Path.GetFileName(folder) + ".extension\" or use Copy.");
                return InstallResult.Fail("No *.extension or *.lib folders found in:\n" + folder);
            }

            // The path is added only when no existing entry matches it after expansion and
            // separator trimming, compared case-insensitively, so linking the same folder twice
            // leaves one entry.
            var cfg = CAConfig.Load();
            if (!cfg.CustomExtensionPaths.Any(p =>
                    string.Equals(Paths.ExpandPath(p).TrimEnd('\\', '/'), folder, StringComparison.OrdinalIgnoreCase)))
            {
                cfg.CustomExtensionPaths.Add(folder);
            }

            var result = new InstallResult { Success = true };
            // Each extension found is marked Folder, with its own directory as InstalledPath, and
            // is enabled; an existing InstalledAt is kept, so relinking does not reset it.
            foreach (var d in dirs)
            {
                string name = ExtName(d);
                var state = cfg.GetState(name, true);
                state.Source = InstallSource.Folder;
                state.InstalledPath = d;
                state.Enabled = true;
                state.InstalledAt = state.InstalledAt ?? DateTime.Now;
                result.Extensions.Add(name);
            }
            // Save persists the change, and Invalidate follows so the next read of the
            // configuration sees it; every mutating method here ends with this pair.
            cfg.Save();
            CAConfig.Invalidate();
            result.Message = "Linked " + string.Join(", ", result.Extensions.ToArray());
            return result;
        }

        /// <summary>Copy: a frozen snapshot into the user extensions folder. No source link is kept.</summary>
        public static InstallResult CopyFolder(string folder, bool overwrite)
        {
            folder = Paths.ExpandPath(folder);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return InstallResult.Fail("Folder not found: " + folder);

            // The folder's last segment becomes the suggested name ('C:\Src\MyTools\' gives
            // 'MyTools'), and the folder itself is recorded as the URL, which Update later uses to
            // copy it again.
            return InstallFromExtractedDir(folder, Path.GetFileName(folder.TrimEnd('\\', '/')),
                                           InstallSource.Folder, folder, null, overwrite);
        }

        #endregion
        // =====================================================================
        #region ZIP

        public static InstallResult InstallZip(string zipPathOrUrl, bool overwrite, IProgress<string> progress = null)
        {
            // Created before the try, so the finally removes it on every path, including the early
            // return for a missing file and after exceptions.
            string temp = NewTempDir();
            try
            {
                string file = zipPathOrUrl;
                bool isUrl = IsHttp(zipPathOrUrl);
                if (isUrl)
                {
                    Report(progress, "Downloading " + zipPathOrUrl + " …");
                    // The download lands beside the extraction folder, not inside it, so the
                    // archive file itself is never scanned as content.
                    file = Path.Combine(temp, "download.zip");
                    Download(zipPathOrUrl, file);
                }
                else if (!File.Exists(file))
                {
                    return InstallResult.Fail("ZIP file not found: " + file);
                }

                Report(progress, "Extracting …");
                string extractDir = Path.Combine(temp, "x");
                // Extraction goes into a fresh 'x' subfolder, so ExtractToDirectory never meets
                // existing files.
                ZipFile.ExtractToDirectory(file, extractDir);

                string suggested = Path.GetFileNameWithoutExtension(isUrl ? new Uri(zipPathOrUrl).AbsolutePath : file);
                return InstallFromExtractedDir(extractDir, suggested, InstallSource.Zip,
                                               zipPathOrUrl, null, overwrite);
            }
            catch (Exception ex)
            {
                // Any failure, including HTTP errors, timeouts and damaged archives, is logged
                // with its exception and returned as a failed result rather than thrown.
                Logger.Error("ZIP install failed: " + zipPathOrUrl, ex);
                return InstallResult.Fail("ZIP install failed: " + ex.Message);
            }
            finally
            {
                TryDeleteDir(temp);
            }
        }

        #endregion
        // =====================================================================
        #region Git

        public static bool GitAvailable(out string version)
        {
            version = null;
            try
            {
                string output;
                // Runs 'git --version' with a 15-second limit; exit code zero means git works, and
                // its trimmed output becomes the version text.
                int code = RunProcess(CAConfig.Current.GitExecutable, "--version", null, TimeSpan.FromSeconds(15), out output);
                if (code == 0) { version = output.Trim(); return true; }
            }
            catch { }
            // A missing executable makes process start throw, and the empty catch turns that into
            // false, as it does any non-zero exit.
            return false;
        }

        /// <summary>
        /// Install from a git URL. Prefers real git (shallow clone, supports public and private
        /// repositories using whatever credentials git already has). Falls back to downloading
        /// the github/gitlab/bitbucket archive so a stock Revit machine still works.
        /// </summary>
        public static InstallResult InstallGit(string url, string branch, bool overwrite, IProgress<string> progress = null)
        {
            // Null and whitespace-only URLs are rejected up front.
            url = (url ?? "").Trim();
            if (url.Length == 0) return InstallResult.Fail("Enter a repository URL.");

            // archive URLs go through the zip path
            if (url.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return InstallZip(url, overwrite, progress);
            // A blank branch becomes null, which means the remote's default branch for a clone, or
            // 'main' then 'master' for archive downloads.
            branch = string.IsNullOrWhiteSpace(branch) ? null : branch.Trim();

            // Computed once and used as the clone folder name and, for a repository that is a
            // single extension, as its installed name; 'git@host:owner/repo.git' gives 'repo'.
            string repoName = RepoName(url);

            string gitVersion;
            if (GitAvailable(out gitVersion))
            {
                // Each clone gets its own temp folder; InstallCloned moves the clone out before
                // the finally deletes what remains.
                string temp = NewTempDir();
                try
                {
                    string target = Path.Combine(temp, repoName);
                    Report(progress, "Cloning " + url + " …");
                    // Depth 1 fetches only the latest commit. The '--' ends option parsing, so a
                    // URL that begins with a dash cannot be read as a git option, and every
                    // argument is quoted for the Windows command line.
                    string args = "clone --depth 1 " + (branch != null ? "--branch " + Quote(branch) + " " : "") +
                                  "-- " + Quote(url) + " " + Quote(target);
                    string output;
                    // Ten minutes allows for large repositories; on a timeout git is killed and -1
                    // comes back, which is reported as a clone failure with the captured output.
                    int code = RunProcess(CAConfig.Current.GitExecutable, args, null, TimeSpan.FromMinutes(10), out output);
                    if (code != 0)
                        return InstallResult.Fail("git clone failed:\n" + output);
                    return InstallCloned(target, repoName, url, branch, overwrite);
                }
                catch (Exception ex)
                {
                    Logger.Error("Git install failed: " + url, ex);
                    return InstallResult.Fail("Git install failed: " + ex.Message);
                }
                finally { TryDeleteDir(temp); }
            }

            // no git - try the archive endpoints for known hosts
            Report(progress, "Git not found - downloading repository archive …");
            // Candidate URLs are tried in order and the first one that downloads wins; a host
            // other than GitHub, GitLab or Bitbucket yields no candidates, so the loop is skipped
            // and the failure below is returned.
            foreach (var archive in ArchiveUrls(url, branch))
            {
                // A new temp folder per candidate; 'continue' inside the try still runs the
                // finally, so a failed download leaves nothing behind.
                string temp = NewTempDir();
                try
                {
                    string zip = Path.Combine(temp, "repo.zip");
                    // Only download errors are skipped, so a 404 for 'main' moves on to 'master'.
                    // Extraction and install exceptions are not caught here and reach the caller.
                    try { Download(archive, zip); }
                    catch (Exception ex) { Logger.Debug("Archive download failed " + archive + ": " + ex.Message); continue; }

                    string extractDir = Path.Combine(temp, "x");
                    ZipFile.ExtractToDirectory(zip, extractDir);
                    // A lone top-level wrapper folder in the archive is unwrapped by
                    // SingleChildDir; the branch is recorded as given or, when none was given, as
                    // BranchFromArchive extracts it from the archive URL.
                    return InstallFromExtractedDir(SingleChildDir(extractDir) ?? extractDir,
                                                   repoName, InstallSource.Git, url, branch ?? BranchFromArchive(archive), overwrite);
                }
                finally { TryDeleteDir(temp); }
            }
            // Reached when git is missing and no archive candidate downloaded.
            return InstallResult.Fail("Could not download the repository.\n\n" +
                                      "Install Git for Windows (https://git-scm.com) or check the URL / branch name.");
        }

        /// <summary>
        /// Places a finished clone. A repository that is itself one extension is moved into the
        /// user extensions folder; a repository holding several extensions is moved under ReposDir
        /// and linked as a search path. The .git folder travels with the move in both cases, which
        /// lets Update run git pull in place later.
        /// </summary>
        static InstallResult InstallCloned(string cloneDir, string repoName, string url, string branch, bool overwrite)
        {
            var cfg = CAConfig.Load();
            var result = new InstallResult { Success = true };

            // Either *.tab children or a clone root that is itself an extension folder counts as a
            // single extension.
            if (LooksLikeExtensionContent(cloneDir) || ExtensionParser.IsExtensionDir(cloneDir))
            {
                // the repository itself is an extension (or the .tab/.panel set) - move it whole
                string name = StripSuffix(repoName);
                // The name drops suffixes such as '.git' or '-main' and always gets '.extension'
                // appended, so 'MyTools' lands as 'MyTools.extension'.
                string dest = Path.Combine(Paths.EnsureDir(Paths.UserExtensionsDir), name + ".extension");
                if (Directory.Exists(dest))
                {
                    // Without overwrite an existing install is left untouched, and the clone is
                    // discarded with the temp folder.
                    if (!overwrite) return InstallResult.Fail("Extension '" + name + "' is already installed.");
                    DeleteDir(dest);
                }
                MoveDir(cloneDir, dest);
                Record(cfg, name, InstallSource.Git, url, branch, dest, ReadVersion(dest));
                result.Extensions.Add(name);
            }
            else
            {
                // a collection of extensions - link the repo so new additions come along on update
                var names = ExtensionParser.EnumerateExtensionDirs(cloneDir).ToList();
                // Used only as a presence check; the extensions are enumerated again from the
                // moved location, so the recorded paths point at the final folder.
                if (names.Count == 0)
                    return InstallResult.Fail("The repository does not contain any *.extension folders.");

                string target = Path.Combine(Paths.EnsureDir(ReposDir), repoName);
                if (Directory.Exists(target))
                {
                    if (!overwrite) return InstallResult.Fail("Repository '" + repoName + "' is already installed.");
                    DeleteDir(target);
                }
                MoveDir(cloneDir, target);

                // Added only once; this match is exact apart from case, while LinkFolder expands
                // and trims entries before comparing.
                if (!cfg.CustomExtensionPaths.Any(p => string.Equals(p, target, StringComparison.OrdinalIgnoreCase)))
                    cfg.CustomExtensionPaths.Add(target);

                foreach (var d in ExtensionParser.EnumerateExtensionDirs(target))
                {
                    string name = ExtName(d);
                    // Every extension in the repository records the repository root as
                    // InstalledPath; Remove recognises a path under ReposDir as a clone it may
                    // delete, and Update pulls in that root.
                    Record(cfg, name, InstallSource.Git, url, branch, target, ReadVersion(d));
                    result.Extensions.Add(name);
                }
            }

            cfg.Save();
            CAConfig.Invalidate();
            result.Message = "Installed " + string.Join(", ", result.Extensions.ToArray());
            return result;
        }

        #endregion
        // =====================================================================
        #region Catalog

        public static InstallResult InstallCatalogEntry(CatalogEntry entry, bool overwrite, IProgress<string> progress = null)
        {
            InstallResult r;
            // IsZip chooses the route, although the git route also sends '.zip' URLs on to
            // InstallZip.
            if (entry.IsZip)
            {
                r = InstallZip(entry.Url, overwrite, progress);
            }
            else
            {
                r = InstallGit(entry.Url, entry.Branch, overwrite, progress);
            }

            if (r.Success)
            {
                // The install already saved its states; this second pass reloads them, tags each
                // installed extension with the catalog entry's name, and takes Version from the
                // catalog only when extension.json supplied none.
                var cfg = CAConfig.Load();
                foreach (var name in r.Extensions)
                {
                    var st = cfg.GetState(name, true);
                    st.CatalogId = entry.Name;
                    if (!string.IsNullOrEmpty(entry.Version) && string.IsNullOrEmpty(st.Version))
                        st.Version = entry.Version;
                }
                cfg.Save();
                CAConfig.Invalidate();
            }
            return r;
        }

        #endregion
        // =====================================================================
        #region Update / remove / enable

        public static InstallResult Update(ExtensionInfo ext, IProgress<string> progress = null)
        {
            var cfg = CAConfig.Load();
            var state = cfg.GetState(ext.Name, false);

            // Extensions with no state, or marked Unknown or Bundled, have no source to fetch
            // from.
            if (state == null || state.Source == InstallSource.Unknown || state.Source == InstallSource.Bundled)
                return InstallResult.Fail("'" + ext.Name + "' was not installed from a source that can be updated.");

            switch (state.Source)
            {
                case InstallSource.Folder:
                    // A Folder state with Custom origin is a linked search path whose files are
                    // already live; otherwise it was a copy, and Url holds the source folder given
                    // to CopyFolder, which is copied again with overwrite.
                    if (ext.Origin == ExtensionOrigin.Custom)
                        return new InstallResult { Success = true, Message = "Linked folders are always up to date - just Reload." };
                    if (Directory.Exists(state.Url))
                        return CopyFolder(state.Url, true);
                    return InstallResult.Fail("Original folder not found: " + state.Url);

                case InstallSource.Zip:
                    // A remote ZIP is fetched again; a local ZIP is reused only if it still
                    // exists.
                    if (IsHttp(state.Url) || File.Exists(state.Url))
                        return InstallZip(state.Url, true, progress);
                    return InstallResult.Fail("Original ZIP not found: " + state.Url);

                case InstallSource.Git:
                case InstallSource.Catalog:
                    {
                        // prefer a live pull when the clone still has a .git directory
                        string clone = state.InstalledPath;
                        string gitVersion;
                        // A pull needs all three: a recorded path, a .git folder inside it (copies
                        // made by CopyDir have none), and a working git.
                        if (!string.IsNullOrEmpty(clone) &&
                            Directory.Exists(Path.Combine(clone, ".git")) && GitAvailable(out gitVersion))
                        {
                            Report(progress, "git pull " + clone + " …");
                            string output;
                            // '--ff-only' refuses to merge, so local commits that diverge from the
                            // remote make the pull fail with git's message instead of creating a
                            // merge commit.
                            int code = RunProcess(CAConfig.Current.GitExecutable, "pull --ff-only", clone, TimeSpan.FromMinutes(10), out output);
                            if (code != 0)
                                return InstallResult.Fail("git pull failed:\n" + output);
                            state.UpdatedAt = DateTime.Now;
                            // The version is read again from the extension's own folder; if
                            // extension.json gives none, the old version stays.
                            state.Version = ReadVersion(ext.Directory) ?? state.Version;
                            cfg.Save();
                            CAConfig.Invalidate();
                            // Git's own output becomes the message; empty output falls back to 'Up
                            // to date'.
                            return new InstallResult { Success = true, Message = output.Trim().Length > 0 ? output.Trim() : "Up to date", Extensions = { ext.Name } };
                        }

                        // otherwise re-download from the recorded URL/branch
                        if (!string.IsNullOrEmpty(state.Url))
                        {
                            // Without a usable clone, the extension is reinstalled from the
                            // recorded URL with overwrite, taking the ZIP or git route by the
                            // URL's ending.
                            if (state.Url.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                                return InstallZip(state.Url, true, progress);
                            return InstallGit(state.Url, state.Branch, true, progress);
                        }
                        return InstallResult.Fail("No update URL recorded for '" + ext.Name + "'.");
                    }

                default:
                    return InstallResult.Fail("Unsupported source.");
            }
        }

        public static InstallResult Remove(ExtensionInfo ext)
        {
            var cfg = CAConfig.Load();
            // State may be null for an extension that was never recorded; only the Custom branch
            // reads it.
            var state = cfg.GetState(ext.Name, false);

            try
            {
                // The origin, not the recorded source, decides what may be deleted.
                switch (ext.Origin)
                {
                    case ExtensionOrigin.Bundled:
                    case ExtensionOrigin.Machine:
                        return InstallResult.Fail("'" + ext.DisplayName + "' is installed for all users (" + ext.Origin +
                                                  "). It can be disabled but not removed from here.");
                    case ExtensionOrigin.User:
                        // User-folder extensions are copies or moved clones, so the directory is
                        // deleted outright.
                        DeleteDir(ext.Directory);
                        break;
                    case ExtensionOrigin.Custom:
                        // linked folder and container repository: remove the link, keep the user's files
                        string repoRoot = state != null ? state.InstalledPath : null;
                        // The recorded InstalledPath counts as a cloned repository only if it lies
                        // under ReposDir and still exists, which is what InstallCloned records for
                        // multi-extension repositories.
                        if (!string.IsNullOrEmpty(repoRoot) &&
                            repoRoot.StartsWith(ReposDir, StringComparison.OrdinalIgnoreCase) &&
                            Directory.Exists(repoRoot))
                        {
                            // one of the repositories we cloned ourselves - the whole clone goes
                            foreach (var d in ExtensionParser.EnumerateExtensionDirs(repoRoot))
                                cfg.Extensions.Remove(ExtName(d));
                            // States for every extension in the repository were dropped just
                            // above, because deleting the clone removes them all; the search path
                            // entry is then removed by normalized, case-insensitive match and the
                            // folder is deleted.
                            cfg.CustomExtensionPaths.RemoveAll(p =>
                                string.Equals(Paths.ExpandPath(p).TrimEnd('\\'), repoRoot.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));
                            DeleteDir(repoRoot);
                        }
                        else
                        {
                            // a folder linked by hand. If other extensions come from that same folder
                            // (a *.tab collection, a .extension inside a larger repository) removing it
                            // would silently delete them too - so disable just this one instead
                            string dir = ext.Directory.TrimEnd('\\');
                            // Example: with 'D:\Tools' linked and 'D:\Tools\A.extension' being
                            // removed, no entry equals the extension folder but its parent is
                            // still linked, so A is only disabled.
                            string parent = Path.GetDirectoryName(dir);
                            cfg.CustomExtensionPaths.RemoveAll(p =>
                                string.Equals(Paths.ExpandPath(p).TrimEnd('\\'), dir, StringComparison.OrdinalIgnoreCase));
                            bool stillProvided = cfg.CustomExtensionPaths.Any(p =>
                                string.Equals(Paths.ExpandPath(p).TrimEnd('\\'), parent, StringComparison.OrdinalIgnoreCase));
                            if (stillProvided)
                            {
                                // Disabling keeps the state, so this extension stays off after
                                // reload while its siblings keep loading; the early return skips
                                // the state removal below.
                                cfg.GetState(ext.Name, true).Enabled = false;
                                cfg.Save();
                                CAConfig.Invalidate();
                                return new InstallResult
                                {
                                    Success = true,
                                    Message = "'" + ext.DisplayName + "' is part of the linked folder\n" + parent +
                                              "\nIt was disabled. Remove that folder link in Settings to unlink all of its extensions."
                                };
                            }
                        }
                        break;
                }

                // Reached for User origin and for custom folders that are no longer provided; a
                // hand-linked folder's files are never deleted, only its state and link.
                cfg.Extensions.Remove(ext.Name);
                cfg.Save();
                CAConfig.Invalidate();
                return new InstallResult { Success = true, Message = "Removed " + ext.DisplayName, Extensions = { ext.Name } };
            }
            catch (Exception ex)
            {
                Logger.Error("Remove failed: " + ext.Directory, ex);
                // A locked file makes DeleteDir throw after its retries; the message points at the
                // folder, and the configuration changes above are not saved.
                return InstallResult.Fail("Remove failed: " + ex.Message + "\n\nClose any program using files in:\n" + ext.Directory);
            }
        }

        /// <summary>Turn an extension on or off without removing it. Takes effect at next Reload.</summary>
        public static void SetEnabled(string extensionName, bool enabled)
        {
            var cfg = CAConfig.Load();
            // Creates the state when it is missing, so an extension that was never recorded can
            // still be disabled.
            cfg.GetState(extensionName, true).Enabled = enabled;
            cfg.Save();
            CAConfig.Invalidate();
        }

        #endregion
        // =====================================================================
        #region Internals

        /// <summary>
        /// Locate the extension content inside an extracted archive (it may be wrapped
        /// in a single folder) and copy it into the user extensions directory.
        /// </summary>
        static InstallResult InstallFromExtractedDir(string root, string suggestedName,
            InstallSource source, string url, string branch, bool overwrite)
        {
            var found = new List<string>();
            // An extracted root that is itself an extension folder is taken alone; otherwise a
            // bounded search finds extension folders up to four levels down.
            if (ExtensionParser.IsExtensionDir(root))
            {
                found.Add(root);
            }
            else
            {
                found.AddRange(FindExtensionDirs(root, 3));
            }

            var cfg = CAConfig.Load();
            var result = new InstallResult { Success = true };
            // The user extensions folder must exist before anything is copied into it.
            Paths.EnsureDir(Paths.UserExtensionsDir);

            if (found.Count == 0)
            {
                // maybe root is the content (*.tab folders) itself
                string content = LooksLikeExtensionContent(root) ? root : SingleChildDir(root);
                if (content == null || !LooksLikeExtensionContent(content))
                    return InstallResult.Fail("No CA Tools extension found (expected *.extension folders or *.tab folders).");

                string name = StripSuffix(suggestedName);
                string dest = Path.Combine(Paths.UserExtensionsDir, name + ".extension");
                if (Directory.Exists(dest))
                {
                    if (!overwrite) return InstallResult.Fail("Extension '" + name + "' is already installed.");
                    DeleteDir(dest);
                }
                CopyDir(content, dest);
                Record(cfg, name, source, url, branch, dest, ReadVersion(dest));
                result.Extensions.Add(name);
            }
            else
            {
                // All destinations are checked before any copy starts, so a refused overwrite of
                // one extension leaves none half-installed.
                foreach (var d in found)
                {
                    // The destination keeps the found folder's own name with its suffix, so
                    // 'Foo.extension' and 'Bar.lib' arrive under those names.
                    string dest = Path.Combine(Paths.UserExtensionsDir, Path.GetFileName(d));
                    if (Directory.Exists(dest) && !overwrite)
                        return InstallResult.Fail("Extension '" + ExtName(d) + "' is already installed.");
                }
                foreach (var d in found)
                {
                    string dest = Path.Combine(Paths.UserExtensionsDir, Path.GetFileName(d));
                    // With overwrite the old folder is deleted first, so files removed upstream do
                    // not linger; CopyDir skips .git, so these copies are updated by download
                    // rather than pull.
                    if (Directory.Exists(dest)) DeleteDir(dest);
                    CopyDir(d, dest);
                    string name = ExtName(d);
                    // InstalledPath is the copy in the user folder, and the version is read there
                    // after copying.
                    Record(cfg, name, source, url, branch, dest, ReadVersion(dest));
                    result.Extensions.Add(name);
                }
            }

            cfg.Save();
            CAConfig.Invalidate();
            result.Message = "Installed " + string.Join(", ", result.Extensions.ToArray());
            return result;
        }

        /// <summary>
        /// Writes the full install record. Each call re-enables the extension and refreshes
        /// UpdatedAt, while InstalledAt keeps its first value.
        /// </summary>
        static void Record(CAConfig cfg, string name, InstallSource source, string url, string branch,
                           string path, string version)
        {
            var st = cfg.GetState(name, true);
            st.Source = source;
            st.Url = url;
            st.Branch = branch;
            st.InstalledPath = path;
            st.Version = version;
            st.Enabled = true;
            st.InstalledAt = st.InstalledAt ?? DateTime.Now;
            st.UpdatedAt = DateTime.Now;
        }

        /// <summary>
        /// Yields extension folders below root and does not descend into one once it is found. With
        /// depth 3 it inspects folders at levels 1 through 4, because the call at depth -1 stops at
        /// once.
        /// </summary>
        static IEnumerable<string> FindExtensionDirs(string root, int depth)
        {
            if (depth < 0 || !Directory.Exists(root)) yield break;
            foreach (var d in Directory.GetDirectories(root))
            {
                string name = Path.GetFileName(d);
                if (name.StartsWith(".", StringComparison.Ordinal)) continue;                // .git, .vs ...
                // Skips the __MACOSX metadata folder that some archivers add to ZIPs.
                if (name.Equals("__MACOSX", StringComparison.OrdinalIgnoreCase)) continue;
                if (ExtensionParser.IsExtensionDir(d)) { yield return d; continue; }
                foreach (var f in FindExtensionDirs(d, depth - 1)) yield return f;
            }
        }

        /// <summary>A directory that directly holds *.tab children.</summary>
        public static bool LooksLikeExtensionContent(string dir)
        {
            if (!Directory.Exists(dir)) return false;
            // Any immediate child whose name ends in '.tab', compared case-insensitively, is
            // enough; the files inside are not inspected.
            if (Directory.GetDirectories(dir).Any(d => d.EndsWith(".tab", StringComparison.OrdinalIgnoreCase))) return true;
            return File.Exists(Path.Combine(dir, "extension.json")) && Directory.GetDirectories(dir, "*.tab").Length > 0;
        }

        public static string ReadVersion(string extDir)
        {
            try
            {
                // Returns the 'version' string from extension.json; a missing file, unreadable
                // JSON or a missing key all give null, because the catch swallows parse errors.
                var meta = Path.Combine(extDir, "extension.json");
                if (File.Exists(meta))
                    return MiniJson.GetString(MiniJson.ParseObject(File.ReadAllText(meta, Encoding.UTF8)), "version", null);
            }
            catch { }
            return null;
        }

        static string ExtName(string dir)
        {
            // Strips the last dot-suffix: 'C:\x\Foo.extension\' gives 'Foo' and 'My.Tools.lib'
            // gives 'My.Tools', while a name whose only dot is its first character, such as
            // '.hidden', is returned whole.
            string name = Path.GetFileName(dir.TrimEnd('\\', '/'));
            int dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        static string StripSuffix(string name)
        {
            // A null name becomes 'extension'. Each suffix is tested once, in list order, so
            // 'x-main.git' gives 'x': '.git' is removed before '-main' is checked.
            name = name ?? "extension";
            foreach (var suf in new[] { ".extension", ".lib", ".git", "-main", "-master" })
            {
                if (name.EndsWith(suf, StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(0, name.Length - suf.Length);
            }
            // Characters other than letters, digits, underscore, hyphen, dot and space become
            // underscores, so the result works as a folder name; 'a+b' gives 'a_b'.
            return Regex.Replace(name, @"[^\w\-\. ]", "_");
        }

        public static string RepoName(string url)
        {
            string u = url.Trim().TrimEnd('/');
            if (u.EndsWith(".git", StringComparison.OrdinalIgnoreCase)) u = u.Substring(0, u.Length - 4);
            // The later of the last '/' and the last ':' splits off the name, which covers SSH
            // forms: both 'git@host:owner/repo.git' and 'git@host:repo' give 'repo'.
            int slash = Math.Max(u.LastIndexOf('/'), u.LastIndexOf(':'));
            string name = slash >= 0 ? u.Substring(slash + 1) : u;
            return StripSuffix(name);
        }

        /// <summary>Archive endpoints to try when no real git client is available.</summary>
        static IEnumerable<string> ArchiveUrls(string url, string branch)
        {
            string u = url.Trim().TrimEnd('/');
            if (u.EndsWith(".git", StringComparison.OrdinalIgnoreCase)) u = u.Substring(0, u.Length - 4);

            // An explicit branch is tried alone; otherwise 'main' is tried, then 'master'.
            var branches = branch != null ? new[] { branch } : new[] { "main", "master" };

            // On GitHub the first two path segments give owner and repository, and anything after
            // them is ignored; each branch produces an archive/refs/heads/<branch>.zip address.
            var gh = Regex.Match(u, @"^https?://(www\.)?github\.com/(?<owner>[^/]+)/(?<repo>[^/]+)", RegexOptions.IgnoreCase);
            if (gh.Success)
            {
                foreach (var b in branches)
                {
                    yield return "https://github.com/" + gh.Groups["owner"].Value + "/" + gh.Groups["repo"].Value +
                                 "/archive/refs/heads/" + b + ".zip";
                }
                yield break;
            }

            var gl = Regex.Match(u, @"^https?://(www\.)?gitlab\.com/(?<path>.+)$", RegexOptions.IgnoreCase);
            if (gl.Success)
            {
                // GitLab paths may include subgroups, so the whole path is kept and only its last
                // segment names the file: for group/sub/r on branch main the URL gains
                // '/-/archive/main/r-main.zip'.
                string repo = gl.Groups["path"].Value.Split('/').Last();
                foreach (var b in branches)
                    yield return u + "/-/archive/" + b + "/" + repo + "-" + b + ".zip";
                yield break;
            }

            var bb = Regex.Match(u, @"^https?://(www\.)?bitbucket\.org/(?<owner>[^/]+)/(?<repo>[^/]+)", RegexOptions.IgnoreCase);
            if (bb.Success)
            {
                // Bitbucket appends '/get/<branch>.zip'; any other host yields nothing.
                foreach (var b in branches)
                    yield return u + "/get/" + b + ".zip";
            }
        }

        static string BranchFromArchive(string archiveUrl)
        {
            // Takes the shortest segment after the first '/heads/', '/archive/' or '/get/' that is
            // followed by '.zip' or '/'; '.../-/archive/main/r-main.zip' and '.../get/main.zip'
            // both give 'main', and no match gives null.
            var m = Regex.Match(archiveUrl, @"/(?:heads|archive|get)/(?<b>[^/]+?)(?:\.zip|/)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups["b"].Value : null;
        }

        public static bool IsHttp(string s)
        {
            // Checks the scheme only, case-insensitively; null and empty give false, and callers
            // treat anything else as a local path.
            return !string.IsNullOrEmpty(s) &&
                   (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Download a file with the shared HttpClient.</summary>
        public static void Download(string url, string file)
        {
            // Blocks the calling thread on the async call; ResponseHeadersRead returns once the
            // headers arrive, so the body is streamed to disk rather than buffered in memory.
            HttpResponseMessage resp = Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                // A non-success status throws a WebException naming the status and URL; the
                // archive loop treats that as a cue to try the next candidate.
                if (!resp.IsSuccessStatusCode)
                    throw new WebException("HTTP " + (int)resp.StatusCode + " " + resp.ReasonPhrase + " - " + url);
                Stream src = resp.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // File.Create overwrites an existing file; the stream and file are closed before
                // the response is disposed.
                using (src) { using (FileStream dst = File.Create(file)) { src.CopyTo(dst); } }
            }
            finally { resp.Dispose(); }
        }

        public static string DownloadString(string url)
        {
            // Unlike Download, this reads the whole body into memory, so it suits small text
            // responses.
            HttpResponseMessage resp = Http.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                if (!resp.IsSuccessStatusCode)
                    throw new WebException("HTTP " + (int)resp.StatusCode + " " + resp.ReasonPhrase + " - " + url);
                return resp.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            finally { resp.Dispose(); }
        }

        static string NewTempDir()
        {
            // Twelve hex characters of a new GUID name a private folder under the system temp
            // path, so concurrent installs do not share files.
            string dir = Path.Combine(Path.GetTempPath(), "EvroLin", Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string SingleChildDir(string dir)
        {
            if (!Directory.Exists(dir)) return null;
            var dirs = Directory.GetDirectories(dir).Where(d => !Path.GetFileName(d).Equals("__MACOSX", StringComparison.OrdinalIgnoreCase)).ToArray();
            var files = Directory.GetFiles(dir);
            // Returns the only subfolder when there is exactly one (ignoring __MACOSX) and no
            // loose files: 'x\repo-main\' alone is returned, but a README beside it gives null.
            return dirs.Length == 1 && files.Length == 0 ? dirs[0] : null;
        }

        /// <summary>Recursive copy (no attribute/date fidelity needed).</summary>
        public static void CopyDir(string source, string target)
        {
            Directory.CreateDirectory(target);
            // Existing files are overwritten, and .git folders at any depth are skipped, so a copy
            // is never a working repository.
            foreach (var f in Directory.GetFiles(source))
                File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(source))
            {
                string name = Path.GetFileName(d);
                if (name.Equals(".git", StringComparison.OrdinalIgnoreCase)) continue;
                CopyDir(d, Path.Combine(target, name));
            }
        }

        /// <summary>Move, falling back to copy+delete across volumes.</summary>
        static void MoveDir(string source, string target)
        {
            // Directory.Move needs the target's parent to exist and the target itself to be
            // absent; callers delete an existing target first.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            try
            {
                // The move throws IOException when source and target sit on different volumes; the
                // fallback copies everything, .git included, then deletes the source best-effort.
                Directory.Move(source, target);
            }
            catch (IOException)
            {
                CopyDirWithGit(source, target);
                TryDeleteDir(source);
            }
        }

        static void CopyDirWithGit(string source, string target)
        {
            // Same as CopyDir but keeps .git folders, so a moved clone stays a working repository.
            Directory.CreateDirectory(target);
            foreach (var f in Directory.GetFiles(source))
                File.Copy(f, Path.Combine(target, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(source))
                CopyDirWithGit(d, Path.Combine(target, Path.GetFileName(d)));
        }

        public static void DeleteDir(string dir)
        {
            // A missing folder is a no-op.
            if (!Directory.Exists(dir)) return;
            // clear read-only flags left behind by git
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                // Directory.Delete refuses read-only files, so attributes are reset first; a file
                // that cannot be reset is left for the delete to report.
                try { File.SetAttributes(f, FileAttributes.Normal); } catch { }
            }
            // Up to four attempts: the first three IOException or UnauthorizedAccessException
            // failures wait 300 ms and retry, and a fourth failure propagates to the caller.
            for (int attempt = 0; ; attempt++)
            {
                try { Directory.Delete(dir, true); return; }
                catch (IOException) when (attempt < 3) { Thread.Sleep(300); }
                catch (UnauthorizedAccessException) when (attempt < 3) { Thread.Sleep(300); }
            }
        }

        /// <summary>
        /// Best-effort cleanup for temp folders; any failure is ignored.
        /// </summary>
        static void TryDeleteDir(string dir) { try { DeleteDir(dir); } catch { } }

        static void Report(IProgress<string> progress, string text)
        {
            // Every progress message is logged, even when no progress sink is supplied.
            Logger.Info(text);
            if (progress != null) progress.Report(text);
        }

        static string Quote(string s)
        {
            // Follows Windows argument rules: backslashes just before a quote are doubled and the
            // quote is escaped, then trailing backslashes are doubled so the closing quote stays a
            // delimiter; C:\dir\ ends up as C:\dir\\ inside the quotes, and null becomes an empty
            // quoted argument.
            string escaped = Regex.Replace(s ?? "", @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>Run a process capturing combined output.</summary>
        static int RunProcess(string exe, string args, string workDir, TimeSpan timeout, out string output)
        {
            // Output and error are both redirected and read asynchronously into one buffer, so
            // neither pipe can fill up and stall the child while the parent waits.
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            if (!string.IsNullOrEmpty(workDir)) psi.WorkingDirectory = workDir;
            psi.EnvironmentVariables["GIT_TERMINAL_PROMPT"] = "0"; // never hang waiting for credentials

            var sb = new StringBuilder();
            using (var p = new Process { StartInfo = psi })
            {
                // The two handlers can run on different threads at the same time, so appends are
                // locked; null Data marks end of stream and is ignored.
                p.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
                p.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e) { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
                p.Start();
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                // On timeout the process is killed, and -1 is returned with the output so far plus
                // a timed-out marker.
                if (!p.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    try { p.Kill(); } catch { }
                    output = sb + "\n(timed out)";
                    return -1;
                }
                // The parameterless wait also waits for the async readers to reach end of stream,
                // so the output is complete before it is read.
                p.WaitForExit();
                output = sb.ToString();
                return p.ExitCode;
            }
        }

        #endregion
    }
}
