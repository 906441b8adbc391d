using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EvroLin.Core;
using EvroLin.Extensions;

namespace EvroLin.Commands;

/// <summary>Runs an invoke button: the IExternalCommand class its bundle names, from its assembly.</summary>
public static class InvokeExecutor
{
    /// <summary>The command's own result; a missing assembly or class, or one that is no IExternalCommand, is Failed with message saying which.</summary>
    public static Result Execute(UiNode node, ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Path.Combine keeps an absolute assembly path as it is.
        string path = string.IsNullOrWhiteSpace(node.AssemblyPath) ? null : Path.Combine(node.Directory, node.AssemblyPath);
        string failure;
        if (path == null || !File.Exists(path))
            failure = "Assembly not found: " + (path ?? "no assembly set");
        else
        {
            Type type = string.IsNullOrWhiteSpace(node.CommandClass) ? null : Assembly.LoadFrom(path).GetType(node.CommandClass);
            if (type == null)
                failure = "Command class \"" + node.CommandClass + "\" not found in " + path;
            else if (!typeof(IExternalCommand).IsAssignableFrom(type))
                failure = node.CommandClass + " is not an IExternalCommand";
            else
                return ((IExternalCommand)Activator.CreateInstance(type)).Execute(commandData, ref message, elements);
        }
        message = failure;
        Logger.Warn("Invoke button " + node.UniqueId + ": " + failure);
        return Result.Failed;
    }
}
