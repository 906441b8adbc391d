using System.Windows;
using System.Windows.Controls;

namespace EvroLin.UI;

/// <summary>Modal prompt for one line, or several with multiline, of text.</summary>
public class InputDialog : Window
{
    readonly TextBox _box;

    InputDialog(string title, string prompt, string defaultValue, bool multiline)
    {
        Theme.ApplyWindow(this, title, 440, 200);
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        var root = new StackPanel { Margin = new Thickness(20, 16, 20, 12) };
        if (!string.IsNullOrEmpty(prompt)) root.Children.Add(Theme.Label(prompt));
        _box = Theme.TextBox(defaultValue ?? string.Empty);
        if (multiline)
        {
            // The box takes Return itself, so Enter adds a line instead of pressing OK.
            _box.AcceptsReturn = true;
            _box.TextWrapping = TextWrapping.Wrap;
            _box.Height = 140;
            _box.VerticalContentAlignment = VerticalAlignment.Top;
            _box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        root.Children.Add(_box);
        var ok = Theme.Button("OK", true, (s, e) => DialogResult = true);
        ok.IsDefault = true;
        var cancel = Theme.Button("Cancel");
        cancel.IsCancel = true;
        root.Children.Add(MessageDialog.ButtonRow(ok, cancel));
        Content = root;
        Loaded += (s, e) => { _box.Focus(); _box.SelectAll(); };
    }

    /// <summary>The entered text, or null on Cancel, Escape or close.</summary>
    public static string Ask(string title, string prompt, string defaultValue, bool multiline)
    {
        var dialog = new InputDialog(title, prompt, defaultValue, multiline);
        WindowHelper.SetOwner(dialog, WindowHelper.RevitHandle);
        return dialog.ShowDialog() == true ? dialog._box.Text : null;
    }
}
