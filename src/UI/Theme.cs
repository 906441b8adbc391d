/*
 * Centralizes the WPF look of the suite: a palette of colors, frozen brushes built from them, two
 * font families, a lazily loaded logo, factory methods that return ready-styled controls, and a
 * resource dictionary of implicit styles. Colors feed the brushes, and the brushes feed both the
 * factories and the styles built in BuildButtonStyle and BuildResources. ApplyWindow should be
 * called on each window so its TabItem, TabControl, DataGrid, ListBoxItem, ScrollBar and ToolTip
 * children pick up the implicit styles. Button instances get an explicit style per call instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvroLin.UI
{
    // CA Tools design language: light, calm, enterprise. White + light grey,
    // black for primary actions and links, red/green/amber only for status.
    public static class Theme
    {
        /// <summary>
        /// Freezing makes the brush immutable and readable from any thread, so one static instance
        /// can be shared by every control that uses it; returning Brush lets the field initializers
        /// below call it inline.
        /// </summary>
        static Brush Freeze(SolidColorBrush b) { b.Freeze(); return b; }

        /// <summary>
        /// Static initializers run in textual order, so these Color fields must stay above the
        /// Brush fields that read them; a brush moved above its color would capture default(Color),
        /// which is transparent. A malformed hex string makes ConvertFromString throw, which fails
        /// the whole type initializer.
        /// </summary>
        public static readonly Color BgColor          = (Color)ColorConverter.ConvertFromString("#FFFFFF");
        public static readonly Color SurfaceColor     = (Color)ColorConverter.ConvertFromString("#F7F7F7");
        public static readonly Color Surface2Color    = (Color)ColorConverter.ConvertFromString("#EEEEEE");
        public static readonly Color BorderColor      = (Color)ColorConverter.ConvertFromString("#D6D6D6");
        public static readonly Color AccentColor      = (Color)ColorConverter.ConvertFromString("#111111");
        public static readonly Color AccentHoverColor = (Color)ColorConverter.ConvertFromString("#3A3A3A");
        public static readonly Color AccentDarkColor  = (Color)ColorConverter.ConvertFromString("#000000");
        public static readonly Color TextColor        = (Color)ColorConverter.ConvertFromString("#111111");
        public static readonly Color MutedColor       = (Color)ColorConverter.ConvertFromString("#5C5C5C");
        public static readonly Color ErrorColor       = (Color)ColorConverter.ConvertFromString("#C62828");
        public static readonly Color SuccessColor     = (Color)ColorConverter.ConvertFromString("#1B7F3B");
        public static readonly Color WarningColor     = (Color)ColorConverter.ConvertFromString("#9A5B00");
        public static readonly Color LinkColor        = (Color)ColorConverter.ConvertFromString("#111111");

        /// <summary>
        /// Each brush wraps the matching color above and is frozen once here; the factories and
        /// styles reuse these instances rather than creating new brushes.
        /// </summary>
        public static readonly Brush Bg = Freeze(new SolidColorBrush(BgColor));
        public static readonly Brush Surface = Freeze(new SolidColorBrush(SurfaceColor));
        public static readonly Brush Surface2 = Freeze(new SolidColorBrush(Surface2Color));
        public static readonly Brush Border = Freeze(new SolidColorBrush(BorderColor));
        public static readonly Brush Accent = Freeze(new SolidColorBrush(AccentColor));
        public static readonly Brush AccentHover = Freeze(new SolidColorBrush(AccentHoverColor));
        public static readonly Brush AccentDark = Freeze(new SolidColorBrush(AccentDarkColor));
        public static readonly Brush Text = Freeze(new SolidColorBrush(TextColor));
        public static readonly Brush Muted = Freeze(new SolidColorBrush(MutedColor));
        public static readonly Brush Error = Freeze(new SolidColorBrush(ErrorColor));
        public static readonly Brush Success = Freeze(new SolidColorBrush(SuccessColor));
        public static readonly Brush Warning = Freeze(new SolidColorBrush(WarningColor));
        public static readonly Brush Link = Freeze(new SolidColorBrush(LinkColor));

        public static readonly FontFamily UiFont = new FontFamily("Segoe UI");
        /// <summary>
        /// WPF treats the comma-separated list as a fallback chain, using the first font in the
        /// list that is installed.
        /// </summary>
        public static readonly FontFamily MonoFont = new FontFamily("Cascadia Mono, Consolas, Courier New");

        /// <summary>
        /// Cache for the Logo property: _logoTried records that loading was attempted, so a missing
        /// or broken resource yields null on every later call without retrying.
        /// </summary>
        static ImageSource _logo;
        static bool _logoTried;

        /// <summary>
        /// The shared CA Tools mark (embedded PNG resource). Null if missing so
        /// callers can fall back to a text monogram.
        /// </summary>
        public static ImageSource Logo
        {
            get
            {
                if (_logoTried) return _logo;
                // Set before the attempt so that even an exception leaves the flag true and the
                // load is never repeated.
                _logoTried = true;
                // Any exception while reading or decoding is logged at debug level and swallowed,
                // leaving _logo null so Header draws the monogram instead.
                try
                {
                    using var s = typeof(Theme).Assembly
                        .GetManifestResourceStream("EvroLin.Resources.logo.png");
                    // GetManifestResourceStream returns null when no resource has that name; in
                    // that case _logo simply stays null.
                    if (s != null)
                    {
                        // The image is copied into memory because the resource stream is disposed
                        // by the using declaration when the try block ends.
                        var ms = new System.IO.MemoryStream();
                        s.CopyTo(ms);
                        // CopyTo leaves the position at the end of the stream; without rewinding,
                        // the decoder would read nothing.
                        ms.Position = 0;
                        var bmp = new System.Windows.Media.Imaging.BitmapImage();
                        bmp.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the bitmap no longer
                        // needs the memory stream afterwards.
                        bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bmp.StreamSource = ms; // keep the stream alive until EndInit completes
                        bmp.EndInit();
                        // Frozen so the single cached image can be shared by every header and
                        // window.
                        bmp.Freeze();
                        _logo = bmp;
                    }
                }
                catch (System.Exception ex) { EvroLin.Core.Logger.Debug("CA Tools logo not loaded: " + ex.Message); _logo = null; }
                return _logo;
            }
        }

        /// <summary>
        /// Branded window header: the CA Tools mark + a title and an optional subtitle.
        /// Falls back to the "CA" monogram mark if the logo resource is unavailable.
        /// </summary>
        public static FrameworkElement Header(string title, string subtitle, double markSize = 40)
        {
            FrameworkElement mark;
            // Reading Logo here triggers the one-time load on first use.
            var logo = Logo;
            if (logo != null)
            {
                // Image path: uniform stretch keeps the mark square within markSize, and the
                // 14-unit right margin spaces it from the titles.
                var img = new Image
                {
                    Source = logo,
                    Width = markSize, Height = markSize,
                    Stretch = Stretch.Uniform,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 14, 0)
                };
                // High-quality scaling smooths the PNG when markSize differs from its pixel size.
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                mark = img;
            }
            else
            {
                // Fallback mark: an Accent-filled rounded square of markSize with white bold "CA"
                // text, used only when Logo is null.
                mark = new Border
                {
                    Width = markSize, Height = markSize, CornerRadius = new CornerRadius(8),
                    Background = Accent, Child = new TextBlock
                    {
                        Text = "CA", Foreground = Brushes.White, FontWeight = FontWeights.Bold,
                        FontSize = 14, HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 12, 0)
                };
            }

            var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The title uses 17-point semibold text through Label; a null or empty subtitle is
            // skipped entirely rather than adding an empty line.
            titles.Children.Add(Label(title, 17, true));
            if (!string.IsNullOrEmpty(subtitle))
                titles.Children.Add(Label(subtitle, 11.5, false, Muted));

            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(mark);
            row.Children.Add(titles);

            // Only the bottom edge gets a 1-unit border, drawing a rule beneath the header.
            return new Border
            {
                Background = Bg,
                BorderBrush = Border,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(16, 12, 16, 12),
                Child = row
            };
        }

        // Apply consistent defaults to any WPF window in the suite.
        public static void ApplyWindow(Window w, string title, double width, double height)
        {
            // Title and size are taken as given; the remaining lines apply the suite-wide
            // defaults.
            w.Title = title;
            w.Width = width;
            w.Height = height;
            w.Background = Bg;
            w.Foreground = Text;
            w.FontFamily = UiFont;
            w.FontSize = 13;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.UseLayoutRounding = true;
            // Display formatting mode snaps glyph metrics to pixels for crisper text at small
            // sizes.
            TextOptions.SetTextFormattingMode(w, TextFormattingMode.Display);
            // Each call merges a freshly built dictionary, so calling ApplyWindow twice on one
            // window adds a second copy of the same implicit styles.
            w.Resources.MergedDictionaries.Add(BuildResources());
        }

        // ---------- Control factories ----------

        public static TextBlock Label(string text, double size = 13, bool bold = false, Brush brush = null)
        {
            // bold maps to SemiBold rather than Bold, and a null brush falls back to Text.
            return new TextBlock
            {
                Text = text,
                FontSize = size,
                FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
                Foreground = brush ?? Text,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        public static Button Button(string text, bool primary = false, RoutedEventHandler onClick = null)
        {
            // BuildButtonStyle runs on every call, so each button gets its own new style and
            // template.
            var b = new Button
            {
                Content = text,
                Padding = new Thickness(14, 6, 14, 6),
                Margin = new Thickness(4),
                MinWidth = 80,
                Cursor = System.Windows.Input.Cursors.Hand,
                Style = BuildButtonStyle(primary)
            };
            // The click handler is attached only when one is supplied.
            if (onClick != null) b.Click += onClick;
            return b;
        }

        public static TextBox TextBox(string text = "")
        {
            // SelectionBrush uses Accent, so selected text is highlighted in near-black.
            return new TextBox
            {
                Text = text,
                Background = Bg,
                Foreground = Text,
                BorderBrush = Border,
                CaretBrush = Text,
                SelectionBrush = Accent,
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(4),
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        public static CheckBox CheckBox(string text, bool value)
        {
            return new CheckBox
            {
                Content = text,
                IsChecked = value,
                Foreground = Text,
                Margin = new Thickness(4, 6, 4, 6),
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// A null margin becomes 8 on every side; pass an explicit Thickness, including new
        /// Thickness(0), to override it.
        /// </summary>
        public static Border Card(UIElement child, Thickness? margin = null)
        {
            return new Border
            {
                Background = Surface,
                BorderBrush = Border,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12),
                Margin = margin ?? new Thickness(8),
                Child = child
            };
        }

        // ---------- Styles ----------

        static Style BuildButtonStyle(bool primary)
        {
            // Primary buttons get a dark fill, white text and a slightly lighter hover; secondary
            // buttons get a light grey fill, Text foreground and the Border grey on hover.
            var bg = primary ? Accent : Surface2;
            var fg = primary ? Brushes.White : Text;
            var hover = primary ? AccentHover : Border;

            var template = new ControlTemplate(typeof(Button));
            // The template root is named "Bd" so the hover trigger below can target it through
            // TargetName; renaming one without the other breaks the hover color.
            var border = new FrameworkElementFactory(typeof(Border), "Bd");
            // Border's dependency properties are written fully qualified because, inside Theme,
            // the bare name Border in an expression refers to the brush field.
            border.SetValue(System.Windows.Controls.Border.BackgroundProperty, bg);
            border.SetValue(System.Windows.Controls.Border.BorderBrushProperty, primary ? Accent : Theme.Border);
            border.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(System.Windows.Controls.Border.CornerRadiusProperty, new CornerRadius(6));
            // TemplateBinding passes the Button's own Padding, set to 14,6 in the Button factory,
            // onto the inner border.
            border.SetValue(System.Windows.Controls.Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(presenter);
            template.VisualTree = border;

            // Hover swaps the background of "Bd" only; the disabled trigger fades the whole
            // control to 0.45 opacity.
            var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            hoverTrigger.Setters.Add(new Setter(System.Windows.Controls.Border.BackgroundProperty, hover, "Bd"));
            template.Triggers.Add(hoverTrigger);
            var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
            disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
            template.Triggers.Add(disabled);

            var style = new Style(typeof(Button));
            // The foreground is set on the control, and the ContentPresenter's text inherits it.
            style.Setters.Add(new Setter(Control.ForegroundProperty, fg));
            style.Setters.Add(new Setter(Control.TemplateProperty, template));
            // The value must be written as a double; an int would not match the FontSize
            // property's type, and WPF would throw when the setter is checked.
            style.Setters.Add(new Setter(Control.FontSizeProperty, 13.0));
            return style;
        }

        static ResourceDictionary BuildResources()
        {
            // Each entry is added with its target type as the key, which makes it an implicit
            // style for every matching control in the window.
            var rd = new ResourceDictionary();

            // TabControl/TabItem styled as tabs with an underline on selection.
            var tabStyle = new Style(typeof(TabItem));
            var tabTemplate = new ControlTemplate(typeof(TabItem));
            // As in the button template, "Bd" is the TargetName used by both tab triggers below.
            var bd = new FrameworkElementFactory(typeof(Border), "Bd");
            bd.SetValue(System.Windows.Controls.Border.PaddingProperty, new Thickness(16, 8, 16, 8));
            bd.SetValue(System.Windows.Controls.Border.BackgroundProperty, Brushes.Transparent);
            bd.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(0, 0, 0, 2));
            bd.SetValue(System.Windows.Controls.Border.BorderBrushProperty, Brushes.Transparent);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            // ContentSource "Header" makes the presenter show the TabItem's Header, not its
            // Content, which the TabControl shows in its own content area.
            content.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            bd.AppendChild(content);
            tabTemplate.VisualTree = bd;
            // When a selected tab is also hovered, both triggers apply; both set Surface2, so the
            // tab keeps that background and its Accent underline.
            var tabSel = new Trigger { Property = TabItem.IsSelectedProperty, Value = true };
            tabSel.Setters.Add(new Setter(System.Windows.Controls.Border.BorderBrushProperty, Accent, "Bd"));
            tabSel.Setters.Add(new Setter(System.Windows.Controls.Border.BackgroundProperty, Surface2, "Bd"));
            tabTemplate.Triggers.Add(tabSel);
            var tabHover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            tabHover.Setters.Add(new Setter(System.Windows.Controls.Border.BackgroundProperty, Surface2, "Bd"));
            tabTemplate.Triggers.Add(tabHover);
            // Default (unselected) state: a transparent underline that turns black when selected.
            tabStyle.Setters.Add(new Setter(Control.TemplateProperty, tabTemplate));
            tabStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
            tabStyle.Setters.Add(new Setter(Control.FontSizeProperty, 13.5));
            rd.Add(typeof(TabItem), tabStyle);

            var tabControlStyle = new Style(typeof(TabControl));
            tabControlStyle.Setters.Add(new Setter(Control.BackgroundProperty, Bg));
            tabControlStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Border));
            // Only the top edge is drawn, giving a single line between the tab strip and the
            // content.
            tabControlStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 1, 0, 0)));
            tabControlStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            rd.Add(typeof(TabControl), tabControlStyle);

            // DataGrid styling — header tint, selected cells in black.
            var dgHeader = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            dgHeader.Setters.Add(new Setter(Control.BackgroundProperty, Surface2));
            dgHeader.Setters.Add(new Setter(Control.ForegroundProperty, Muted));
            dgHeader.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 6, 8, 6)));
            dgHeader.Setters.Add(new Setter(Control.BorderBrushProperty, Border));
            dgHeader.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            dgHeader.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
            rd.Add(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader), dgHeader);

            var dgCell = new Style(typeof(DataGridCell));
            dgCell.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            dgCell.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 4, 6, 4)));
            // A null FocusVisualStyle removes the dashed focus rectangle drawn around the focused
            // cell.
            dgCell.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
            var dgSelected = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            // Selected cells turn black with white text, and their border brush matches so no
            // lighter edge shows.
            dgSelected.Setters.Add(new Setter(Control.BackgroundProperty, AccentDark));
            dgSelected.Setters.Add(new Setter(Control.ForegroundProperty, System.Windows.Media.Brushes.White));
            dgSelected.Setters.Add(new Setter(Control.BorderBrushProperty, AccentDark));
            dgCell.Triggers.Add(dgSelected);
            rd.Add(typeof(DataGridCell), dgCell);

            // ListBoxItem — padding + foreground only.
            var liStyle = new Style(typeof(ListBoxItem));
            // Only foreground and padding are set, so the system's default selection and hover
            // visuals remain.
            liStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
            liStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 4, 6, 4)));
            rd.Add(typeof(ListBoxItem), liStyle);

            // Scrollbar — Surface background.
            var sbStyle = new Style(typeof(System.Windows.Controls.Primitives.ScrollBar));
            // Only the track background is set; the thumb and arrows keep their default look.
            sbStyle.Setters.Add(new Setter(Control.BackgroundProperty, Surface));
            rd.Add(typeof(System.Windows.Controls.Primitives.ScrollBar), sbStyle);

            // ToolTip — light grey surface with a thin border.
            var ttStyle = new Style(typeof(ToolTip));
            // Tooltips use the light grey Surface2 with the standard border color and body text
            // color.
            ttStyle.Setters.Add(new Setter(Control.BackgroundProperty, Surface2));
            ttStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
            ttStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Border));
            rd.Add(typeof(ToolTip), ttStyle);

            // The caller merges this dictionary into a window; it has no other reference held
            // here.
            return rd;
        }
    }
}
