// Stand-in of the Revit API for running the add-ins here: task dialogs (they record what they show and answer from
// a queue of results set beforehand), the ribbon of the UI application, dockable panes, command ids, themes and
// the color dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class TaskDialog
    {
        private readonly List<(TaskDialogCommandLinkId Id, string Text)> _links = new List<(TaskDialogCommandLinkId, string)>();

        public TaskDialog(string title) => Title = title;

        /// <summary>The dialogs shown, in order.</summary>
        public static IList<TaskDialog> Shown { get; } = new List<TaskDialog>();

        /// <summary>The answers the next dialogs give; when none is left, a dialog answers with its default button
        /// (or Close).</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();

        public string Title { get; set; }

        public string MainInstruction { get; set; }

        public string MainContent { get; set; }

        public string ExpandedContent { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;

        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;

        public TaskDialogResult Result { get; private set; } = TaskDialogResult.None;

        /// <summary>
        /// The answer is not checked against CommonButtons, so a queued Yes comes back even from a
        /// dialog that offers only Close. Revit's dialog can only return a button it shows.
        /// </summary>
        public TaskDialogResult Show()
        {
            Shown.Add(this);
            var args = new TaskDialogShowingEventArgs("TaskDialog_" + Title, MainInstruction ?? MainContent ?? string.Empty);
            var overridden = UIApplication.Current?.RaiseDialogBoxShowing(args);
            if (overridden.HasValue)
                Result = (TaskDialogResult)overridden.Value;
            else if (Answers.Count > 0)
                Result = Answers.Dequeue();
            else
                Result = DefaultButton != TaskDialogResult.None ? DefaultButton : TaskDialogResult.Close;
            return Result;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons, TaskDialogResult defaultButton) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons, DefaultButton = defaultButton }.Show();
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    /// <summary>
    /// This stub has only two links, where Revit has CommandLink1 to CommandLink4.
    /// </summary>
    public enum TaskDialogCommandLinkId
    {
        CommandLink1 = 1001,
        CommandLink2,
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        internal ContextualHelp ContextualHelp { get; private set; }

        public void SetContextualHelp(ContextualHelp contextualHelp) => ContextualHelp = contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name, text)
        {
        }

        public System.Windows.Media.ImageSource Image { get; set; }

        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string AvailabilityClassName { get; set; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Data = data;
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
        }

        internal RibbonItemData Data { get; }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public void SetContextualHelp(ContextualHelp contextualHelp) => Data.SetContextualHelp(contextualHelp);
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data)
        {
        }

        public string AssemblyName => ((PushButtonData)Data).AssemblyName;

        public string ClassName => ((PushButtonData)Data).ClassName;

        public string AvailabilityClassName
        {
            get => ((PushButtonData)Data).AvailabilityClassName;
            set => ((PushButtonData)Data).AvailabilityClassName = value;
        }

        public System.Windows.Media.ImageSource Image
        {
            get => ((ButtonData)Data).Image;
            set => ((ButtonData)Data).Image = value;
        }

        public System.Windows.Media.ImageSource LargeImage
        {
            get => ((ButtonData)Data).LargeImage;
            set => ((ButtonData)Data).LargeImage = value;
        }
    }

    public class PulldownButton : RibbonItem
    {
        internal readonly List<PushButton> Buttons = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : base(data)
        {
        }

        public IList<PushButton> GetItems() => Buttons.ToList();
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data)
        {
        }
    }

    /// <summary>A panel of the ribbon, holding the buttons added to it.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name)
        {
            TabName = tabName;
            Name = name;
            Title = name;
        }

        internal string TabName { get; }

        public string Name { get; set; }

        public string Title { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Names are not checked, so two items with one name are both added here. Revit throws
        /// ArgumentException for a name already in the panel.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData switch
            {
                PushButtonData p => new PushButton(p),
                SplitButtonData s => new SplitButton(s),
                PulldownButtonData d => new PulldownButton(d),
                _ => new RibbonItem(itemData),
            };
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) =>
            new List<RibbonItem> { AddItem(item1), AddItem(item2) };

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) =>
            new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };

        public IList<RibbonItem> GetItems() => _items.ToList();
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

    public class DockablePaneId
    {
        public DockablePaneId(Guid value) => Guid = value;

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public interface IFrameworkElementCreator
    {
        System.Windows.FrameworkElement CreateFrameworkElement();
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }

        public IFrameworkElementCreator FrameworkElementCreator { get; set; }

        public ContextualHelp ContextualHelp { get; set; }

        public EditorInteraction EditorInteraction { get; set; } = new EditorInteraction();

        public DockablePaneState InitialState { get; set; } = new DockablePaneState();

        public bool VisibleByDefault { get; set; } = true;
    }

    public class EditorInteraction
    {
        public EditorInteraction()
        {
        }

        public EditorInteraction(EditorInteractionType type) => InteractionType = type;

        public EditorInteractionType InteractionType { get; set; } = EditorInteractionType.KeepAlive;
    }

    public enum EditorInteractionType
    {
        KeepAlive,
        Dismiss,
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;

        public int MinimumWidth { get; set; }
    }

    /// <summary>A registered pane: shown or hidden by the add-in.</summary>
    public class DockablePane
    {
        private bool _shown;

        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            Title = title;
            Data = data;
            _shown = data.VisibleByDefault;
        }

        public DockablePaneId Id { get; }

        internal string Title { get; }

        internal DockablePaneProviderData Data { get; }

        public string GetTitle() => Title;

        public bool IsShown() => _shown;

        public void Show() => _shown = true;

        public void Hide() => _shown = false;

        public static bool PaneIsRegistered(DockablePaneId id) => UIApplication.Current?.DockablePanes.ContainsKey(id.Guid) == true;
    }

    public class RevitCommandId
    {
        private RevitCommandId(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        /// <summary>
        /// The id is the enum value and the name is "ID_" plus the upper-cased enum name, so a
        /// member Wall gives ID_WALL. Revit uses its own internal numbers and names, which these
        /// need not match. LookupCommandId below gives any other non-empty name a new id from its
        /// hash code, where Revit returns null for a name it doesn't know.
        /// </summary>
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) =>
            new RevitCommandId((int)postableCommand, "ID_" + postableCommand.ToString().ToUpperInvariant());

        /// <summary>The command of a name: a postable command's id where the name is that command's.</summary>
        public static RevitCommandId LookupCommandId(string name) =>
            string.IsNullOrEmpty(name) ? null
            : Enum.GetValues(typeof(PostableCommand)).Cast<PostableCommand>().Select(LookupPostableCommandId).FirstOrDefault(c => c.Name == name)
              ?? new RevitCommandId(name.GetHashCode(), name);

        public override string ToString() => Name;
    }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;
    }

    /// <summary>The color dialog: it answers from a queue of colors set beforehand (a color: confirmed), else cancels.</summary>
    public class ColorSelectionDialog : IDisposable
    {
        public static Queue<Color> Answers { get; } = new Queue<Color>();

        public Color OriginalColor { get; set; } = new Color(0, 0, 0);

        public Color SelectedColor { get; set; } = new Color(0, 0, 0);

        public ItemSelectionDialogResult Show()
        {
            if (Answers.Count == 0)
                return ItemSelectionDialogResult.Canceled;
            SelectedColor = Answers.Dequeue();
            return ItemSelectionDialogResult.Confirmed;
        }

        public void Dispose()
        {
        }
    }

    public enum ItemSelectionDialogResult
    {
        Canceled,
        Confirmed,
    }
}

namespace Autodesk.Revit.DB
{
    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }
}
