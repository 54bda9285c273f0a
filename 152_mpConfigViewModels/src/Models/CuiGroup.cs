namespace mpConfig.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Группа (панель) меню: кнопки плагинов (<see cref="CuiPlugin"/>) и стопки кнопок
    /// (<see cref="CuiStackedPanel"/>)
    /// </summary>
    public class CuiGroup : ObservableObject
    {
        private readonly MainViewModel _mainViewModel;
        private string _groupName;
        private bool _isExpanded = true;
        private bool _isVisibleSwitchableMenuSelection;
        private SwitchableMenuItem _switchableMenuItem;

        /// <summary>
        /// Группа меню
        /// </summary>
        /// <param name="groupName">Имя группы</param>
        /// <param name="mainViewModel">Главная модель представления</param>
        /// <param name="ownerCuiHeader">Меню</param>
        public CuiGroup(string groupName, MainViewModel mainViewModel, CuiHeader ownerCuiHeader)
        {
            _groupName = groupName;
            _mainViewModel = mainViewModel;
            OwnerCuiHeader = ownerCuiHeader;
            Items.CollectionChanged += (_, _) => OwnerCuiHeader.SaveOnChange();
        }

        /// <summary>Удален элемент группы</summary>
        public event EventHandler OnSubItemRemoved;

        /// <summary>Меню</summary>
        public CuiHeader OwnerCuiHeader { get; }

        /// <summary>Кнопки и стопки кнопок</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        /// <summary>Имя группы</summary>
        public string GroupName
        {
            get => _groupName;
            set
            {
                _groupName = value;
                OnPropertyChanged();
                OwnerCuiHeader.SaveOnChange();
            }
        }

        /// <summary>Раскрыта ли группа в дереве</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Можно ли выбрать вкладку ленты (только в Revit)</summary>
        public bool IsVisibleSwitchableMenuSelection
        {
            get => _isVisibleSwitchableMenuSelection;
            set
            {
                _isVisibleSwitchableMenuSelection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Вкладка ленты Revit, в которой стоит группа</summary>
        public SwitchableMenuItem SwitchableMenuItem
        {
            get => _switchableMenuItem;
            set
            {
                _switchableMenuItem = value;
                OnPropertyChanged();
                OwnerCuiHeader.SaveOnChange();
            }
        }

        /// <summary>Вкладки ленты Revit для выбора</summary>
        public ObservableCollection<SwitchableMenuItem> SwitchableMenuItems => _mainViewModel.RevitSwitchableMenuNames;

        /// <summary>Удалить группу из меню</summary>
        public ICommand RemoveCommand => new RelayCommand(() => OwnerCuiHeader.RemoveGroup(this));

        /// <summary>Добавить в группу пустую стопку кнопок</summary>
        public ICommand AddStackedPanelCommand => new RelayCommand(() => Items.Add(new CuiStackedPanel(_mainViewModel, this)));

        /// <summary>Элемент удален пользователем</summary>
        internal void RemoveItem(object item)
        {
            Items.Remove(item);
            OnSubItemRemoved?.Invoke(this, EventArgs.Empty);
        }
    }
}
