/*
 * View model for the dialog: it loads Settings from the user settings store, raises a change of
 * IsEnabledAccept whenever any setting changes so the accept state refreshes, and writes the
 * settings back when the window's closed command runs.
 */
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;

namespace solnoriaAppendText
{
    public class MainContext : ObservableObject
    {
        private readonly UserSettingsService _userSettingsService;

        public MainContext()
        {
            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            Settings = _userSettingsService.Get<Settings>();
            Settings.PropertyChanged += SettingsOnPropertyChanged;
        }

        public Settings Settings { get; }

        public bool IsEnabledAccept => Settings.IsAnyCheck();

        public ICommand OnClosedCommand => new RelayCommand(() =>
            SafeExecute.Execute(() => _userSettingsService.Set(Settings)));

        private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsEnabledAccept));
        }
    }
}
