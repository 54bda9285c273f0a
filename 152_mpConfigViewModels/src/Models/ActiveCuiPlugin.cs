namespace mpConfig.Models
{
    using ModPlusAPI.Enums;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Установленный плагин, который можно перетащить в меню
    /// </summary>
    public class ActiveCuiPlugin : ObservableObject
    {
        private string _lName;
        private bool _isVisible;

        /// <summary>Имя плагина</summary>
        public string Name { get; set; }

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

        /// <summary>Можно ли добавить в ленту</summary>
        public bool CanAddToRibbon { get; set; }

        /// <summary>Большой значок</summary>
        public string BigIconUrl { get; set; }

        /// <summary>Малый значок</summary>
        public string SmallIconUrl { get; set; }

        /// <summary>Продукт</summary>
        public SupportedProduct ProductFor { get; set; }

        /// <summary>Показывается ли в списке</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
