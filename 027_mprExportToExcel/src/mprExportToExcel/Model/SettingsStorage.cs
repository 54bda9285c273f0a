/*
 * Holds every export configuration plus the selected one, and tells listeners through
 * CheckCanExportEvent when something that affects exporting may have changed. Configurations added
 * to AllSettings get a PropertyChanged handler and lose it when removed. A change to ExportPath,
 * IsSeparate or FileName in any of them, or a new selection, raises the event. SelectedSettings is
 * not serialized, while SelectedSettingsId mirrors its Id so the choice can be stored. The
 * commands add, remove and rename configurations and pick a folder, using MainWindow as the dialog
 * owner.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI.Windows;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprExportToExcel.UI;
using ModPlusStyle.Controls.Dialogs;

namespace mprExportToExcel.Model
{
    public class SettingsStorage : ObservableObject
    {
        private GeneralSettings _selectedSettings;
        private ObservableCollection<GeneralSettings> _allSettings;

        public SettingsStorage()
        {
            AllSettings = new ObservableCollection<GeneralSettings>();
        }

        [XmlIgnore]
        public MainWindow MainWindow { get; set; }

        public ObservableCollection<GeneralSettings> AllSettings
        {
            get => _allSettings;
            set
            {
                // Moving the CollectionChanged handler from the old collection to the new one
                // keeps add and remove tracking working when the whole collection is replaced, and
                // stops the old collection from calling back.
                if (_allSettings != null) _allSettings.CollectionChanged -= AllSettingsOnCollectionChanged;
                _allSettings = value;
                if (_allSettings != null) _allSettings.CollectionChanged += AllSettingsOnCollectionChanged;
            }
        }

        [XmlIgnore]
        public GeneralSettings SelectedSettings
        {
            get => _selectedSettings;
            set
            {
                if (_selectedSettings == value)
                    return;
                _selectedSettings = value;
                // No selection stores Guid.Empty. Setting SelectedSettingsId directly does not
                // change SelectedSettings.
                SelectedSettingsId = value?.Id ?? Guid.Empty;
                OnPropertyChanged(nameof(SelectedSettings));
                OnPropertyChanged(nameof(IsEnabledEditSettings));
                // Raised on every real change of selection, including a change to null.
                CheckCanExportEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public Guid SelectedSettingsId { get; set; }

        public bool IsEnabledEditSettings => SelectedSettings != null;

        public ICommand AddNewSettingsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The number is AllSettings.Count + 1, so with two configurations the new one gets 3.
            // It is added before it is selected, so the collection handler has already subscribed
            // to it when the selection raises CheckCanExportEvent.
            var newSettings = new GeneralSettings
            {
                Name = $"{Language.GetCommonItem("configuration")} {AllSettings.Count + 1}",
                ExportPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            AllSettings.Add(newSettings);
            SelectedSettings = newSettings;
        }));

        public ICommand RemoveCurrentSettingsCommand => new RelayCommand(
            () => SafeExecute.Execute(() => AllSettings.Remove(SelectedSettings)), 
            _ => IsEnabledEditSettings);

        public ICommand RenameCurrentSettingsCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
                {
                    var result = await DialogManager.ShowInputAsync(
                        MainWindow,
                        Language.GetItem("t20"),
                        null,
                        new MetroDialogSettings
                        {
                            AffirmativeButtonText = Language.GetCommonItem("accept"),
                            NegativeButtonText = Language.GetCommonItem("cancel"),
                            DefaultText = SelectedSettings.Name
                        });
                    if (!string.IsNullOrEmpty(result))
                        SelectedSettings.Name = result;
                }),
            _ => IsEnabledEditSettings);

        public ICommand ChooseFolder => new RelayCommand(() =>
        {
            // The picker opens at the current ExportPath if that folder exists, otherwise at the
            // desktop. A confirmed choice sets ExportPath, and that change raises
            // CheckCanExportEvent through SettingsOnPropertyChanged.
            var picker = new FolderPicker
            {
                Title = Language.GetItem("t12"),
                InputPath = System.IO.Directory.Exists(SelectedSettings.ExportPath)
                    ? SelectedSettings.ExportPath
                    : Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            if (picker.ShowDialog(null, true) == true)
                SelectedSettings.ExportPath = picker.ResultPath;
        });

        private void AllSettingsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions are handled; Replace, Move and Reset leave subscriptions
            // as they are.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems.OfType<GeneralSettings>())
                {
                    newItem.PropertyChanged += SettingsOnPropertyChanged;
                }
            }
            
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldItem in e.OldItems.OfType<GeneralSettings>())
                {
                    oldItem.PropertyChanged -= SettingsOnPropertyChanged;
                }
            }
        }

        public event EventHandler CheckCanExportEvent;

        private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Name, FileNamePrefix, IncludeHeaderAndFooter and SaveFormat do not raise the event.
            // Changes to configurations that are not selected do raise it.
            if (e.PropertyName == nameof(GeneralSettings.ExportPath) 
                || e.PropertyName == nameof(GeneralSettings.IsSeparate)
                || e.PropertyName == nameof(GeneralSettings.FileName))
                CheckCanExportEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
