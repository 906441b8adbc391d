using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using EvroLin.Core;
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;

namespace EvroLin.Scripting;

/// <summary>The Python engines scripts run on: IronPython 3, the one this build can offer.</summary>
public static class EngineManager
{
    private static readonly ConcurrentDictionary<string, ScriptEngine> Kept = new ConcurrentDictionary<string, ScriptEngine>();

    /// <summary>The engine for an id (null gives the default); an id that names no engine, or one not offered, throws.</summary>
    public static EngineProxy Get(string id)
    {
        string effective = RuntimeInfo.Effective(id);
        if (effective != "ipy3" || (!string.IsNullOrWhiteSpace(id) && CAConfig.NormalizeEngine(id) == null))
            throw new NotSupportedException("No engine \"" + id + "\": this build runs IronPython 3 only.");
        return new EngineProxy
        {
            Id = effective,
            Directory = Path.GetDirectoryName(typeof(Python).Assembly.Location),
            Description = EngineDisplayName(id),
            Run = Run,
            Reset = Kept.Clear,
        };
    }

    public static string EngineDisplayName(string id)
        => RuntimeInfo.Effective(id) == "ipy3" ? "IronPython " + typeof(Python).Assembly.GetName().Version.ToString(2) : "IronPython 2.7";

    /// <summary>Runs the request ScriptExecutor builds; 0 on success, else 1 with "Traceback" set.</summary>
    private static int Run(IDictionary<string, object> request)
    {
        var key = (string)request["EngineKey"];
        // Debug code is compiled by the engine, so a debug run keeps an engine of its own.
        var debug = (bool)request["Debug"];
        var engineOptions = new Dictionary<string, object> { ["Debug"] = debug };
        var engine = key == null ? Python.CreateEngine(engineOptions) : Kept.GetOrAdd(key + (debug ? "|debug" : ""), _ => Python.CreateEngine(engineOptions));
        string path = (string)request["ScriptPath"];
        engine.SetSearchPaths((string[])request["SearchPaths"]);
        foreach (var asm in (Assembly[])request["References"])
            engine.Runtime.LoadAssembly(asm);
        var builtins = Python.GetBuiltinModule(engine);
        foreach (var pair in (IDictionary<string, object>)request["Builtins"])
            builtins.SetVariable(pair.Key, pair.Value);
        var argv = new PythonList();
        foreach (var arg in (string[])request["Argv"])
            argv.append(arg);
        Python.GetSysModule(engine).SetVariable("argv", argv);
        engine.Runtime.IO.SetOutput(new WriterStream((TextWriter)request["Output"]), Encoding.UTF8);
        engine.Runtime.IO.SetErrorOutput(new WriterStream((TextWriter)request["ErrorOutput"]), Encoding.UTF8);
        try
        {
            var scope = Python.CreateModule(engine, "__main__", path);
            var options = (PythonCompilerOptions)engine.GetCompilerOptions(scope);
            options.ModuleName = "__main__";
            engine.CreateScriptSourceFromFile(path).Compile(options).Execute(scope);
            return ScriptExecutor.CodeSuccess;
        }
        catch (Exception ex)
        {
            // sys.exit(), sys.exit(0) and sys.exit(None) end the script normally.
            if (ex is SystemExitException exit && exit.GetExitCode(out _) == 0)
                return ScriptExecutor.CodeSuccess;
            request["Traceback"] = engine.GetService<ExceptionOperations>().FormatException(ex);
            return ScriptExecutor.CodeError;
        }
    }

    /// <summary>IronPython 3 writes UTF-8 bytes to its output stream; this passes them on as text.</summary>
    private sealed class WriterStream : Stream
    {
        private readonly TextWriter _writer;
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        public WriterStream(TextWriter writer) { _writer = writer; }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The decoder keeps a character split across two writes until its last byte comes.
            var chars = new char[_decoder.GetCharCount(buffer, offset, count)];
            _decoder.GetChars(buffer, offset, count, chars, 0);
            _writer.Write(chars);
        }

        // Text reaches the writer on every Write; the writer keeps its own unfinished line.
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
