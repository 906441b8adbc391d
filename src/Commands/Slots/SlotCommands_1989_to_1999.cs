/*
 * Declares SlotInfo.Count and eleven empty command classes, Cmd1989 to Cmd1999, each a sealed
 * SlotCommand subclass.
 */
using Autodesk.Revit.Attributes;

namespace EvroLin.Commands.Slots;

internal static class SlotInfo
{
    public const int Count = 2000;
}

/// <summary>
/// Manual transaction mode tells Revit not to open a transaction around the command; these classes
/// add no members of their own.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd1989 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1990 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1991 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1992 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1993 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1994 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1995 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1996 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1997 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1998 : SlotCommand {}
[Transaction(TransactionMode.Manual)] public sealed class Cmd1999 : SlotCommand {}
