/*
 * Runs the numbering command. It opens the settings dialog modally inside a document lock and a
 * single transaction. If the user confirms, it hands off to Iterator for table or element
 * numbering and then commits. The view model is published through the static
 * SettingsWindowViewModel.Instance so that Iterator and the window read the same chosen
 * configuration. Window events load configurations on open, save them on closing, and release the
 * storage file and save filters after close.
 */
namespace mpNumbering
{
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.Runtime;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Класс палитры плагина
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Kept static so the catch block can close a window that is still open; the Closed handler
        /// resets it to null.
        /// </summary>
        private static SettingsWindow? _win;

        /// <summary>
        /// Запуск плагина
        /// </summary>
        [CommandMethod("ModPlus", "mpNumbering", CommandFlags.UsePickSet)]
        public static void Start()
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                Iterator iterator = new Iterator();
                using (doc.LockDocument())
                {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        _win = new SettingsWindow();
                        SettingsWindowViewModel viewModel = new SettingsWindowViewModel();
                        // Must be set before the window is shown, because Iterator reads the
                        // configuration through this static instance rather than a parameter.
                        SettingsWindowViewModel.Instance = viewModel;

                        _win.DataContext = viewModel;
                        SettingsWindowViewModel.SettingsWindow = _win;
                        _win.Loaded += (_, _) => viewModel.LoadUserConfigurations();
                        _win.Closing += (_, _) => viewModel.SaveUserConfigurations();
                        _win.Closed += (_, _) =>
                        {
                            _win = null;
                            viewModel.StorageFile.Dispose();
                            viewModel.SaveCurrentFilters();
                        };
                        // ShowModalWindow returns a nullable bool, and null counts as cancel; on
                        // cancel the transaction is disposed without Commit, so nothing is
                        // written.
                        if (Application.ShowModalWindow(_win) ?? false)
                        {
                            // Only TableSearch goes to table numbering; every other case,
                            // including no configuration, goes to element numbering.
                            if (viewModel.CurrentConfiguration != null && viewModel.CurrentConfiguration.SearchMethod == Enum.SearchMethod.TableSearch)
                            {
                                iterator.StartTableNumbering();
                            }
                            else
                            {
                                iterator.StartNumbering();
                            }

                            // Reached only after numbering finishes; an exception thrown inside
                            // numbering skips the commit.
                            tr.Commit();
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Wrapped separately so that a failure while closing is reported without hiding
                // the original exception, which is still shown afterwards.
                try
                {
                    _win?.Close();
                    _win = null;
                }
                catch (System.Exception exception1)
                {
                    ExceptionBox.Show(exception1);
                }

                ExceptionBox.Show(exception);
            }
        }
    }
}
