/*
 * Builds a fixed-size modal window that shows the installed version, the Revit version and four
 * clickable links. ShowDialog reads the Revit version and passes it to the private constructor.
 * The constructor fills a two-column grid through Add, one row per value, and each link opens its
 * address through CommandRunner.OpenUrl. ShowDialog then makes Revit's main window the owner and
 * blocks until the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.UI;
using EvroLin.Commands;
using EvroLin.Core;

namespace EvroLin.UI;

/// <summary>About CA Tools: the installed and Revit versions and the product's links.</summary>
public class AboutWindow : Window
{
    AboutWindow(string revitVersion)
    {
        Theme.ApplyWindow(this, "About CA Tools", 460, 380);
        ResizeMode = ResizeMode.NoResize;
        // The height follows the rows added below, so the height passed to ApplyWindow is only a
        // starting value.
        SizeToContent = SizeToContent.Height;

        var info = new Grid { Margin = new Thickness(22, 14, 22, 8) };
        // The label column is fixed at 110 wide, and the value column takes the rest.
        info.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        info.ColumnDefinitions.Add(new ColumnDefinition());
        Add(info, "Version", new Run(Paths.Version));
        Add(info, "Revit", new Run(revitVersion));
        foreach (var (label, url) in new[] { ("Website", BrandLinks.Website), ("GitHub", BrandLinks.GitHub),
                                              ("LinkedIn", BrandLinks.LinkedIn), ("YouTube", BrandLinks.YouTube) })
        {
            var link = new Hyperlink(new Run(url)) { Foreground = Theme.Link };
            // The deconstructed url is a fresh variable on each pass, so each link opens its own
            // address.
            link.Click += (s, e) => CommandRunner.OpenUrl(url);
            Add(info, label, link);
        }

        var close = Theme.Button("Close", true, (s, e) => Close());
        close.HorizontalAlignment = HorizontalAlignment.Right;
        close.Margin = new Thickness(22, 8, 18, 16);
        Content = new StackPanel { Children = { Theme.Header("CA Tools", "Tools for Autodesk Revit"), info, close } };
    }

    /// <summary>One label and value line of the info grid.</summary>
    static void Add(Grid grid, string label, Inline value)
    {
        // The row count before adding is the new row's index, so the first call fills row 0, the
        // second row 1, and so on.
        int row = grid.RowDefinitions.Count;
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var l = Theme.Label(label, 13, false, Theme.Muted);
        var v = new TextBlock(value) { Margin = new Thickness(0, 4, 0, 4), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(l, row);
        Grid.SetRow(v, row);
        // The label is left in column 0, the default.
        Grid.SetColumn(v, 1);
        grid.Children.Add(l);
        grid.Children.Add(v);
    }

    public static void ShowDialog(UIApplication uiapp)
    {
        // An unreadable Revit version shows "-" and the window still opens.
        string revit = "-";
        // Any exception is swallowed, so the "-" set above stays.
        try { revit = uiapp.Application.VersionNumber; } catch { }
        var win = new AboutWindow(revit);
        WindowHelper.SetOwner(win, uiapp.MainWindowHandle);
        win.ShowDialog();
    }
}
