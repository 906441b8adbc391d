/*
 * Manages extensions in a window with four tabs: installed extensions with enable checkboxes,
 * install forms for folder, ZIP, Git and catalog entries, settings read from CAConfig, and the
 * newest log file. Install, update, copy, remove and save all go through Run, which executes the
 * job on a worker thread with the tabs disabled. On success Run reloads the folder list and both
 * grids. ShowCatalog rebuilds the catalog grid by matching the downloaded _entries against
 * _installed, so both LoadExtensions and LoadCatalogs end by calling it. The reload button sets
 * ReloadRequested before closing, and the caller reads it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EvroLin.Api;
using EvroLin.Commands;
using EvroLin.Core;
using EvroLin.Extensions;
using EvroLin.Scripting;

namespace EvroLin.UI;

/// <summary>
/// The Tools Manager: the installed extensions, the install sources, the settings and the log on
/// four tabs. Jobs run on a worker thread; "Reload Revit ribbon" closes with ReloadRequested set.
/// </summary>
public class ExtensionManagerWindow : Window
{
    readonly TabControl _tabs = new TabControl();
    readonly TextBlock _status = Theme.Label("", 12, false, Theme.Muted);
    readonly Button _reload;
    readonly DataGrid _extGrid, _catGrid;
    readonly TextBox _folder = Theme.TextBox(), _zip = Theme.TextBox(), _gitUrl = Theme.TextBox(),
                     _gitBranch = Theme.TextBox(), _log = Theme.TextBox();
    readonly CheckBox _overwrite = Theme.CheckBox("Overwrite an extension that is already installed", false);
    readonly TextBlock _gitInfo = Theme.Label("Looking for git …", 12, false, Theme.Muted),
                       _catInfo = Theme.Label("Loading catalogs …", 12, false, Theme.Muted),
                       _logFile = Theme.Label("", 12, false, Theme.Muted);
    readonly ComboBox _engine = new ComboBox { Width = 280, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4) };
    readonly ListBox _paths, _urls;
    /// <summary>
    /// Filled by LoadExtensions; ShowCatalog matches catalog entries against it to decide each
    /// row's status and whether installing overwrites.
    /// </summary>
    List<ExtensionInfo> _installed = new List<ExtensionInfo>();
    /// <summary>
    /// Replaced by each LoadCatalogs and empty until the first download finishes, so the catalog
    /// grid starts empty.
    /// </summary>
    List<CatalogEntry> _entries = new List<CatalogEntry>();

    public ExtensionManagerWindow(int page)
    {
        Theme.ApplyWindow(this, "CA Tools - Tools Manager", 1040, 700);
        MinWidth = 760; MinHeight = 560;

        // Extensions: the checkbox writes the enabled state at once; warnings show as the row's tooltip.
        var check = new FrameworkElementFactory(typeof(CheckBox));
        // With the PropertyChanged trigger each tick reaches ExtensionRow.Enabled at once instead
        // of waiting for a cell commit. Each row is built with Toggle as its callback in
        // LoadExtensions.
        check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Enabled") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        check.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        _extGrid = Table(Cells("On", check), Col("Name", "Name"), Col("Version", "Version"), Col("Author", "Author"),
                         Col("Tools", "Tools"), Col("Category", "Category"), Col("Source", "Source"),
                         Col("Location", "Location", true), Col("Warnings", "WarningText"));
        // The tooltip is set each time a row is loaded, so a reused row container gets the
        // warnings of its current item; null removes the tooltip when there are none.
        _extGrid.LoadingRow += (s, e) =>
        {
            var w = ((ExtensionRow)e.Row.Item).Info.Warnings;
            e.Row.ToolTip = w.Count == 0 ? null : string.Join("\n", w);
        };
        // Update, Remove and Open folder act on the selected row through WithSelected, which asks
        // for a selection when there is none.
        var extPage = Stack(Row(
            Theme.Button("Update", false, (s, e) => WithSelected(r => Run("Updating " + r.Name, p => ExtensionInstaller.Update(r.Info, p)))),
            Theme.Button("Remove", false, (s, e) => WithSelected(Remove)),
            Theme.Button("Open folder", false, (s, e) => WithSelected(r => CommandRunner.OpenFolder(r.Location))),
            Theme.Label("Tick to enable, untick to disable; hover a row to read its warnings.", 12, false, Theme.Muted)), _extGrid);

        // Install: local folder, ZIP, Git and the online catalogs.
        var action = new FrameworkElementFactory(typeof(Button));
        action.SetBinding(ContentControl.ContentProperty, new Binding("ActionText"));
        action.SetValue(StyleProperty, Theme.Button("").Style);
        action.SetValue(PaddingProperty, new Thickness(10, 2, 10, 2));
        // One template serves every row, so the handler finds its row through the clicked button's
        // DataContext.
        action.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
        {
            var r = (CatalogRow)((FrameworkElement)s).DataContext;
            // An entry that already matched an installed extension is installed with overwrite on,
            // so the same button installs or updates.
            Run(r.ActionText + " " + r.Name, p => ExtensionInstaller.InstallCatalogEntry(r.Entry, overwrite: r.Installed != null, p));
        }));
        _catGrid = Table(Cells("", action), Col("Name", "Name"), Col("Version", "Version"), Col("Author", "Author"),
                         Col("Status", "Status"), Col("Catalog", "Catalog"), Col("Description", "Description", true));
        _gitBranch.Width = 140;
        // Each button reads its text boxes and Overwrite into locals before calling Run, because
        // the job runs on a worker thread and WPF controls may only be read on the UI thread.
        var installPage = Stack(
            Section("Local folder (holding *.extension folders): Link follows its changes, Copy takes a snapshot",
                Line(_folder, Theme.Button("Browse…", false, (s, e) => Pick(_folder, "Select the extension folder")),
                     Theme.Button("Link", true, (s, e) => { var f = _folder.Text; Run("Linking " + f, p => ExtensionInstaller.LinkFolder(f)); }),
                     Theme.Button("Copy", true, (s, e) => { var f = _folder.Text; var o = Overwrite; Run("Copying " + f, p => ExtensionInstaller.CopyFolder(f, o)); }))),
            Section("ZIP file or URL",
                Line(_zip, Theme.Button("Browse…", false, (s, e) => BrowseZip()),
                     Theme.Button("Install", true, (s, e) => { var z = _zip.Text; var o = Overwrite; Run("Installing " + z, p => ExtensionInstaller.InstallZip(z, o, p)); }))),
            Section("Git repository URL and branch (empty: the default branch)",
                Line(_gitUrl, Theme.Label("Branch", 12, false, Theme.Muted), _gitBranch,
                     Theme.Button("Install", true, (s, e) => { var u = _gitUrl.Text; var b = _gitBranch.Text; var o = Overwrite; Run("Installing " + u, p => ExtensionInstaller.InstallGit(u, b, o, p)); })),
                _gitInfo),
            _overwrite,
            Section("Online catalogs", _catInfo, _catGrid));

        // Settings: read fresh from config.json, written back by Save.
        var cfg = CAConfig.Load();
        // When IronPython 2 is marked broken only ipy3 is offered; scripts asking for ipy2 then
        // run on IronPython 3, as the label below says.
        foreach (var id in RuntimeInfo.Ipy2Broken ? new[] { "ipy3" } : new[] { "ipy2", "ipy3" })
        {
            _engine.Items.Add(new ComboBoxItem { Content = EngineManager.EngineDisplayName(id), Tag = id });
            // Items.Count - 1 is the index of the item just added, so the engine matching the
            // effective configured default becomes the selection.
            if (id == RuntimeInfo.Effective(cfg.DefaultEngine)) _engine.SelectedIndex = _engine.Items.Count - 1;
        }
        // The trailing empty Border is the last child of Stack and fills the leftover space, so
        // the sections above keep their natural height.
        var settingsPage = Stack(
            Section("Default Python engine (for scripts that do not name one)", _engine,
                Theme.Label(RuntimeInfo.Ipy2Broken ? "IronPython 2 does not run on .NET " + RuntimeInfo.Major + "; scripts asking for it run on IronPython 3." : "",
                            12, false, Theme.Muted)),
            ListEditor("Extension folders searched besides the standard ones", cfg.CustomExtensionPaths, out _paths,
                       () => FolderPicker.Pick("Add an extension folder", null)),
            ListEditor("Catalog URLs (JSON lists of installable extensions)", cfg.CatalogUrls, out _urls,
                       () => InputDialog.Ask("Add catalog", "URL or path of a catalog JSON file:", "", false)),
            Row(Theme.Button("Save", true, (s, e) => SaveSettings()),
                Theme.Label("Saved to " + Paths.ConfigFile, 12, false, Theme.Muted)),
            new Border());

        // Logs: the newest log file, read-only.
        _log.IsReadOnly = true;
        _log.FontFamily = Theme.MonoFont;
        _log.FontSize = 12;
        _log.TextWrapping = TextWrapping.NoWrap;
        _log.VerticalContentAlignment = VerticalAlignment.Top;
        _log.VerticalScrollBarVisibility = _log.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        var logPage = Stack(Row(Theme.Button("Refresh", false, (s, e) => LoadLog()),
                                Theme.Button("Open folder", false, (s, e) => CommandRunner.OpenFolder(Paths.EnsureDir(Paths.LogsDir))),
                                _logFile), _log);

        // The tab order fixes the page index passed to the constructor: 0 Extensions, 1 Install, 2
        // Settings, 3 Logs.
        foreach (var (name, content) in new[] { ("Extensions", extPage), ("Install", installPage), ("Settings", settingsPage), ("Logs", logPage) })
        {
            content.Margin = new Thickness(12);
            _tabs.Items.Add(new TabItem { Header = name, Content = content });
        }
        _tabs.SelectedIndex = page;

        // ReloadRequested is set before Close so it is already true when the caller looks after
        // the window has closed.
        _reload = Theme.Button("Reload Revit ribbon", true, (s, e) => { ReloadRequested = true; Close(); });
        var bar = Line(_status, _reload, Theme.Button("Close", false, (s, e) => Close()));
        bar.Margin = new Thickness(12, 6, 12, 8);
        var header = Theme.Header("Tools Manager", "Install, update, enable, disable and remove extensions");
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(bar, Dock.Bottom);
        // _tabs is added last, so it fills the space between the header docked on top and the bar
        // docked at the bottom.
        Content = new DockPanel { Children = { header, bar, _tabs } };

        // Installed extensions and the log are read synchronously before the window shows; the
        // slower git lookup and catalog download wait for Loaded.
        LoadExtensions();
        LoadLog();
        // Git lookup and catalog downloads may take a while, so they start once the window shows.
        Loaded += (s, e) => { CheckGit(); LoadCatalogs(); };
    }

    public bool ReloadRequested { get; private set; }

    bool Overwrite => _overwrite.IsChecked == true;

    // ---------- Jobs ----------

    /// <summary>
    /// Runs an install job on a worker thread with its progress in the status line and the tabs
    /// disabled, then shows its message; a success reloads the lists and calls then.
    /// </summary>
    async void Run(string what, Func<IProgress<string>, InstallResult> job, Action then = null)
    {
        // Disabling the tabs and the reload button keeps a second job or a reload from starting
        // while this one runs; Close stays enabled.
        _tabs.IsEnabled = _reload.IsEnabled = false;
        _status.Text = what + " …";
        // Progress is created on the UI thread, so reports from the worker are posted back to it
        // and can set the status text.
        var progress = new Progress<string>(t => _status.Text = t);
        InstallResult r;
        // An exception thrown by the job resurfaces at the await and becomes a failed result with
        // the same text in the log and the dialog.
        try { r = await Task.Run(() => job(progress)); }
        catch (Exception ex)
        {
            Logger.Error(what + " failed", ex);
            r = InstallResult.Fail(what + " failed: " + ex.Message);
        }
        _tabs.IsEnabled = _reload.IsEnabled = true;
        _status.Text = "";
        if (r.Success)
        {
            // Links and removals change the folder list, so Save must not write an old one back.
            _paths.Items.Clear();
            // The folder list is reloaded from config.json before the grids, so a later Save
            // writes the current list.
            foreach (var f in CAConfig.Load().CustomExtensionPaths) _paths.Items.Add(f);
            LoadExtensions();
            Hint();
            // The then step runs before the result dialog; SaveSettings uses it to reload the
            // catalogs.
            then?.Invoke();
        }
        // The message is shown on success and on failure, and a failure is styled as an error.
        MessageDialog.Show("CA Tools", r.Message, null, !r.Success, "OK");
    }

    void Hint() => _status.Text = "Press \"Reload Revit ribbon\" to apply the changes.";

    void WithSelected(Action<ExtensionRow> act)
    {
        // The selection check also covers a null SelectedItem.
        if (_extGrid.SelectedItem is ExtensionRow r) act(r);
        else _status.Text = "Select an extension first.";
    }

    void Remove(ExtensionRow r)
    {
        // The job starts only when the dialog returns "Remove"; Cancel, Escape or closing the
        // dialog returns something else and nothing happens.
        if (MessageDialog.Show("Remove extension", "Remove '" + r.Name + "'?\n" + r.Location, null, false, "Remove", "Cancel") == "Remove")
            Run("Removing " + r.Name, p => ExtensionInstaller.Remove(r.Info));
    }

    /// <summary>
    /// Called straight from the row's checkbox on the UI thread, without Run, so the grids are not
    /// reloaded after a toggle.
    /// </summary>
    void Toggle(ExtensionRow r, bool enabled)
    {
        try
        {
            ExtensionInstaller.SetEnabled(r.Info.Name, enabled);
            Hint();
        }
        catch (Exception ex) { MessageDialog.Show("CA Tools", "Cannot save the change: " + ex.Message, null, true, "OK"); }
    }

    void SaveSettings()
    {
        // The engine, folders and URLs are read on the UI thread before the job starts, because
        // the worker cannot touch the controls.
        var engine = (string)((ComboBoxItem)_engine.SelectedItem).Tag;
        var paths = _paths.Items.Cast<string>().ToList();
        var urls = _urls.Items.Cast<string>().ToList();
        Run("Saving settings", p =>
        {
            // The config is loaded fresh and only these three fields change, so other settings in
            // config.json keep their stored values.
            var cfg = CAConfig.Load();
            cfg.DefaultEngine = engine;
            cfg.CustomExtensionPaths = paths;
            cfg.CatalogUrls = urls;
            cfg.Save();
            // Invalidate follows Save and comes before LoadCatalogs, which runs as the then step
            // and reads CAConfig.Current.
            CAConfig.Invalidate();
            return new InstallResult { Success = true, Message = "Settings saved." };
        }, LoadCatalogs);
    }

    // ---------- Loading ----------

    void LoadExtensions()
    {
        // Loading runs on the UI thread; the rows wrap the parsed ExtensionInfo objects, and
        // ShowCatalog then re-pairs the catalog rows with the new list.
        _installed = ExtensionParser.LoadAll();
        _extGrid.ItemsSource = _installed.Select(i => new ExtensionRow(i, Toggle)).ToList();
        ShowCatalog();
    }

    /// <summary>
    /// Each entry is paired with the first installed extension whose Name or recorded CatalogId
    /// equals the entry's name, ignoring case, or with null. For example, entry "Foo" matches an
    /// installed "foo".
    /// </summary>
    void ShowCatalog() => _catGrid.ItemsSource = _entries
        .Select(e => new CatalogRow(e, _installed.FirstOrDefault(i => string.Equals(i.Name, e.Name, StringComparison.OrdinalIgnoreCase)
                                                                     || string.Equals(i.State?.CatalogId, e.Name, StringComparison.OrdinalIgnoreCase))))
        .ToList();

    async void LoadCatalogs()
    {
        _catInfo.Text = "Loading catalogs …";
        _catInfo.Foreground = Theme.Muted;
        var errors = new List<string>();
        // The URLs are copied to a list on the UI thread so the worker does not enumerate the
        // config's own list.
        var urls = CAConfig.Current.CatalogUrls.ToList();
        _entries = await Task.Run(() => Catalog.LoadAll(urls, errors));
        // Errors take precedence over counts. For example, three entries and no errors show "3
        // extension(s) in the catalogs."
        _catInfo.Text = errors.Count > 0 ? "Catalog errors:\n" + string.Join("\n", errors)
                      : _entries.Count == 0 ? "No catalog entries. Add catalog URLs in Settings."
                      : _entries.Count + " extension(s) in the catalogs.";
        // The foreground was reset to Muted at the start, so a later load without errors drops the
        // error color.
        if (errors.Count > 0) _catInfo.Foreground = Theme.Error;
        ShowCatalog();
    }

    async void CheckGit()
    {
        string version = null;
        // The awaited task has finished when the await returns, so the out value written on the
        // worker is readable here.
        bool found = await Task.Run(() => ExtensionInstaller.GitAvailable(out version));
        _gitInfo.Text = found ? "Found " + version + ": the repository is cloned."
                              : "git not found: the repository is downloaded as an archive (GitHub, GitLab, Bitbucket).";
        _gitInfo.Foreground = found ? Theme.Success : Theme.Warning;
    }

    void LoadLog()
    {
        // The newest log is the one most recently written, by LastWriteTimeUtc; a missing logs
        // folder gives null.
        var newest = Directory.Exists(Paths.LogsDir)
            ? new DirectoryInfo(Paths.LogsDir).GetFiles("*.log").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
            : null;
        _logFile.Text = newest?.FullName ?? "No log file in " + Paths.LogsDir;
        // A file that cannot be read puts the error text in the box instead of the log.
        try { _log.Text = newest == null ? "" : File.ReadAllText(newest.FullName); }
        catch (Exception ex) { _log.Text = "Cannot read the log: " + ex.Message; }
        // Scrolling to the end shows the latest entries first.
        _log.ScrollToEnd();
    }

    void Pick(TextBox box, string title)
    {
        var f = FolderPicker.Pick(title, box.Text);
        // A null result leaves the box's text unchanged.
        if (f != null) box.Text = f;
    }

    void BrowseZip()
    {
        var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "ZIP files (*.zip)|*.zip|All files (*.*)|*.*" };
        if (dlg.ShowDialog(this) == true) _zip.Text = dlg.FileName;
    }

    // ---------- Layout helpers ----------

    /// <summary>Items docked top to bottom; the last one fills the rest.</summary>
    static DockPanel Stack(params UIElement[] items)
    {
        // Every item is docked to the top; the DockPanel's last child fills the rest.
        var d = new DockPanel();
        foreach (var i in items) { DockPanel.SetDock(i, Dock.Top); d.Children.Add(i); }
        return d;
    }

    static StackPanel Row(params UIElement[] items)
    {
        var p = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var i in items) p.Children.Add(i);
        return p;
    }

    /// <summary>The fill element stretched, the others after it on the right in the given order.</summary>
    static DockPanel Line(FrameworkElement fill, params UIElement[] right)
    {
        var d = new DockPanel();
        // DockPanel places each Dock.Right child left of the ones added before it, so adding from
        // last to first keeps the given order. For example, Line(box, A, B) adds B, then A, then
        // box: B sits at the right edge, A to its left, and box fills the rest.
        for (int i = right.Length - 1; i >= 0; i--) { DockPanel.SetDock(right[i], Dock.Right); d.Children.Add(right[i]); }
        fill.VerticalAlignment = VerticalAlignment.Center;
        d.Children.Add(fill);
        return d;
    }

    /// <summary>
    /// The bold title comes first, then the content, all in a card with a bottom gap.
    /// </summary>
    static Border Section(string title, params UIElement[] content)
        => Theme.Card(Stack(new UIElement[] { Theme.Label(title, 13, true) }.Concat(content).ToArray()), new Thickness(0, 0, 0, 8));

    /// <summary>A titled list of strings with Add (through ask) and Remove.</summary>
    static Border ListEditor(string title, List<string> items, out ListBox list, Func<string> ask)
    {
        // The out parameter and lb are the same ListBox, so the window's field sees every later
        // Add and Remove.
        var lb = list = new ListBox { Height = 110, Margin = new Thickness(4), BorderBrush = Theme.Border };
        foreach (var i in items) lb.Items.Add(i);
        return Section(title, Row(
            Theme.Button("Add…", false, (s, e) =>
            {
                // A null from ask is skipped after the null-conditional Trim, and so are blanks
                // and strings already in the list.
                var v = ask()?.Trim();
                if (!string.IsNullOrEmpty(v) && !lb.Items.Contains(v)) lb.Items.Add(v);
            }),
            Theme.Button("Remove", false, (s, e) => { if (lb.SelectedItem != null) lb.Items.Remove(lb.SelectedItem); })), lb);
    }

    static DataGrid Table(params DataGridColumn[] columns)
    {
        // The grids are read-only and single-select, so WithSelected sees at most one row.
        var g = new DataGrid
        {
            AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false,
            SelectionMode = DataGridSelectionMode.Single, HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, HorizontalGridLinesBrush = Theme.Border,
            Background = Theme.Bg, RowBackground = Theme.Bg, BorderBrush = Theme.Border, Margin = new Thickness(4)
        };
        foreach (var c in columns) g.Columns.Add(c);
        return g;
    }

    /// <summary>
    /// A fill column gets a star width and takes the space the auto-sized columns leave.
    /// </summary>
    static DataGridTextColumn Col(string header, string path, bool fill = false) => new DataGridTextColumn
    {
        Header = header, Binding = new Binding(path),
        Width = fill ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto
    };

    /// <summary>
    /// The factory becomes the cell template, so every row gets its own control bound to that row.
    /// </summary>
    static DataGridTemplateColumn Cells(string header, FrameworkElementFactory cell)
        => new DataGridTemplateColumn { Header = header, CellTemplate = new DataTemplate { VisualTree = cell } };
}
