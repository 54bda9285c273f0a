/*
 * Registers the mpNotes command and the extension's load and unload hooks, keeping the notes
 * window in a static field. Both start methods create the window and its view model only when the
 * field is null, load notes in the Loaded handler, and clear the field on Closed so the next call
 * builds a fresh window. A loaded window is brought forward; otherwise it is shown modeless over
 * the AutoCAD main window. On load the text-object context menu is attached when the user setting
 * asks for it, and on unload it is detached.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;

namespace mpNotes
{
    /// <inheritdoc />
    public class Command : IExtensionApplication
    {
        // ReSharper disable once NotAccessedField.Local
        private static MainWindow? _mainWindow;

        /// <summary>
        /// Запуск палитры заметок
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [CommandMethod("ModPlus", "mpNotes", CommandFlags.Modal)]
        public void StartNotes()
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var context = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = context;
                _mainWindow.Loaded += (_, _) => context.LoadNotes();
                _mainWindow.Closed += (_, _) => _mainWindow = null;
            }

            if (_mainWindow.IsLoaded)
                _mainWindow.ActivateAndExpandContent();
            else
                Application.ShowModelessWindow(Application.MainWindow.Handle, _mainWindow, false);
        }

        /// <summary>
        /// Запуск палитры заметок с созданием заметки из строки
        /// </summary>
        /// <param name="note">Строка для заметки</param>
        public static void StartWithCreateNote(string note)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var context = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = context;
                // Notes must be loaded before the incoming text is added, so both run in this
                // order once the window has loaded.
                _mainWindow.Loaded += (_, _) =>
                {
                    context.LoadNotes();
                    context.AddNewUserNoteFromExistText(note);
                };
                _mainWindow.Closed += (_, _) => _mainWindow = null;
            }

            // An already loaded window will not raise Loaded again, so the note is added directly
            // here.
            if (_mainWindow.IsLoaded)
            {
                _mainWindow.Activate();
                ((MainViewModel)_mainWindow.DataContext).AddNewUserNoteFromExistText(note);
            }
            else
                Application.ShowModelessWindow(Application.MainWindow.Handle, _mainWindow, false);
        }

        /// <inheritdoc />
        public void Initialize()
        {
            try
            {
                // A missing or unparseable setting counts as false; any exception is swallowed so
                // a configuration problem does not stop the extension from loading.
                var useTextContextMenu = bool.TryParse(
                    UserConfigFile.GetValue("mpNotes", "TextContextMenu"), out bool b) && b;
                if (useTextContextMenu)
                    ObjectContextMenu.Attach();
            }
            catch
            {
                // ignore
            }
        }

        /// <inheritdoc />
        public void Terminate() => ObjectContextMenu.Detach();
    }
}
