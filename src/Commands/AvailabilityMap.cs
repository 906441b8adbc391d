namespace EvroLin.Commands
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    // Availability classes that a YAML availability declaration can name. Each one evaluates
    // the active document rather than always answering true.

    // Runs anywhere Revit is (start screen, no document, etc).
    public class AvailableAlways : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    // Only with something selected in the active document.
    public class AvailableWithSelection : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData == null || applicationData.ActiveUIDocument == null)
            {
                return false;
            }
            // A null selection set is treated as nothing selected.
            return selectedCategories != null && !selectedCategories.IsEmpty;
        }
    }

    // Only inside a project document (not a family editor, not the start screen).
    public class AvailableInProject : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uiDoc = applicationData != null ? applicationData.ActiveUIDocument : null;
            // Any non-family document counts as a project here.
            return uiDoc != null && uiDoc.Document != null && !uiDoc.Document.IsFamilyDocument;
        }
    }

    // Only inside a family document.
    public class AvailableInFamily : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            UIDocument uiDoc = applicationData != null ? applicationData.ActiveUIDocument : null;
            return uiDoc != null && uiDoc.Document != null && uiDoc.Document.IsFamilyDocument;
        }
    }

    // Any active document.
    public class AvailableWithDocument : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData != null && applicationData.ActiveUIDocument != null;
        }
    }

    // Resolves a YAML availability context string to the class name we supply.
    public static class AvailabilityMap
    {
        public static string ClassFor(string context)
        {
            if (string.IsNullOrWhiteSpace(context))
            {
                return null;
            }
            string c = context.Trim().ToLowerInvariant();
            // The namespace is derived from this class so it can never drift apart.
            string ns = typeof(AvailabilityMap).Namespace + ".";
            // Order matters: broad "doc" would swallow the narrower family and project forms, so
            // they are checked first.
            if (c.Contains("zero-doc") || c.Contains("zerodoc") || c == "always" || c == "any")
            {
                return ns + "AvailableAlways";
            }
            // Any context mentioning a category token such as "ost_" maps to the selection rule.
            if (c.Contains("selection") || c.Contains("ost_"))
            {
                return ns + "AvailableWithSelection";
            }
            if (c.Contains("doc-family") || c == "family")
            {
                return ns + "AvailableInFamily";
            }
            if (c.Contains("doc-project") || c == "project")
            {
                return ns + "AvailableInProject";
            }
            if (c.Contains("doc") || c.Contains("document"))
            {
                return ns + "AvailableWithDocument";
            }
            // Unrecognized contexts give null, and the caller gets no availability class.
            return null;
        }
    }
}
