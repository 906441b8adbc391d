/*
 * Gives Revit a set of fixed command classes that each forward to a tool chosen at run time. Revit
 * calls Execute on whichever slot class a button names. The shared base method takes that slot's
 * runtime class name, asks CommandRegistry for the tool currently mapped to it, and hands the tool
 * and Revit's command arguments to CommandRunner. When the registry has no tool for the name, the
 * user sees a dialog and the command reports failure instead of running anything. The slot classes
 * carry no code of their own, so every behavior change belongs in the base class.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace EvroLin.Commands.Slots;

/// <summary>
/// Base class for the pre-registered command slots (Cmd0000..Cmd1999). All slots live in the add-in
/// assembly but resolve, by their class name, to whatever tool their ribbon button was assigned to.
/// </summary>
public abstract class SlotCommand : IExternalCommand
{
    /// <summary>
    /// Execute is neither virtual nor overridden by the slots, so every slot runs this same body.
    /// The message parameter is passed on by reference, so anything CommandRunner writes to it
    /// reaches Revit.
    /// </summary>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // GetType() returns the runtime type, so inside Cmd0042 this yields the short name
        // "Cmd0042" without the namespace. The lookup therefore depends on exact class names, and
        // renaming a slot class detaches it from its tool.
        var tool = CommandRegistry.Resolve(GetType().Name);
        // A null result means the registry holds no tool under this slot's name. Returning here
        // means CommandRunner never receives null.
        if (tool is null)
        {
            TaskDialog.Show("CA Tools",
                "This tool is no longer available (its extension was removed or disabled).\n\n" +
                "Click CA Tools > Reload to refresh the ribbon.");
            // Result.Failed tells Revit the command did not complete. The message is left
            // unchanged here, so only the dialog explains why.
            return Result.Failed;
        }

        // Whatever Result CommandRunner produces is returned to Revit unchanged as this slot's
        // result.
        return CommandRunner.Run(tool, commandData, ref message, elements);
    }
}

#pragma warning disable SA1402

/// <summary>
/// Each slot is a separate empty sealed class because Revit binds a button to a command class by
/// name. The size of this fixed pool caps how many extension tools can have ribbon buttons at once,
/// and the range is Cmd0000 through Cmd1999, which is 2000 slots. Every slot needs the Transaction
/// attribute and must derive from SlotCommand. New slots must keep the four-digit numbering so that
/// their names line up with the names the registry resolves.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0000 : SlotCommand { }
/// <summary>
/// Like every slot, this class adds no members. Its only role is to give Revit a distinct class
/// name, here "Cmd0001", for one button to bind to.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0001 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0002 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0003 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0004 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0005 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0006 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0007 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0008 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0009 : SlotCommand { }
/// <summary>
/// Cmd0009 and Cmd0010 differ only in name, and the padding keeps both at four digits, so a slot
/// name built from a number must be zero-padded the same way to match.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0010 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0011 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0012 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0013 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0014 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0015 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0016 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0017 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0018 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0019 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0020 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0021 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0022 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0023 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0024 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0025 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0026 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0027 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0028 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0029 : SlotCommand { }
/// <summary>
/// TransactionMode.Manual means Revit opens no transaction around the command, so any model change
/// made while a slot runs must happen inside a transaction started during that run.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0030 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0031 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0032 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0033 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0034 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0035 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0036 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0037 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0038 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0039 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0040 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0041 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0042 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0043 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0044 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0045 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0046 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0047 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0048 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0049 : SlotCommand { }
/// <summary>
/// The sealed modifier stops further subclassing, so the class Revit instantiates for a button is
/// exactly the one whose name the registry sees.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0050 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0051 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0052 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0053 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0054 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0055 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0056 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0057 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0058 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0059 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0060 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0061 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0062 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0063 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0064 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0065 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0066 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0067 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0068 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0069 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0070 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0071 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0072 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0073 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0074 : SlotCommand { }
/// <summary>
/// Adding members or overriding behavior in one slot would make it act differently from the others,
/// while the registry still treats all slot names alike.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0075 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0076 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0077 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0078 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0079 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0080 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0081 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0082 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0083 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0084 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0085 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0086 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0087 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0088 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0089 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0090 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0091 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0092 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0093 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0094 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0095 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0096 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0097 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0098 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0099 : SlotCommand { }
/// <summary>
/// Zero-padding keeps slot 100 as "Cmd0100", not "Cmd100", which is the form the registry lookup
/// receives from GetType().Name.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0100 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0101 : SlotCommand { }
[Transaction(TransactionMode.Manual)] public sealed class Cmd0102 : SlotCommand { }
/// <summary>
/// Because only the class name distinguishes slots, two buttons bound to the same slot class would
/// both resolve to the same tool.
/// </summary>
[Transaction(TransactionMode.Manual)] public sealed class Cmd0103 : SlotCommand { }
