/*
 * Binds the license-server settings page to the shared values in Variables and lets the user
 * choose between no server, a local network server or a web server, check the chosen server, and
 * stop or resume work with it. The combo box index (0 none, 1 local, 2 web) drives the two
 * mutually exclusive enable flags, and each change is logged and announced through
 * ServerTypeChanged. Stopping and resuming go through ClientStarter, LicenseServerClient and
 * WebLicenseServerClient, and resuming needs SupportedProduct to be set. On load the page takes a
 * snapshot of the settings, and on unload it compares the current settings with it so that only
 * real changes are logged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI.Enums;
using ModPlusAPI.LicenseServer;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services.Internal;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;

namespace ModPlusAPI.Windows.Controls
{
    /// <summary>
    /// Универсальный контрол для редактирования настроек сервера лицензий
    /// </summary>
    public partial class LicenseServerSettingsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Продукт, для которого идёт редактирование настроек.
        /// Если <see langword="null"/> — возобновление работы с сервером лицензий не выполняется.
        /// </summary>
        public SupportedProduct? SupportedProduct { get; set; }

        /// <summary>
        /// Доступны ли команды остановки и возобновления работы с сервером лицензий
        /// </summary>
        public bool CanStartStop => SupportedProduct.HasValue;

        /// <summary>
        /// Backing fields for the Stop/Restore availability flags; OnLoaded fills them from the
        /// current state of the clients.
        /// </summary>
        private bool _canStopLocalLicenseServerConnection;
        private bool _canStopWebLicenseServerNotification;

        public LicenseServerSettingsControl()
        {
            // InitializeComponent runs first so that Resources exists before the style and the two
            // language providers (default and "LangCommon") are attached to it.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Loaded and Unloaded bracket the settings snapshot and the combo box subscription;
            // see OnLoaded and OnUnloaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Событие изменения типа сервера
        /// </summary>
        public event EventHandler ServerTypeChanged;

        #region Local license server

        /// <summary>
        /// Признак того, что настройки подключения к локальному серверу лицензий
        /// переопределены организацией через <see cref="OrganizationConfigFile"/>
        /// </summary>
        private bool? _isLocalLicenseServerSettingsSetByOrganization;

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsLocalLicenseServerSettingsSetByOrganization
        {
            get
            {
                // Read from OrganizationConfigFile once per control instance and cached; later
                // changes to the organization file are not seen by this instance.
                if (_isLocalLicenseServerSettingsSetByOrganization == null)
                    _isLocalLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsLocalLicenseServerSettingsSet;
                return _isLocalLicenseServerSettingsSetByOrganization.Value;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsLocalLicenseServerEnable
        {
            // The value lives in the shared Variables store, not in the control, so every reader
            // of Variables sees what is set here.
            get => Variables.IsLocalLicenseServerEnable;
            set
            {
                Variables.IsLocalLicenseServerEnable = value;
                // Keeps the two server types exclusive. The web setter, called with false, does
                // not touch the local flag, so the two setters never call each other in a loop.
                if (value)
                    IsWebLicenseServerEnable = false;
                OnPropertyChanged();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public string LocalLicenseServerIpAddress
        {
            get => Variables.LocalLicenseServerIpAddress;
            set
            {
                Variables.LocalLicenseServerIpAddress = value;
                // Only the derived check-enabled flag is notified, because its result depends on
                // the address.
                OnPropertyChanged(nameof(IsEnabledCheckLocalLicenseServer));
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public int? LocalLicenseServerPort
        {
            get => Variables.LocalLicenseServerPort;
            set
            {
                Variables.LocalLicenseServerPort = value;
                // A null port makes IsEnabledCheckLocalLicenseServer false, since the lifted
                // comparison null > 0 is false.
                OnPropertyChanged(nameof(IsEnabledCheckLocalLicenseServer));
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool CanStopLocalLicenseServerConnection
        {
            get => _canStopLocalLicenseServerConnection;
            set
            {
                // Equal values return early so that no redundant PropertyChanged is raised.
                if (_canStopLocalLicenseServerConnection == value)
                    return;
                _canStopLocalLicenseServerConnection = value;
                OnPropertyChanged();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsEnabledCheckLocalLicenseServer => 
            !string.IsNullOrEmpty(LocalLicenseServerIpAddress) &&
            LocalLicenseServerPort > 0;

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand CheckLocalLicenseServerConnectionCommand => new AsyncCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            // The hard cast needs the host window to be a ModPlusWindow; another window type
            // throws InvalidCastException. The availability check runs before the dialog is shown.
            await DialogManager.ShowMessageAsync(
                (ModPlusWindow)Window.GetWindow(this),
                ClientStarter.IsLicenseServerAvailable()
                    // Соединение по IP и порту установлено
                    ? Language.GetItem("ModPlusAPI", "h21")
                    // Соединение по IP и порту не установлено
                    : Language.GetItem("ModPlusAPI", "h20"),
                $"{Language.GetItem("ModPlusAPI", "h22")} {LocalLicenseServerIpAddress}:{LocalLicenseServerPort}");
        }));

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand StopLocalLicenseServerCommand => new RelayCommand(() =>
        {
            // Order matters: the log entry comes first, then the connection is stopped, then the
            // client is marked as stopped from settings, then the Stop button is disabled. If any
            // step throws, the remaining steps are skipped and the exception is logged and shown.
            try
            {
                LicensingLog.Info("Работа с локальным сервером лицензий остановлена пользователем в настройках", 
                    nameof(StopLocalLicenseServerCommand));
                ClientStarter.StopConnection();
                LicenseServerClient.Instance.StoppedFromSettings = true;
                CanStopLocalLicenseServerConnection = false;
            }
            catch (Exception exception)
            {
                LicensingLog.Exception(exception, "Ошибка остановки работы с локальным сервером лицензий", ResultItemType.Error,
                    nameof(StopLocalLicenseServerCommand));
                ExceptionBox.Show(exception);
            }
        }, _ => CanStopLocalLicenseServerConnection);

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand RestoreLocalLicenseServerCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Runs only while CanStopLocalLicenseServerConnection is false, as given by the
            // can-execute predicate below.
            LicensingLog.Info("Работа с локальным сервером лицензий возобновлена пользователем в настройках",
                nameof(RestoreLocalLicenseServerCommand));
            // With no product the connection is not started and StoppedFromSettings stays
            // unchanged, but the flag below is still set to true.
            if (SupportedProduct.HasValue)
            {
                ClientStarter.StartConnection(SupportedProduct.Value);
                LicenseServerClient.Instance.StoppedFromSettings = false;
            }
            CanStopLocalLicenseServerConnection = true;
        }), _ => !CanStopLocalLicenseServerConnection);

        #endregion

        #region Web license server

        /// <summary>
        /// Признак того, что настройки веб-сервера лицензий переопределены организацией через <see cref="OrganizationConfigFile"/>
        /// </summary>
        private bool? _isWebLicenseServerSettingsSetByOrganization;

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsWebLicenseServerSettingsSetByOrganization
        {
            get
            {
                // Cached lazily on first read, the same way as the local-server flag.
                if (_isWebLicenseServerSettingsSetByOrganization == null)
                    _isWebLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsWebLicenseServerSettingsSet;
                return _isWebLicenseServerSettingsSetByOrganization.Value;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsWebLicenseServerEnable
        {
            // Shares the Variables store with IsLocalLicenseServerEnable; setting one to true
            // clears the other.
            get => Variables.IsWebLicenseServerEnable;
            set
            {
                Variables.IsWebLicenseServerEnable = value;
                if (value) 
                    IsLocalLicenseServerEnable = false;
                OnPropertyChanged();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public string WebLicenseServerGuid
        {
            // Returns the stored Guid formatted as a string, so text the user typed that does not
            // parse is not echoed back.
            get => Variables.WebLicenseServerGuid.ToString();
            set
            {
                // An empty or null input clears the Guid and reloads the server data. Text that
                // parses replaces the Guid and reloads. Any other text leaves the stored Guid and
                // the server data unchanged, yet the check-enabled flag is still notified.
                if (string.IsNullOrEmpty(value))
                {
                    Variables.WebLicenseServerGuid = Guid.Empty;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }
                else if (Guid.TryParse(value, out var guid))
                {
                    Variables.WebLicenseServerGuid = guid;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }
                OnPropertyChanged(nameof(IsEnabledCheckWebLicenseServer));
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public string WebLicenseServerUserEmail
        {
            get => Variables.WebLicenseServerUserEmail;
            set
            {
                Variables.WebLicenseServerUserEmail = value;
                // Each assignment reloads the web server data, even when the email is unchanged.
                WebLicenseServerClient.Instance.ReloadLicenseServerData();
                OnPropertyChanged(nameof(IsEnabledCheckWebLicenseServer));
            }
        }

        public bool CanStopWebLicenseServerNotification
        {
            // Guarded the same way as CanStopLocalLicenseServerConnection, so repeated assignments
            // raise no extra notifications.
            get => _canStopWebLicenseServerNotification;
            set
            {
                if (_canStopWebLicenseServerNotification == value)
                    return;
                _canStopWebLicenseServerNotification = value;
                OnPropertyChanged();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsEnabledCheckWebLicenseServer => !string.IsNullOrEmpty(WebLicenseServerUserEmail) &&
                                                      Guid.TryParse(WebLicenseServerGuid, out _);

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand CheckWebLicenseServerStatusCommand => new AsyncCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            // SupportedProduct is passed through as it is and may be null; the hard cast to
            // ModPlusWindow has the same requirement as the local check.
            await WebLicenseServerClient.Instance.ShowLicenseServerStatus(
                (ModPlusWindow)Window.GetWindow(this),
                SupportedProduct);
        }));

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand StopWebLicenseServerNotificationsCommand => new RelayCommand(() =>
        {
            // Unlike the local stop command, this one has no try/catch, so an exception from Stop
            // leaves the flags unchanged.
            LicensingLog.Info("Работа с веб сервером лицензий остановлена пользователем в настройках",
                nameof(StopWebLicenseServerNotificationsCommand));
            WebLicenseServerClient.Instance.Stop();
            WebLicenseServerClient.Instance.StoppedFromSettings = true;
            CanStopWebLicenseServerNotification = false;
        }, _ => CanStopWebLicenseServerNotification);

        // ReSharper disable once MemberCanBePrivate.Global
        public ICommand RestoreWebLicenseServerNotificationsCommand => new RelayCommand(() =>
        {
            LicensingLog.Info("Работа с веб сервером лицензий возобновлена пользователем в настройках",
                nameof(RestoreWebLicenseServerNotificationsCommand));
            // As with the local restore, the client starts only when a product is set, while the
            // Stop button is enabled in either case.
            if (SupportedProduct.HasValue)
            {
                WebLicenseServerClient.Instance.Start(SupportedProduct.Value);
                WebLicenseServerClient.Instance.StoppedFromSettings = false;
            }
            CanStopWebLicenseServerNotification = true;
        }, _ => !CanStopWebLicenseServerNotification);

        #endregion

        // ReSharper disable once MemberCanBePrivate.Global
        public bool IsEnabledServerLicenseType => !IsLocalLicenseServerSettingsSetByOrganization &&
                                                  !IsWebLicenseServerSettingsSetByOrganization;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The local flag is checked first, so if both flags were somehow true the combo box
            // shows the local server.
            if (IsLocalLicenseServerEnable)
                CbLicenseServerType.SelectedIndex = 1;
            else if (IsWebLicenseServerEnable)
                CbLicenseServerType.SelectedIndex = 2;
            else
                CbLicenseServerType.SelectedIndex = 0;
            // The Stop/Restore buttons reflect whether each client is actually running when the
            // page opens.
            CanStopLocalLicenseServerConnection = ClientStarter.IsClientWorking();
            CanStopWebLicenseServerNotification = WebLicenseServerClient.Instance.IsWorked;
            // A non-null snapshot is what later allows OnUnloaded to log a change.
            _loggedSettings = LicensingLog.DescribeLicenseServerSettings();

            // Subscribing only after the initial SelectedIndex is set keeps that first selection
            // from running the setters, writing a log entry or raising ServerTypeChanged.
            CbLicenseServerType.SelectionChanged += CbLicenseServerType_OnSelectionChanged;

            // SupportedProduct is an auto-property that raises no notification, so bindings to
            // CanStartStop are refreshed here once.
            OnPropertyChanged(nameof(CanStartStop));
        }

        private void CbLicenseServerType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 turns the local server on and index 2 the web server; each setter clears the
            // other type. Index 0 clears both explicitly.
            if (CbLicenseServerType.SelectedIndex == 1)
            {
                IsLocalLicenseServerEnable = true;
            }
            else if (CbLicenseServerType.SelectedIndex == 2)
            {
                IsWebLicenseServerEnable = true;
            }
            else
            {
                IsLocalLicenseServerEnable = false;
                IsWebLicenseServerEnable = false;
            }

            // The logged text uses the same index mapping as the branch above.
            LicensingLog.Info("Пользователь изменил тип сервера лицензий: " +
                              (CbLicenseServerType.SelectedIndex == 1
                                  ? "локальный сервер лицензий (ЛВС)"
                                  : CbLicenseServerType.SelectedIndex == 2
                                      ? "веб сервер лицензий"
                                      : "не используется"),
                nameof(CbLicenseServerType_OnSelectionChanged));
            // Raised after Variables already holds the new type, so handlers read the updated
            // settings.
            ServerTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Снимок настроек на момент открытия страницы.
        /// При закрытии страницы (<see cref="OnUnloaded"/>) снимок сравнивается с текущим:
        /// если настройки изменены — фиксируем это в логе.
        /// </summary>
        private string _loggedSettings;

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Фиксируем только фактическое изменение настроек — просто открытие/закрытие страницы не логируем
            var current = LicensingLog.DescribeLicenseServerSettings();
            // A null snapshot means OnLoaded has not run. An identical snapshot means nothing
            // changed, so nothing is logged.
            if (_loggedSettings == null || current == _loggedSettings)
                return;
            // Updating the snapshot keeps a later unload, with no change in between, from logging
            // the same settings again.
            _loggedSettings = current;
            LicensingLog.Info("Настройки сервера лицензий изменены пользователем. " + current,
                nameof(OnUnloaded));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters that notify about
        /// themselves need no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
