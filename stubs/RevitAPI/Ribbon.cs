// Stand-in for Revit's ribbon API (Autodesk.Revit.UI): Revit does not run on this machine.
// Panels, pulldowns and stacks keep what is added; a push button keeps the data it was made from.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum Tab
    {
        AddIns,
        Analyze,
    }

    public enum ContextualHelpType
    {
        None,
        Url,
        ChmFile,
        ContextId,
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpType = helpType;
            HelpPath = helpPath;
        }

        public ContextualHelpType HelpType { get; }

        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public ContextualHelp ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            ContextualHelp = data.ContextualHelp;
        }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public bool Visible { get; set; } = true;

        public ContextualHelp ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            Image = data.Image;
            LargeImage = data.LargeImage;
        }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }

        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public int SeparatorCount { get; private set; }

        public PushButton AddPushButton(PushButtonData data)
        {
            if (_items.Any(i => i.Name == data.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named '" + data.Name + "' already exists.");
            }
            var button = new PushButton(data);
            _items.Add(button);
            return button;
        }

        /// <summary>
        /// Only counts the separator and records no position for it in this stub; Revit places a
        /// separator in the drop-down after the buttons added so far.
        /// </summary>
        public void AddSeparator() => SeparatorCount++;

        public IList<PushButton> GetItems() => _items.OfType<PushButton>().ToList();
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }

        public bool IsSynchronizedWithCurrentItem { get; set; } = true;
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Visible { get; set; } = true;

        public int SeparatorCount { get; private set; }

        /// <summary>Number of items before the slide-out, or -1 when the panel has none.</summary>
        public int SlideOutAt { get; private set; } = -1;

        public RibbonItem AddItem(RibbonItemData data)
        {
            var item = Create(data);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
            => AddStacked(item1, item2);

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
            => AddStacked(item1, item2, item3);

        /// <summary>
        /// Only the count changes here, so the item list keeps no trace of where a separator falls;
        /// in Revit the separator sits on the panel after the items added before it.
        /// </summary>
        public void AddSeparator() => SeparatorCount++;

        public void AddSlideOut()
        {
            if (SlideOutAt >= 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel already has a slide-out.");
            }
            SlideOutAt = _items.Count;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();

        private IList<RibbonItem> AddStacked(params RibbonItemData[] datas)
        {
            var items = datas.Select(Create).ToList();
            _items.AddRange(items);
            return items;
        }

        private RibbonItem Create(RibbonItemData data)
        {
            if (_items.Any(i => i.Name == data.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named '" + data.Name + "' already exists.");
            }
            switch (data)
            {
                case PushButtonData push: return new PushButton(push);
                case SplitButtonData split: return new SplitButton(split);
                case PulldownButtonData pulldown: return new PulldownButton(pulldown);
                // Only push, pulldown and split button data are built in this stub; Revit's
                // AddItem also accepts text box, combo box and radio button group data, which
                // throw here.
                default: throw new Autodesk.Revit.Exceptions.ArgumentException("Unsupported ribbon item data.");
            }
        }
    }
}
