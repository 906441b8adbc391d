using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using EvroLin.Core;
using EvroLin.Extensions;
using EvroLin.Scripting;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace EvroLin.Commands
{
    /// <summary>
    /// The body every slot's Execute calls, and what keeps an escaping exception away from Revit.
    ///  - Alt-click opens the button's folder in Explorer.
    ///  - A url button opens its link in the default browser.
    ///  - An invoke button goes to the invoke executor.
    ///  - Anything else runs the button's script.
    /// </summary>
    public static class CommandRunner
    {
        public static Result Run(UiNode node, ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Modifier keys are sampled once at click time so every branch sees the same
                // state.
                ModifierKeys mods = Keyboard.Modifiers;

                // Alt is the "show me the button's folder" gesture. Folder first, so a url button still has a way to its folder.
                if ((mods & ModifierKeys.Alt) == ModifierKeys.Alt && Directory.Exists(node.Directory))
                {
                    OpenFolder(node.Directory);
                    return Result.Succeeded;
                }

                // A url button opens the default browser and hands Revit back its thread.
                if (node.Kind == NodeKind.UrlButton)
                {
                    OpenUrl(node.Hyperlink);
                    return Result.Succeeded;
                }

                if (node.Kind == NodeKind.InvokeButton)
                {
                    return InvokeExecutor.Execute(node, commandData, ref message, elements);
                }

                // Shift-click runs the button's config script instead of its main script.
                bool shift = (mods & ModifierKeys.Shift) == ModifierKeys.Shift;
                bool ctrl = (mods & ModifierKeys.Control) == ModifierKeys.Control;

                string scriptPath = node.ScriptPath;
                bool isConfigScript = false;
                // Shift without a config script falls back to the main script, still reporting
                // ShiftClick.
                if (shift && !string.IsNullOrEmpty(node.ConfigScriptPath))
                {
                    scriptPath = node.ConfigScriptPath;
                    isConfigScript = true;
                }

                // A missing file is a Cancelled result with a dialog, not an exception.
                if (string.IsNullOrEmpty(scriptPath) || !File.Exists(scriptPath))
                {
                    TaskDialog.Show("CA Tools", "Script not found:\n" + (scriptPath ?? node.Directory) + "\n\nClick CA Tools > Reload.");
                    return Result.Cancelled;
                }

                return ScriptExecutor.RunButton(node, scriptPath, commandData, elements,
                    new ScriptRunOptions { ShiftClick = shift, CtrlClick = ctrl, IsConfigScript = isConfigScript });
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception ex)
            {
                Logger.Error("Command failed: " + node.UniqueId, ex);
                TaskDialog dlg = new TaskDialog("CA Tools")
                {
                    MainInstruction = node.Title.Replace("\n", " ") + " failed",
                    MainContent = ex.Message,
                    ExpandedContent = ex.ToString(),
                    MainIcon = TaskDialogIcon.TaskDialogIconError,
                };
                dlg.Show();
                return Result.Cancelled;
            }
        }

        /// <summary>Failures are logged, never thrown.</summary>
        public static void OpenFolder(string path)
        {
            try
            {
                // The path is quoted so folders with spaces open as one argument.
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Warn("Cannot open folder " + path + ": " + ex.Message);
            }
        }

        /// <summary>Opens the URL through the shell's default handler; failures are logged, never thrown.</summary>
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Warn("Cannot open url " + url + ": " + ex.Message);
            }
        }
    }
}
