/*
 * Shows a script's output in a non-modal window as a growing FlowDocument inside a read-only
 * RichTextBox, with a footer holding a status line and a progress bar. The Append methods turn
 * plain lines, simple markdown, tables and image files into blocks. They build paragraphs through
 * Para and add blocks through Add, which scrolls to the end. Para turns each link token into a
 * hyperlink that selects element ids in Revit through ElementLinks. ClearOutput empties the
 * document, and GetPlainText returns all of its text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvroLin.Api;

namespace EvroLin.UI;

/// <summary>
/// Non-modal script output: a read-only document of lines, markdown, tables and images, with a
/// status text and a progress bar below it.
/// </summary>
public class OutputWindow : Window
{
    // The token ScriptOutput.Linkify writes: ⟦cat:link:ids|label⟧.
    static readonly Regex LinkToken = new Regex(@"⟦cat:link:(-?\d+(?:,-?\d+)*)?\|([^⟧]*)⟧");
    /// <summary>
    /// One to three # characters, whitespace, then the text; group 1 holds the hashes, group 2 the
    /// heading text.
    /// </summary>
    static readonly Regex Heading = new Regex(@"^(#{1,3})\s+(.*)$");
    /// <summary>
    /// A "-", "*" or a number with a dot, such as "12.", followed by whitespace and the item text.
    /// </summary>
    static readonly Regex ListItem = new Regex(@"^([-*]|\d+\.)\s+(.*)$");

    /// <summary>
    /// Relative image paths are resolved against this folder.
    /// </summary>
    readonly string _scriptDir;
    readonly FlowDocument _doc;
    readonly RichTextBox _box;
    readonly TextBlock _status;
    readonly ProgressBar _progress;

    public OutputWindow(string title, string scriptDir)
    {
        _scriptDir = scriptDir;
        Theme.ApplyWindow(this, title, 760, 540);
        _doc = new FlowDocument
        {
            FontFamily = Theme.UiFont,
            FontSize = 13,
            Foreground = Theme.Text,
            PagePadding = new Thickness(16, 12, 16, 12)
        };
        // IsDocumentEnabled lets the hyperlinks in a read-only box take clicks.
        _box = new RichTextBox
        {
            Document = _doc,
            IsReadOnly = true,
            IsDocumentEnabled = true,
            Background = Theme.Bg,
            BorderThickness = new Thickness(0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        _status = Theme.Label(string.Empty, 12, false, Theme.Muted);
        _progress = new ProgressBar
        {
            Width = 220,
            Height = 6,
            Foreground = Theme.Accent,
            Background = Theme.Surface2,
            BorderThickness = new Thickness(0),
            Visibility = Visibility.Collapsed
        };
        // The progress bar is added first and docked right, so the status text fills the rest of
        // the footer.
        var bar = new DockPanel();
        DockPanel.SetDock(_progress, Dock.Right);
        bar.Children.Add(_progress);
        bar.Children.Add(_status);
        var footer = new Border
        {
            Background = Theme.Surface,
            BorderBrush = Theme.Border,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(12, 6, 12, 6),
            Child = bar
        };
        var root = new DockPanel();
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);
        // The box is added last and fills the area above the footer.
        root.Children.Add(_box);
        Content = root;
    }

    /// <summary>
    /// All the lines go into one paragraph in the mono font, colored as an error when isError is
    /// set.
    /// </summary>
    public void AppendLines(string[] lines, bool isError)
        => Add(Para(string.Join("\n", lines), Theme.MonoFont, isError ? Theme.Error : null));

    /// <summary>Headings (# to ###), list items, fenced code blocks and paragraphs, one per line.</summary>
    public void AppendMarkdown(string markdown)
    {
        // A non-null builder means a fence is open and collects lines until the closing fence.
        StringBuilder code = null;
        foreach (var line in (markdown ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
        {
            var text = line.Trim();
            // Fences are found on the trimmed line, so indented fences count, and any text after
            // the backticks is ignored.
            if (text.StartsWith("```", StringComparison.Ordinal))
            {
                if (code == null) code = new StringBuilder();
                else { AddCode(code); code = null; }
                continue;
            }
            // Code keeps the untrimmed line so its indentation survives; a newline goes before
            // every line but the first.
            if (code != null) { code.Append(code.Length > 0 ? "\n" : string.Empty).Append(line); continue; }
            // Blank lines outside code are dropped; paragraph margins supply the spacing.
            if (text.Length == 0) continue;
            var m = Heading.Match(text);
            if (m.Success)
            {
                var p = Para(m.Groups[2].Value);
                // Size 20 - 2 × level: # gives 18, ## gives 16, ### gives 14.
                p.FontSize = 20 - 2 * m.Groups[1].Length;
                p.FontWeight = FontWeights.SemiBold;
                p.Margin = new Thickness(0, 10, 0, 4);
                Add(p);
                continue;
            }
            m = ListItem.Match(text);
            if (m.Success)
            {
                // Numbered items keep their marker, such as "3.", while "-" and "*" become a
                // bullet.
                var mark = m.Groups[1].Value.EndsWith(".", StringComparison.Ordinal) ? m.Groups[1].Value : "•";
                var p = Para(mark + "  " + m.Groups[2].Value);
                p.Margin = new Thickness(14, 0, 0, 2);
                Add(p);
                continue;
            }
            // Any other line becomes its own paragraph with its outer whitespace trimmed.
            Add(Para(text));
        }
        // A fence left open still shows its code.
        if (code != null) AddCode(code);
    }

    void AddCode(StringBuilder code)
    {
        var p = Para(code.ToString(), Theme.MonoFont);
        p.Background = Theme.Surface;
        p.Padding = new Thickness(10, 6, 10, 6);
        Add(p);
    }

    public void AppendTable(List<string[]> rows, string[] headers, string title)
    {
        if (!string.IsNullOrEmpty(title))
        {
            var t = Para(title);
            t.FontWeight = FontWeights.SemiBold;
            t.Margin = new Thickness(0, 8, 0, 4);
            Add(t);
        }
        // The table draws its top and left borders and each cell its right and bottom ones, so
        // every line is drawn once.
        var table = new Table
        {
            CellSpacing = 0,
            BorderBrush = Theme.Border,
            BorderThickness = new Thickness(1, 1, 0, 0),
            Margin = new Thickness(0, 0, 0, 10)
        };
        // The widest of the rows and the header sets the column count. For example, rows of 2 and
        // 3 cells with 4 headers give 4 columns. The appended header length keeps Max from an
        // empty sequence when there are no rows.
        var columns = rows.Select(r => r.Length).Append(headers?.Length ?? 0).Max();
        for (var i = 0; i < columns; i++) table.Columns.Add(new TableColumn());
        var group = new TableRowGroup();
        // The header row is added only when headers are given and non-empty.
        if (headers != null && headers.Length > 0) group.Rows.Add(Row(headers, true));
        foreach (var r in rows) group.Rows.Add(Row(r, false));
        table.RowGroups.Add(group);
        Add(table);
    }

    static TableRow Row(string[] cells, bool header)
    {
        var row = new TableRow();
        if (header)
        {
            row.Background = Theme.Surface2;
            row.FontWeight = FontWeights.SemiBold;
        }
        foreach (var c in cells)
        {
            // A null cell shows as empty.
            var p = Para(c ?? string.Empty);
            p.Margin = new Thickness(0);
            row.Cells.Add(new TableCell(p)
            {
                BorderBrush = Theme.Border,
                BorderThickness = new Thickness(0, 0, 1, 1),
                Padding = new Thickness(6, 3, 6, 3)
            });
        }
        return row;
    }

    /// <summary>
    /// A relative path is taken from the script's folder; a file that cannot be read writes an
    /// error line instead.
    /// </summary>
    public void AppendImage(string path, double maxWidth)
    {
        // Path.Combine returns path unchanged when it is rooted, so absolute paths ignore the
        // script folder.
        var full = string.IsNullOrEmpty(_scriptDir) ? path ?? string.Empty : Path.Combine(_scriptDir, path ?? string.Empty);
        try
        {
            var bmp = new BitmapImage();
            using (var stream = File.OpenRead(full))
            {
                bmp.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream can be closed when
                // the using block ends.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            // Freezing makes the bitmap read-only.
            bmp.Freeze();
            // DownOnly keeps small images at their size while large ones fit the window.
            var img = new Image
            {
                Source = bmp,
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // A maxWidth of 0 or less sets no limit of its own.
            if (maxWidth > 0) img.MaxWidth = maxWidth;
            Add(new BlockUIContainer(img) { Margin = new Thickness(0, 4, 0, 8) });
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing file or undecodable data, becomes a red line that
            // names the path as given.
            AppendLines(new[] { "Cannot show image " + path + ": " + ex.Message }, true);
        }
    }

    public void SetTitleText(string title) => Title = title;

    /// <summary>A max of 0 or less hides the bar.</summary>
    public void SetProgress(double value, double max)
    {
        // A max above 0 shows the bar; value and max are only set when it is shown.
        _progress.Visibility = max > 0 ? Visibility.Visible : Visibility.Collapsed;
        if (max <= 0) return;
        _progress.Maximum = max;
        _progress.Value = value;
    }

    public void SetStatus(string text) => _status.Text = text;

    public void ClearOutput() => _doc.Blocks.Clear();

    /// <summary>
    /// The text of every block, from document start to end.
    /// </summary>
    public string GetPlainText() => new TextRange(_doc.ContentStart, _doc.ContentEnd).Text;

    void Add(Block block)
    {
        // Each added block scrolls the box so the newest output is in view.
        _doc.Blocks.Add(block);
        _box.ScrollToEnd();
    }

    /// <summary>
    /// One paragraph of the text's lines. Every link token in it becomes a hyperlink showing its
    /// label that selects the token's element ids in Revit.
    /// </summary>
    static Paragraph Para(string text, FontFamily font = null, Brush brush = null)
    {
        var p = new Paragraph { Margin = new Thickness(0, 0, 0, 4) };
        if (font != null) p.FontFamily = font;
        if (brush != null) p.Foreground = brush;
        // Each \n-separated line is joined to the next by a LineBreak inside the same paragraph.
        var lines = text.Split('\n');
        for (var i = 0; i < lines.Length; i++)
        {
            if (i > 0) p.Inlines.Add(new LineBreak());
            var at = 0;
            // at marks the end of the last token; the text between tokens becomes plain Runs.
            foreach (Match m in LinkToken.Matches(lines[i]))
            {
                if (m.Index > at) p.Inlines.Add(new Run(lines[i].Substring(at, m.Index - at)));
                // For example, "⟦cat:link:12,-3|Walls⟧" gives ids [12, -3] and the label "Walls".
                // A token without ids gives an empty list.
                var ids = m.Groups[1].Value.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => long.Parse(s, CultureInfo.InvariantCulture)).ToList();
                var link = new Hyperlink(new Run(m.Groups[2].Value)) { Foreground = Theme.Link, Cursor = Cursors.Hand };
                // Each hyperlink captures its own id list, so clicking it selects only that
                // token's elements.
                link.Click += (s, e) => ElementLinks.Select(ids);
                p.Inlines.Add(link);
                at = m.Index + m.Length;
            }
            if (at < lines[i].Length) p.Inlines.Add(new Run(lines[i].Substring(at)));
        }
        return p;
    }
}
