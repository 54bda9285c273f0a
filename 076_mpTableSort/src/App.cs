/*
 * Registers the plugin's AutoCAD commands that reorder table rows, columns and cells, and ties
 * plugin start-up and shutdown to the shared settings and the table context menu. Each command
 * method hands one table operation to the private Execute: a sort, ascending or descending, with
 * or without styles, or a row or column move. Execute logs the start, runs the operation through
 * TableCommandExecutor and may then show ReclameBox. App.Settings is assigned only in Initialize,
 * so nothing may read it before Initialize has run.
 */
namespace mpTableSort
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using static ContextMenu;
    using Handlers;
    using ModPlusAPI;
    using Services;
    using Utils;

    public class App : IExtensionApplication
    {
        /// <summary>
        /// Shared across the plugin; MainWindow reads and writes it directly, and it stays null
        /// until Initialize assigns it.
        /// </summary>
        public static Settings Settings;

        public void Initialize()
        {
            // Settings is created before the context menu is attached, so App.Settings exists
            // before the menu can start any command.
            Settings = new Settings();
            MpTableSortContextMenu.Attach();
        }

        public void Terminate()
        {
            // Undoes the attach done in Initialize when the plugin unloads.
            MpTableSortContextMenu.Detach();
        }

        /// <summary>
        /// UsePickSet lets each command use objects selected before it starts, and Redraw restores
        /// that selection afterwards; every command here uses both flags. The sort command names
        /// follow the pattern mpTableSort + mode + direction + optional WithStyles, which
        /// MainWindow relies on when it builds a name to send.
        /// </summary>
        [CommandMethod("ModPlus", "mpTableSortSortRowsCellsAscending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsCellsAscending() => Execute(SortCommandHandler.SortRowsCellsAscending);

        [CommandMethod("ModPlus", "mpTableSortSortRowsCellsDescending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsCellsDescending() => Execute(SortCommandHandler.SortRowsCellsDescending);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsCellsAscending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsCellsAscending() => Execute(SortCommandHandler.SortColumnsCellsAscending);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsCellsDescending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsCellsDescending() => Execute(SortCommandHandler.SortColumnsCellsDescending);

        [CommandMethod("ModPlus", "mpTableSortSortRowsAscending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsAscending() => Execute(SortCommandHandler.SortRowsAscending);

        [CommandMethod("ModPlus", "mpTableSortSortRowsDescending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsDescending() => Execute(SortCommandHandler.SortRowsDescending);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsAscending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsAscending() => Execute(SortCommandHandler.SortColumnsAscending);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsDescending", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsDescending() => Execute(SortCommandHandler.SortColumnsDescending);

        [CommandMethod("ModPlus", "mpTableSortSortRowsCellsAscendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsCellsAscendingWithStyles() => Execute(SortCommandHandler.SortRowsCellsAscendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortRowsCellsDescendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsCellsDescendingWithStyles() => Execute(SortCommandHandler.SortRowsCellsDescendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsCellsAscendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsCellsAscendingWithStyles() => Execute(SortCommandHandler.SortColumnsCellsAscendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsCellsDescendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsCellsDescendingWithStyles() => Execute(SortCommandHandler.SortColumnsCellsDescendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortRowsAscendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsAscendingWithStyles() => Execute(SortCommandHandler.SortRowsAscendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortRowsDescendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortRowsDescendingWithStyles() => Execute(SortCommandHandler.SortRowsDescendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsAscendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsAscendingWithStyles() => Execute(SortCommandHandler.SortColumnsAscendingWithStyles);

        [CommandMethod("ModPlus", "mpTableSortSortColumnsDescendingWithStyles", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableSortColumnsDescendingWithStyles() => Execute(SortCommandHandler.SortColumnsDescendingWithStyles);

        /// <summary>
        /// Move commands carry no direction or style part in their names, unlike the sort commands
        /// above.
        /// </summary>
        [CommandMethod("ModPlus", "mpTableSortMoveRow", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableMoveRow() => Execute(InsertionCommandHandler.MoveRow);

        [CommandMethod("ModPlus", "mpTableSortMoveColumn", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void TableMoveColumn() => Execute(InsertionCommandHandler.MoveColumn);

        /// <summary>
        /// Shared wrapper for every command: the statistics call comes first, then the table
        /// action, and the purchase check runs only after the action returns.
        /// </summary>
        private void Execute(System.Action<Table> action)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            TableCommandExecutor.Execute(action);
            // ReclameBox appears only when Registration reports the function as not bought for
            // this plugin.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                ModPlusAPI.Windows.ReclameBox.Show();
        }
    }
}
