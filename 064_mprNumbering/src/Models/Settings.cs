/*
 * Keeps the lists of view and schedule numbering configurations, the user alphabet, and which
 * configuration of each kind is selected, along with commands to add, rename and remove them. The
 * selected objects are excluded from XML serialization, while their list positions are stored as
 * plain integers, and each selection setter updates the matching index. Every command is rebuilt
 * on each read and runs its work through SafeExecute. Rename and remove are enabled only while a
 * configuration is selected, and remove also needs at least two entries in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace mprNumbering.Models
{
    public class Settings : ObservableObject
    {
        private InViewConfiguration _selectedInViewConfiguration;
        private InScheduleConfiguration _selectedInScheduleConfiguration;
        private string _userAlphabet = string.Empty;

        /// <summary>
        /// -1 means nothing is selected; the SelectedInViewConfiguration setter writes this value.
        /// </summary>
        public int SelectedInViewConfigurationIndex { get; set; } = -1;

        public int SelectedInScheduleConfigurationIndex { get; set; } = -1;

        public Settings()
        {
            InViewConfigurations = new ObservableCollection<InViewConfiguration>();
            InScheduleConfigurations = new ObservableCollection<InScheduleConfiguration>();
        }

        public string UserAlphabet
        {
            get => _userAlphabet;
            set
            {
                if (_userAlphabet == value) return;
                _userAlphabet = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<InViewConfiguration> InViewConfigurations { get; set; }

        public ObservableCollection<InScheduleConfiguration> InScheduleConfigurations { get; set; }

        [XmlIgnore]
        public InViewConfiguration SelectedInViewConfiguration
        {
            get => _selectedInViewConfiguration;
            set
            {
                if (_selectedInViewConfiguration == value) return;
                _selectedInViewConfiguration = value;
                OnPropertyChanged();
                // IndexOf returns -1 when the object is not in InViewConfigurations.
                SelectedInViewConfigurationIndex = value is null ? -1 : InViewConfigurations.IndexOf(value);
            }
        }

        [XmlIgnore]
        public InScheduleConfiguration SelectedInScheduleConfiguration
        {
            get => _selectedInScheduleConfiguration;
            set
            {
                if (_selectedInScheduleConfiguration == value) return;
                _selectedInScheduleConfiguration = value;
                OnPropertyChanged();
                SelectedInScheduleConfigurationIndex = value is null ? -1 : InScheduleConfigurations.IndexOf(value);
            }
        }

        public ICommand AddNewInViewConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // The default name is the localized word for configuration followed by the new
                // count. For example, adding when two exist gives number 3.
                var newConfig = new InViewConfiguration
                {
                    Name = $"{Language.GetCommonItem("configuration")} {InViewConfigurations.Count + 1}"
                };
                InViewConfigurations.Add(newConfig);
                // The entry is selected after Add so that IndexOf finds it at the end of the list.
                SelectedInViewConfiguration = newConfig;
            }));

        public ICommand RenameSelectedInViewConfigurationCommand =>
            new RelayCommand<ModPlusWindow>(window => SafeExecute.ExecuteAsync(async () =>
            {
                var name = await DialogManager.ShowInputAsync(window, Language.GetItem("h34"),
                    null,
                    new MetroDialogSettings
                    {
                        DefaultText = SelectedInViewConfiguration.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                // A null or empty result from the dialog leaves the name unchanged.
                if (!string.IsNullOrEmpty(name)) SelectedInViewConfiguration.Name = name;
            }), _ => SelectedInViewConfiguration is not null);

        public ICommand RemoveSelectedInViewConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // The index is read before removal. Selection then moves to the item at index - 1
                // when index is above 1, so removing index 3 selects the item now at 2; otherwise
                // it goes to the first item. The Count > 1 condition keeps First from running on
                // an empty list.
                var index = SelectedInViewConfigurationIndex;
                InViewConfigurations.Remove(SelectedInViewConfiguration);
                SelectedInViewConfiguration = index > 1
                    ? InViewConfigurations[index - 1]
                    : InViewConfigurations.First();
            }), _ => SelectedInViewConfiguration is not null && InViewConfigurations.Count > 1);

        public ICommand AddNewInScheduleConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var newConfig = new InScheduleConfiguration
                {
                    Name = $"{Language.GetCommonItem("configuration")} {InScheduleConfigurations.Count + 1}"
                };
                InScheduleConfigurations.Add(newConfig);
                SelectedInScheduleConfiguration = newConfig;
            }));
        
        public ICommand RenameSelectedInScheduleConfigurationCommand =>
            new RelayCommand<ModPlusWindow>(window => SafeExecute.ExecuteAsync(async () =>
            {
                var name = await DialogManager.ShowInputAsync(window, Language.GetItem("h34"),
                    null,
                    new MetroDialogSettings
                    {
                        DefaultText = SelectedInScheduleConfiguration.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });
                // A null or empty result from the dialog leaves the name unchanged.
                if (!string.IsNullOrEmpty(name)) SelectedInScheduleConfiguration.Name = name;
            }), _ => SelectedInScheduleConfiguration is not null);

        public ICommand RemoveSelectedInScheduleConfigurationCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // Same rule as for the view list: removing position 3 selects the item now at 2,
                // and removing position 0 or 1 falls back to the first item.
                var index = SelectedInScheduleConfigurationIndex;
                InScheduleConfigurations.Remove(SelectedInScheduleConfiguration);
                SelectedInScheduleConfiguration = index > 1
                    ? InScheduleConfigurations[index - 1]
                    : InScheduleConfigurations.First();
            }), _ => SelectedInScheduleConfiguration is not null && InScheduleConfigurations.Count > 1);
    }
}
