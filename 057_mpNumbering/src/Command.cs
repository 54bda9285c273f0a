/*
 * Runs the numbering command. Inside a document lock and a single transaction, it shows the
 * settings window modally. If the window closes with a true result, it hands off to table or
 * element numbering in Iterator and commits. The window and view model are published through
 * static fields, so the window's own handlers and Iterator read the same configuration through
 * SettingsWindowViewModel.Instance. Any exception closes a window that is still open and is then
 * shown in an exception box.
 */
namespace mpNumbering
{
    using System;
    using System.Collections.Generic;
    using ModPlusAPI;

    public class Command
    {
        /// <summary>
        /// Static so the catch block can close a window left open by a failure; the Closed handler
        /// resets it to null.
        /// </summary>
        private static SettingsWindow _win;

        [Autodesk.AutoCAD.Runtime.CommandMethod("ModPlus", "mpNumbering", Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
        public static void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                var document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var database = document.Database;
                var it = new Iterator();
                // The lock and transaction cover both the dialog and the numbering, so every edit
                // Iterator makes lands in this transaction; without Commit those edits are
                // discarded when the transaction is disposed.
                using (document.LockDocument())
                {
                    using (var transaction = database.TransactionManager.StartTransaction())
                    {
                        _win = new SettingsWindow();
                        var viewModel = new SettingsWindowViewModel();
                        // Must be set before the window is shown, because the window's handlers
                        // and Iterator read the configuration through this static instance.
                        SettingsWindowViewModel.Instance = viewModel;
                        _win.DataContext = viewModel;
                        SettingsWindowViewModel.SettingsWindow = _win;
                        _win.Loaded += (_, _) => viewModel.LoadUserConfigurations();
                        _win.Closing += (_, _) => viewModel.SaveUserConfigurations();
                        _win.Closed += (_, _) =>
                        {
                            _win = null;
                            // On close, user configurations are saved in Closing first; Closed
                            // then disposes the storage file and saves the current filters.
                            viewModel.StorageFile.Dispose();
                            viewModel.SaveCurrentFilters();
                        };

                        // GetValueOrDefault treats a null dialog result as false, so leaving
                        // without Continue numbers nothing and commits nothing.
                        if (Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(_win).GetValueOrDefault())
                        {
                            // Only a configuration whose search method is TableSearch goes to
                            // table numbering; every other case goes to element numbering.
                            if (viewModel.CurrentConfiguration is not null && viewModel.CurrentConfiguration.SearchMethod == Enum.SearchMethod.TableSearch)
                            {
                                it.StartTableNumbering();
                            }
                            else
                            {
                                it.StartNumbering();
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closing is guarded separately so a failure there is reported without hiding the
                // original exception, which is shown afterwards.
                try
                {
                    _win?.Close();
                    _win = null;
                }
                catch (Exception exception)
                {
                    ModPlusAPI.Windows.ExceptionBox.Show(exception);
                }

                ModPlusAPI.Windows.ExceptionBox.Show(ex);
            }
        }
    }
}
