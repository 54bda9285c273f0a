namespace ModPlusAPI.Models
{
    using System;
    using Interfaces;
    using Mvvm;

    /// <summary>
    /// Базовая конфигурация плагина: имя и описание
    /// </summary>
    public abstract class BaseConfiguration : ObservableObject, IConfiguration
    {
        private string _name;
        private string _description;

        /// <summary>
        /// Идентификатор конфигурации (копия конфигурации сохраняет его)
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Имя конфигурации
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Описание конфигурации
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
    }
}
