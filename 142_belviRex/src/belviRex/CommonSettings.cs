namespace belviRex
{
    using System.Collections.Generic;
    using System.Globalization;
    using Expression.Core.Enums;
    using Formula;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Общие настройки плагина
    /// </summary>
    public class CommonSettings : ObservableObject
    {
        /// <summary>
        /// Defaults to the system decimal separator until saved settings override it.
        /// </summary>
        private NumberSeparator _numberSeparator = NumberSeparator.System;
        private bool _askSynchronizationBeforeRun;

        /// <summary>
        /// Избранные поля
        /// </summary>
        public List<Field> FavoriteFields { get; set; } = new List<Field>();

        /// <summary>
        /// Разделитель дробной части
        /// </summary>
        public NumberSeparator NumberSeparator
        {
            get => _numberSeparator;
            set
            {
                if (_numberSeparator == value)
                    return;
                _numberSeparator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Спрашивать синхронизацию перед параметризацией
        /// </summary>
        public bool AskSynchronizationBeforeRun
        {
            get => _askSynchronizationBeforeRun;
            set
            {
                if (_askSynchronizationBeforeRun == value)
                    return;
                _askSynchronizationBeforeRun = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// При синхронизации выполнить компактное хранение центральной модели
        /// </summary>
        public bool CompactCentralModel { get; set; }

        /// <summary>
        /// При синхронизации сохранить файл как локальный
        /// </summary>
        public bool SaveLocalFile { get; set; } = true;

        /// <summary>
        /// При синхронизации освободить стандартные рабочие комплекты
        /// </summary>
        public bool RelinquishStandardWorksets { get; set; }

        /// <summary>
        /// При синхронизации освободить семейства
        /// </summary>
        public bool RelinquishFamilyWorksets { get; set; }

        /// <summary>
        /// При синхронизации освободить все элементы в проекте
        /// </summary>
        public bool RelinquishCheckedOutElements { get; set; } = true;

        /// <summary>
        /// При синхронизации освободить все представления
        /// </summary>
        public bool RelinquishViewWorksets { get; set; }

        /// <summary>
        /// При синхронизации освободить личные
        /// </summary>
        public bool RelinquishUserWorksets { get; set; } = true;
        
        /// <summary>
        /// Представление для разделителя <see cref="System.Globalization.NumberFormatInfo.NumberDecimalSeparator"/> 
        /// </summary>
        public string GetSystemDelimiterDisplayName => Language.GetItem("t74") + $" ({CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator})";

        /// <summary>
        /// Устанавливает все необходимое из указанного объекта
        /// </summary>
        /// <param name="otherSettings">Источник данных</param>
        public void SetFrom(CommonSettings otherSettings)
        {
            // Copies the list so that later edits here do not change the source's list; the Field
            // items themselves are shared.
            FavoriteFields = new List<Field>(otherSettings.FavoriteFields);
            // Goes through the setters so change notifications fire for bound properties.
            NumberSeparator = otherSettings.NumberSeparator;
            AskSynchronizationBeforeRun = otherSettings.AskSynchronizationBeforeRun;
            // These properties raise no notification of their own: the settings panel, bound
            // before the main window loads them, is told below that every property changed.
            CompactCentralModel = otherSettings.CompactCentralModel;
            SaveLocalFile = otherSettings.SaveLocalFile;
            RelinquishStandardWorksets = otherSettings.RelinquishStandardWorksets;
            RelinquishFamilyWorksets = otherSettings.RelinquishFamilyWorksets;
            RelinquishCheckedOutElements = otherSettings.RelinquishCheckedOutElements;
            RelinquishViewWorksets = otherSettings.RelinquishViewWorksets;
            RelinquishUserWorksets = otherSettings.RelinquishUserWorksets;
            OnPropertyChanged(string.Empty);
        }
    }
}
