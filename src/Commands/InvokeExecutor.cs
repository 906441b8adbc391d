using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Extensions;

namespace EvroLin.Commands;

/// <summary>Runs an invoke button: the IExternalCommand class its bundle names, from its assembly.</summary>
public static class InvokeExecutor
{
    public static Result Execute(UiNode node, ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        throw new NotImplementedException("issue 4");
    }
}
