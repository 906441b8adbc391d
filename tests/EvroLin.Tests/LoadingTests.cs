/*
 * Builds extension folder trees on disk and checks what ExtensionParser.LoadAll and CAConfig make
 * of them: tab, panel and button nodes, per-button settings read from type.yaml, warnings for
 * unreadable files, the origin given by each search root, and config round-trips. Each test starts
 * from TestEnv.Fresh, so the user, machine and bundled folders point at empty or test-owned
 * locations. Every config change is saved and followed by CAConfig.Invalidate before anything
 * loads it again.
 */
using System;
using System.IO;
using System.Linq;
using EvroLin.Core;
using EvroLin.Extensions;
using Xunit;

namespace EvroLin.Tests;

public class LoadingTests
{
    [Fact]
    public void ExtensionTreeParsesIntoTabsPanelsAndNodes()
    {
        TestEnv.Fresh();
        string ext = Path.Combine(Paths.UserExtensionsDir, "Demo.extension");
        string panelDir = Path.Combine(ext, "Demo.tab", "Main.panel");
        string a = Path.Combine(panelDir, "A.pushbutton");
        TestEnv.Write(Path.Combine(ext, "extension.json"), "{\"version\": \"1.2\", \"title\": \"Demo Tools\", \"engine\": \"IronPython 3.4\"}");
        TestEnv.Write(Path.Combine(ext, "startup.py"));
        Directory.CreateDirectory(Path.Combine(ext, "lib"));
        // The panel layout lists B, a separator, Grp, a slide-out marker and A in that order. The
        // unlisted children Bad and Z are expected to follow after the listed ones, as the
        // assertion on panel.Children shows.
        TestEnv.Write(Path.Combine(panelDir, "type.yaml"), "layout:\n  - B\n  - \"---\"\n  - Grp.pulldown\n  - \">>>\"\n  - A\n");
        foreach (string f in new[] { "script.py", "config.py", "icon.png" }) TestEnv.Write(Path.Combine(a, f));
        // The tooltip is a YAML block scalar, so its line break and final newline are kept, and
        // the # line is a comment. The engine spelling ipy27 is expected to come out as ipy2.
        TestEnv.Write(Path.Combine(a, "type.yaml"), "tooltip: |\n  Runs A\n  on the selection\n# note\ntitle: Run A\ncontext: selection\nengine: ipy27\nclean_engine: true\n");
        TestEnv.Write(Path.Combine(panelDir, "B.urlbutton", "type.yaml"), "hyperlink: http://127.0.0.1/\n");
        TestEnv.Write(Path.Combine(panelDir, "Grp.pulldown", "type.yaml"), "text_only: yes\n");
        TestEnv.Write(Path.Combine(panelDir, "Grp.pulldown", "Y.invokebutton", "type.yaml"), "assembly: My.dll\ncommand_class: My.Cmd\n");
        Directory.CreateDirectory(Path.Combine(panelDir, "Grp.pulldown", "X.pushbutton"));
        // A type.yaml holding a list instead of a map is expected to add one warning to Demo. The
        // button still loads, titled by its folder name and with no script.
        TestEnv.Write(Path.Combine(panelDir, "Bad.pushbutton", "type.yaml"), "- not\n- a map\n");
        // Z.stack and its button have no type.yaml, so both load from folder names alone.
        Directory.CreateDirectory(Path.Combine(panelDir, "Z.stack", "S.pushbutton"));
        // A .lib folder holding only lib loads as a library extension with no tabs.
        Directory.CreateDirectory(Path.Combine(Paths.UserExtensionsDir, "Shared.lib", "lib"));
        // Off has broken JSON and is disabled through config before loading. It is still expected
        // to appear, disabled, with one warning naming extension.json.
        TestEnv.Write(Path.Combine(Paths.UserExtensionsDir, "Off.extension", "extension.json"), "{ broken");
        CAConfig cfg = CAConfig.Load();
        cfg.GetState("Off", true).Enabled = false;
        cfg.Save();
        CAConfig.Invalidate();

        // Only User-origin results are kept, so extensions under the other search roots do not
        // enter the name list or the indexes used below.
        var all = ExtensionParser.LoadAll().Where(e => e.Origin == ExtensionOrigin.User).ToList();

        // The .extension and .lib suffixes are dropped from names.
        Assert.Equal(new[] { "Demo", "Off", "Shared" }, all.Select(e => e.Name));
        ExtensionInfo demo = all[0];
        // The engine text IronPython 3.4 from extension.json is expected to normalize to the id
        // ipy3.
        Assert.Equal(("Demo Tools", "1.2", "ipy3", ExtensionOrigin.User, true), (demo.DisplayName, demo.Version, demo.DefaultEngine, demo.Origin, demo.Enabled));
        Assert.Equal((Path.Combine(ext, "startup.py"), Path.Combine(ext, "lib")), (demo.StartupScript, demo.LibDir));
        UiNode tab = Assert.Single(demo.Tabs);
        UiNode panel = Assert.Single(tab.Children);
        Assert.Equal((NodeKind.Tab, "Demo", NodeKind.Panel, "Main"), (tab.Kind, tab.Title, panel.Kind, panel.Title));
        Assert.Equal(new[] { "B", "---", "Grp", ">>>", "A", "Bad", "Z" }, panel.Children.Select(c => c.Name));
        Assert.Equal(new[] { NodeKind.UrlButton, NodeKind.Separator, NodeKind.Pulldown, NodeKind.SlideOut, NodeKind.PushButton, NodeKind.PushButton, NodeKind.Stack },
            panel.Children.Select(c => c.Kind));
        Assert.All(panel.Children, c => Assert.Same(demo, c.Extension));

        UiNode run = panel.Children[4];
        Assert.Equal(("Run A", "selection", "ipy2", true), (run.Title, run.Context, run.Engine, run.CleanEngine));
        Assert.Equal("Runs A\non the selection\n", run.Tooltip);
        Assert.Equal((Path.Combine(a, "script.py"), Path.Combine(a, "config.py"), Path.Combine(a, "icon.png"), null),
            (run.ScriptPath, run.ConfigScriptPath, run.IconPath, run.IconDarkPath));
        // UniqueId joins the extension name with each folder name below it, keeping the folders'
        // suffixes.
        Assert.Equal("Demo/Demo.tab/Main.panel/A.pushbutton", run.UniqueId);
        Assert.Equal("http://127.0.0.1/", panel.Children[0].Hyperlink);
        UiNode grp = panel.Children[2];
        Assert.True(grp.DropdownTextOnly);
        Assert.Equal(new[] { NodeKind.PushButton, NodeKind.InvokeButton }, grp.Children.Select(c => c.Kind));
        Assert.Equal(("My.dll", "My.Cmd"), (grp.Children[1].AssemblyPath, grp.Children[1].CommandClass));
        Assert.Equal(NodeKind.PushButton, Assert.Single(panel.Children[6].Children).Kind);
        // The count of 6 is B, A, Bad, X and Y inside Grp, and S inside Z. Separators, slide-outs,
        // the pulldown and the stack are not counted.
        Assert.Equal(6, demo.ButtonCount);

        UiNode bad = panel.Children[5];
        Assert.Equal(("Bad", null), (bad.Title, bad.ScriptPath));
        Assert.Contains("type.yaml", Assert.Single(demo.Warnings));

        ExtensionInfo off = all[1];
        Assert.False(off.Enabled);
        Assert.Contains("extension.json", Assert.Single(off.Warnings));
        ExtensionInfo lib = all[2];
        Assert.True(lib.IsLibrary && lib.Tabs.Count == 0 && lib.LibDir != null);
    }

    [Fact]
    public void EachSearchRootGivesItsOriginAndTheFirstRootHoldingANameWins()
    {
        string root = TestEnv.Fresh();
        // A random suffix keeps these names apart from anything already present in the machine
        // folder, which lies outside the temp tree.
        string id = Guid.NewGuid().ToString("N").Substring(0, 6);
        string same = "Same" + id, machine = "Machine" + id;
        // The finally block deletes only what this test made, and removes the machine data folder
        // itself only if it did not exist beforehand.
        bool hadMachineDir = Directory.Exists(Paths.MachineDataDir);
        try
        {
            // The same name is placed under the bundled, machine, user and custom roots, and the
            // asserts expect just one result: the bundled copy.
            foreach (string dir in new[] { Paths.BundledExtensionsDir, Paths.MachineExtensionsDir, Paths.UserExtensionsDir, Path.Combine(root, "custom") })
            {
                Directory.CreateDirectory(Path.Combine(dir, same + ".extension"));
            }
            Directory.CreateDirectory(Path.Combine(Paths.MachineExtensionsDir, machine + ".extension"));
            Directory.CreateDirectory(Path.Combine(Paths.UserExtensionsDir, "Mine.extension"));
            Directory.CreateDirectory(Path.Combine(root, "linked", "Linked.extension"));
            Environment.SetEnvironmentVariable("EVROLIN_TEST_ROOT", root);
            CAConfig cfg = CAConfig.Load();
            // The second path is quoted, padded with spaces, written with forward slashes and an
            // environment variable, and names a single extension folder rather than a folder of
            // extensions. Linked is expected to load from it with Custom origin.
            cfg.CustomExtensionPaths.AddRange(new[] { Path.Combine(root, "custom"), " \"%EVROLIN_TEST_ROOT%/linked/Linked.extension\" " });
            cfg.Save();
            CAConfig.Invalidate();

            var all = ExtensionParser.LoadAll();

            ExtensionInfo first = Assert.Single(all, e => e.Name == same);
            Assert.Equal((ExtensionOrigin.Bundled, Path.Combine(Paths.BundledExtensionsDir, same + ".extension")), (first.Origin, first.Directory));
            Assert.Equal(ExtensionOrigin.Machine, all.Single(e => e.Name == machine).Origin);
            Assert.Equal(ExtensionOrigin.User, all.Single(e => e.Name == "Mine").Origin);
            Assert.Equal(ExtensionOrigin.Custom, all.Single(e => e.Name == "Linked").Origin);
        }
        finally
        {
            Directory.Delete(Path.Combine(Paths.MachineExtensionsDir, same + ".extension"));
            Directory.Delete(Path.Combine(Paths.MachineExtensionsDir, machine + ".extension"));
            if (!hadMachineDir) Directory.Delete(Paths.MachineDataDir, true);
        }
    }

    [Fact]
    public void ConfigIsSavedAndLoadedAgainAndUnreadableConfigGivesDefaults()
    {
        TestEnv.Fresh();
        CAConfig cfg = CAConfig.Load();
        cfg.DefaultEngine = "ipy2";
        cfg.CustomExtensionPaths.Add("%APPDATA%/tools");
        ExtensionState state = cfg.GetState("Tools", true);
        state.Enabled = false;
        state.Source = InstallSource.Git;
        state.InstalledAt = new DateTime(2026, 1, 2);
        cfg.Save();
        CAConfig.Invalidate();

        CAConfig back = CAConfig.Current;
        Assert.Equal(("ipy2", "%APPDATA%/tools"), (back.DefaultEngine, Assert.Single(back.CustomExtensionPaths)));
        // State lookup ignores case, so TOOLS finds the state saved under Tools, including its
        // source and install time.
        ExtensionState read = back.GetState("TOOLS", false);
        Assert.Equal((false, InstallSource.Git, new DateTime(2026, 1, 2)), (read.Enabled, read.Source, read.InstalledAt.Value));
        // With false, GetState returns null for an unknown name; with true, it creates a state
        // that starts out enabled.
        Assert.Null(back.GetState("Other", false));
        Assert.True(back.GetState("Other", true).Enabled);

        // An unreadable config file makes Load fall back to defaults, with no extensions, instead
        // of throwing.
        File.WriteAllText(Paths.ConfigFile, "{ not json");
        CAConfig defaults = CAConfig.Load();
        Assert.Equal((RuntimeInfo.DefaultEngine, "git", 0), (defaults.DefaultEngine, defaults.GitExecutable, defaults.Extensions.Count));
    }

    [Theory]
    [InlineData("IronPython 2.7", "ipy2")]
    [InlineData("ipy27", "ipy2")]
    [InlineData("ironpython3", "ipy3")]
    [InlineData(" IPY-3.4 ", "ipy3")]
    [InlineData("cpython", null)]
    [InlineData(null, null)]
    public void NormalizeEngineMapsTheSpellingsOfTheTwoEngines(string id, string expected)
    {
        // Spellings are trimmed and matched loosely. Null, and anything that is not one of the two
        // engines, give null.
        Assert.Equal(expected, CAConfig.NormalizeEngine(id));
    }
}
