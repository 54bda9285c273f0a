/*
 * Keeps the list of saved schedule sets and which one is current, and offers rename and remove
 * commands for the current set. MainWindow is excluded from XML serialization and serves as the
 * owner of the rename dialog. SaveAsNewSet creates, adds and selects a set in one step.
 * SetScheduleNames overwrites the names of the current set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprExportToExcel.UI;
using ModPlusStyle.Controls.Dialogs;

namespace mprExportToExcel.Model
{
    public class SetStorage : ObservableObject
    {
        private ScheduleSet _currentSet;

        public SetStorage()
        {
            Sets = new ObservableCollection<ScheduleSet>();
        }

        [XmlIgnore]
        public MainWindow MainWindow { get; set; }

        public ObservableCollection<ScheduleSet> Sets { get; set; }

        public ScheduleSet CurrentSet
        {
            get => _currentSet;
            set
            {
                if (_currentSet == value)
                    return;
                _currentSet = value;
                OnPropertyChanged(nameof(CurrentSet));
            }
        }

        /// <summary>
        /// Команда переименования текущего набора
        /// </summary>
        public ICommand RenameCurrentSetCommand
        {
            // A new RelayCommand is built on each get, and it can run only while CurrentSet is
            // set. An empty or cancelled input leaves the name unchanged.
            get => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
            {
                var result = await DialogManager.ShowInputAsync(
                    MainWindow,
                    Language.GetItem("t20"),
                    null,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel"),
                        DefaultText = CurrentSet.Name
                    });
                if (!string.IsNullOrEmpty(result))
                    CurrentSet.Name = result;
            }), _ => CurrentSet != null);
        }

        public ICommand RemoveCurrentSetCommand
        {
            // Removal runs through SafeExecute; CurrentSet is not reset here.
            get => new RelayCommand(() => SafeExecute.Execute(() => Sets.Remove(CurrentSet)), 
                _ => CurrentSet != null);
        }

        public void SaveAsNewSet(IEnumerable<string> scheduleNames)
        {
            // The localized text loses its last character, then a space and Sets.Count + 1 are
            // appended; with two sets present the new one ends in " 3".
            var setName = Language.GetItem("t25");
            var newSet = new ScheduleSet
            {
                Name = $"{setName.Substring(0, setName.Length - 1)} {Sets.Count + 1}"
            };
            foreach (var scheduleName in scheduleNames)
            {
                newSet.ScheduleNames.Add(scheduleName);
            }

            Sets.Add(newSet);
            CurrentSet = newSet;
        }

        public void SetScheduleNames(IEnumerable<string> scheduleNames)
        {
            // With no current set the names are ignored. Otherwise the old names are cleared
            // first, so the set ends up equal to the input without duplicates.
            if (CurrentSet != null)
            {
                CurrentSet.ScheduleNames.Clear();
                foreach (var scheduleName in scheduleNames)
                {
                    CurrentSet.ScheduleNames.Add(scheduleName);
                }
            }
        }
    }
}
