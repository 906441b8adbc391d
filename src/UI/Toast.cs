/*
 * Shows text in a borderless, topmost window that takes no focus, placed in the work area's
 * bottom-right corner. A DispatcherTimer on the calling thread closes it after the given
 * milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EvroLin.UI;

/// <summary>A short note at the bottom right of the screen that closes by itself.</summary>
public static class Toast
{
    public static void Show(string text, int milliseconds)
    {
        var label = Theme.Label(text, 13, false, Brushes.White);
        label.FontFamily = Theme.UiFont;
        var body = new Border
        {
            Background = Theme.Accent,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 12, 16, 12),
            MaxWidth = 380,
            Child = label
        };
        // Measured before showing so the window opens at its final place without a jump.
        body.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // The offsets keep the note 16 units inside the work area, e.g. a 1920×1040 area and a
        // 200×44 body give Left 1704 and Top 980.
        var area = SystemParameters.WorkArea;
        var window = new Window
        {
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            Focusable = false,
            WindowStartupLocation = WindowStartupLocation.Manual,
            Left = area.Right - body.DesiredSize.Width - 16,
            Top = area.Bottom - body.DesiredSize.Height - 16,
            Content = body
        };
        // The tick runs on the dispatcher of the thread that made the timer, which needs a running
        // message loop; Stop keeps it from firing twice.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
        timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
        window.Show();
        timer.Start();
    }
}
