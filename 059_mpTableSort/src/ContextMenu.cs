using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using mpTableSort.UI;
using ModPlusAPI;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace mpTableSort
{
    /// <summary>
    /// Class for context menu
    /// </summary>
    public static class ContextMenu
    {
        /// <summary>
        /// Context menu for mpTableSort
        /// </summary>
        public static class MpTableSortContextMenu
        {
            private static ContextMenuExtension? _cme;
            
            /// <summary>
            /// Adding (attaching) a context menu
            /// </summary>
            public static void Attach()
            {
                // Guards against adding the menu twice if Attach is called again.
                if (_cme != null) return;
                
                _cme = new ContextMenuExtension { Title = Language.GetItem("h2") };
                var mi = new MenuItem(Language.GetItem("h2")); // mpTableSort
                mi.Click += (_, _) =>
                {
                    var mainWindow = new MainWindow();
                    mainWindow.ShowDialog();
                };
                _cme.MenuItems.Add(mi);
                
                // Insertion submenu
                var insertionSubMenu = CreateInsertionSubMenu();
                
                // Add custom submenu to context menu
                _cme.MenuItems.Add(insertionSubMenu);
                
                // attach to table objects
                var rxClassTable = RXObject.GetClass(typeof(Table));
                Application.AddObjectContextMenuExtension(rxClassTable, _cme);
            }
            
            /// <summary>
            /// Creates the insertion submenu with Move Row and Move Column options
            /// </summary>
            private static MenuItem CreateInsertionSubMenu()
            {
                var insertionSubMenu = new MenuItem(Language.GetItem("h3"));
                var moveRowItem = new MenuItem(Language.GetCommonItem("rows"));
                var moveColumnItem = new MenuItem(Language.GetItem("h4"));
                
                insertionSubMenu.MenuItems.Add(moveRowItem);
                insertionSubMenu.MenuItems.Add(moveColumnItem);
                
                // Commands are sent as strings so they run through the command line, not from
                // inside the menu click handler.
                moveRowItem.Click += (_, _) => ExecuteCommand("MpTableSortMoveRow");
                moveColumnItem.Click += (_, _) => ExecuteCommand("mpTableSortMoveColumn");
                
                return insertionSubMenu;
            }
            
            /// <summary>
            /// Executes an AutoCAD command by sending it to the active document
            /// </summary>
            /// <param name="commandName">The name of the command to execute</param>
            private static void ExecuteCommand(string commandName)
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                // The prefix runs the global command name whatever the language, and the trailing
                // space submits it.
                doc.SendStringToExecute($"_.{commandName} ", true, false, false);
            }
            
            /// <summary>
            /// Removal of a previously created context menu
            /// </summary>
            public static void Detach()
            {
                // Nothing to remove if Attach never ran.
                if (_cme == null)
                    return;
                
                var rxClassTable = RXObject.GetClass(typeof(Table));
                Application.RemoveObjectContextMenuExtension(rxClassTable, _cme);
            }
        }
    }
}
