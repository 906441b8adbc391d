/*
 * Builds ribbon control names and icon images. RibbonNames turns a unique id and a display name
 * into a stable identifier made of a cleaned name plus a hash of the id. IconLoader picks a dark
 * or normal image file by the current UI theme, decodes it, redraws it as a square bitmap of the
 * requested size, and keeps results in one process-wide dictionary. When no file can be decoded it
 * draws a rounded tile with initials instead. The two host classes adapt the startup-time and the
 * running application objects to one ribbon-host interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using EvroLin.Core;

namespace EvroLin.Ribbon
{
    public static class RibbonNames
    {
        /// <summary>
        /// Lowercases the text, with null treated as empty, and folds each UTF-16 char into a
        /// 32-bit value by XOR then multiply, wrapping silently inside unchecked. The result is
        /// always 8 lowercase hex digits, so ids that differ only in letter case hash the same.
        /// </summary>
        public static string Hash(string text)
        {
            unchecked
            {
                uint h = 2166136261;
                string s = (text ?? string.Empty).ToLowerInvariant();
                foreach (char c in s) { h ^= c; h *= 16777619; }
                return h.ToString("x8", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Keeps only letters and digits, cuts the result to max characters, and returns "item"
        /// when nothing is left. For example, "Wall Tag-2" becomes "WallTag2" and "--" becomes
        /// "item".
        /// </summary>
        public static string Sanitize(string text, int max = 40)
        {
            var s = new string((text ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            if (s.Length > max) s = s.Substring(0, max);
            return s.Length > 0 ? s : "item";
        }

        /// <summary>
        /// The display name only makes the id readable. Uniqueness rests on the hash of uid, so two
        /// items with the same title but different uids still get different names.
        /// </summary>
        public static string ForUid(string uid, string displayName)
        {
            return "CAT_" + Sanitize(displayName) + "_" + Hash(uid);
        }
    }

    public static class IconLoader
    {
        /// <summary>
        /// Holds both file icons and placeholders until ClearCache is called. Keys compare
        /// case-insensitively, so paths that differ only in case share one entry.
        /// </summary>
        private static readonly Dictionary<string, System.Windows.Media.ImageSource> Cache =
            new Dictionary<string, System.Windows.Media.ImageSource>(StringComparer.OrdinalIgnoreCase);

        public static void ClearCache() { Cache.Clear(); }

        public static bool IsDarkTheme
        {
            get
            {
                // Any exception while reading the theme is treated as the light theme, so this
                // check cannot make icon loading fail.
                try { return UIThemeManager.CurrentTheme == UITheme.Dark; }
                catch { return false; }
            }
        }

        public static System.Windows.Media.ImageSource Load(string path, string darkPath, int size, string fallbackText)
        {
            // The dark variant is chosen only when the dark theme is active and that file exists.
            // Otherwise the normal path is tried, even if it is empty or missing.
            string use = IsDarkTheme && !string.IsNullOrEmpty(darkPath) && File.Exists(darkPath) ? darkPath : path;
            System.Windows.Media.ImageSource result = null;
            if (!string.IsNullOrEmpty(use) && File.Exists(use))
                result = FromFile(use, size);
            // A missing file and a decode failure (FromFile returning null) both end in the
            // initials placeholder.
            return result ?? Placeholder(fallbackText, size);
        }

        public static System.Windows.Media.ImageSource FromFile(string path, int size)
        {
            string key;
            // The key includes the file's last write time, so a file replaced on disk gets a new
            // entry instead of the old image. If the time can't be read, the key falls back to
            // path and size.
            try { key = path + "|" + size + "|" + File.GetLastWriteTimeUtc(path).Ticks; }
            catch { key = path + "|" + size; }

            System.Windows.Media.ImageSource cached;
            if (Cache.TryGetValue(key, out cached)) return cached;

            try
            {
                // Reading all bytes first and decoding with OnLoad lets the stream be disposed
                // right after decoding.
                var bytes = File.ReadAllBytes(path);
                using (var ms = new MemoryStream(bytes))
                {
                    var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                        ms,
                        System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                        System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                    // Multi-frame files such as .ico carry several sizes, and the frame whose
                    // width is nearest the requested size wins. For size 32 with frames of 16, 32
                    // and 48, the 32 frame is used; on a tie the earlier frame stays first because
                    // OrderBy is stable.
                    var frame = decoder.Frames.OrderBy(f => Math.Abs(f.PixelWidth - size)).First();
                    var src = Normalize(frame, size);
                    Cache[key] = src;
                    return src;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and null is returned so Load can fall back to a
                // placeholder. Failed loads are not cached, so they are tried again on the next
                // call.
                Logger.Warn("Invalid icon " + path + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up an embedded resource by name under a fixed namespace prefix and decodes only
        /// its first frame. It bypasses the cache, and a resource that isn't found returns null
        /// without a log entry.
        /// </summary>
        public static System.Windows.Media.ImageSource FromResource(string name, int size)
        {
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvroLin.Resources." + name))
                {
                    if (stream == null) return null;
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    ms.Position = 0;
                    var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(ms,
                        System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                        System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                    return Normalize(decoder.Frames[0], size);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Missing resource icon " + name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Draws the bitmap into a size by size square at 96 DPI with high-quality scaling. Every
        /// icon therefore comes out at exactly the requested pixel size whatever the source size or
        /// DPI, and non-square sources are stretched. Freezing makes the bitmap immutable.
        /// </summary>
        private static System.Windows.Media.ImageSource Normalize(System.Windows.Media.Imaging.BitmapSource source, int size)
        {
            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                System.Windows.Media.RenderOptions.SetBitmapScalingMode(dv, System.Windows.Media.BitmapScalingMode.HighQuality);
                dc.DrawImage(source, new System.Windows.Rect(0, 0, size, size));
            }
            var target = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96,
                System.Windows.Media.PixelFormats.Pbgra32);
            target.Render(dv);
            target.Freeze();
            return target;
        }

        /// <summary>Placeholder icon with two-letter initials.</summary>
        public static System.Windows.Media.ImageSource Placeholder(string text, int size)
        {
            var initials = Initials(text);
            string key = "placeholder|" + initials + "|" + size;
            System.Windows.Media.ImageSource cached;
            if (Cache.TryGetValue(key, out cached)) return cached;

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // The corner radius scales with size: 32 gives 5.76 and 16 gives 2.88. The tile is
                // inset one pixel on each side.
                double r = size * 0.18;
                var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x11, 0x11, 0x11));
                brush.Freeze();
                dc.DrawRoundedRectangle(brush, null, new System.Windows.Rect(1, 1, size - 2, size - 2), r, r);
                var typeface = new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Segoe UI"),
                    System.Windows.FontStyles.Normal, System.Windows.FontWeights.SemiBold, System.Windows.FontStretches.Normal);
                // There are two fixed font steps. Sizes of 32 and up get 13 for two letters or 16
                // for one; smaller sizes get 7 or 9.
                double fontSize = size >= 32 ? (initials.Length > 1 ? 13 : 16) : (initials.Length > 1 ? 7 : 9);
                var formatted = new System.Windows.Media.FormattedText(initials, System.Globalization.CultureInfo.InvariantCulture,
                    System.Windows.FlowDirection.LeftToRight, typeface, fontSize, System.Windows.Media.Brushes.White);
                dc.DrawText(formatted, new System.Windows.Point((size - formatted.Width) / 2.0, (size - formatted.Height) / 2.0));
            }
            var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(dv);
            bmp.Freeze();
            Cache[key] = bmp;
            return bmp;
        }

        /// <summary>
        /// Splits on space, underscore, hyphen, newline and dot. With two or more parts it takes
        /// each first letter uppercased ("wall tag" becomes "WT"). With one part it takes the first
        /// letter uppercased and the second lowercased ("DOORS" becomes "Do"). A single character
        /// comes back uppercased, and blank text gives "CA".
        /// </summary>
        private static string Initials(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return "CA";
            var parts = text.Split(new[] { ' ', '_', '-', '\n', '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
                return (char.ToUpperInvariant(parts[0][0]) + "" + char.ToUpperInvariant(parts[1][0])).Trim();
            string s = parts.Length == 1 ? parts[0] : text.Trim();
            if (s.Length < 2) return s.ToUpperInvariant();
            return char.ToUpperInvariant(s[0]) + "" + s.Substring(1, 1).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Names that RibbonBuilder recognises as built-in tabs go to the Tab enum overloads; all other
    /// names are treated as custom tab names.
    /// </summary>
    public sealed class ControlledAppHost : IRibbonHost
    {
        private readonly UIControlledApplication _app;
        public ControlledAppHost(UIControlledApplication app) { _app = app; }
        public void CreateTab(string tabName) { _app.CreateRibbonTab(tabName); }
        public RibbonPanel CreatePanel(string tabName, string panelName)
        {
            Tab builtIn;
            if (RibbonBuilder.TryBuiltInTab(tabName, out builtIn))
                return _app.CreateRibbonPanel(builtIn, panelName);
            return _app.CreateRibbonPanel(tabName, panelName);
        }
        public IList<RibbonPanel> GetPanels(string tabName)
        {
            Tab builtIn;
            if (RibbonBuilder.TryBuiltInTab(tabName, out builtIn))
                return _app.GetRibbonPanels(builtIn);
            return _app.GetRibbonPanels(tabName);
        }
    }

    /// <summary>
    /// Uses the same tab routing as ControlledAppHost, but calls the running application object.
    /// </summary>
    public sealed class UIAppHost : IRibbonHost
    {
        private readonly UIApplication _app;
        public UIAppHost(UIApplication app) { _app = app; }
        public void CreateTab(string tabName) { _app.CreateRibbonTab(tabName); }
        public RibbonPanel CreatePanel(string tabName, string panelName)
        {
            Tab builtIn;
            if (RibbonBuilder.TryBuiltInTab(tabName, out builtIn))
                return _app.CreateRibbonPanel(builtIn, panelName);
            return _app.CreateRibbonPanel(tabName, panelName);
        }
        public IList<RibbonPanel> GetPanels(string tabName)
        {
            Tab builtIn;
            if (RibbonBuilder.TryBuiltInTab(tabName, out builtIn))
                return _app.GetRibbonPanels(builtIn);
            return _app.GetRibbonPanels(tabName);
        }
    }
}
