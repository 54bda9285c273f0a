// Stand-in of the Revit API for running the add-ins here: the ribbon of the main window (Autodesk.Windows), plain
// holders of the tabs, panels and buttons that are put in.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();

        /// <summary>The handle of the main window (none here).</summary>
        public static IntPtr ApplicationWindow { get; set; } = IntPtr.Zero;

        public static ICommand CommandHandler { get; set; }

        /// <summary>The theme of the ribbon (the same as the user interface's).</summary>
        public static RibbonThemeManager UIThemeManager { get; } = new RibbonThemeManager();

        public static event EventHandler<RibbonItemExecutedEventArgs> ItemExecuted;

        /// <summary>Runs a ribbon button as a click does: its command handler, then the ItemExecuted event.</summary>
        public static void Execute(RibbonItem item)
        {
            if (item is RibbonButton button && button.CommandHandler?.CanExecute(button.CommandParameter ?? button) == true)
                button.CommandHandler.Execute(button.CommandParameter ?? button);
            ItemExecuted?.Invoke(null, new RibbonItemExecutedEventArgs(item));
        }
    }

    public class RibbonThemeManager
    {
        public Autodesk.Revit.UI.UITheme CurrentTheme
        {
            get => Autodesk.Revit.UI.UIThemeManager.CurrentTheme;
            set => Autodesk.Revit.UI.UIThemeManager.CurrentTheme = value;
        }
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();

        public bool IsEnabled { get; set; } = true;
    }

    public class RibbonTab
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public bool IsVisible { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        public bool IsActive { get; set; }

        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();

        public bool IsVisible { get; set; } = true;

        public bool IsEnabled { get; set; } = true;
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonItemCollection : ObservableCollection<RibbonItem>
    {
    }

    public class RibbonItem
    {
        public string Id { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string KeyTip { get; set; } = string.Empty;

        public object ToolTip { get; set; }

        public object Tag { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        public bool ShowText { get; set; } = true;

        public bool ShowImage { get; set; } = true;

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }

        public RibbonItemSize Size { get; set; } = RibbonItemSize.Standard;
    }

    public class RibbonCommandItem : RibbonItem
    {
        public ICommand CommandHandler { get; set; }

        public object CommandParameter { get; set; }
    }

    public class RibbonButton : RibbonCommandItem
    {
        public Orientation Orientation { get; set; } = Orientation.Vertical;
    }

    public class RibbonListButton : RibbonButton
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonSplitButton : RibbonListButton
    {
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }

        public object Content { get; set; }

        public object ExpandedContent { get; set; }

        public string Command { get; set; }

        public bool IsHelpEnabled { get; set; } = true;

        public ImageSource Image { get; set; }
    }

    public class RibbonItemExecutedEventArgs : EventArgs
    {
        public RibbonItemExecutedEventArgs(RibbonItem item) => Item = item;

        public RibbonItem Item { get; }
    }
}
