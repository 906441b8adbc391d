/*
 * Turns extension metadata and catalog entries into bindable grid rows whose string properties
 * give display text, falling back when data is missing. ExtensionRow passes each real change of
 * its Enabled flag to a callback from its owner, after raising a change notification. CatalogRow
 * pairs a catalog entry with the matching installed extension, or null, and derives its status and
 * action text from a version comparison.
 */
using System;
using System.Globalization;

namespace EvroLin.UI
{
    /// <summary>One row in the installed / machine-wide / all-extensions grid.</summary>
    public sealed class ExtensionRow : BindableBase
    {
        /// <summary>
        /// Receives the row and its new value; when null, a toggle only updates the row and raises
        /// the notification.
        /// </summary>
        private readonly Action<ExtensionRow, bool> _onToggle;
        private bool _enabled;

        public ExtensionRow(Extensions.ExtensionInfo info, Action<ExtensionRow, bool> onToggle)
        {
            Info = info;
            // Enabled is seeded from the info directly, so building a row never invokes the toggle
            // callback.
            _enabled = info.Enabled;
            _onToggle = onToggle;
        }

        public Extensions.ExtensionInfo Info { get; private set; }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Assigning the current value returns early, so repeated assignments fire neither
                // the notification nor the callback.
                if (_enabled == value) return;
                _enabled = value;
                Raise("Enabled");
                if (_onToggle != null) _onToggle(this, value);
            }
        }

        public string Name { get { return Info.DisplayName; } }
        /// <summary>
        /// Prefers the extension's own version, then the install state's version, and shows a dash
        /// when both are null.
        /// </summary>
        public string Version { get { return Info.Version ?? (Info.State != null ? Info.State.Version : null) ?? "—"; } }
        public string Author { get { return Info.Author ?? "—"; } }
        public string Tools { get { return Info.IsLibrary ? "library" : Info.ButtonCount.ToString(CultureInfo.InvariantCulture); } }
        public string Category { get { return string.IsNullOrWhiteSpace(Info.Category) ? "Uncategorized" : Info.Category.Trim(); } }
        /// <summary>
        /// Checks run in order: a Bundled or Machine origin wins over any install state; a Git or
        /// Zip install reads as catalog-based when its catalog id is non-empty; a Custom origin
        /// without such state is a linked folder; anything else is local.
        /// </summary>
        public string Source { get {
            var st = Info.State;
            if (Info.Origin == Extensions.ExtensionOrigin.Bundled) return "Bundled";
            if (Info.Origin == Extensions.ExtensionOrigin.Machine) return "All users";
            if (st != null && st.Source == Core.InstallSource.Git) return string.IsNullOrEmpty(st.CatalogId) ? "Git" : "Catalog (git)";
            if (st != null && st.Source == Core.InstallSource.Zip) return string.IsNullOrEmpty(st.CatalogId) ? "ZIP" : "Catalog (zip)";
            if (Info.Origin == Extensions.ExtensionOrigin.Custom) return "Linked folder";
            return "Local";
        } }
        public string Location { get { return Info.Directory; } }
        /// <summary>
        /// Three warnings give "⚠ 3"; no warnings give empty text.
        /// </summary>
        public string WarningText { get { return Info.Warnings.Count == 0 ? string.Empty : "⚠ " + Info.Warnings.Count.ToString(); } }
    }

    /// <summary>One row in the catalog browser.</summary>
    public sealed class CatalogRow : BindableBase
    {
        public CatalogRow(Extensions.CatalogEntry entry, Extensions.ExtensionInfo installed)
        {
            Entry = entry;
            Installed = installed;
        }

        public Extensions.CatalogEntry Entry { get; private set; }
        public Extensions.ExtensionInfo Installed { get; private set; }

        public string Name { get { return Entry.DisplayName; } }
        public string Version { get { return Entry.Version ?? "—"; } }
        public string Author { get { return Entry.Author ?? "—"; } }
        public string Description { get { return Entry.Description ?? string.Empty; } }
        public string Catalog { get { return Entry.CatalogName; } }

        public bool UpdateAvailable
        {
            get
            {
                if (Installed == null) return false;
                string v = Installed.Version ?? (Installed.State != null ? Installed.State.Version : null);
                // The installed version falls back to the state's version, as in
                // ExtensionRow.Version; only a positive comparison result counts as an update.
                return Extensions.Catalog.CompareVersions(Entry.Version, v) > 0;
            }
        }

        public string Status
        {
            get
            {
                // The Revit check comes first, so an incompatible entry shows this text even when
                // it is installed or out of date.
                if (!Entry.SupportsRevit(LoaderRuntime.RevitYear)) return "Not for Revit " + LoaderRuntime.RevitYear.ToString();
                if (Installed == null) return "Not installed";
                return UpdateAvailable ? "Update available" : "Installed";
            }
        }

        public string ActionText
        {
            get
            {
                if (Installed == null) return "Install";
                // An installed entry without a newer catalog version offers reinstall.
                return UpdateAvailable ? "Update" : "Reinstall";
            }
        }
    }
}
