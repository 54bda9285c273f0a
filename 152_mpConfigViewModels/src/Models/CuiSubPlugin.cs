namespace mpConfig.Models
{
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Вложенная кнопка раскрывающейся кнопки меню
    /// </summary>
    public class CuiSubPlugin : ObservableObject
    {
        private string _lName;

        /// <summary>
        /// Вложенная кнопка
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="lName">Локальное имя</param>
        /// <param name="ownerCuiPlugin">Раскрывающаяся кнопка</param>
        public CuiSubPlugin(string name, string lName, CuiPlugin ownerCuiPlugin)
        {
            Name = name;
            _lName = lName;
            OwnerCuiPlugin = ownerCuiPlugin;
        }

        /// <summary>Имя плагина</summary>
        public string Name { get; }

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

        /// <summary>Раскрывающаяся кнопка</summary>
        public CuiPlugin OwnerCuiPlugin { get; }

        /// <summary>Большой значок</summary>
        public string BigIconUrl { get; set; }

        /// <summary>Малый значок</summary>
        public string SmallIconUrl { get; set; }

        /// <summary>Удалить вложенную кнопку</summary>
        public ICommand RemoveCommand => new RelayCommand(() => OwnerCuiPlugin.RemoveSubFunction(this));
    }
}
