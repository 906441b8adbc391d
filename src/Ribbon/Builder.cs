/*
 * Keeps the Revit ribbon in step with the enabled extensions across repeated builds without
 * deleting any ribbon object. Static dictionaries remember every tab, panel and item created so
 * far. Build first marks every non-core record unused, then walks each extension's tabs and
 * panels. For each node it either updates a compatible recorded item in place and marks it used,
 * or creates a new item and registers it. Items whose kind, panel or parent changed are retired
 * under a renamed key, and their replacements get a generation-suffixed name. ApplyVisibility then
 * shows used items, hides the rest, and derives panel and custom-tab visibility from them, setting
 * tabs by reflection through AdWindowsHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.UI;
using EvroLin.Commands;
using EvroLin.Core;
using EvroLin.Extensions;
using EvroLin.Scripting;

namespace EvroLin.Ribbon
{
    /// <summary>
    /// Builds and incrementally updates the Revit ribbon. Panel and Tab objects are never
    /// recreated or destroyed; items are recycled between passes (Used flags), obsolete items are only
    /// hidden.
    /// </summary>
    public static class RibbonBuilder
    {
        /// <summary>
        /// Set only at the end of Build, after ApplyVisibility has run, so the first Build never
        /// touches tab visibility; tabs are adjusted from the second Build onward.
        /// </summary>
        private static bool _built;

        /// <summary>Number of visible ribbon commands in this session.</summary>
        public static int VisibleCommandCount { get; private set; }

        /// <summary>
        /// Custom is true for any tab name that TryBuiltInTab does not recognize. Used means some
        /// enabled extension placed panels in the tab this pass. Core tabs stay used through every
        /// reset.
        /// </summary>
        private sealed class TabRec
        {
            public string Name;
            public bool Custom;
            public bool Used;
            public bool Core;
        }

        /// <summary>
        /// Key is "tab|panel". CreatedThisPass and AddedThisPass are reset at the start of each
        /// Build and gate separators and slide-outs. HasSlideOut is never reset, so a panel gets at
        /// most one slide-out over its lifetime.
        /// </summary>
        private sealed class PanelRec
        {
            public string Key;
            public string Tab;
            public string Name;
            public RibbonPanel Panel;
            public bool HasSlideOut;
            public bool Used;
            public bool CreatedThisPass;
            public int AddedThisPass;
            public bool Core;
        }

        /// <summary>
        /// Key is the node's UniqueId, or a "#retired" key after a retire. ParentKey is the owning
        /// pulldown or stack id for children and null for top-level items. RibbonKind is one of the
        /// strings from RibbonKindOf, and Signature is set only for stacks. Item is null for stack
        /// records, because a stack has no single ribbon item.
        /// </summary>
        private sealed class ItemRec
        {
            public string Key;
            public string PanelKey;
            public string ParentKey;
            public string RibbonKind;
            public string Signature;
            public RibbonItem Item;
            public bool Used;
        }

        /// <summary>
        /// Case-insensitive, so "Tools" and "tools" are the same tab.
        /// </summary>
        private static readonly Dictionary<string, TabRec> Tabs =
            new Dictionary<string, TabRec>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, PanelRec> Panels =
            new Dictionary<string, PanelRec>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds live and retired records together; ApplyVisibility walks all of them.
        /// </summary>
        private static readonly Dictionary<string, ItemRec> Items =
            new Dictionary<string, ItemRec>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Counts retires per unique id. It is never cleared, so each retire of the same id adds
        /// one to the suffix that NameFor appends.
        /// </summary>
        private static readonly Dictionary<string, int> NameGeneration =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static bool TryBuiltInTab(string tabName, out Tab tab)
        {
            // Hyphens and spaces are dropped and the text lowercased, so "Add-Ins" and "add ins"
            // both become "addins". Only two built-in tabs are recognized; every other name is
            // treated as custom.
            var n = (tabName ?? string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
            if (n == "addins") { tab = Tab.AddIns; return true; }
            if (n == "analyze") { tab = Tab.Analyze; return true; }
            tab = default(Tab);
            return false;
        }

        /// <summary>Core tab + panel. Persistent: never removed by a rebuild.</summary>
        public static RibbonPanel EnsureCorePanel(IRibbonHost host, string tabName, string panelName)
        {
            // Marking the record Core makes Build's reset keep Used true, so the tab and panel
            // survive passes in which no extension uses them.
            EnsureTab(host, tabName).Core = true;
            var panel = EnsurePanel(host, tabName, panelName);
            panel.Core = true;
            return panel.Panel;
        }

        /// <summary>
        /// Rebuilds the ribbon in place from the enabled extensions and updates its visibility.
        /// </summary>
        public static void Build(IRibbonHost host, IList<ExtensionInfo> extensions)
        {
            // Mappings are rebuilt on every pass, because both the create path and the update path
            // call CommandRegistry.Assign again for each command node they visit.
            CommandRegistry.ClearMappings();

            // 1. Everything previously built becomes "unused"; used ones re-enable lazily below.
            foreach (var t in Tabs.Values) t.Used = t.Core;
            // Core panels stay used; the per-pass counters go back to zero so separators and
            // slide-outs are judged only on this pass's additions.
            foreach (var p in Panels.Values) { p.Used = p.Core; p.CreatedThisPass = false; p.AddedThisPass = 0; }
            // Every item starts unclaimed; anything no node claims again is hidden by
            // ApplyVisibility.
            foreach (var i in Items.Values) i.Used = false;

            // 2. Collect panels in bundle order: tab -> panels (first occurrence defines tab+panel order).
            var tabOrder = new List<string>();
            // Tab titles map case-insensitively to their panel nodes, while tabOrder keeps the
            // first-seen order. Two extensions that both use "Tools" therefore share one tab,
            // placed where the first extension put it.
            var byTab = new Dictionary<string, List<UiNode>>(StringComparer.OrdinalIgnoreCase);
            // Disabled and library extensions contribute nothing, so items they created earlier
            // stay unused and end up hidden.
            foreach (var ext in extensions.Where(e => e.Enabled && !e.IsLibrary))
            {
                foreach (var tab in ext.Tabs)
                {
                    if (!byTab.ContainsKey(tab.Title))
                    {
                        byTab[tab.Title] = new List<UiNode>();
                        tabOrder.Add(tab.Title);
                    }
                    // Only Panel children of a tab are collected; nodes of any other kind directly
                    // under a tab are ignored.
                    byTab[tab.Title].AddRange(tab.Children.Where(c => c.Kind == NodeKind.Panel));
                }
            }

            foreach (var tabName in tabOrder)
            {
                // Each tab is guarded separately, so a failure in one tab does not stop the tabs
                // after it.
                try
                {
                    var tab = EnsureTab(host, tabName);
                    tab.Used = true;

                    // Panels with the same title from different extensions merge into one ribbon
                    // panel. Groups follow the first occurrence of each title, and nodes keep
                    // their order inside a group.
                    foreach (var group in byTab[tabName].GroupBy(p => p.Title, StringComparer.OrdinalIgnoreCase))
                    {
                        PanelRec panel;
                        try
                        {
                            panel = EnsurePanel(host, tabName, group.Key);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Cannot create panel '" + group.Key + "' in tab '" + tabName + "'", ex);
                            // A panel that cannot be created skips its items, but the remaining
                            // panels are still built.
                            continue;
                        }
                        panel.Used = true;

                        foreach (var panelNode in group)
                        {
                            foreach (var node in panelNode.Children)
                            {
                                // A failing item is logged and added to its extension's warnings.
                                // Its siblings continue, and any old record for that node stays
                                // unused and is hidden.
                                try
                                {
                                    BuildItem(panel, node);
                                }
                                catch (Exception ex)
                                {
                                    var msg = "Failed to create ribbon item " + node.UniqueId + ": " + ex.Message;
                                    node.Extension.Warnings.Add(msg);
                                    Logger.Error(msg, ex);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to build tab '" + tabName + "'", ex);
                }
            }

            // Visibility runs only after every node has had its chance to claim a record.
            ApplyVisibility();
            _built = true;
        }

        // ----------------------------------------------------------- tabs & panels

        private static TabRec EnsureTab(IRibbonHost host, string tabName)
        {
            TabRec tab;
            // A cached record is returned unchanged, so Custom is decided once, on first sight of
            // the tab.
            if (Tabs.TryGetValue(tabName, out tab)) return tab;

            tab = new TabRec { Name = tabName };
            Tab builtIn;
            if (TryBuiltInTab(tabName, out builtIn))
            {
                // Built-in tabs are never created, and ApplyVisibility never hides them.
                tab.Custom = false;
            }
            else
            {
                tab.Custom = true;
                try
                {
                    // A Revit ArgumentException here is taken to mean the tab already exists, and
                    // the existing tab is shared.
                    host.CreateTab(tabName);
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException)
                {
                    // already exists
                    Logger.Debug("Tab '" + tabName + "' already exists; sharing it.");
                }
            }

            Tabs[tabName] = tab;
            return tab;
        }

        private static PanelRec EnsurePanel(IRibbonHost host, string tabName, string panelName)
        {
            // For example, tab "Tools" and panel "Modify" give the key "Tools|Modify".
            var key = tabName + "|" + panelName;
            PanelRec rec;
            if (Panels.TryGetValue(key, out rec)) return rec;

            RibbonPanel panel = null;
            try
            {
                // Reuses a panel of that name that is already on the tab; any exception while
                // listing panels is ignored and a new panel is created instead.
                panel = host.GetPanels(tabName).FirstOrDefault(
                    p => string.Equals(p.Name, panelName, StringComparison.OrdinalIgnoreCase));
            }
            catch { }

            var created = false;
            if (panel == null)
            {
                panel = host.CreatePanel(tabName, panelName);
                // Because later passes return the cached record and Build resets the flag,
                // CreatedThisPass is true only in the pass that first creates the panel.
                created = true;
            }

            rec = new PanelRec { Key = key, Tab = tabName, Name = panelName, Panel = panel, CreatedThisPass = created };
            Panels[key] = rec;
            return rec;
        }

        // ------------------------------------------------------------- items

        private static string RibbonKindOf(UiNode node)
        {
            // Groups node kinds by the ribbon item type they produce; a recorded item can be
            // recycled only if this string matches. Any other kind yields null.
            switch (node.Kind)
            {
                case NodeKind.PushButton:
                case NodeKind.UrlButton:
                case NodeKind.InvokeButton:
                    return "push";
                case NodeKind.Pulldown:
                    return "pulldown";
                case NodeKind.SplitButton:
                case NodeKind.SplitPushButton:
                    return "split";
                case NodeKind.Stack:
                    return "stack";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Separators and slide-outs are not recorded as items. The default branch also catches
        /// UrlButton, InvokeButton and any unlisted kind, all built as push buttons.
        /// </summary>
        private static void BuildItem(PanelRec panel, UiNode node)
        {
            switch (node.Kind)
            {
                case NodeKind.Separator:
                    // Separators are added only to a panel created this pass and only after an
                    // item, so no separator leads a panel and recycled panels gain no duplicates.
                    if (panel.CreatedThisPass && panel.AddedThisPass > 0) panel.Panel.AddSeparator();
                    return;
                case NodeKind.SlideOut:
                    // Recycled items do not raise AddedThisPass, so on a later pass a slide-out is
                    // added only after some new item has been placed in that panel.
                    if (!panel.HasSlideOut && panel.AddedThisPass > 0)
                    {
                        panel.Panel.AddSlideOut();
                        panel.HasSlideOut = true;
                    }
                    return;
                case NodeKind.Stack:
                    BuildStack(panel, node);
                    return;
                case NodeKind.Pulldown:
                case NodeKind.SplitButton:
                case NodeKind.SplitPushButton:
                    BuildPulldown(panel, node);
                    return;
                default:
                    BuildPushButton(panel, node);
                    return;
            }
        }

        /// <summary>
        /// Returns the record only when kind, panel and parent all match and no node has claimed it
        /// this pass. Otherwise the record is retired and null is returned. For example, a button
        /// moved from "T|A" to "T|B" is retired, and its replacement is named with suffix "_r1".
        /// </summary>
        private static ItemRec FindCompatible(string key, string panelKey, string ribbonKind, string parentKey)
        {
            ItemRec rec;
            if (!Items.TryGetValue(key, out rec)) return null;
            if (rec.RibbonKind == ribbonKind && rec.PanelKey == panelKey && rec.ParentKey == parentKey && !rec.Used)
                return rec;
            Retire(key);
            return null;
        }

        /// <summary>
        /// Retires an item that cannot be updated in place (type or placement changed).
        /// The old ribbon item stays defined but hidden. The generation changes the ribbon name
        /// of any later item created for the same key.
        /// </summary>
        private static void Retire(string key)
        {
            ItemRec rec;
            if (!Items.TryGetValue(key, out rec)) return;
            int gen;
            // A missing key leaves gen at 0, so the first retire gives generation 1.
            NameGeneration.TryGetValue(key, out gen);
            gen++;
            NameGeneration[key] = gen;
            // Removing the live key lets the replacement register under the plain unique id.
            Items.Remove(key);
            // The old ribbon item cannot be deleted, so its record moves under a distinct key and
            // keeps its Used flag: ApplyVisibility hides it unless a node sharing the id already
            // claimed it this pass, and the original key is free for the replacement. For example,
            // the second retire of "a.b" stores it as "a.b#retired2".
            Items[key + "#retired" + gen] = rec; // keep it for ApplyVisibility
        }

        /// <summary>
        /// Name used to create a ribbon item: derived from the unique id, plus a generation suffix after a retire.
        /// </summary>
        private static string NameFor(UiNode node)
        {
            // With gen 0 the plain name is used; after two retires the name ends in "_r2".
            int gen;
            NameGeneration.TryGetValue(node.UniqueId, out gen);
            var name = RibbonNames.ForUid(node.UniqueId, node.Name);
            return gen <= 0 ? name : name + "_r" + gen;
        }

        // --- individual buttons ---

        private static void BuildPushButton(PanelRec panel, UiNode node)
        {
            // Top-level buttons have a null parent, so a record left from a pulldown or stack
            // child never matches here and is retired.
            var existing = FindCompatible(node.UniqueId, panel.Key, "push", null);
            if (existing != null)
            {
                // A record of kind "push" always holds the PushButton created for it, so the cast
                // matches.
                UpdatePushButton((PushButton)existing.Item, node);
                existing.Used = true;
                return;
            }

            var data = CreatePushButtonData(node);
            // CreatePushButtonData returns null when no command class is assigned; the node then
            // gets no record and no ribbon item.
            if (data == null) return;

            // Only newly added items count toward AddedThisPass, which enables separators and
            // slide-outs.
            var item = panel.Panel.AddItem(data);
            panel.AddedThisPass++;
            Register(node, panel.Key, null, "push", null, item);
        }

        private static void BuildPulldown(PanelRec panel, UiNode node)
        {
            // Yields "pulldown" or "split", so a split button is never recycled as a plain
            // pulldown, or the other way round.
            var kind = RibbonKindOf(node);
            var existing = FindCompatible(node.UniqueId, panel.Key, kind, null);

            PulldownButton pulldown;
            bool created = false;
            if (existing != null)
            {
                pulldown = (PulldownButton)existing.Item;
                UpdateButtonCommon(pulldown, node, FirstIconNode(node));
                existing.Used = true;
            }
            else
            {
                var data = CreatePulldownData(node);
                // The Revit SplitButton type derives from PulldownButton, so this cast holds for
                // both kinds of data.
                pulldown = (PulldownButton)panel.Panel.AddItem(data);
                panel.AddedThisPass++;
                created = true;
                Register(node, panel.Key, null, kind, null, pulldown);
            }

            // Synchronization is set only when the button is created; a recycled split button
            // keeps its earlier setting.
            if (created && pulldown is SplitButton)
                ((SplitButton)pulldown).IsSynchronizedWithCurrentItem = node.Kind == NodeKind.SplitButton;

            BuildPulldownChildren(panel, node, pulldown, created);
        }

        private static void BuildPulldownChildren(PanelRec panel, UiNode node, PulldownButton pulldown, bool created)
        {
            // Counts only children handled in this call, so separators are placed only between
            // commands.
            var textOnly = node.DropdownTextOnly;
            var added = 0;

            foreach (var child in node.Children)
            {
                if (child.Kind == NodeKind.Separator)
                {
                    // As with panels, separators go only into a freshly created pulldown and never
                    // before its first command.
                    if (created && added > 0) pulldown.AddSeparator();
                    continue;
                }
                // Non-command children other than separators are skipped.
                if (!child.IsCommand) continue;

                // A new pulldown cannot adopt buttons that belong to another parent, so any record
                // with the child's id is retired and the child is rebuilt under a suffixed name.
                if (created) Retire(child.UniqueId); // a child recorded elsewhere cannot be recycled here

                // Children are matched with the pulldown's id as parent, so the same command at
                // top level does not match.
                var childExisting = created ? null : FindCompatible(child.UniqueId, panel.Key, "push", node.UniqueId);
                if (childExisting != null)
                {
                    UpdatePushButton((PushButton)childExisting.Item, child);
                    if (textOnly) ClearButtonImages((PushButton)childExisting.Item);
                    childExisting.Used = true;
                    added++;
                    continue;
                }

                var data = CreatePushButtonData(child);
                if (data == null) continue;
                if (textOnly)
                {
                    // Images are cleared on the data before adding and on the created button
                    // afterward.
                    data.LargeImage = null;
                    data.Image = null;
                }
                var item = pulldown.AddPushButton(data);
                if (textOnly) ClearButtonImages(item);
                added++;
                Register(child, panel.Key, node.UniqueId, "push", null, item);
            }
        }

        private static void ClearButtonImages(PushButton button)
        {
            // Exceptions are swallowed, so a button that rejects null images keeps its icons.
            try { button.LargeImage = null; button.Image = null; }
            catch { }
        }

        // --- stacked buttons ---

        private static void BuildStack(PanelRec panel, UiNode node)
        {
            // Only commands and plain pulldowns can be stacked, and at most the first three are
            // used.
            var children = node.Children.Where(c => c.IsCommand || c.Kind == NodeKind.Pulldown).Take(3).ToList();
            if (node.Children.Count(c => c.IsCommand || c.Kind == NodeKind.Pulldown) > 3)
                node.Extension.Warnings.Add("Stack '" + node.Name + "' has more than 3 items; extra items ignored.");
            // A stack with no eligible children adds nothing and creates no record.
            if (children.Count == 0) return;

            if (children.Count == 1)
            {
                // The lone child is built as an ordinary item with a null parent, so it gets no
                // stack record.
                BuildItem(panel, children[0]); // a single item cannot be stacked
                return;
            }

            // The signature lists ids and kinds in order, for example "a.one:push;a.two:pulldown".
            // Reordering the children changes it and forces a rebuild.
            var childSig = string.Join(";", children.Select(c => c.UniqueId + ":" + RibbonKindOf(c)).ToArray());
            ItemRec existing;
            // Recycling needs the same signature and panel, an unclaimed stack record, and every
            // child record present, unclaimed, holding an item, parented to this stack and of the
            // same kind.
            if (Items.TryGetValue(node.UniqueId, out existing) && existing.Signature == childSig && existing.PanelKey == panel.Key && !existing.Used
                && children.All(child =>
                {
                    ItemRec childRec;
                    return Items.TryGetValue(child.UniqueId, out childRec)
                        && !childRec.Used
                        && childRec.Item != null
                        && childRec.ParentKey == node.UniqueId
                        && childRec.RibbonKind == RibbonKindOf(child);
                }))
            {
                foreach (var child in children)
                {
                    var rec = Items[child.UniqueId];
                    if (rec.RibbonKind == "push")
                        UpdatePushButton((PushButton)rec.Item, child);
                    else
                    {
                        UpdateButtonCommon((PulldownButton)rec.Item, child, FirstIconNode(child));
                        // A recycled pulldown in a stack updates its own children in place
                        // (created is false).
                        BuildPulldownChildren(panel, child, (PulldownButton)rec.Item, false);
                    }
                    rec.Used = true;
                }
                existing.Used = true;
                return;
            }

            // composition changed: retire everything and build fresh
            Retire(node.UniqueId);
            foreach (var child in children) Retire(child.UniqueId);

            var datas = new List<RibbonItemData>();
            foreach (var child in children)
            {
                if (child.IsCommand)
                {
                    var d = CreatePushButtonData(child);
                    // If any push child has no command class, the whole stack is abandoned: its
                    // old records are already retired and hidden, and nothing is added.
                    if (d == null) return;
                    datas.Add(d);
                }
                else
                {
                    datas.Add(CreatePulldownData(child));
                }
            }

            IList<RibbonItem> items;
            // The Revit API offers only the two- and three-item overloads; the checks above keep
            // the count at two or three.
            if (datas.Count == 2) items = panel.Panel.AddStackedItems(datas[0], datas[1]);
            else items = panel.Panel.AddStackedItems(datas[0], datas[1], datas[2]);
            // A stack counts as one added item for separator and slide-out purposes.
            panel.AddedThisPass++;
            // The stack record has a null Item, so ApplyVisibility skips it, but its PanelKey and
            // Used flag still keep its panel visible.
            Register(node, panel.Key, null, "stack", childSig, null);

            // Bounded by both counts in case Revit returns fewer items than were requested.
            for (var i = 0; i < children.Count && i < items.Count; i++)
            {
                var child = children[i];
                Register(child, panel.Key, node.UniqueId, RibbonKindOf(child), null, items[i]);
                var pulldown = items[i] as PulldownButton;
                // A freshly created pulldown in a stack gets all of its children created new.
                if (pulldown != null) BuildPulldownChildren(panel, child, pulldown, true);
            }
        }

        // --- data + updates ---

        private static void Register(UiNode node, string panelKey, string parentKey, string kind, string signature, RibbonItem item)
        {
            // Overwrites any record at this key, and marks the new one used for the current pass.
            Items[node.UniqueId] = new ItemRec
            {
                Key = node.UniqueId,
                PanelKey = panelKey,
                ParentKey = parentKey,
                RibbonKind = kind,
                Signature = signature,
                Item = item,
                Used = true
            };
        }

        private static PushButtonData CreatePushButtonData(UiNode node)
        {
            // Assign supplies the command class name; without one the node gets no button.
            var commandClass = CommandRegistry.Assign(node);
            if (commandClass == null) return null;

            // The suffixed name from NameFor keeps a replacement from reusing a retired item's
            // name; the assembly path and class name tie the button to its command.
            var data = new PushButtonData(NameFor(node), node.Title, CommandRegistry.AssemblyPath, commandClass)
            {
                ToolTip = TooltipFor(node),
                LongDescription = LongDescriptionFor(node),
                LargeImage = IconLoader.Load(node.IconPath, node.IconDarkPath, 32, node.Title),
                Image = IconLoader.Load(node.IconPath, node.IconDarkPath, 16, node.Title)
            };

            var availability = AvailabilityFor(node);
            // With no availability class, the data keeps Revit's default availability.
            if (availability != null) data.AvailabilityClassName = availability;
            if (!string.IsNullOrWhiteSpace(node.HelpUrl))
                data.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, node.HelpUrl));

            return data;
        }

        private static PulldownButtonData CreatePulldownData(UiNode node)
        {
            // Pulldown nodes get PulldownButtonData; SplitButton and SplitPushButton nodes get
            // SplitButtonData, which derives from it.
            var data = node.Kind == NodeKind.Pulldown
                ? new PulldownButtonData(NameFor(node), node.Title)
                : (PulldownButtonData)new SplitButtonData(NameFor(node), node.Title);

            // The pulldown shows the icon of the node itself, or of its first child that has one.
            var icon = FirstIconNode(node);
            data.ToolTip = TooltipFor(node);
            data.LargeImage = IconLoader.Load(icon.IconPath, icon.IconDarkPath, 32, node.Title);
            data.Image = IconLoader.Load(icon.IconPath, icon.IconDarkPath, 16, node.Title);

            if (!string.IsNullOrWhiteSpace(node.HelpUrl))
                data.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, node.HelpUrl));

            return data;
        }

        private static UiNode FirstIconNode(UiNode node)
        {
            if (!string.IsNullOrEmpty(node.IconPath)) return node;
            // Falls back to the node itself, with an empty icon path, when neither the node nor
            // any child has an icon.
            return node.Children.FirstOrDefault(c => !string.IsNullOrEmpty(c.IconPath)) ?? node;
        }

        private static void UpdatePushButton(PushButton button, UiNode node)
        {
            // Only the mapping matters here; the returned class name is ignored, because an
            // existing button keeps the class it was created with.
            CommandRegistry.Assign(node);
            UpdateButtonCommon(button, node, node);
            try { button.LongDescription = LongDescriptionFor(node); } catch { }

            // Nodes without a context are compared against the AvailableWithDocument class name.
            var availability = AvailabilityFor(node) ?? typeof(AvailableWithDocument).FullName;
            try
            {
                // The class is written only when it differs and either the button already had one
                // or the node now names one. For example, a button created without a class whose
                // node still names none is left unchanged, while a button that had a class but
                // whose node now names none is switched to AvailableWithDocument.
                if (!string.Equals(button.AvailabilityClassName ?? string.Empty, availability, StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(button.AvailabilityClassName) || AvailabilityFor(node) != null)
                        button.AvailabilityClassName = availability;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Cannot update availability for " + node.UniqueId + ": " + ex.Message);
            }
        }

        private static void UpdateButtonCommon(RibbonButton button, UiNode node, UiNode iconNode)
        {
            try
            {
                // Text and tooltip are written only when they change, but both images are reloaded
                // on every update.
                if (button.ItemText != node.Title) button.ItemText = node.Title;
                var tooltip = TooltipFor(node);
                if (button.ToolTip != tooltip) button.ToolTip = tooltip;
                button.LargeImage = IconLoader.Load(iconNode.IconPath, iconNode.IconDarkPath, 32, node.Title);
                button.Image = IconLoader.Load(iconNode.IconPath, iconNode.IconDarkPath, 16, node.Title);
                if (!string.IsNullOrWhiteSpace(node.HelpUrl))
                    button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, node.HelpUrl));
            }
            catch (Exception ex)
            {
                Logger.Debug("Cannot update ribbon item " + node.UniqueId + ": " + ex.Message);
            }
        }

        private static string AvailabilityFor(UiNode node)
        {
            // URL buttons get AvailableAlways, whatever their context.
            if (node.Kind == NodeKind.UrlButton) return typeof(AvailableAlways).FullName;
            return AvailabilityMap.ClassFor(node.Context);
        }

        private static string TooltipFor(UiNode node)
        {
            // An explicit tooltip is trimmed; otherwise the title is used with line breaks turned
            // into spaces, so "Wall\nTools" gives "Wall Tools".
            if (!string.IsNullOrWhiteSpace(node.Tooltip)) return node.Tooltip.Trim();
            return node.Title.Replace("\n", " ");
        }

        /// <summary>
        /// Builds one line per fact, and the last line has no trailing newline.
        /// </summary>
        private static string LongDescriptionFor(UiNode node)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(node.Author)) sb.AppendLine("Author: " + node.Author);
            sb.AppendLine("Extension: " + node.Extension.DisplayName);
            sb.AppendLine("Bundle: " + node.Name);
            switch (node.Kind)
            {
                case NodeKind.PushButton:
                    // Only script push buttons show their engine and, when a config script exists,
                    // the Shift+Click hint.
                    sb.AppendLine("Engine: " + EngineManager.EngineDisplayName(ScriptExecutor.ResolveEngine(node)));
                    if (!string.IsNullOrEmpty(node.ConfigScriptPath))
                        sb.AppendLine("Shift+Click: settings (config.py)");
                    break;
                case NodeKind.InvokeButton:
                    sb.AppendLine("Command: " + node.CommandClass);
                    break;
                case NodeKind.UrlButton:
                    sb.AppendLine("Link: " + node.Hyperlink);
                    break;
            }
            sb.Append("Alt+Click: open bundle folder");
            return sb.ToString();
        }

        // --- visibility ---

        private static void ApplyVisibility()
        {
            var visibleCommands = 0;
            foreach (var rec in Items.Values)
            {
                // Stack records carry no item and are skipped.
                if (rec.Item == null) continue;
                try
                {
                    // Visible is written only when it would change.
                    if (rec.Item.Visible != rec.Used) rec.Item.Visible = rec.Used;
                    // Counts every used push record, including children inside pulldowns and
                    // stacks, and retired records that were claimed this pass.
                    if (rec.Used && rec.RibbonKind == "push") visibleCommands++;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Cannot change visibility of " + rec.Key + ": " + ex.Message);
                }
            }
            VisibleCommandCount = visibleCommands;

            foreach (var panel in Panels.Values)
            {
                // A panel is shown if it is core, or if it is used and at least one used record,
                // stack records included, belongs to it.
                var want = panel.Core || (panel.Used && Items.Values.Any(i => i.Used && i.PanelKey == panel.Key));
                try
                {
                    if (panel.Panel.Visible != want) panel.Panel.Visible = want;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Cannot change visibility of panel " + panel.Key + ": " + ex.Message);
                }
            }

            // Tabs are handled only once _built is set, which happens after the first Build's
            // visibility pass.
            if (!_built) return;
            // Tab visibility depends on the panels already placed in the tab.
            foreach (var tab in Tabs.Values)
            {
                // Visibility here reads Panel.Visible, which the loop above has just set.
                if (!tab.Custom) continue; // built-in tabs are not hidden
                var want = tab.Core || (tab.Used && Panels.Values.Any(p =>
                    string.Equals(p.Tab, tab.Name, StringComparison.OrdinalIgnoreCase) && p.Panel.Visible));
                AdWindowsHelper.SetTabVisible(tab.Name, want);
            }
        }
    }

    /// <summary>
    /// Sets tab visibility through the AdWindows component manager found by reflection;
    /// silently does nothing if not found.
    /// </summary>
    internal static class AdWindowsHelper
    {
        /// <summary>
        /// Looks for the tab by its Id or by its Title, case-insensitively, and sets visibility on
        /// every tab that matches.
        /// </summary>
        public static void SetTabVisible(string tabName, bool visible)
        {
            try
            {
                Type manager = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Dynamic assemblies are skipped, and only the assembly named AdWindows is
                    // searched.
                    if (asm.IsDynamic || !string.Equals(asm.GetName().Name, "AdWindows", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Passing false makes GetType return null rather than throw when the type is
                    // absent.
                    manager = asm.GetType("Autodesk.Windows.ComponentManager", false);
                    if (manager != null) break;
                }
                if (manager == null) return;

                var ribbonProp = manager.GetProperty("Ribbon", BindingFlags.Public | BindingFlags.Static);
                var ribbon = ribbonProp != null ? ribbonProp.GetValue(null, null) : null;
                if (ribbon == null) return;

                var tabsProp = ribbon.GetType().GetProperty("Tabs");
                var tabs = tabsProp != null ? tabsProp.GetValue(ribbon, null) as System.Collections.IEnumerable : null;
                if (tabs == null) return;

                foreach (var t in tabs)
                {
                    if (t == null) continue;
                    var type = t.GetType();
                    var idProp = type.GetProperty("Id");
                    var titleProp = type.GetProperty("Title");
                    var isVisible = type.GetProperty("IsVisible");

                    var id = idProp != null ? Convert.ToString(idProp.GetValue(t, null)) : null;
                    var title = titleProp != null ? Convert.ToString(titleProp.GetValue(t, null)) : null;

                    if (!string.Equals(id, tabName, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(title, tabName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (isVisible != null && isVisible.CanWrite)
                    {
                        var cur = isVisible.GetValue(t, null);
                        // Writes only when the value differs or the current value is not a bool.
                        if (!(cur is bool) || (bool)cur != visible)
                            isVisible.SetValue(t, visible, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any reflection failure is logged at debug level, and tab visibility is left as
                // it was.
                Core.Logger.Debug("AdWindows tab visibility failed for " + tabName + ": " + ex.Message);
            }
        }
    }
}
