// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): context menus of objects.
#if NANOCAD
namespace HostMgd.Windows
#else
namespace Autodesk.AutoCAD.Windows
#endif
{
    using System;
    using System.Collections.Generic;

    /// <summary>Items added to the context menu of objects.</summary>
    public class ContextMenuExtension
    {
        public string Title { get; set; } = string.Empty;

        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();

        /// <summary>Raised before the menu shows.</summary>
        public event EventHandler Popup;

        public void OnPopup() => Popup?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItemCollection : List<MenuItem>
    {
    }

    public class MenuItem
    {
        public MenuItem(string value)
        {
            Text = value;
        }

        public MenuItem(string value, System.Drawing.Icon icon)
            : this(value)
        {
        }

        public string Text { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public bool Checked { get; set; }

        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();

        public event EventHandler Click;

        /// <summary>Chooses the item.</summary>
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}
