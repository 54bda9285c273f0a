/*
 * Runs the numbering command: it locks the active drawing, opens a transaction, shows the settings
 * window modally, and on confirmation hands control to Iterator's table or element numbering. A
 * fresh view model is published as the shared static instance before the window opens. The view
 * model loads saved configurations when the window loads and saves them as it closes, and once the
 * window has closed it releases its storage file and saves the current filters. The transaction is
 * committed only after numbering returns. Any exception closes a still-open window and is shown to
 * the user.
 */
using Teigha.Runtime;
using ModPlusAPI.Windows;
using solnoriaNumbering.Enum;
using Application = HostMgd.ApplicationServices.Application;

// ReSharper disable SpecifyACultureInStringConversionExplicitly
namespace solnoriaNumbering
{
    /// <summary>
    /// Entry point for the solnoriaNumbering command; the settings window is shown modally and numbering
    /// runs only after the user confirms it.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Kept static so the catch block can close a window that is still open; the Closed handler
        /// clears it.
        /// </summary>
        private static SettingsWindow _win;

        [CommandMethod("ModPlus", "solnoriaNumbering", CommandFlags.UsePickSet)]
        public static void Start()
        {
            ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
            try
            {
                var clsDoc = Application.DocumentManager.MdiActiveDocument;
                var clsBase = clsDoc.Database;
                var iterator = new Iterator();
                using (clsDoc.LockDocument())
                {
                    using (var clsTrans = clsBase.TransactionManager.StartTransaction())
                    {
                        _win = new SettingsWindow();
                        var viewModel = new SettingsWindowViewModel();
                        // Must be set before the window is shown, because the window's menu
                        // handlers and Iterator read the configuration through this static
                        // instance rather than through the window.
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
                        var dialogResult = Application.ShowModalWindow(_win);
                        // ShowModalWindow returns a nullable bool, so both false and null leave
                        // here; the transaction is then disposed without Commit.
                        if (dialogResult != true) return;
                        // A table search goes to table numbering, and every other case goes to
                        // element numbering, which makes its own pick-or-select choice.
                        if (viewModel.CurrentConfiguration != null && viewModel.CurrentConfiguration.SearchMethod ==
                            SearchMethod.TableSearch)
                        {
                            iterator.StartTableNumbering();
                        }
                        else
                        {
                            iterator.StartNumbering();
                        }

                        // Commit runs only after the chosen numbering flow returns, so the edits
                        // made inside that flow are kept together.
                        clsTrans.Commit();
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Closing is wrapped in its own try so that a failure here is shown separately and
                // the original exception is still reported afterwards.
                try
                {
                    _win?.Close();
                    _win = null;
                }
                catch (System.Exception e)
                {
                    ExceptionBox.Show(e);
                }

                ExceptionBox.Show(exception);
            }
        }
    }
}
