/*
 * Shows a modal WPF window comparing the installed, latest and host versions, then fills in
 * status, release notes and a download button from an update check. The window is built in the
 * constructor, and the check starts only once it has loaded. The check runs on a background task,
 * and its result, or an error caught from it, is passed back to the UI thread through the
 * dispatcher into Apply. The static ShowDialog method reads the host version, sets the owner and
 * shows the window modally.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using EvroLin.Core;
using EvroLin.Ribbon;

namespace EvroLin.UI;

/// <summary>Styled update check window.</summary>
public class UpdateWindow : Window
{
    /// <summary>
    /// Apply rewrites these later; _latest comes from Row's out parameter so its value cell can be
    /// updated in place.
    /// </summary>
    readonly TextBlock _latest, _status;
    readonly StackPanel _notes;
    readonly Button _download;
    /// <summary>
    /// Stays null until Apply runs, and Apply falls back to BrandLinks.Website when the result
    /// carries no URL.
    /// </summary>
    string _downloadUrl;

    public UpdateWindow(string revitVersion)
    {
        Theme.ApplyWindow(this, "CA Tools - Updates", 480, 470);
        var root = new StackPanel { Margin = new Thickness(22, 18, 22, 16) };

        var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 14) };
        var logo = IconLoader.FromResource("logo.png", 34);
        if (logo != null)
            header.Children.Add(new Image { Source = logo, Width = 34, Height = 34,
                                            Margin = new Thickness(0, 0, 12, 0) });
        header.Children.Add(new StackPanel { VerticalAlignment = VerticalAlignment.Center,
                                 Children = { Theme.Label("CA TOOLS UPDATES", 17, true),
                                              Theme.Label("Check for the latest version", 11, false, Theme.Muted) } });
        root.Children.Add(header);

        // Rows whose values never change discard their value block with "out _".
        root.Children.Add(Row("Installed Version", Paths.Version, out _));
        root.Children.Add(Row("Latest Version", "Checking…", out _latest));
        root.Children.Add(Row("Revit Version", revitVersion, out _));

        _status = Theme.Label("Checking for updates…", 13, true, Theme.Muted);
        _status.Margin = new Thickness(0, 12, 0, 6);
        root.Children.Add(_status);

        var notesLabel = Theme.Label("What's New", 12, true, Theme.Muted);
        notesLabel.Margin = new Thickness(0, 8, 0, 4);
        root.Children.Add(notesLabel);
        _notes = new StackPanel { Margin = new Thickness(2, 0, 0, 0) };
        var notesCard = Theme.Card(_notes, new Thickness(0));
        notesCard.MinHeight = 96;
        root.Children.Add(notesCard);

        var btns = new StackPanel { Orientation = Orientation.Horizontal,
                                    HorizontalAlignment = HorizontalAlignment.Right,
                                    Margin = new Thickness(0, 14, 0, 0) };
        _download = Theme.Button("Download Update", true, (s, e) => OpenDownload());
        // Disabled until a result arrives, and Apply enables it on every path.
        _download.IsEnabled = false;
        btns.Children.Add(_download);
        btns.Children.Add(Theme.Button("Close", false, (s, e) => Close()));
        root.Children.Add(btns);

        Content = root;
        // Starting the check on Loaded means every control Apply touches already exists.
        Loaded += (s, e) => BeginCheck();
    }

    /// <summary>
    /// Uses a fixed 150-unit label column and a star-sized value column so values line up across
    /// rows; a null value shows "-".
    /// </summary>
    static Border Row(string label, string value, out TextBlock valueBlock)
    {
        var grid = new Grid { Margin = new Thickness(0, 3, 0, 3) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var l = Theme.Label(label, 13, false, Theme.Muted);
        Grid.SetColumn(l, 0);
        valueBlock = Theme.Label(value ?? "-", 13, true);
        Grid.SetColumn(valueBlock, 1);
        grid.Children.Add(l); grid.Children.Add(valueBlock);
        return new Border { Child = grid };
    }

    void BeginCheck()
    {
        // Running the check on a pool thread keeps the UI responsive, and any exception is turned
        // into an UpdateInfo with Error set, so Apply always receives a result.
        Task.Run(() =>
        {
            UpdateInfo info;
            try { info = UpdateChecker.Check(); }
            catch (Exception ex) { info = new UpdateInfo { Installed = Paths.Version, Error = ex.Message }; }
            // Invoke blocks this task until Apply has finished on the UI thread.
            try { Dispatcher.Invoke(() => Apply(info)); } catch { /* window closed */ }
        });
    }

    void Apply(UpdateInfo info)
    {
        // For example, a DownloadUrl of "" or "   " makes the button open BrandLinks.Website.
        _downloadUrl = string.IsNullOrWhiteSpace(info.DownloadUrl) ? BrandLinks.Website : info.DownloadUrl;

        // A failed check claims no latest version: it shows "Unknown" and the reason.
        if (!string.IsNullOrEmpty(info.Error))
        {
            _latest.Text = "Unknown";
            _status.Text = "Could not check for updates. Check your connection and try again.";
            _status.Foreground = Theme.Error;
            _download.Content = "Open website";
            _download.IsEnabled = true;
            AddNote("Latest details are at updates.example");
            AddNote("Reason: " + info.Error);
            return;
        }

        // A successful check with a blank Latest still shows "Unknown".
        _latest.Text = string.IsNullOrWhiteSpace(info.Latest) ? "Unknown" : info.Latest;
        if (info.UpdateAvailable)
        {
            _status.Text = "●  Update Available";
            _status.Foreground = Theme.Warning;
            _download.IsEnabled = true;
        }
        else
        {
            _status.Text = "✓  You're on the latest version";
            _status.Foreground = Theme.Success;
            // When no update is available, the button stays usable but is relabelled; otherwise it
            // keeps its "Download Update" caption.
            _download.Content = "Download anyway";
            _download.IsEnabled = true;
        }

        // Clears the notes first, then shows either every note from the result or one fallback
        // line.
        _notes.Children.Clear();
        if (info.Notes != null && info.Notes.Count > 0)
            foreach (var n in info.Notes) AddNote(n);
        else
            AddNote("See updates.example for release details.");
    }

    /// <summary>
    /// Appends one accent-coloured bullet row with wrapping text to the notes card.
    /// </summary>
    void AddNote(string text)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
        row.Children.Add(new TextBlock { Text = "•", Foreground = Theme.Accent,
                                         Margin = new Thickness(0, 0, 8, 0), FontSize = 13 });
        var tb = Theme.Label(text, 12.5, false);
        tb.TextWrapping = TextWrapping.Wrap;
        row.Children.Add(tb);
        _notes.Children.Add(row);
    }

    /// <summary>
    /// Checks for a blank URL again, so the click never passes an empty string to the shell.
    /// </summary>
    void OpenDownload() => OpenUrl(string.IsNullOrWhiteSpace(_downloadUrl) ? BrandLinks.Website : _downloadUrl);

    static void OpenUrl(string url)
    {
        // UseShellExecute hands the URL to the system's default handler, and a failure is only
        // logged.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { Logger.Warn("Cannot open " + url + ": " + ex.Message); }
    }

    public static void ShowDialog(UIApplication uiapp)
    {
        var ver = "-";
        // Falls back to "-" if the version can't be read, and Row shows it as is.
        try { ver = uiapp.Application.VersionNumber; } catch { }
        var win = new UpdateWindow(ver);
        // If setting the owner fails, the window is still shown without an owner; ShowDialog
        // blocks until it closes.
        try { WindowHelper.SetOwner(win, uiapp.MainWindowHandle); } catch { }
        win.ShowDialog();
    }
}
