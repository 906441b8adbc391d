/*
 * Runs scripts through a selectable engine for ribbon buttons and for extension startup. Both
 * entry points build a dictionary of named built-in values, an output object and an ordered,
 * de-duplicated list of library search paths, then pass them to Run. Run loads the engine, packs
 * everything into a request dictionary, and turns the engine's integer result into log entries and
 * user feedback. Runs that share an engine key can share engine state, and a null key is passed
 * when a clean engine is wanted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Api;
using EvroLin.Core;
using EvroLin.Extensions;

namespace EvroLin.Scripting
{
    /// <summary>
    /// Runs a script through an engine with CA Tools host semantics.
    /// </summary>
    public static class ScriptExecutor
    {
        public const int CodeSuccess = 0;
        public const int CodeError = 1;
        public const int CodeCancelled = 2;

        /// <summary>
        /// Always returns Succeeded. The script's own code is dropped, and failures surface only
        /// through the output window or a toast.
        /// </summary>
        public static Autodesk.Revit.UI.Result RunButton(
            UiNode node,
            string scriptPath,
            ExternalCommandData commandData,
            ElementSet elements,
            ScriptRunOptions options)
        {
            var uiapp = commandData.Application;
            var builtins = CreateBuiltins(uiapp, node.Extension, options);
            // These overwrite the null entries seeded by CreateBuiltins, so the keys exist on
            // every run but carry values only for button runs.
            builtins["__commandData__"] = commandData;
            builtins["__elements__"] = elements;
            builtins["__commandpath__"] = node.Directory;
            builtins["__commandname__"] = node.Title;
            builtins["__commandbundle__"] = node.Name;
            builtins["__commanduniqueid__"] = node.UniqueId;
            builtins["__configcommand__"] = options.IsConfigScript;

            var engineId = ResolveEngine(node);
            // Either the node's own flag or the global setting forces a clean engine, which passes
            // a null engine key below. Otherwise runs share one key per engine and extension, for
            // example "ipy2|MyExt".
            bool clean = node.CleanEngine || CAConfig.Current.CleanEngineEachRun;
            // Newlines in multi-line button titles are flattened to spaces for the output title.
            var output = new ScriptOutput(node.Title.Replace("\n", " "), node.Directory, uiapp);
            builtins["__output__"] = output;

            var searchPaths = BuildSearchPaths(node.Directory, node.Extension);
            Run(
                engineId,
                scriptPath,
                engineKey: clean ? null : engineId + "|" + node.Extension.Name,
                searchPaths,
                builtins,
                output,
                debug: options.CtrlClick);

            output.Finish();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Returns at once when the extension has no startup script, and catches and logs any
        /// exception. The engine comes from the extension default, then the global default, without
        /// the final "ipy2" fallback that ResolveEngine applies. The engine key is never null here.
        /// </summary>
        public static void RunStartup(ExtensionInfo ext, UIApplication uiapp)
        {
            if (ext.StartupScript == null) return;
            try
            {
                var builtins = CreateBuiltins(uiapp, ext, new ScriptRunOptions { IsStartupScript = true });
                builtins["__commandpath__"] = ext.Directory;
                builtins["__commandname__"] = ext.Name + " startup";
                var output = new ScriptOutput(ext.DisplayName + " - startup", ext.Directory, uiapp);
                builtins["__output__"] = output;
                string engine = ext.DefaultEngine ?? CAConfig.Current.DefaultEngine;
                var searchPaths = BuildSearchPaths(ext.Directory, ext);
                int code = Run(engine, ext.StartupScript, engineKey: engine + "|" + ext.Name, searchPaths, builtins, output, debug: false);
                output.Finish();
                Logger.Info("Startup script " + ext.StartupScript + " finished with code " + code);
            }
            catch (Exception ex)
            {
                Logger.Error("Startup script failed: " + ext.StartupScript, ex);
            }
        }

        /// <summary>
        /// Resolve a node's engine: per-script tag override → extension default → CAConfig default → ipy2.
        /// </summary>
        public static string ResolveEngine(UiNode node)
        {
            // The first non-null value wins. A node with no tag, in an extension whose default is
            // "cpy3", gets "cpy3" whatever the global default is.
            return node.Engine
                ?? node.Extension.DefaultEngine
                ?? CAConfig.Current.DefaultEngine
                ?? "ipy2";
        }

        /// <summary>
        /// Seeds every run with the same set of keys; the command-data and element entries start
        /// null. ext may be null, which gives a null extension name and path.
        /// </summary>
        private static Dictionary<string, object> CreateBuiltins(UIApplication uiapp, ExtensionInfo ext, ScriptRunOptions options)
        {
            return new Dictionary<string, object>
            {
                { "__revit__",            uiapp },
                { "__shiftclick__",       options.ShiftClick },
                { "__forceddebugmode__",  options.CtrlClick },
                { "__extension__",        ext != null ? ext.Name : null },
                { "__extensionpath__",    ext != null ? ext.Directory : null },
                { "__evrolin__",          EvroLinHost.Instance },
                { "__evrolinversion__",   Paths.Version },
                { "__revitversion__",     ExtensionParser.RevitYear },
                { "__startup__",          options.IsStartupScript },
                { "__commandData__",      null },
                { "__elements__",         null }
            };
        }

        /// <summary>
        /// The order sets lookup priority: script folder, this extension's lib, each enabled
        /// extension's lib, then the shared library folder. Add skips empty or missing directories
        /// and case-insensitive duplicates, so this extension's lib appears once even when it is
        /// also among the enabled extensions.
        /// </summary>
        private static string[] BuildSearchPaths(string scriptDir, ExtensionInfo ext)
        {
            var paths = new List<string>();
            void Add(string p)
            {
                if (!string.IsNullOrEmpty(p) && Directory.Exists(p) && !paths.Any(x => string.Equals(x, p, StringComparison.OrdinalIgnoreCase)))
                    paths.Add(p);
            }
            Add(scriptDir);
            if (ext != null) Add(ext.LibDir);
            foreach (var e in LoaderRuntime.Extensions.Where(e => e.Enabled))
                Add(e.LibDir);
            Add(Paths.PyLibDir);
            return paths.ToArray();
        }

        private static int Run(string engineId, string scriptPath, string engineKey, string[] searchPaths,
                               Dictionary<string, object> builtins, ScriptOutput output, bool debug)
        {
            EngineProxy engine;
            try
            {
                // If the engine fails to load, the error is written to the output and the error
                // code is returned before any request is built.
                engine = EngineManager.Get(engineId);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot load engine " + engineId, ex);
                output.WriteError("Cannot load " + EngineManager.EngineDisplayName(engineId) + " engine:\n" + ex.Message);
                return CodeError;
            }

            // Set here so that scripts see the engine id actually used, on button and startup runs
            // alike.
            builtins["__engine__"] = engineId;
            // The request doubles as a return channel: after the run, the engine may have added a
            // "Traceback" entry, which is read below.
            var request = new Dictionary<string, object>
            {
                { "ScriptPath",  scriptPath },
                { "EngineKey",   engineKey },
                { "SearchPaths", searchPaths },
                { "Builtins",    builtins },
                { "Argv",        new[] { scriptPath } },
                { "Output",      output.StdOut },
                { "ErrorOutput", output.StdErr },
                { "Debug",       debug },
                {
                    "References", new[] {
                        typeof(Autodesk.Revit.DB.Document).Assembly,
                        typeof(Autodesk.Revit.UI.UIApplication).Assembly,
                        typeof(ScriptExecutor).Assembly,
                        typeof(System.Windows.Window).Assembly,
                        typeof(System.Windows.UIElement).Assembly,
                        typeof(System.Windows.DependencyObject).Assembly,
                        typeof(System.Xml.XmlDocument).Assembly
                    }
                }
            };

            var started = DateTime.Now;
            int code;
            try
            {
                // Exceptions thrown by the engine host itself, as opposed to script errors
                // reported through the return code, are logged with the full exception text and
                // mapped to the error code.
                code = engine.Run(request);
            }
            catch (Exception ex)
            {
                Logger.Error("Engine host crashed running " + scriptPath, ex);
                output.WriteError("CA Tools engine error:\n" + ex);
                return CodeError;
            }

            if (code == CodeError)
            {
                object tb;
                string traceback = request.TryGetValue("Traceback", out tb) ? Convert.ToString(tb) : "Unknown error";
                Logger.Warn("Script error in " + scriptPath + ": " + traceback);
                // The traceback goes to the output window when the setting asks for it or a window
                // is already open. Otherwise only a short toast is shown.
                if (CAConfig.Current.ShowOutputOnError || output.HasWindow)
                    output.WriteError(traceback);
                else
                {
                    // Trimming before the split drops trailing newlines, so the toast shows the
                    // final message line, for example "NameError: x". It is titled with the
                    // script's folder name, so a script in "Do.pushbutton" shows "Do.pushbutton
                    // failed:".
                    var last = traceback.Trim().Split('\n').LastOrDefault() ?? traceback;
                    UI.Toast.Show(Path.GetFileName(Path.GetDirectoryName(scriptPath)) + " failed:\n" + last + "\n(details: Extensions > Logs)", 3500);
                }
            }

            // The time covers only the engine call, not engine loading. A cancelled run (code 2)
            // has no handling here beyond this log line.
            Logger.Debug("Ran " + scriptPath + " [" + engineId + "] code=" + code + " in " + (DateTime.Now - started).TotalMilliseconds.ToString("0") + " ms");
            return code;
        }
    }
}
