/*
 * Drives ExtensionInstaller, Catalog and UpdateChecker against temp folders, a loopback HTTP
 * server and local git repositories, then reloads through ExtensionParser.LoadAll to see the
 * effect. Helper methods build a minimal tab, panel and button tree, wrap it as an .extension
 * folder, zip it or commit it to git. Loaded rescans on each call, so it reflects disk and config
 * changes made just before it. Loopback serves a fixed byte map per path and 404 for anything
 * else. Check points UpdateChecker at it through EVROLIN_UPDATE_URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EvroLin.Core;
using EvroLin.Extensions;
using Xunit;

namespace EvroLin.Tests;

/// <summary>The Tools Manager's jobs, each checked through what ExtensionParser.LoadAll then loads.</summary>
public class ManagerTests
{
    [Fact]
    public void LinkFolderAddsItsPathOnceAndLoadsTheExtensionInPlace()
    {
        string src = Path.Combine(TestEnv.Fresh(), "src");
        string ext = Ext(src);
        // The path with a trailing slash and the plain path must count as one path, so the second
        // link still succeeds but adds no second entry.
        Assert.True(ExtensionInstaller.LinkFolder(src + "/").Success);
        Assert.True(ExtensionInstaller.LinkFolder(src).Success);
        Assert.Single(CAConfig.Current.CustomExtensionPaths);
        var x = Loaded("X");
        Assert.Equal((ExtensionOrigin.Custom, ext), (x.Origin, x.Directory));
    }

    [Fact]
    public void CopyFolderCopiesAnExtensionOrBareTabsIntoTheUserFolder()
    {
        string root = TestEnv.Fresh();
        Assert.True(ExtensionInstaller.CopyFolder(Ext(Path.Combine(root, "src")), false).Success);
        // The first source is an X.extension folder and the second a bare folder of tabs named
        // Tools. Both are expected to end up as user extensions named after their folder.
        Assert.True(ExtensionInstaller.CopyFolder(Tree(Path.Combine(root, "Tools")), false).Success);
        foreach (var name in new[] { "X", "Tools" })
            AssertUser(name);
    }

    [Fact]
    public void InstallZipFromAFileAndFromLoopbackHttp()
    {
        string root = TestEnv.Fresh();
        // The parent of X.extension is zipped so the archive holds X.extension itself. The second
        // archive holds bare tabs and is expected to take the name Pkg from the URL path, with the
        // query string ignored.
        string zip = Zip(Path.GetDirectoryName(Ext(Path.Combine(root, "a"))));
        string bare = Zip(Tree(Path.Combine(root, "b")));
        using var web = new Loopback(new() { ["/Pkg.zip"] = File.ReadAllBytes(bare) });
        Assert.True(ExtensionInstaller.InstallZip(zip, false).Success);
        Assert.True(ExtensionInstaller.InstallZip(web.Url + "Pkg.zip?v=1", false).Success);
        AssertUser("X");
        AssertUser("Pkg");
    }

    [Fact]
    public void InstallGitMovesAOneExtensionRepoAndLinksACollectionRepo()
    {
        string root = TestEnv.Fresh();
        string single = Repo(Tree(Path.Combine(root, "Tools")));
        string coll = Repo(Path.GetDirectoryName(Ext(Path.Combine(root, "Coll"))));
        // A repository whose root is a tab tree becomes Tools.extension with its .git kept. A
        // repository holding X.extension, given as a file URI, is cloned under ReposDir/Coll and
        // linked, so X loads with Custom origin from there.
        Assert.True(ExtensionInstaller.InstallGit(single, null, false).Success);
        Assert.True(ExtensionInstaller.InstallGit(new Uri(coll).AbsoluteUri, null, false).Success);
        AssertUser("Tools");
        Assert.True(Directory.Exists(Path.Combine(Paths.UserExtensionsDir, "Tools.extension", ".git")));
        var x = Loaded("X");
        Assert.Equal((ExtensionOrigin.Custom, Path.Combine(ExtensionInstaller.ReposDir, "Coll", "X.extension")), (x.Origin, x.Directory));
    }

    [Fact]
    public void CatalogLoadsFromAFileAndHttpThenFromCacheAndInstallsAnEntry()
    {
        string root = TestEnv.Fresh();
        string zip = Zip(Path.GetDirectoryName(Ext(Path.Combine(root, "a"))));
        // Of the three entries, only X is expected to be offered: Core is marked builtin and NoUrl
        // has no url.
        string json = "{\"name\":\"Cat\",\"extensions\":[{\"name\":\"X\",\"url\":\"" + zip + "\",\"version\":\"1.2\"}," +
                      "{\"name\":\"Core\",\"url\":\"u\",\"builtin\":true},{\"name\":\"NoUrl\"}]}";
        var entry = Assert.Single(Catalog.Load(TestEnv.Write(Path.Combine(root, "cat.json"), json)));
        string url;
        using (var web = new Loopback(new() { ["/cat.json"] = Encoding.UTF8.GetBytes(json) }))
        {
            url = web.Url + "cat.json";
            Assert.Equal("X", Assert.Single(Catalog.Load(url)).Name);
        }
        // The server is disposed by this point, yet the same URL still yields X with the catalog's
        // name, so Catalog must serve it from its cache.
        var cached = Assert.Single(Catalog.Load(url));
        Assert.Equal(("X", "Cat"), (cached.Name, cached.CatalogName));
        Assert.True(ExtensionInstaller.InstallCatalogEntry(entry, false).Success);
        AssertUser("X");
        var st = CAConfig.Current.GetState("X", false);
        // Installing from a catalog records the entry name as CatalogId and the entry's version in
        // the config state.
        Assert.Equal(("X", "1.2"), (st.CatalogId, st.Version));
    }

    [Fact]
    public void UpdateRecopiesACopiedInstallAndReadsALinkedOneInPlace()
    {
        string root = TestEnv.Fresh();
        string copied = Ext(Path.Combine(root, "c"));
        string linked = Ext(Path.Combine(root, "l"), "Y");
        ExtensionInstaller.CopyFolder(copied, false);
        ExtensionInstaller.LinkFolder(linked);
        // Button B2 is added to both sources after install. The copied X still shows one button
        // until Update copies it again, and afterwards both show two.
        Tree(copied, "B2");
        Tree(linked, "B2");
        Assert.Equal(1, Loaded("X").ButtonCount);
        Assert.True(ExtensionInstaller.Update(Loaded("X")).Success);
        Assert.True(ExtensionInstaller.Update(Loaded("Y")).Success);
        Assert.Equal((2, 2), (Loaded("X").ButtonCount, Loaded("Y").ButtonCount));
    }

    [Fact]
    public void RemoveDeletesAUserInstallUnlinksAFolderAndDisablesOneOfALinkedCollection()
    {
        string root = TestEnv.Fresh();
        string linked = Ext(Path.Combine(root, "l"), "Y");
        ExtensionInstaller.CopyFolder(Ext(Path.Combine(root, "c")), false);
        ExtensionInstaller.LinkFolder(linked);
        // Z sits inside a linked folder of extensions, so removing it cannot drop a path. It is
        // expected to stay loaded but disabled.
        ExtensionInstaller.LinkFolder(Path.GetDirectoryName(Ext(Path.Combine(root, "coll"), "Z")));
        foreach (var name in new[] { "X", "Y", "Z" })
            Assert.True(ExtensionInstaller.Remove(Loaded(name)).Success);
        Assert.False(Directory.Exists(Path.Combine(Paths.UserExtensionsDir, "X.extension")));
        // Removing a linked extension must leave its source folder on disk.
        Assert.True(Directory.Exists(linked));
        Assert.Equal((null, null, false), (Loaded("X"), Loaded("Y"), Loaded("Z").Enabled));
    }

    [Fact]
    public void SetEnabledIsSeenByTheLoader()
    {
        ExtensionInstaller.CopyFolder(Ext(TestEnv.Fresh()), false);
        ExtensionInstaller.SetEnabled("X", false);
        Assert.False(Loaded("X").Enabled);
        ExtensionInstaller.SetEnabled("X", true);
        Assert.True(Loaded("X").Enabled);
    }

    [Fact]
    public void InstallFailsOnAMissingFolderBareTabsToLinkAndAnInstallAlreadyPresent()
    {
        string root = TestEnv.Fresh();
        Assert.StartsWith("Folder not found", Fails(ExtensionInstaller.LinkFolder(Path.Combine(root, "none"))));
        // Linking a folder of bare tabs is refused with a message naming the Tools.extension
        // folder it expects, and neither failed link adds a path.
        Assert.Contains("\"Tools.extension\"", Fails(ExtensionInstaller.LinkFolder(Tree(Path.Combine(root, "Tools")))));
        Assert.Empty(CAConfig.Current.CustomExtensionPaths);
        string ext = Ext(root);
        Assert.True(ExtensionInstaller.CopyFolder(ext, false).Success);
        // A second copy of the same extension fails instead of overwriting the first.
        Assert.Contains("already installed", Fails(ExtensionInstaller.CopyFolder(ext, false)));
    }

    [Fact]
    public void UpdateCheckerReadsANewerAndTheSameVersionAndReportsAnUnreachableServer()
    {
        TestEnv.Fresh();
        // new.json uses version, download_url and notes, while same.json uses latest with the
        // running version, so both field names are expected to be read.
        using var web = new Loopback(new()
        {
            ["/new.json"] = Encoding.UTF8.GetBytes("{\"version\":\"v999.0\",\"download_url\":\"d\",\"notes\":[\"n\"]}"),
            ["/same.json"] = Encoding.UTF8.GetBytes("{\"latest\":\"" + Paths.Version + "\"}"),
        });
        var info = Check(web.Url + "new.json");
        Assert.Equal((true, "v999.0", "d", "n"), (info.UpdateAvailable, info.Latest, info.DownloadUrl, info.Notes.Single()));
        info = Check(web.Url + "same.json");
        Assert.Equal((false, Paths.Version, null), (info.UpdateAvailable, info.Latest, info.Error));
        // The port was free when checked and nothing listens on it, so Check is expected to set
        // Error and leave Latest null.
        info = Check("http://127.0.0.1:" + Loopback.FreePort() + "/v.json");
        Assert.NotNull(info.Error);
        Assert.Null(info.Latest);
    }

    /// <summary>
    /// Null when the name is absent, which lets the remove test assert that an extension is gone.
    /// </summary>
    static ExtensionInfo Loaded(string name) => ExtensionParser.LoadAll().SingleOrDefault(e => e.Name == name);

    static void AssertUser(string name)
    {
        var e = Loaded(name);
        Assert.Equal((ExtensionOrigin.User, Path.Combine(Paths.UserExtensionsDir, name + ".extension")), (e.Origin, e.Directory));
    }

    static string Fails(InstallResult r)
    {
        Assert.False(r.Success);
        return r.Message;
    }

    /// <summary>Writes T.tab/P.panel/button.pushbutton/script.py under dir; returns dir.</summary>
    static string Tree(string dir, string button = "B")
    {
        TestEnv.Write(Path.Combine(dir, "T.tab", "P.panel", button + ".pushbutton", "script.py"), "print(1)");
        return dir;
    }

    static string Ext(string root, string name = "X") => Tree(Path.Combine(root, name + ".extension"));

    static string Zip(string dir)
    {
        // CreateFromDirectory without the base-directory flag stores the folder's contents at the
        // zip root. Callers therefore pass the parent folder when the archive must contain an
        // .extension folder.
        ZipFile.CreateFromDirectory(dir, dir + ".zip");
        return dir + ".zip";
    }

    /// <summary>Makes dir a git repository with one commit of its files; returns dir.</summary>
    static string Repo(string dir)
    {
        foreach (var args in new[] { "init -q", "add -A", "commit -qm c" })
        {
            // The identity is given per command with -c so the commit works without any global git
            // config. A non-zero exit fails the test at once.
            var psi = new ProcessStartInfo("git", "-c user.name=t -c user.email=t@t " + args) { WorkingDirectory = dir };
            using var p = Process.Start(psi);
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
        return dir;
    }

    static UpdateInfo Check(string url)
    {
        // The variable is cleared in finally so a failing check cannot leave later tests pointed
        // at this server.
        Environment.SetEnvironmentVariable("EVROLIN_UPDATE_URL", url);
        try { return UpdateChecker.Check(); }
        finally { Environment.SetEnvironmentVariable("EVROLIN_UPDATE_URL", null); }
    }

    /// <summary>Serves fixed bytes per path on a free 127.0.0.1 port; stops on Dispose or after 60 s.</summary>
    sealed class Loopback : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public Loopback(Dictionary<string, byte[]> files)
        {
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Requests are served one at a time. GetContextAsync throws once the listener is
            // closed, and that ends the loop.
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = await _listener.GetContextAsync(); } catch { return; }
                    c.Response.KeepAlive = false;
                    // On a miss TryGetValue leaves body null, so a 404 goes out with an empty
                    // body.
                    c.Response.StatusCode = files.TryGetValue(c.Request.Url.AbsolutePath, out var body) ? 200 : 404;
                    if (body != null) c.Response.OutputStream.Write(body);
                    c.Response.Close();
                }
            });
            // The timed Dispose stops the server even if a test never disposes it.
            Task.Delay(60000).ContinueWith(_ => Dispose());
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick an unused loopback port, and stopping the
            // listener frees it for the caller to bind.
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return port;
        }

        public void Dispose()
        {
            // The lock and the IsListening check let both the timer and the using block call
            // Dispose without closing the listener twice.
            lock (_listener) if (_listener.IsListening) _listener.Close();
        }
    }
}
