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

    /// <summary>The host's colour dialog. No dialog can be shown here: it answers Cancel and keeps its colour.</summary>
    public class ColorDialog
    {
#if NANOCAD
        public Teigha.Colors.Color Color { get; set; }
#else
        public Autodesk.AutoCAD.Colors.Color Color { get; set; }
#endif

        public bool IncludeByBlockByLayer { get; set; }

        public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.Cancel;
    }

    /// <summary>The host's line type dialog. No dialog can be shown here: it answers Cancel and keeps its line type.</summary>
    public class LinetypeDialog
    {
#if NANOCAD
        public Teigha.DatabaseServices.ObjectId Linetype { get; set; }
#else
        public Autodesk.AutoCAD.DatabaseServices.ObjectId Linetype { get; set; }
#endif

        public bool IncludeByBlockByLayer { get; set; }

        public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.Cancel;
    }

    /// <summary>The host's line weight dialog. No dialog can be shown here: it answers Cancel and keeps its line weight.</summary>
    public class LineWeightDialog
    {
#if NANOCAD
        public Teigha.DatabaseServices.LineWeight LineWeight { get; set; }
#else
        public Autodesk.AutoCAD.DatabaseServices.LineWeight LineWeight { get; set; }
#endif

        public bool IncludeByBlockByLayer { get; set; }

        public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.Cancel;
    }

    /// <summary>The host's file open dialog. No dialog can be shown here: it answers Cancel.</summary>
    public class OpenFileDialog
    {
        [System.Flags]
        public enum OpenFileDialogFlags
        {
            None = 0,
            DefaultIsFolder = 1,
            ForceDefaultFolder = 2,
            AllowMultiple = 4,
            NoUrls = 8,
        }

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            Title = title;
            Filename = defaultName ?? string.Empty;
        }

        public string Title { get; }

        public string Filename { get; private set; }

        public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.Cancel;
    }
}
