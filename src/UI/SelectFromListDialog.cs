/*
 * Shows the given items in a modal WPF list and returns what the user picked. Ask builds the
 * window, parents it to Revit's window and, after OK, returns the selection sorted back into input
 * order. The constructor keeps OK disabled until something is selected and, in single mode, lets a
 * double-click confirm.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvroLin.UI;

/// <summary>Modal list to pick one or several of the given items.</summary>
public class SelectFromListDialog : Window
{
    readonly List<object> _items;
    readonly ListBox _list;

    SelectFromListDialog(IEnumerable items, string title, bool multiselect, string buttonName)
    {
        Theme.ApplyWindow(this, title, 420, 480);
        // The source is enumerated once here, and Ask filters this same list, so its order decides
        // the order of the result.
        _items = items.Cast<object>().ToList();
        _list = new ListBox
        {
            ItemsSource = _items,
            SelectionMode = multiselect ? SelectionMode.Multiple : SelectionMode.Single,
            BorderBrush = Theme.Border,
            Margin = new Thickness(4)
        };
        // Setting DialogResult to true closes the modal window and makes ShowDialog return true;
        // an empty or null buttonName shows "Select".
        var ok = Theme.Button(string.IsNullOrEmpty(buttonName) ? "Select" : buttonName, true, (s, e) => DialogResult = true);
        ok.IsDefault = true;
        ok.IsEnabled = false;
        _list.SelectionChanged += (s, e) => ok.IsEnabled = _list.SelectedItems.Count > 0;
        // A click in Multiple mode toggles an item, so double-click confirmation is wired only for
        // single selection.
        if (!multiselect)
            _list.MouseDoubleClick += (s, e) => { if (_list.SelectedItem != null) DialogResult = true; };
        var cancel = Theme.Button("Cancel");
        // IsCancel lets Escape or this button close the window with a DialogResult that is not
        // true.
        cancel.IsCancel = true;

        var root = new Grid { Margin = new Thickness(16, 12, 16, 12) };
        root.RowDefinitions.Add(new RowDefinition());
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var buttons = MessageDialog.ButtonRow(ok, cancel);
        Grid.SetRow(buttons, 1);
        root.Children.Add(_list);
        root.Children.Add(buttons);
        Content = root;
    }

    /// <summary>The chosen items in their original order, or null on cancel.</summary>
    public static IList Ask(IEnumerable items, string title, bool multiselect, string buttonName)
    {
        var dialog = new SelectFromListDialog(items, title, multiselect, buttonName);
        WindowHelper.SetOwner(dialog, WindowHelper.RevitHandle);
        // Cancel, Escape or the close box all give null, so callers must check for null.
        if (dialog.ShowDialog() != true) return null;
        var chosen = dialog._list.SelectedItems.Cast<object>().ToList();
        // Membership filtering restores input order whatever the click order, e.g. items A, B, C
        // with C then A selected gives [A, C]; Contains uses Equals, so every equal duplicate is
        // returned.
        return dialog._items.Where(chosen.Contains).ToList();
    }
}
