using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvroLin.UI;

/// <summary>Modal message with one button per choice and optional expandable details.</summary>
public class MessageDialog : Window
{
    /// <summary>Script windows registered through EvroLinHost while they are open.</summary>
    public static readonly List<Window> ActiveCaWindows = new List<Window>();

    string _pressed;

    MessageDialog(string title, string message, string details, bool isError, string[] buttons)
    {
        Theme.ApplyWindow(this, title, 460, 220);
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        var root = new StackPanel { Margin = new Thickness(20, 16, 20, 12) };
        root.Children.Add(Theme.Label(message ?? string.Empty, 13, isError, isError ? Theme.Error : null));
        if (!string.IsNullOrEmpty(details))
        {
            var box = Theme.TextBox(details);
            box.IsReadOnly = true;
            box.FontFamily = Theme.MonoFont;
            box.FontSize = 12;
            box.MaxHeight = 260;
            box.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            root.Children.Add(new Expander { Header = "Details", Content = box, Margin = new Thickness(0, 10, 0, 0) });
        }
        // No buttons given still leaves one to close with.
        var names = buttons == null || buttons.Length == 0 ? new[] { "OK" } : buttons;
        root.Children.Add(ButtonRow(names.Select((name, i) =>
        {
            var b = Theme.Button(name, i == 0, (s, e) => { _pressed = name; Close(); });
            b.IsDefault = i == 0;
            return b;
        }).ToArray()));
        Content = root;
        // Escape closes without a choice, so the caller gets null.
        PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) Close(); };
    }

    /// <summary>The dialogs' right-aligned row of buttons.</summary>
    internal static StackPanel ButtonRow(params Button[] buttons)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        foreach (var b in buttons) row.Children.Add(b);
        return row;
    }

    /// <summary>The text of the pressed button, or null when the dialog was closed.</summary>
    public static string Show(string title, string message, string details, bool isError, params string[] buttons)
    {
        var dialog = new MessageDialog(title, message, details, isError, buttons);
        WindowHelper.SetOwner(dialog, WindowHelper.RevitHandle);
        dialog.ShowDialog();
        return dialog._pressed;
    }
}
