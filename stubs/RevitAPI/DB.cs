// Stand-in for Revit's API (Autodesk.Revit.DB): Revit does not run on this machine.
// A document holds the elements a caller adds to it.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(long value) { Value = value; }

        public long Value { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Element
    {
        public Element(ElementId id) { Id = id; }

        public ElementId Id { get; }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }

        public ElementId ElementId { get; }
    }

    public class Category
    {
        public Category(string name) { Name = name; }

        public string Name { get; }
    }

    public class CategorySet : List<Category>
    {
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Adds the category even when it is already present and always returns true in this stub;
        /// Revit's CategorySet.Insert returns whether the category was actually inserted.
        /// </summary>
        public bool Insert(Category category)
        {
            Add(category);
            return true;
        }
    }

    public class ElementSet : List<Element>
    {
    }

    public class Document
    {
        private readonly Dictionary<ElementId, Element> _elements = new Dictionary<ElementId, Element>();

        public Document(string title, bool isFamilyDocument)
        {
            Title = title;
            IsFamilyDocument = isFamilyDocument;
        }

        public string Title { get; }

        public bool IsFamilyDocument { get; }

        public Element Add(Element element)
        {
            _elements[element.Id] = element;
            return element;
        }

        public Element GetElement(ElementId id) => _elements.TryGetValue(id, out var e) ? e : null;
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB.Events;

    /// <summary>The Revit session; the stand-in host raises ApplicationInitialized once it has started.</summary>
    public class ControlledApplication
    {
        public ControlledApplication(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        /// <summary>Called by the host once startup is over; the sender is the Application.</summary>
        public void RaiseApplicationInitialized(Application application)
            => ApplicationInitialized?.Invoke(application, new ApplicationInitializedEventArgs());
    }

    public class Application
    {
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
    }
}
