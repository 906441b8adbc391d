/*
 * Runs Python source through engines from EngineManager and checks exit codes, output, state kept
 * between runs, and the invoke-button path that loads a compiled command class. Run writes each
 * script as script.py in a new button folder under Demo.extension and hands the engine a request
 * dictionary. The engine writes results back into that dictionary, such as Traceback on failure.
 * EchoCommand is the compiled command that the invoke tests load from this test assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Api;
using EvroLin.Commands;
using EvroLin.Extensions;
using EvroLin.Scripting;
using Xunit;

namespace EvroLin.Tests;

public class EchoCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Appends rather than replaces, so the test sees both the text it passed in and the
        // application's version string.
        message += " ran on " + commandData.Application.Application.VersionNumber;
        return Result.Succeeded;
    }
}

public class ScriptingTests
{
    /// <summary>
    /// One shared command data with a fake application serves every script run and invoke.
    /// </summary>
    private static readonly ExternalCommandData Data = new ExternalCommandData { Application = new UIApplication(new Application("2026")) };

    /// <summary>Writes the script as a bundle's script.py and runs it with the request ScriptExecutor builds.</summary>
    private static (int Code, string Out, string Err, IDictionary<string, object> Request) Run(EngineProxy engine, string source, string key = null, bool debug = false)
    {
        // A GUID folder per call gives each run its own script path and command folder.
        string script = TestEnv.Write(Path.Combine(TestEnv.Root, "Demo.extension", "Tab.tab", "Panel.panel", Guid.NewGuid().ToString("N") + ".pushbutton", "script.py"), source);
        var output = new StringWriter();
        var errors = new StringWriter();
        var request = new Dictionary<string, object>
        {
            { "ScriptPath", script },
            { "EngineKey", key },
            { "SearchPaths", new[] { Path.GetDirectoryName(script), Path.Combine(TestEnv.Root, "Demo.extension", "lib") } },
            { "Builtins", new Dictionary<string, object> { { "__revit__", Data.Application }, { "__evrolin__", EvroLinHost.Instance }, { "__commandpath__", Path.GetDirectoryName(script) } } },
            { "Argv", new[] { script, "-x" } },
            { "Output", output },
            { "ErrorOutput", errors },
            { "Debug", debug },
            { "References", new[] { typeof(Document).Assembly, typeof(ScriptExecutor).Assembly } },
        };
        return (engine.Run(request), output.ToString(), errors.ToString(), request);
    }

    [Fact]
    public void ScriptSeesBuiltinsSearchPathsArgvAndTheHost()
    {
        string root = TestEnv.Fresh();
        TestEnv.Write(Path.Combine(root, "Demo.extension", "lib", "helper.py"), "def greet(n):\n    return 'hi ' + n\n");
        // The host's extension list is set to a single Demo entry, so GetExtensionNames is
        // expected to return exactly Demo.
        LoaderRuntime.Extensions = new List<ExtensionInfo> { new ExtensionInfo { Name = "Demo" } };
        var engine = EngineManager.Get("ipy2");
        // Asking for ipy2 yields the engine whose Id is ipy3.
        Assert.Equal("ipy3", engine.Id);

        var r = Run(engine, string.Join("\n",
            "import sys, helper",
            "from Autodesk.Revit.DB import *",
            "print(helper.greet('Demo'), __name__, __file__ == sys.argv[0], sys.argv[1:], __commandpath__.endswith('.pushbutton'))",
            "print(__revit__.Application.VersionNumber, ElementId(7).Value, 'caf\u00e9')",
            "print(__evrolin__.GetConfigFile('a/b'))",
            "print(list(__evrolin__.GetExtensionNames(False)))",
            "sys.stderr.write('careful\\n')"));

        Assert.Equal(0, r.Code);
        Assert.Contains("hi Demo __main__ True ['-x'] True", r.Out);
        Assert.Contains("2026 7 caf\u00e9", r.Out);
        // GetConfigFile is expected to turn the slash in a/b into an underscore and add .json.
        Assert.Contains("a_b.json", r.Out);
        Assert.Contains("['Demo']", r.Out);
        Assert.Equal("careful\n", r.Err);
    }

    [Fact]
    public void FailuresGiveOneWithTracebackAndExitZeroIsSuccess()
    {
        TestEnv.Fresh();
        var engine = EngineManager.Get(null);

        var r = Run(engine, "def f():\n    raise ValueError('boom')\nf()\n");
        // An uncaught exception returns 1 and leaves the traceback text in the request.
        Assert.Equal(1, r.Code);
        Assert.Contains("ValueError: boom", (string)r.Request["Traceback"]);

        Assert.Equal(0, Run(engine, "import sys\nsys.exit()\n").Code);
        // sys.exit() with no code counts as success, while any non-zero code, such as 3, is
        // reported as 1 rather than passed through.
        Assert.Equal(1, Run(engine, "import sys\nsys.exit(3)\n").Code);
    }

    [Fact]
    public void EngineKeyKeepsStateBetweenRunsAndDebugOrNullKeyStartsFresh()
    {
        TestEnv.Fresh();
        var engine = EngineManager.Get("ipy3");
        engine.Reset();
        // The counter lives on builtins, so it grows only when the engine reuses state from an
        // earlier run.
        const string count = "import builtins\nbuiltins.hits = getattr(builtins, 'hits', 0) + 1\nprint(hits)\n";

        // Runs under key k share state, so the count rises to 2. Debug mode or a null key start
        // from 1 each time, and Reset clears what k held.
        Assert.Equal("1\n", Run(engine, count, "k").Out);
        Assert.Equal("2\n", Run(engine, count, "k").Out);
        Assert.Equal("1\n", Run(engine, count, "k", debug: true).Out);
        Assert.Equal("1\n", Run(engine, count).Out);
        Assert.Equal("1\n", Run(engine, count).Out);
        engine.Reset();
        Assert.Equal("1\n", Run(engine, count, "k").Out);
    }

    [Fact]
    public void UnknownEngineIdThrowsButStillHasADisplayName()
    {
        Assert.Throws<NotSupportedException>(() => EngineManager.Get("lua"));
        // Unknown ids still get a display name, and ipy2 shows the same name as ipy3.
        Assert.Equal("IronPython 3.4", EngineManager.EngineDisplayName("lua"));
        Assert.Equal("IronPython 3.4", EngineManager.EngineDisplayName("ipy2"));
    }

    [Fact]
    public void InvokeButtonRunsTheCommandClassFromItsAssembly()
    {
        TestEnv.Fresh();
        string asm = typeof(EchoCommand).Assembly.Location;
        // AssemblyPath is a bare file name here, resolved against the node's Directory.
        var node = new UiNode { Directory = Path.GetDirectoryName(asm), AssemblyPath = Path.GetFileName(asm), CommandClass = typeof(EchoCommand).FullName };
        string message = "echo";

        Assert.Equal(Result.Succeeded, InvokeExecutor.Execute(node, Data, ref message, new ElementSet()));
        Assert.Equal("echo ran on 2026", message);
    }

    [Fact]
    public void InvokeButtonFailsForMissingAssemblyMissingClassOrNonCommand()
    {
        TestEnv.Fresh();
        string asm = typeof(EchoCommand).Assembly.Location;
        // Each case pairs a bad node with text its failure message must contain: a missing file,
        // no assembly path at all, a class the assembly lacks, and a type that is not a command.
        // In the last two, the absolute AssemblyPath loads despite Directory pointing elsewhere.
        var cases = new[]
        {
            (new UiNode { Directory = TestEnv.Root, AssemblyPath = "Missing.dll", CommandClass = typeof(EchoCommand).FullName }, "Assembly not found"),
            (new UiNode { Directory = TestEnv.Root, CommandClass = typeof(EchoCommand).FullName }, "Assembly not found"),
            (new UiNode { Directory = TestEnv.Root, AssemblyPath = asm, CommandClass = "EvroLin.Tests.Nope" }, "not found in"),
            (new UiNode { Directory = TestEnv.Root, AssemblyPath = asm, CommandClass = typeof(ScriptingTests).FullName }, "is not an IExternalCommand"),
        };
        foreach (var (node, expected) in cases)
        {
            string message = null;
            Assert.Equal(Result.Failed, InvokeExecutor.Execute(node, Data, ref message, new ElementSet()));
            Assert.Contains(expected, message);
        }
    }
}
