/*
 * Backs a window for picking a saved reinforcement data file. It wraps the supplied list in an
 * observable collection, filters it by search text and exposes accept, load-from-file and cancel
 * commands that call the caller's delegates. Setting SearchValue rewrites each file's IsVisible
 * flag. Both SearchValue and SelectedFile raise IsEnabledAccept, so accept is allowed only while a
 * selected file is still visible. Removing a file asks a yes/no question, then deletes it from
 * disk and from the list.
 */
namespace Reinforcement.Common.Contexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using Models.ReinforcementAdvancedData;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Context for LoadReinforcementDataWindow
    /// </summary>
    public class LoadReinforcementDataContext : ObservableObject
    {
        private ReinforcementDataFile _selectedFile;
        private string _searchValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadReinforcementDataContext"/> class. 
        /// </summary>
        /// <param name="acceptAction">Accept action</param>
        /// <param name="loadFromFileAction">Load from file action</param>
        /// <param name="cancelAction">Cancel action</param>
        /// <param name="files">Available files</param>
        public LoadReinforcementDataContext(
            Action<LoadReinforcementDataContext> acceptAction,
            Action loadFromFileAction,
            Action cancelAction,
            List<ReinforcementDataFile> files)
        {
            Files = new ObservableCollection<ReinforcementDataFile>(files);
            // The accept delegate receives this context, so the caller can read SelectedFile when
            // the command fires.
            AcceptCommand = new RelayCommand(() => acceptAction(this));
            LoadFromFileCommand = new RelayCommand(loadFromFileAction);
            CancelCommand = new RelayCommand(cancelAction);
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
                // Accept availability depends on the selection, so bindings to IsEnabledAccept are
                // told to re-read it.
                OnPropertyChanged(nameof(IsEnabledAccept));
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
                // Search runs before IsEnabledAccept is raised because filtering can hide the
                // selected file. For example, selecting a file and then typing text found in
                // neither its name nor its description turns accept off.
                Search();
                OnPropertyChanged(nameof(IsEnabledAccept));
            }
        }

        /// <summary>
        /// Accept button is enabled
        /// </summary>
        public bool IsEnabledAccept => SelectedFile is { IsVisible: true };

        /// <summary>
        /// Accept command
        /// </summary>
        public System.Windows.Input.ICommand AcceptCommand { get; }

        /// <summary>
        /// Load from file command
        /// </summary>
        public System.Windows.Input.ICommand LoadFromFileCommand { get; }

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
                    // The list entry is removed only after File.Delete returns, so a failed delete
                    // leaves the file listed.
                    if (MessageBox.ShowYesNo(Language.GetItem("RevitDlls", "r15")))
                    {
                        File.Delete(file.File);
                        Files.Remove(file);
                    }
                }));

        /// <summary>
        /// Matching is a case-insensitive substring test on Name or Description. For example,
        /// "wall" shows a file named "Wall_A". A null or empty search text makes every file visible
        /// again.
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
