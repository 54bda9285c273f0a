/*
 * Backs a window for saving reinforcement data, either as a new named file or over an existing
 * file chosen from the supplied list. SaveAsNew and RewriteExist are kept as opposites: each
 * setter writes the other's backing field. CanSave switches its check on that choice. A new file
 * needs a non-empty cleaned file name, while overwriting needs a selected file that is still
 * visible after search filtering. FileName strips characters the file system rejects as it is set.
 * The save, save-to-file and cancel commands hand control back to the caller's delegates.
 */
namespace Reinforcement.Common.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Models.ReinforcementAdvancedData;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Context for SaveReinforcementDataWindow
    /// </summary>
    public class SaveReinforcementDataContext : ObservableObject
    {
        private string _description;
        private bool _rewriteExist;
        private ReinforcementDataFile _selectedFile;
        /// <summary>
        /// Starts in new-file mode, and _rewriteExist starts false, so the two flags begin as
        /// opposites.
        /// </summary>
        private bool _saveAsNew = true;
        private string _fileName;
        private string _searchValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveReinforcementDataContext"/> class. 
        /// </summary>
        /// <param name="saveAction">Save action</param>
        /// <param name="saveToFileAction">Save to file action</param>
        /// <param name="cancelAction">Cancel action</param>
        /// <param name="files">Available files</param>
        /// <param name="description">Initial description</param>
        public SaveReinforcementDataContext(
            Action<SaveReinforcementDataContext> saveAction,
            Action saveToFileAction,
            Action cancelAction,
            List<ReinforcementDataFile> files,
            string description)
        {
            SaveCommand = new RelayCommand(() => saveAction(this));
            SaveToFileCommand = new RelayCommand(saveToFileAction);
            CancelCommand = new RelayCommand(cancelAction);
            Files = new ObservableCollection<ReinforcementDataFile>(files);
            // Assigned to the field so that no change notification is raised during construction.
            _description = description;
        }

        /// <summary>
        /// All available files
        /// </summary>
        public ObservableCollection<ReinforcementDataFile> Files { get; }

        /// <summary>
        /// Files exists
        /// </summary>
        public bool HasFiles => Files.Count > 0;

        /// <summary>
        /// Selected file
        /// </summary>
        public ReinforcementDataFile SelectedFile
        {
            get => _selectedFile;
            set
            {
                if (_selectedFile == value)
                    return;
                _selectedFile = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Filename
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                // Invalid characters are removed before the equality check. Typing "a:b" stores
                // "ab", and a value that differs from the current one only by invalid characters
                // raises no notification.
                value = RemoveInvalidChars(value);
                if (_fileName == value)
                    return;
                _fileName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Invalid characters for filename
        /// </summary>
        public string InvalidCharacters =>
            Language.GetItem("RevitDlls", "r12") + " " + string.Join(" ",
                Path.GetInvalidFileNameChars().Where(c => !char.IsControl(c)));

        /// <summary>
        /// Description for data
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save as new file
        /// </summary>
        public bool SaveAsNew
        {
            get => _saveAsNew;
            set
            {
                if (_saveAsNew == value)
                    return;
                _saveAsNew = value;
                OnPropertyChanged();
                // Writes the partner's backing field directly rather than through its setter,
                // which would run the mirrored logic again. The notifications then refresh the
                // other option and CanSave.
                _rewriteExist = !value;
                OnPropertyChanged(nameof(RewriteExist));
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Rewrite exists file
        /// </summary>
        public bool RewriteExist
        {
            get => _rewriteExist;
            set
            {
                if (_rewriteExist == value)
                    return;
                _rewriteExist = value;
                OnPropertyChanged();
                // Mirror of SaveAsNew: the opposite flag is set through its field and both it and
                // CanSave are re-announced.
                _saveAsNew = !value;
                OnPropertyChanged(nameof(SaveAsNew));
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Search value
        /// </summary>
        public string SearchValue
        {
            get => _searchValue;
            set
            {
                if (_searchValue == value)
                    return;

                _searchValue = value;
                OnPropertyChanged();
                Search();
                // Filtering can hide the selected file, which matters for CanSave only in
                // overwrite mode.
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Save is enabled
        /// </summary>
        public bool CanSave => SaveAsNew ? !string.IsNullOrEmpty(FileName) : SelectedFile is { IsVisible: true };

        /// <summary>
        /// Save command
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand { get; }

        /// <summary>
        /// Save to file command
        /// </summary>
        public System.Windows.Input.ICommand SaveToFileCommand { get; }

        /// <summary>
        /// Cancel command
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// Remove settings command
        /// </summary>
        public System.Windows.Input.ICommand RemoveSettingsCommand =>
            new RelayCommand<ReinforcementDataFile>(
                file => SafeExecute.Execute(() =>
                {
                    // The file leaves the list only after File.Delete returns.
                    if (MessageBox.ShowYesNo(Language.GetItem("RevitDlls", "r15")))
                    {
                        File.Delete(file.File);
                        Files.Remove(file);
                    }
                }));

        private string RemoveInvalidChars(string filename)
        {
            // Splitting on every invalid file name character and joining the pieces drops those
            // characters, e.g. "my|file?" becomes "myfile".
            return string.Concat(filename.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Same filter as the load window: a case-insensitive substring match on Name or
        /// Description, and an empty text shows all files.
        /// </summary>
        private void Search()
        {
            if (string.IsNullOrEmpty(SearchValue))
            {
                foreach (var reinforcementDataFile in Files)
                {
                    reinforcementDataFile.IsVisible = true;
                }
            }
            else
            {
                foreach (var reinforcementDataFile in Files)
                {
                    reinforcementDataFile.IsVisible =
                        reinforcementDataFile.Name.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) >
                        -1 ||
                        reinforcementDataFile.Description.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) >
                        -1;
                }
            }
        }
    }
}
