// Stand-in for Revit's API (Autodesk.Revit.UI, .UI.Selection): Revit does not run on this machine.
// TaskDialog writes to the console, ExternalEvent.Raise runs its handler at once, and a
// UIDocument keeps its selection.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection();
        }

        public Document Document { get; }

        public Selection.Selection Selection { get; }

        /// <summary>The ids last shown; Revit would zoom to them.</summary>
        public ICollection<ElementId> ShownElements { get; private set; } = new List<ElementId>();

        public void ShowElements(ICollection<ElementId> elementIds) => ShownElements = elementIds.ToList();
    }

    /// <summary>The ribbon shared by every application object of the session.</summary>
    public static class RibbonStore
    {
        private static readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>Tab names in the order they were created, built-in tabs included once used.</summary>
        public static List<string> TabNames { get; } = new List<string>();

        internal static void CreateTab(string tabName)
        {
            if (string.IsNullOrWhiteSpace(tabName) || Tabs.ContainsKey(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Tab '" + tabName + "' already exists or has no name.");
            }
            Tabs[tabName] = new List<RibbonPanel>();
            TabNames.Add(tabName);
        }

        internal static RibbonPanel CreatePanel(string tabName, string panelName)
        {
            if (!Tabs.TryGetValue(tabName, out var panels))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Tab '" + tabName + "' does not exist.");
            }
            if (panels.Any(p => p.Name == panelName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Panel '" + panelName + "' already exists in tab '" + tabName + "'.");
            }
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        internal static List<RibbonPanel> GetPanels(string tabName)
        {
            if (!Tabs.TryGetValue(tabName, out var panels))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Tab '" + tabName + "' does not exist.");
            }
            return panels.ToList();
        }

        internal static string BuiltIn(Tab tab)
        {
            string name = tab == Tab.AddIns ? "Add-Ins" : tab.ToString();
            if (!Tabs.ContainsKey(name))
            {
                CreateTab(name);
            }
            return name;
        }
    }

    /// <summary>The ribbon calls UIControlledApplication and UIApplication share.</summary>
    public abstract class RibbonApplication
    {
        /// <summary>
        /// Always zero in this stub, unlike Revit, which gives the handle of its main window, so
        /// callers that parent windows to it get no owner from here.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        public void CreateRibbonTab(string tabName) => RibbonStore.CreateTab(tabName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => RibbonStore.CreatePanel(tabName, panelName);

        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName) => RibbonStore.CreatePanel(RibbonStore.BuiltIn(tab), panelName);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => RibbonStore.GetPanels(tabName);

        public List<RibbonPanel> GetRibbonPanels(Tab tab) => RibbonStore.GetPanels(RibbonStore.BuiltIn(tab));
    }

    public class UIControlledApplication : RibbonApplication
    {
        public UIControlledApplication(ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }
    }

    public class UIApplication : RibbonApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
            Current = this;
        }

        /// <summary>The application object ExternalEvent hands to its handlers.</summary>
        internal static UIApplication Current { get; private set; }

        public Application Application { get; }

        public UIDocument ActiveUIDocument { get; set; }
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Denied,
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            if (UIApplication.Current == null)
            {
                // Denied here only means no UIApplication has been made yet; Revit's
                // ExternalEventRequest also has Pending and TimedOut, which this enum lacks.
                return ExternalEventRequest.Denied;
            }
            _handler.Execute(UIApplication.Current);
            return ExternalEventRequest.Accepted;
        }
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone,
        TaskDialogIconWarning,
        TaskDialogIconError,
        TaskDialogIconInformation,
        TaskDialogIconShield,
    }

    public enum TaskDialogResult
    {
        None,
        Ok,
        Cancel,
        Close,
    }

    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }

        public string MainInstruction { get; set; }

        public string MainContent { get; set; }

        public string ExpandedContent { get; set; }

        public TaskDialogIcon MainIcon { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction)
            => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public TaskDialogResult Show()
        {
            Console.WriteLine("[" + Title + "] " + MainInstruction);
            if (!string.IsNullOrEmpty(MainContent)) Console.WriteLine(MainContent);
            if (!string.IsNullOrEmpty(ExpandedContent)) Console.WriteLine(ExpandedContent);
            // Always reports Close in this stub, whereas Revit's dialog waits for the user and
            // returns the button that closed it.
            return TaskDialogResult.Close;
        }
    }

    public enum UITheme
    {
        Light,
        Dark,
    }

    public static class UIThemeManager
    {
        /// <summary>
        /// Fixed at Light in this stub; in Revit it follows the theme the user chose, so code for
        /// the dark theme never runs here.
        /// </summary>
        public static UITheme CurrentTheme { get; } = UITheme.Light;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.ToList();
    }
}
