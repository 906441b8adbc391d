using System;
using System.Collections.Generic;
using System.Globalization;
using EvroLin.Core;
using EvroLin.Extensions;

namespace EvroLin.Commands
{
    // One slot per button, not one shared type: a class shared by every button could not tell
    // which button it was called for. Each slot is named CmdNNNN in the slot namespace and
    // maps to a UiNode.
    public static class CommandRegistry
    {
        public static string AssemblyPath
        {
            get { return typeof(CommandRegistry).Assembly.Location; }
        }

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, int> SlotByUid = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One entry per slot class; Resolve bounds-checks against SlotCount.
        /// </summary>
        private static readonly UiNode[] _slots = new UiNode[SlotCount];
        private static int _nextFree;
        private const int SlotCount = 2000;
        private const string SlotNamespace = "EvroLin.Commands.Slots.";

        /// <summary>
        /// Binds a node to a stable slot. The same node keeps the same slot for the life of the
        /// process, so a reload swaps what a command runs without invalidating a CommandId that
        /// any live ribbon still carries.
        /// </summary>
        public static string Assign(UiNode node)
        {
            lock (Sync)
            {
                int slot;
                // UniqueId lookup ignores case, so ids differing only in case share a slot.
                if (!SlotByUid.TryGetValue(node.UniqueId, out slot))
                {
                    // Once 2000 distinct ids have been seen in the process, new buttons get null
                    // and are never registered, even after reloads.
                    if (_nextFree >= SlotCount)
                    {
                        Logger.Error("CA Tools command slots exhausted (" + SlotCount + "). Button skipped: " + node.UniqueId, null);
                        return null;
                    }
                    slot = _nextFree;
                    _nextFree++;
                    SlotByUid[node.UniqueId] = slot;
                }
                // Re-assigning an existing id replaces its node, which is how a reload points an
                // old CommandId at new code.
                _slots[slot] = node;
                return SlotNamespace + SlotName(slot);
            }
        }

        /// <summary>Resolves a slot type name back to its node, or null for anything that is not ours.</summary>
        public static UiNode Resolve(string slotTypeName)
        {
            // Takes the bare type name ("Cmd0042"), not the namespace-qualified one that Assign
            // returns.
            if (string.IsNullOrEmpty(slotTypeName) || !slotTypeName.StartsWith("Cmd", StringComparison.Ordinal))
            {
                return null;
            }
            if (!int.TryParse(slotTypeName.Substring(3), NumberStyles.Integer, CultureInfo.InvariantCulture, out int slot))
            {
                return null;
            }
            lock (Sync)
            {
                // A slot that exists but was cleared and not reassigned yields null.
                return slot >= 0 && slot < SlotCount ? _slots[slot] : null;
            }
        }

        /// <summary>Drops the node behind every slot.</summary>
        public static void ClearMappings()
        {
            lock (Sync)
            {
                for (int i = 0; i < _slots.Length; i++)
                {
                    _slots[i] = null;
                }
                // Slot numbers are NOT freed: a reload re-uses the same slot per UniqueId.
            }
        }

        public static int UsedSlots
        {
            get { lock (Sync) return _nextFree; }
        }

        private static string SlotName(int slot)
        {
            // "D4" pads to four digits, e.g. slot 7 gives Cmd0007; 2000 slots never need a fifth
            // digit.
            return "Cmd" + slot.ToString("D4", CultureInfo.InvariantCulture);
        }
    }
}
