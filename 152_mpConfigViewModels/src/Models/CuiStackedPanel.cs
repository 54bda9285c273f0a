namespace mpConfig.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Стопка до трех малых кнопок в группе меню
    /// </summary>
    public class CuiStackedPanel : ObservableObject
    {
        private CuiGroup _ownerGroup;

        /// <summary>
        /// Стопка кнопок
        /// </summary>
        /// <param name="mainViewModel">Главная модель представления</param>
        /// <param name="ownerGroup">Группа</param>
        public CuiStackedPanel(MainViewModel mainViewModel, CuiGroup ownerGroup)
        {
            _ownerGroup = ownerGroup;
            Functions.CollectionChanged += (_, _) => OwnerGroup.OwnerCuiHeader.SaveOnChange();
        }

        /// <summary>Удалена кнопка стопки</summary>
        public event EventHandler OnSubItemRemoved;

        /// <summary>Группа</summary>
        public CuiGroup OwnerGroup
        {
            get => _ownerGroup;
            set
            {
                _ownerGroup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Кнопки</summary>
        public ObservableCollection<CuiPlugin> Functions { get; } = new ObservableCollection<CuiPlugin>();

        /// <summary>Удалить стопку из группы</summary>
        public ICommand RemoveCommand => new RelayCommand(() => OwnerGroup.RemoveItem(this));

        /// <summary>Кнопка удалена пользователем</summary>
        internal void RemoveFunction(CuiPlugin function)
        {
            Functions.Remove(function);
            OnSubItemRemoved?.Invoke(this, EventArgs.Empty);
        }
    }
}
