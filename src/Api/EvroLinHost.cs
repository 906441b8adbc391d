/*
 * EvroLinHost is one shared object that scripts use to read install and user paths, look up
 * extensions, write to the log, show message and input dialogs, pick files and folders, and attach
 * their own WPF windows to the Revit main window. NewOutput returns a ScriptOutput, which buffers
 * text through two OutputTextWriter instances that pass finished lines back to AppendText. All
 * window work is marshalled to the dispatcher of the thread that built the ScriptOutput, and the
 * window is only created on the first write. ElementLinks selects and zooms to element ids through
 * one shared Revit external event, which its EnsureCreated (called by every ScriptOutput
 * constructor) must create before Select does anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Core;
using EvroLin.UI;
using Microsoft.Win32;

namespace EvroLin.Api;

/// <summary>
/// Singleton bridge exposed to scripts.
/// </summary>
public sealed class EvroLinHost
{
    public static readonly EvroLinHost Instance = new();

    /// <summary>
    /// Private, so scripts reach the host only through Instance.
    /// </summary>
    private EvroLinHost() { }

    public string Version => Paths.Version;
    public int RevitYear => LoaderRuntime.RevitYear;
    public string InstallDir => Paths.InstallDir;
    public string UserDataDir => Paths.UserDataDir;
    public string UserExtensionsDir => Paths.UserExtensionsDir;
    public string LogsDir => Paths.LogsDir;
    public string DefaultEngine => CAConfig.Current.DefaultEngine;
    public IntPtr RevitWindowHandle => WindowHelper.RevitHandle;

    public string ScriptConfigDir => Paths.EnsureDir(Paths.ScriptConfigDir);
    public string GetConfigFile(string name)
    {
        // Each invalid file-name character becomes an underscore, and a null name becomes
        // "script", so "a//b:c" gives "a__b_c.json" in ScriptConfigDir.
        var safe = string.Join("_", (name ?? "script").Split(Path.GetInvalidFileNameChars()));
        return Path.Combine(ScriptConfigDir, safe + ".json");
    }

    /// <summary>
    /// With enabledOnly false every extension name is returned, in the order
    /// LoaderRuntime.Extensions holds them.
    /// </summary>
    public string[] GetExtensionNames(bool enabledOnly)
        => LoaderRuntime.Extensions.Where(e => !enabledOnly || e.Enabled).Select(e => e.Name).ToArray();

    public string GetExtensionPath(string name)
    {
        // Matching ignores case and the first match wins; an unknown name gives null.
        var ext = LoaderRuntime.Extensions.FirstOrDefault(e =>
            string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        return ext?.Directory;
    }

    public void Log(string level, string message)
    {
        // The level is matched case-insensitively; null or any unrecognised level logs as Info,
        // "warn"/"warning" as Warn and "error"/"critical" as Error.
        switch ((level ?? "info").ToLowerInvariant())
        {
            case "debug": Logger.Debug(message); break;
            case "warning":
            case "warn": Logger.Warn(message); break;
            case "error":
            case "critical": Logger.Error(message); break;
            default: Logger.Info(message); break;
        }
    }

    // ----- script UI -------------------------------------------------------

    public ScriptOutput NewOutput(string title)
        => new ScriptOutput(title, scriptDir: null, LoaderRuntime.UiApp);

    public void Toast(string message) => UI.Toast.Show(message, 3500);

    public void Alert(string message, string title, string details, bool isError)
        => UI.MessageDialog.Show(string.IsNullOrEmpty(title) ? "CA Tools" : title,
            message, details, isError, "OK");

    public string AskButtons(string message, string title, IEnumerable buttons)
    {
        // Null buttons give a single "OK"; each item is converted with Convert.ToString, so a null
        // item becomes an empty label.
        var list = buttons == null ? new[] { "OK" } :
            buttons.Cast<object>().Select(o => Convert.ToString(o)).ToArray();
        return UI.MessageDialog.Show(string.IsNullOrEmpty(title) ? "CA Tools" : title,
            message, null, false, list);
    }

    /// <summary>
    /// Any result other than the exact string "Yes" counts as No.
    /// </summary>
    public bool AskYesNo(string message, string title)
        => UI.MessageDialog.Show(string.IsNullOrEmpty(title) ? "CA Tools" : title,
            message, null, false, "Yes", "No") == "Yes";

    public string AskText(string prompt, string defaultValue, string title, bool multiline)
        => InputDialog.Ask(string.IsNullOrEmpty(title) ? "CA Tools" : title,
            prompt, defaultValue, multiline);

    public IList SelectFromList(IEnumerable items, string title, bool multiselect, string buttonName)
        => SelectFromListDialog.Ask(items,
            string.IsNullOrEmpty(title) ? "Select" : title, multiselect, buttonName);

    // ----- file dialogs ------------------------------------------------------

    /// <summary>Single-file picker.</summary>
    public string PickFile(string filter, string title, string initialDir)
    {
        // Uses the WPF dialog from Microsoft.Win32, whose ShowDialog returns a nullable bool,
        // hence the "== true" test; cancelling gives null.
        var dlg = new OpenFileDialog
        {
            Filter = NormalizeFilter(filter),
            Title = title ?? "Select file",
            Multiselect = false,
        };
        // A null, empty or nonexistent folder is ignored and the dialog keeps its own start
        // folder.
        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir)) dlg.InitialDirectory = initialDir;
        return dlg.ShowDialog() == true ? dlg.FileName : null;
    }

    public string[] PickFiles(string filter, string title, string initialDir)
    {
        var dlg = new OpenFileDialog
        {
            Filter = NormalizeFilter(filter),
            Title = title ?? "Select files",
            Multiselect = true,
        };
        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir)) dlg.InitialDirectory = initialDir;
        // Cancelling gives null, not an empty array.
        return dlg.ShowDialog() == true ? dlg.FileNames : null;
    }

    public string SaveFile(string filter, string defaultName, string title, string initialDir)
    {
        var dlg = new SaveFileDialog
        {
            Filter = NormalizeFilter(filter),
            FileName = defaultName ?? string.Empty,
            Title = title ?? "Save file",
        };
        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir)) dlg.InitialDirectory = initialDir;
        return dlg.ShowDialog() == true ? dlg.FileName : null;
    }

    public string PickFolder(string title, string initialDir)
        => FolderPicker.Pick(title, initialDir);

    // ----- window registration ------------------------------------------------

    /// <summary>Parent a script's WPF window to the Revit window (keep open over Revit).</summary>
    public void SetOwner(object window)
    {
        // Anything that is not a WPF Window is ignored without error.
        if (window is System.Windows.Window w)
            WindowHelper.SetOwner(w, WindowHelper.RevitHandle);
    }

    /// <summary>Track a script window while it is open.</summary>
    public void RegisterWindow(object window)
    {
        if (window is not System.Windows.Window w) return;
        // The Contains check keeps the window from being listed twice.
        if (!MessageDialog.ActiveCaWindows.Contains(w)) MessageDialog.ActiveCaWindows.Add(w);
        // The Closed handler removes the window from the list when the user or the script closes
        // it.
        w.Closed += (_, _) => MessageDialog.ActiveCaWindows.Remove(w);
    }

    public void UnregisterWindow(object window)
    {
        // The Closed handler added by RegisterWindow stays attached and runs its own Remove when
        // the window later closes.
        if (window is System.Windows.Window w) MessageDialog.ActiveCaWindows.Remove(w);
    }

    private static string NormalizeFilter(string filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return "All files (*.*)|*.*";
        if (filter.Contains("|")) return filter; // already a .NET filter string
        // A bare extension is expanded, for example "*.csv" trims to "csv" and gives "CSV files
        // (*.csv)|*.csv|All files (*.*)|*.*"; null or blank input gives the all-files filter, and
        // input already containing "|" passes through unchanged.
        var ext = filter.Trim().TrimStart('*').TrimStart('.');
        return $"{ext.ToUpperInvariant()} files (*.{ext})|*.{ext}|All files (*.*)|*.*";
    }
}

/// <summary>Modal folder picker owned by the Revit window.</summary>
public static class FolderPicker
{
    public static string Pick(string title, string initialDir)
    {
        using var dlg = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = title ?? "Select folder",
            ShowNewFolderButton = true,
        };
        if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir))
            dlg.SelectedPath = initialDir;
        // Wrapping the Revit handle makes the WinForms dialog modal to the Revit window; anything
        // but OK returns null.
        var owner = new Win32Owner(WindowHelper.RevitHandle);
        return dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK
            ? dlg.SelectedPath : null;
    }

    private sealed class Win32Owner : System.Windows.Forms.IWin32Window
    {
        public Win32Owner(System.IntPtr handle) { Handle = handle; }
        public System.IntPtr Handle { get; private set; }
    }
}

/// <summary>
/// Script output target bound to the dispatcher it was created on.
/// </summary>
public sealed class ScriptOutput
{
    private readonly string _title;
    private readonly string _scriptDir;
    /// <summary>
    /// Captured in the constructor; every window access goes through this dispatcher, so the
    /// creating thread must run it.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    /// <summary>
    /// Null until the first output and reset to null when the window closes, so a later write
    /// builds a new one.
    /// </summary>
    private OutputWindow _window;
    /// <summary>
    /// Set by Close and never cleared: after it, no window is created and text is discarded.
    /// </summary>
    private bool _closedByScript;
    /// <summary>
    /// MinValue means the first Pump is never throttled.
    /// </summary>
    private DateTime _lastPump = DateTime.MinValue;

    public ScriptOutput(string title, string scriptDir, UIApplication uiapp)
    {
        _title = string.IsNullOrWhiteSpace(title) ? "CA Tools" : title;
        _scriptDir = scriptDir;
        // Dispatcher.CurrentDispatcher creates a dispatcher for this thread if it has none.
        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        StdOut = new OutputTextWriter(this, isError: false);
        StdErr = new OutputTextWriter(this, isError: true);
        ElementLinks.EnsureCreated();
        // the window is created lazily on first output.
    }

    public TextWriter StdOut { get; private set; }
    public TextWriter StdErr { get; private set; }
    public bool HasWindow => _window != null;

    public void Print(object value)
    {
        // Invariant culture, so 1.5 prints as "1.5" whatever the locale; the text goes through
        // StdOut's line buffering.
        StdOut.WriteLine(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }

    public void PrintMarkdown(string markdown)
    {
        // Pending partial lines are flushed first so rich content lands below the text printed
        // before it.
        Flush();
        OnUi(w => w.AppendMarkdown(markdown));
    }

    public void PrintHtml(string html)
    {
        // strip tags down to readable text.
        var text = Regex.Replace(html ?? string.Empty, @"<br\s*/?>", "\n");
        // Break tags are turned into newlines before every other tag is stripped, then entities
        // decoded: "a<br/>&amp;b" prints "a" and "&b" on two lines.
        text = Regex.Replace(text, @"<[^>]+>", string.Empty);
        StdOut.WriteLine(WebUtility.HtmlDecode(text));
    }

    public void PrintTable(object rows, object headers, string title)
    {
        Flush();
        var data = new List<string[]>();
        // A string or a non-enumerable object gives an empty table; each row becomes one string
        // array, e.g. [[1,2],[3,null]] gives {"1","2"} and {"3",""}.
        if (rows is IEnumerable enumerable && rows is not string)
        {
            foreach (var r in enumerable) data.Add(ToStringArray(r));
        }
        // Null headers mean no header row.
        var head = headers == null ? null : ToStringArray(headers);
        OnUi(w => w.AppendTable(data, head, title));
    }

    public void PrintImage(string path, double maxWidth)
    {
        Flush();
        OnUi(w => w.AppendImage(path, maxWidth));
    }

    public void WriteError(string text)
    {
        StdErr.Write(text ?? string.Empty);
        // Adding a missing final newline makes the writer emit the text as complete lines; null
        // text still writes one blank error line. Flush and Show then put it in front of the user.
        if (!(text ?? string.Empty).EndsWith("\n", StringComparison.Ordinal)) StdErr.Write("\n");
        Flush();
        Show();
    }

    public string Linkify(object elements, string label)
    {
        var ids = new List<long>();
        CollectIds(elements, ids);
        if (string.IsNullOrEmpty(label))
            label = ids.Count == 1 ? ids[0].ToString(System.Globalization.CultureInfo.InvariantCulture) : ids.Count + " elements";
        // "|" and "⟧" are removed from the label because they delimit the token; ids 101 and 202
        // with no label give "⟦cat:link:101,202|2 elements⟧".
        label = label.Replace("|", "/").Replace("⟧", string.Empty);
        return "⟦cat:link:" + string.Join(",", ids.Select(i => i.ToString(System.Globalization.CultureInfo.InvariantCulture))) + "|" + label + "⟧";
    }

    /// <summary>
    /// show: false creates the window if needed but leaves it hidden.
    /// </summary>
    public void SetTitle(string title) => OnUi(w => w.SetTitleText(title), show: false);

    public void SetProgress(double value, double max)
    {
        // Forcing the pump skips the 120 ms throttle so the progress bar redraws on every call.
        OnUi(w => w.SetProgress(value, max), show: false);
        // keep the Revit UI responsive during long work.
        Pump(force: true);
    }

    public void ResetProgress()
    {
        // Unlike SetStatus and SetTitle, this never creates a window.
        if (_window != null) OnUi(w => w.SetProgress(0, 0), show: false);
    }

    public void SetStatus(string text) => OnUi(w => w.SetStatus(text), show: false);

    public void Show()
    {
        // Creates and shows the window if needed, and also restores it from minimised.
        OnUi(w =>
        {
            if (!w.IsVisible) w.Show();
            if (w.WindowState == System.Windows.WindowState.Minimized)
                w.WindowState = System.Windows.WindowState.Normal;
        });
    }

    public void Close()
    {
        _closedByScript = true;
        if (_window == null) return;
        // Invoke rather than OnUi, so closing never creates a window first.
        Invoke(() => _window.Close());
    }

    public void Clear()
    {
        if (_window != null) Invoke(() => _window.ClearOutput());
    }

    public string GetText()
    {
        if (_window == null) return string.Empty;
        string text = null;
        // If the window call throws, Invoke logs it and text stays null.
        Invoke(() => text = _window.GetPlainText());
        return text;
    }

    internal void AppendText(string text, bool isError)
    {
        // Output after Close is discarded. Empty text is a blank line, one that a bare print() wrote.
        if (text == null || _closedByScript) return;
        // CRLF is normalised and the text split per line: "a\n\nb" gives "a", "" and "b".
        var lines = text.Replace("\r\n", "\n").Split('\n');
        OnUi(w => w.AppendLines(lines, isError));
        // Not forced, so the nested pump runs at most once per 120 ms during heavy printing.
        Pump(force: false);
    }

    /// <summary>
    /// Emits partial lines that have no trailing newline yet.
    /// </summary>
    public void Flush()
    {
        ((OutputTextWriter)StdOut).FlushPending();
        ((OutputTextWriter)StdErr).FlushPending();
    }

    public void Finish()
    {
        Flush();
        // Only an existing window is updated: the progress bar is cleared and the status shows the
        // local finish time.
        if (_window != null)
            OnUi(w =>
            {
                w.SetProgress(0, 0);
                w.SetStatus("Finished " + DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            }, show: false);
    }

    /// <summary>
    /// Everything inside runs on the owning dispatcher; show defaults to true so a first write
    /// opens the window.
    /// </summary>
    private void OnUi(Action<OutputWindow> action, bool show = true)
    {
        Invoke(() =>
        {
            if (_window == null)
            {
                // nothing printed yet: only materialise the window on writes.
                if (_closedByScript) return;
                _window = new OutputWindow(_title, _scriptDir);
                WindowHelper.SetOwner(_window, WindowHelper.RevitHandle);
                // When the window is closed, the next output builds and shows a fresh one.
                _window.Closed += (_, _) => _window = null;
            }
            action(_window);
            if (show && !_window.IsVisible) _window.Show();
        });
    }

    private void Invoke(Action action)
    {
        try
        {
            // Runs inline on the owning thread, otherwise blocks in Dispatcher.Invoke; any
            // exception is logged at debug level and swallowed so a failed UI update never reaches
            // the script.
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.Invoke(action);
        }
        catch (Exception ex)
        {
            Logger.Debug("Output window update failed: " + ex.Message);
        }
    }

    private void Pump(bool force)
    {
        // Only pumps on the dispatcher thread while a window exists; unforced calls within 120 ms
        // of the last pump return at once.
        if (_window == null || !_dispatcher.CheckAccess()) return;
        var now = DateTime.Now;
        if (!force && (now - _lastPump).TotalMilliseconds < 120) return;
        _lastPump = now;
        try
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(f =>
                {
                    ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            // PushFrame runs a nested message loop until the Background-priority callback clears
            // Continue, so queued rendering and input run first.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
        catch { }
    }

    private static string[] ToStringArray(object row)
    {
        if (row == null) return Array.Empty<string>();
        // A string is one cell, not split into characters, even though it is enumerable.
        if (row is string s) return new[] { s };
        if (row is IEnumerable e)
            return e.Cast<object>()
                .Select(o => o == null ? string.Empty : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();
        // Null items in a row become empty cells; any other object becomes a single cell.
        return new[] { Convert.ToString(row, System.Globalization.CultureInfo.InvariantCulture) };
    }

    internal static void CollectIds(object value, List<long> ids)
    {
        if (value == null) return;
        if (value is ElementId eid) { ids.Add(ElementLinks.IdValue(eid)); return; }
        if (value is Element el) { ids.Add(ElementLinks.IdValue(el.Id)); return; }
        if (value is Reference r) { ids.Add(ElementLinks.IdValue(r.ElementId)); return; }
        // Strings are tested before IEnumerable so they are parsed as integers rather than walked
        // by character; a non-numeric string adds nothing.
        if (value is string str)
        {
            if (long.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n)) ids.Add(n);
            return;
        }
        if (value is IEnumerable enumerable)
        {
            // Nested collections are flattened recursively, in order.
            foreach (var o in enumerable) CollectIds(o, ids);
            return;
        }
        // Other values go through Convert.ToInt64, so 42.6 gives 43; objects that cannot convert
        // fall back to parsing their string form.
        try { ids.Add(Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture)); }
        catch
        {
            // last resort: a custom scripting object - use its string form if numeric.
            if (long.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n2))
                ids.Add(n2);
        }
    }
}

/// <summary>
/// Buffers writes and hands everything up to the last newline to ScriptOutput.AppendText, without
/// that newline: Write("ab\ncd") sends "ab" and keeps "cd".
/// </summary>
internal sealed class OutputTextWriter : TextWriter
{
    private readonly ScriptOutput _owner;
    private readonly bool _isError;
    private readonly StringBuilder _pending = new();
    /// <summary>
    /// Guards _pending; AppendText is called after the lock is released so dispatcher work never
    /// runs while holding it.
    /// </summary>
    private readonly object _sync = new();

    public OutputTextWriter(ScriptOutput owner, bool isError)
    {
        _owner = owner;
        _isError = isError;
    }

    public override Encoding Encoding => Encoding.UTF8;

    public override void Write(char value) => Write(value.ToString());

    public override void Write(string value)
    {
        // An empty write sends nothing; WriteLine("") writes "\n" and so sends an empty chunk,
        // which becomes a blank line.
        if (string.IsNullOrEmpty(value)) return;
        string chunk = null;
        lock (_sync)
        {
            _pending.Append(value);
            var text = _pending.ToString();
            var lastNl = text.LastIndexOf('\n');
            if (lastNl >= 0)
            {
                chunk = text.Substring(0, lastNl);
                _pending.Remove(0, lastNl + 1);
            }
            else if (_pending.Length > 8000)
            {
                chunk = text;
                _pending.Length = 0;
            }
        }
        if (chunk != null) _owner.AppendText(chunk, _isError);
    }

    public override void WriteLine(string value) => Write((value ?? string.Empty) + "\n");

    public override void Flush() => FlushPending();

    public void FlushPending()
    {
        string chunk = null;
        lock (_sync)
        {
            if (_pending.Length > 0)
            {
                chunk = _pending.ToString();
                _pending.Length = 0;
            }
        }
        if (chunk != null) _owner.AppendText(chunk, _isError);
    }
}

/// <summary>Modeless select-and-zoom support for links in script output.</summary>
public static class ElementLinks
{
    /// <summary>
    /// Static, so every ScriptOutput shares one event and handler.
    /// </summary>
    private static ExternalEvent _event;
    private static SelectHandler _handler;

    public static void EnsureCreated()
    {
        // Creates the event only once; if creation fails, _event stays null, Select does nothing
        // and a later call tries again.
        if (_event != null) return;
        try
        {
            _handler = new SelectHandler();
            _event = ExternalEvent.Create(_handler);
        }
        catch (Exception ex)
        {
            Logger.Warn("Cannot create element link event: " + ex.Message);
        }
    }

    public static void Select(IList<long> ids)
    {
        if (_event == null || _handler == null || ids == null || ids.Count == 0) return;
        // The ids are copied into the shared handler, so a second Select before Revit runs the
        // event replaces the first set.
        _handler.Ids = ids.ToList();
        _event.Raise();
    }

    public static long IdValue(ElementId id)
        => id.Value;

    public static ElementId ToId(long value)
        => new ElementId(value);

    private sealed class SelectHandler : IExternalEventHandler
    {
        public List<long> Ids = new();

        public void Execute(UIApplication app)
        {
            try
            {
                var uidoc = app.ActiveUIDocument;
                if (uidoc == null) return;
                var doc = uidoc.Document;
                // Ids not found in the active document are dropped; if none remain the user is
                // told and nothing is selected.
                var ids = Ids.Select(ToId).Where(id => doc.GetElement(id) != null).ToList();
                if (ids.Count == 0)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("CA Tools", "The linked element(s) were not found in the active document.");
                    return;
                }
                // Selects the found elements and asks Revit to show them in the view.
                uidoc.Selection.SetElementIds(ids);
                uidoc.ShowElements(ids);
            }
            catch (Exception ex)
            {
                Logger.Warn("Select linked elements failed: " + ex.Message);
            }
        }

        public string GetName() => "CA Tools - select linked elements";
    }
}
