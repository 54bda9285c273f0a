namespace mpConfig.Models
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Плагин в списке конфигуратора: одна версия продукта, данные с сервера и установленный файл
    /// </summary>
    public class ModPlusPlugin : ObservableObject
    {
        private readonly MainViewModel _mainViewModel;
        private string _lName;
        private string _description;
        private string _path;
        private Version _version;
        private bool _onOff;
        private bool _isVisible;
        private bool _isVisibleWarningAboutMenu;
        private Visibility _onOffVisibility;
        private Visibility _btDownloadVisibility;
        private Visibility _newVersionVisibility;
        private Visibility _btBuyVisibility;
        private Visibility _btVideoVisibility;

        /// <summary>
        /// Плагин в списке главной модели представления
        /// </summary>
        public ModPlusPlugin(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        /// <summary>Есть ли у плагина значки на сервере</summary>
        public bool HasIcon { get; set; }

        /// <summary>Имя плагина</summary>
        public string Name { get; set; }

        /// <summary>Продукт</summary>
        public SupportedProduct ProductFor { get; set; }

        /// <summary>Версия продукта (пустая для Renga)</summary>
        public string AvailProductExternalVersion { get; set; }

        /// <summary>Локальное имя</summary>
        public string LName
        {
            get => _lName;
            set
            {
                _lName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Краткое описание</summary>
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Цена в рублях; 0 - бесплатный</summary>
        public int PriceRub { get; set; }

        /// <summary>Последняя версия на сервере</summary>
        public Version LastVersion { get; set; }

        /// <summary>Адреса видео</summary>
        public List<string> VideoUrls { get; set; } = new List<string>();

        /// <summary>Можно ли добавить в ленту (меню)</summary>
        public bool CanAddToRibbon { get; set; }

        /// <summary>Большой значок</summary>
        public string BigIconUri { get; set; }

        /// <summary>Малый значок</summary>
        public string SmallIconUri { get; set; }

        /// <summary>Установленная версия или null</summary>
        public Version Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Установленный файл или пустая строка</summary>
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Включен ли плагин; изменение записывается в реестр</summary>
        public bool OnOff
        {
            get => _onOff;
            set
            {
                SetOnOffWithoutSetterLogic(value);
                SavePluginToRegistry();
            }
        }

        /// <summary>Показывается ли плагин в списке (по фильтрам)</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Показывать ли предупреждение о том, что плагина нет в меню</summary>
        public bool IsVisibleWarningAboutMenu
        {
            get => _isVisibleWarningAboutMenu;
            set
            {
                _isVisibleWarningAboutMenu = value;
                OnPropertyChanged();
            }
        }

        public Visibility OnOffVisibility
        {
            get => _onOffVisibility;
            set
            {
                _onOffVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility BtDownloadVisibility
        {
            get => _btDownloadVisibility;
            set
            {
                _btDownloadVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility NewVersionVisibility
        {
            get => _newVersionVisibility;
            set
            {
                _newVersionVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility BtBuyVisibility
        {
            get => _btBuyVisibility;
            set
            {
                _btBuyVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility BtVideoVisibility
        {
            get => _btVideoVisibility;
            set
            {
                _btVideoVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Установить или обновить плагин</summary>
        public ICommand InstallCommand => new RelayCommand(() => _mainViewModel.InstallPlugin(this));

        /// <summary>Есть ли на сервере версия новее установленной</summary>
        public bool HasNewVersion() => Version != null && LastVersion != null && LastVersion > Version;

        /// <summary>Задать включение без записи в реестр</summary>
        public void SetOnOffWithoutSetterLogic(bool onOff)
        {
            _onOff = onOff;
            OnPropertyChanged(nameof(OnOff));
        }

        /// <summary>
        /// Записать установленный плагин в реестр для загрузки модулем продукта
        /// </summary>
        public void SavePluginToRegistry()
        {
            if (!string.IsNullOrEmpty(Path))
                ModPlusAPI.RegistryData.Plugins.SavePlugin(Name, AvailProductExternalVersion, ProductFor.ToString(), Path, OnOff);
        }
    }
}
