using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mprNumbering.Enums;
using mprNumbering.Models;
using mprNumbering.View;

namespace mprNumbering.Context
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Главный контекст окна нумерации: конфигурации (каждая - своего режима) в файле настроек плагина, контекст
    /// режима активного вида (нумерация в виде или в спецификации) и локальные настройки
    /// </summary>
    public class NumberingContext : ObservableObject
    {
        /// <summary>
        /// Ключ списка конфигураций в файле настроек плагина
        /// </summary>
        internal const string ConfigurationsKey = "Configurations";

        private readonly UserSettingsService _settingsService;
        private readonly LocalSettings _localSettings;
        private readonly Action _fitWindowHeight;
        private View _view;
        private ModeContext _currentContext;
        private NumberingConfiguration _configuration;
        private bool _isLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingContext"/> class.
        /// </summary>
        /// <param name="window">Окно нумерации (подгоняется по высоте при смене режима; при закрытии контекст
        /// отписывается от событий Revit)</param>
        /// <param name="uiApplication">Приложение Revit</param>
        /// <param name="view">Активный графический вид</param>
        /// <param name="elements">Выбранные элементы (для нумерации в виде)</param>
        public NumberingContext(NumberingWindow window, UIApplication uiApplication, View view, IEnumerable<Element> elements)
            : this(uiApplication, view, elements)
        {
            _fitWindowHeight = window.FitHeightToContent;
            window.Closed += (_, _) => OnClosedCommand.Execute(null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberingContext"/> class.
        /// </summary>
        /// <param name="uiApplication">Приложение Revit</param>
        /// <param name="view">Активный графический вид</param>
        /// <param name="elements">Выбранные элементы (для нумерации в виде)</param>
        internal NumberingContext(UIApplication uiApplication, View view, IEnumerable<Element> elements)
        {
            UiApplication = uiApplication;
            _view = view;
            _settingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            _localSettings = _settingsService.Get<LocalSettings>() ?? new LocalSettings();
            Configurations = new ObservableCollection<NumberingConfiguration>();
            InViewContext = new InViewContext(this, elements);
            InScheduleContext = new InScheduleContext(this);
            _currentContext = view is ViewSchedule ? InScheduleContext : InViewContext;
            OnLoadedCommand = new RelayCommand(() => SafeExecute.Execute(OnLoaded));
            OnClosedCommand = new RelayCommand(() => SafeExecute.Execute(OnClosed));
        }

        /// <summary>
        /// Приложение Revit
        /// </summary>
        public UIApplication UiApplication { get; }

        /// <summary>
        /// Контекст нумерации в виде
        /// </summary>
        public InViewContext InViewContext { get; }

        /// <summary>
        /// Контекст нумерации в спецификации
        /// </summary>
        public InScheduleContext InScheduleContext { get; }

        /// <summary>
        /// Контекст режима активного вида
        /// </summary>
        public ModeContext CurrentContext
        {
            get => _currentContext;
            private set
            {
                if (ReferenceEquals(_currentContext, value))
                    return;
                _currentContext = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Mode));
                OnPropertyChanged(nameof(ModeConfigurations));
                _fitWindowHeight?.Invoke();
            }
        }

        /// <summary>
        /// Режим нумерации
        /// </summary>
        public NumberingMode Mode => CurrentContext.Mode;

        /// <summary>
        /// Все конфигурации
        /// </summary>
        public ObservableCollection<NumberingConfiguration> Configurations { get; }

        /// <summary>
        /// Конфигурации текущего режима
        /// </summary>
        public IEnumerable<NumberingConfiguration> ModeConfigurations => Configurations.Where(c => c.Mode == Mode);

        /// <summary>
        /// Текущая конфигурация (текущего режима)
        /// </summary>
        public NumberingConfiguration Configuration
        {
            get => _configuration;
            set
            {
                if (ReferenceEquals(_configuration, value))
                    return;
                if (_configuration != null)
                    _configuration.PropertyChanged -= OnConfigurationPropertyChanged;
                _configuration = value;
                if (_configuration != null)
                {
                    _configuration.PropertyChanged += OnConfigurationPropertyChanged;
                    _localSettings.SetSelectedConfiguration(Mode, _configuration.Name);
                    SaveLocalSettings();
                }

                OnPropertyChanged();
                CurrentContext.AttachConfiguration(_configuration);
            }
        }

        /// <summary>
        /// Окно загружено: загрузить конфигурации, выбрать конфигурацию режима, подписаться на события Revit
        /// </summary>
        public ICommand OnLoadedCommand { get; }

        /// <summary>
        /// Окно закрыто: сохранить конфигурации, отписаться от событий Revit
        /// </summary>
        public ICommand OnClosedCommand { get; }

        /// <summary>
        /// Добавить конфигурацию текущего режима
        /// </summary>
        public ICommand AddConfigurationCommand => new RelayCommand(() => AddConfiguration(null));

        /// <summary>
        /// Удалить текущую конфигурацию (последняя конфигурация режима не удаляется)
        /// </summary>
        public ICommand RemoveConfigurationCommand => new RelayCommand(() =>
        {
            if (Configuration == null || ModeConfigurations.Count() < 2)
                return;
            Configurations.Remove(Configuration);
            Configuration = ModeConfigurations.First();
            OnPropertyChanged(nameof(ModeConfigurations));
            SaveConfigurations();
        });

        /// <summary>
        /// Нумеровать только выделенные строки спецификации (сохраняется)
        /// </summary>
        public bool ProcessSelectedRows
        {
            get => _localSettings.ProcessSelectedRows;
            set
            {
                _localSettings.ProcessSelectedRows = value;
                SaveLocalSettings();
            }
        }

        /// <summary>
        /// Пользовательский алфавит (сохраняется)
        /// </summary>
        public string UserAlphabet
        {
            get => _localSettings.UserAlphabet;
            set
            {
                if (_localSettings.UserAlphabet == value)
                    return;
                _localSettings.UserAlphabet = value ?? string.Empty;
                SaveLocalSettings();
                OnPropertyChanged();
                CurrentContext.RaiseCanNumerate();
            }
        }

        /// <summary>
        /// Значение продолжения нумерации режима или null
        /// </summary>
        public ContinuationValue GetContinuationValue(NumberingMode mode) => _localSettings.GetContinuationValue(mode);

        /// <summary>
        /// Запомнить значение продолжения нумерации режима
        /// </summary>
        public void SetContinuationValue(NumberingMode mode, ContinuationValue value)
        {
            _localSettings.SetContinuationValue(mode, value);
            SaveLocalSettings();
        }

        /// <summary>
        /// Выполнить действие с моделью Revit в контексте Revit API (из немодального окна), показав исключение, если
        /// оно возникнет
        /// </summary>
        /// <param name="action">Действие</param>
        public void RunRevitOperation(Action action)
        {
            RenbeRia.ModPlus.RevitEvent.Run(() => SafeExecute.Execute(action));
        }

        private void OnLoaded()
        {
            if (_isLoaded)
                return;
            _isLoaded = true;
            foreach (var configuration in _settingsService.Get<List<NumberingConfiguration>>(ConfigurationsKey) ?? new List<NumberingConfiguration>())
                Configurations.Add(configuration);
            SelectModeConfiguration();
            CurrentContext.Refresh(_view);
            UiApplication.ViewActivated += OnViewActivated;
            UiApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        private void OnClosed()
        {
            if (!_isLoaded)
                return;
            _isLoaded = false;
            UiApplication.ViewActivated -= OnViewActivated;
            UiApplication.Application.DocumentChanged -= OnDocumentChanged;
            SaveConfigurations();
        }

        private void AddConfiguration(string name)
        {
            var baseName = string.IsNullOrEmpty(name) ? Language.GetCommonItem("configuration") : name;
            var index = 1;
            var uniqueName = $"{baseName} {index}";
            while (ModeConfigurations.Any(c => c.Name == uniqueName))
                uniqueName = $"{baseName} {++index}";
            var configuration = new NumberingConfiguration { Name = uniqueName, Mode = Mode };
            Configurations.Add(configuration);
            OnPropertyChanged(nameof(ModeConfigurations));
            Configuration = configuration;
            SaveConfigurations();
        }

        /// <summary>
        /// Выбрать конфигурацию режима: сохраненную для него, иначе первую его конфигурацию, иначе новую
        /// </summary>
        private void SelectModeConfiguration()
        {
            var name = _localSettings.GetSelectedConfiguration(Mode);
            var configuration = ModeConfigurations.FirstOrDefault(c => c.Name == name) ?? ModeConfigurations.FirstOrDefault();
            OnPropertyChanged(nameof(ModeConfigurations));
            if (configuration == null)
                AddConfiguration(null);
            else
                Configuration = configuration;
        }

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CurrentContext.OnConfigurationPropertyChanged(e);
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (e.CurrentActiveView == null)
                return;
            _view = e.CurrentActiveView;
            CurrentContext = _view is ViewSchedule ? InScheduleContext : InViewContext;
            if (Configuration?.Mode != Mode)
                SelectModeConfiguration();
            CurrentContext.Refresh(_view);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            CurrentContext.OnDocumentChanged(e);
        }

        private void SaveConfigurations() => _settingsService.Set(Configurations.ToList(), ConfigurationsKey);

        private void SaveLocalSettings() => _settingsService.Set(_localSettings);
    }
}
