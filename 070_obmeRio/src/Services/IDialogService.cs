using System.Windows;

namespace obmeRio.Services
{
    /// <summary>
    /// Dialog service
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Show message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="title">Title. Empty for module name</param>
        void ShowMessage(string message, string title = null);

        /// <summary>
        /// File(s) select dialog
        /// </summary>
        /// <param name="filter">File type filter</param>
        /// <returns>File (or files) full name</returns>
        string[] ShowOpenMultipleFilesDialog(string filter);
        
        /// <summary>
        /// Question dialog
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="title">Title. Empty for module name</param>
        bool ShowQuestion(string message, string title = null);

        /// <summary>
        /// Folder select dialog
        /// </summary>
        /// <param name="owner">Owner window</param>
        string ShowFolderPickerDialog(Window owner = null);

        /// <summary>
        /// Select save to excel file path
        /// </summary>
        /// <param name="filter">File type filter</param>
        /// <param name="defaultFileName">Default file name</param>
        string ShowSaveFileDialog(string filter, string defaultFileName);
    }
}
