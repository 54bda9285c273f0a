// Stand-in of the Renga API for running the add-ins here: the user interface, its actions, panels and menus, and message boxes.
namespace Renga
{
    using System;

    public interface IUI
    {
        void ShowMessageBox(MessageIcon icon, string title, string message);

        IAction CreateAction();

        IUIPanelExtension CreateUIPanelExtension();

        IDropDownButton CreateDropDownButton();

        IContextMenu CreateContextMenu();

        /// <summary>
        /// Puts the buttons of the extension on the panel shown in every view.
        /// </summary>
        void AddExtensionToPrimaryPanel(IUIPanelExtension extension);

        /// <summary>
        /// Puts the buttons of the extension on the actions panel of the views of the type.
        /// </summary>
        void AddExtensionToActionsPanel(IUIPanelExtension extension, ViewType viewType);

        /// <summary>
        /// Puts the menu, under the id, into the context menu of the views of the type; a menu added
        /// before under the same id is replaced.
        /// </summary>
        void AddContextMenu(Guid id, IContextMenu contextMenu, ViewType viewType, ContextMenuShowCase showCase);
    }

    public enum MessageIcon
    {
        MessageIcon_Info,
        MessageIcon_Warning,
        MessageIcon_Error
    }

    /// <summary>
    /// When a context menu is shown: on a click at empty space, or on a click at selected objects.
    /// </summary>
    public enum ContextMenuShowCase
    {
        ContextMenuShowCase_Scene,
        ContextMenuShowCase_Selection
    }

    /// <summary>
    /// A command the user triggers from a button or menu item.
    /// </summary>
    public interface IAction
    {
        string DisplayName { get; set; }

        string ToolTip { get; set; }

        bool Enabled { get; set; }
    }

    public interface IUIPanelExtension
    {
        void AddToolButton(IAction action);

        void AddDropDownButton(IDropDownButton button);
    }

    public interface IDropDownButton
    {
        string ToolTip { get; set; }

        void AddAction(IAction action);

        void AddSeparator();
    }

    public interface IContextMenu
    {
        void AddActionItem(IAction action);

        /// <summary>
        /// Adds a submenu.
        /// </summary>
        IContextMenuNodeItem AddNodeItem();

        void AddSeparator();
    }

    public interface IContextMenuNodeItem : IContextMenu
    {
        string DisplayName { get; set; }
    }

    /// <summary>
    /// Events of an action.
    /// </summary>
    public class ActionEventSource : IDisposable
    {
        private readonly Host.UIAction _action;

        public ActionEventSource(IAction action)
        {
            _action = (Host.UIAction)action;
            _action.Triggered += OnTriggered;
        }

        public event EventHandler Triggered;

        public void Dispose() => _action.Triggered -= OnTriggered;

        private void OnTriggered(object sender, EventArgs args) => Triggered?.Invoke(this, args);
    }
}

namespace Renga.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The user interface. Message boxes are written to the console; the actions put on its panels and
    /// into its menus can be found and triggered.
    /// </summary>
    public class UI : IUI
    {
        private readonly List<(string Place, Menu Menu)> _places = new List<(string, Menu)>();
        private readonly Dictionary<Guid, (string Place, Menu Menu)> _contextMenus = new Dictionary<Guid, (string, Menu)>();
        private int _lastActionId;

        public void ShowMessageBox(MessageIcon icon, string title, string message) =>
            Console.WriteLine($"[{icon}] {title}: {message}");

        public IAction CreateAction() => new UIAction(++_lastActionId);

        public IUIPanelExtension CreateUIPanelExtension() => new Menu();

        public IDropDownButton CreateDropDownButton() => new Menu();

        public IContextMenu CreateContextMenu() => new Menu();

        public void AddExtensionToPrimaryPanel(IUIPanelExtension extension) =>
            _places.Add(("Primary panel", (Menu)extension));

        public void AddExtensionToActionsPanel(IUIPanelExtension extension, ViewType viewType) =>
            _places.Add(($"Actions panel ({viewType})", (Menu)extension));

        public void AddContextMenu(Guid id, IContextMenu contextMenu, ViewType viewType, ContextMenuShowCase showCase) =>
            _contextMenus[id] = ($"Context menu ({viewType}, {showCase})", (Menu)contextMenu);

        /// <summary>
        /// The actions on the panels and in the menus, each with the path to it.
        /// </summary>
        public IEnumerable<(string Path, UIAction Action)> GetActions() =>
            _places.Concat(_contextMenus.Values).SelectMany(p => p.Menu.GetActions(p.Place));
    }

    public class UIAction : IAction
    {
        public UIAction(int id) => Id = id;

        /// <summary>
        /// The number of the action, in the order the actions were made.
        /// </summary>
        public int Id { get; }

        public string DisplayName { get; set; }

        public string ToolTip { get; set; }

        public bool Enabled { get; set; } = true;

        internal event EventHandler Triggered;

        /// <summary>
        /// Triggers the action as a click on it does; a disabled action is not triggered (false).
        /// </summary>
        public bool Trigger()
        {
            if (!Enabled)
                return false;
            Triggered?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    /// <summary>
    /// A panel extension, drop-down button or context menu: a list of actions, submenus and separators.
    /// </summary>
    public class Menu : IUIPanelExtension, IDropDownButton, IContextMenuNodeItem
    {
        private readonly List<object> _items = new List<object>();

        public string DisplayName { get; set; }

        public string ToolTip { get; set; }

        public void AddToolButton(IAction action) => _items.Add(action);

        public void AddAction(IAction action) => _items.Add(action);

        public void AddActionItem(IAction action) => _items.Add(action);

        public void AddDropDownButton(IDropDownButton button) => _items.Add(button);

        public IContextMenuNodeItem AddNodeItem()
        {
            var node = new Menu();
            _items.Add(node);
            return node;
        }

        public void AddSeparator() => _items.Add(null);

        internal IEnumerable<(string Path, UIAction Action)> GetActions(string path)
        {
            foreach (var item in _items)
            {
                if (item is UIAction action)
                    yield return (path, action);
                else if (item is Menu menu)
                {
                    foreach (var inner in menu.GetActions($"{path} > {menu.DisplayName ?? menu.ToolTip}"))
                        yield return inner;
                }
            }
        }
    }
}
