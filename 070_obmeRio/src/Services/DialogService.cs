/*
 * Wraps the dialogs the user sees behind IDialogService: message and yes/no boxes shown through
 * the ModPlusAPI MessageBox, plus pickers for opening several files, saving a file and choosing a
 * folder. Each picker returns null unless the dialog is explicitly confirmed, so callers test for
 * null instead of handling a cancel. Message boxes fall back to a localized default title when no
 * title is passed.
 */
using Microsoft.Win32;
using ModPlusAPI;
using ModPlusAPI.Windows;
using System.Windows;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace obmeRio.Services
{
    public class DialogService : IDialogService
    {
        public void ShowMessage(string message, string title = null)
        {
            MessageBox.Show(message, title ?? Language.GetCommonItem("message"));
        }

        public string[] ShowOpenMultipleFilesDialog(string filter)
        {
            var dialog = new OpenFileDialog
            {
                Filter = filter,
                CheckFileExists = true,
                Multiselect = true,
            };
            // ShowDialog returns bool?, and only true counts as confirmed, so both false and null
            // give a null result.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        public bool ShowQuestion(string message, string title = null)
        {
            // The caller gets true only for a Yes answer, as reported by ShowYesNo.
            return MessageBox.ShowYesNo(
                message,
        title ?? Language.GetCommonItem("question"));
        }

        public string ShowFolderPickerDialog(Window owner = null)
        {
                var dialog = new FolderPicker
                {
                    ForceFileSystem = true
                };

                bool? result = dialog.ShowDialog(owner, throwOnError: true);

                return result == true ? dialog.ResultPath : null;
        }

        public string ShowSaveFileDialog(string filter, string defaultFileName)
        {
            // AddExtension appends the extension from the chosen filter when the user types none,
            // and OverwritePrompt asks before an existing file is replaced.
            var dlg = new SaveFileDialog
            {
                Filter = filter,
                FileName = defaultFileName,
                AddExtension = true,
                OverwritePrompt = true
            };
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }
    }
}
