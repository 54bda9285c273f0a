namespace mpConfig.Models
{
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Вкладка ленты Revit, в которую можно поместить группу меню
    /// </summary>
    public class SwitchableMenuItem : ObservableObject
    {
        private string _displayName;

        /// <summary>Имя вкладки</summary>
        public string Name { get; set; }

        /// <summary>Имя для показа</summary>
        public string DisplayName
        {
            get => _displayName;
            private set
            {
                _displayName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Прочитать имя для показа на текущем языке (ключ "sm{Name}"); без перевода - имя вкладки
        /// </summary>
        public void SetDisplayName()
        {
            var item = Language.GetItem(App.LangItem, "sm" + Name);
            DisplayName = string.IsNullOrEmpty(item) ? Name : item;
        }
    }
}
