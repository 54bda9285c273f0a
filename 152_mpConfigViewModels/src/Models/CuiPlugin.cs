namespace mpConfig.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Кнопка плагина в группе или в стопке меню. Кнопка с вложенными кнопками (<see cref="SubFunctions"/>)
    /// - раскрывающаяся, всегда большая
    /// </summary>
    public class CuiPlugin : ObservableObject
    {
        private string _lName;
        private object _owner;
        private int _wh = 32;
        private string _icon;

        /// <summary>
        /// Кнопка плагина
        /// </summary>
        /// <param name="name">Имя плагина</param>
        /// <param name="lName">Локальное имя</param>
        /// <param name="owner">Группа (<see cref="CuiGroup"/>) или стопка (<see cref="CuiStackedPanel"/>)</param>
        /// <param name="mainViewModel">Главная модель представления</param>
        /// <param name="canChangeSize">Можно ли менять размер кнопки (большая/малая)</param>
        public CuiPlugin(string name, string lName, object owner, MainViewModel mainViewModel, bool canChangeSize)
        {
            Name = name;
            _lName = lName;
            _owner = owner;
            CanChangeSize = canChangeSize;
            SubFunctions.CollectionChanged += (_, _) => GetHeader()?.SaveOnChange();
        }

        /// <summary>Удалена вложенная кнопка</summary>
        public event EventHandler OnSubItemRemoved;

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

        /// <summary>Группа или стопка</summary>
        public object Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Можно ли менять размер кнопки</summary>
        public bool CanChangeSize { get; }

        /// <summary>Размер кнопки: 32 - большая, 16 - малая. Значок следует размеру</summary>
        public int WH
        {
            get => _wh;
            set
            {
                _wh = value;
                Icon = value == 16 ? SmallIconUrl : BigIconUrl;
                OnPropertyChanged();
                GetHeader()?.SaveOnChange();
            }
        }

        /// <summary>Большой значок</summary>
        public string BigIconUrl { get; set; }

        /// <summary>Малый значок</summary>
        public string SmallIconUrl { get; set; }

        /// <summary>Значок кнопки</summary>
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Вложенные кнопки</summary>
        public ObservableCollection<CuiSubPlugin> SubFunctions { get; } = new ObservableCollection<CuiSubPlugin>();

        /// <summary>Сменить размер кнопки (если можно и у нее нет вложенных кнопок)</summary>
        public ICommand ChangeSizeCommand => new RelayCommand(
            () => WH = WH == 16 ? 32 : 16,
            _ => CanChangeSize && !SubFunctions.Any());

        /// <summary>Удалить кнопку</summary>
        public ICommand RemoveCommand => new RelayCommand(() =>
        {
            if (Owner is CuiGroup group)
                group.RemoveItem(this);
            else if (Owner is CuiStackedPanel panel)
                panel.RemoveFunction(this);
        });

        /// <summary>Вложенная кнопка удалена пользователем</summary>
        internal void RemoveSubFunction(CuiSubPlugin subFunction)
        {
            SubFunctions.Remove(subFunction);
            OnSubItemRemoved?.Invoke(this, EventArgs.Empty);
        }

        private CuiHeader GetHeader() =>
            (Owner as CuiGroup)?.OwnerCuiHeader ?? (Owner as CuiStackedPanel)?.OwnerGroup?.OwnerCuiHeader;
    }
}
