/*
 * Registers the notes command with the host CAD and keeps one static notes window for both entry
 * points. The window and its view model are created on first use, and notes load once the window
 * has loaded. On close the reference is cleared, so the next call builds a fresh window. At host
 * startup and shutdown the text-object context menu is attached or detached according to the saved
 * setting.
 */
using System;
using HostMgd.ApplicationServices;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace solnoriaNotes
{
    public class Command : IExtensionApplication
    {
        private static MainWindow _mainWindow;

        [CommandMethod("ModPlus", "solnoriaNotes", CommandFlags.Modal)]
        public void StartNotes()
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var vm = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = vm;
                _mainWindow.Loaded += (_, _) => vm.LoadNotes();
                _mainWindow.Closed += (_, _) => _mainWindow = null;
            }

            // A window that is already shown is only brought forward; a new one is shown modeless,
            // owned by the host main window.
            if (_mainWindow.IsLoaded)
            {
                _mainWindow.ActivateAndExpandContent();
            }
            else
            {
                Application.ShowModelessWindow(Application.MainWindow.Handle, _mainWindow);
            }
        }

        public static void StartWithCreateNote(string note)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            if (_mainWindow == null)
            {
                _mainWindow = new MainWindow();
                var vm = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = vm;
                _mainWindow.Loaded += (_, _) =>
                {
                    // Order matters here: existing notes load first, and only then does the passed
                    // text become a new note.
                    vm.LoadNotes();
                    vm.AddNewUserNoteFromExistText(note);
                };
                _mainWindow.Closed += (_, _) => _mainWindow = null;
            }

            if (_mainWindow.IsLoaded)
            {
                _mainWindow.Activate();
                ((MainViewModel) _mainWindow.DataContext).AddNewUserNoteFromExistText(note);
            }
            else
            {
                Application.ShowModelessWindow(Application.MainWindow.Handle, _mainWindow);
            }
        }

        /// <inheritdoc />
        public void Initialize()
        {
            try
            {
                // Any failure while reading or parsing the setting is swallowed, so startup goes
                // on without the menu.
                if (bool.TryParse(UserConfigFile.GetValue("solnoriaNotes", "TextContextMenu"), out var result) && result)
                {
                    ObjectContextMenu.Attach();
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <inheritdoc />
        public void Terminate()
        {
            ObjectContextMenu.Detach();
        }
    }
}
