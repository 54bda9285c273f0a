namespace mpConfigMvvm.Models
{
    using System;
    using System.Windows;
    using System.Xml.Linq;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Запись истории изменений: элемент Item с атрибутами Date, Component (имя плагина или
    /// компонента) и Version и текстом изменений
    /// </summary>
    public class ChangeStoryItem : ObservableObject
    {
        private Visibility _visibility = Visibility.Visible;

        /// <summary>
        /// Запись из XML истории изменений
        /// </summary>
        /// <param name="item">Элемент Item</param>
        public ChangeStoryItem(XElement item)
        {
            Date = DateTime.TryParse((string)item.Attribute("Date"), out var date) ? date : DateTime.MinValue;
            Component = (string)item.Attribute("Component") ?? string.Empty;
            ComponentDisplayName = Language.GetPluginLocalName(Component);
            Version = (string)item.Attribute("Version") ?? string.Empty;
            Description = item.Value.Trim();
        }

        /// <summary>Дата</summary>
        public DateTime Date { get; }

        /// <summary>Компонент</summary>
        public string Component { get; }

        /// <summary>Имя компонента для показа</summary>
        public string ComponentDisplayName { get; }

        /// <summary>Версия</summary>
        public string Version { get; }

        /// <summary>Изменения</summary>
        public string Description { get; }

        /// <summary>Показывается ли запись (по фильтру компонента)</summary>
        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged();
            }
        }
    }
}
