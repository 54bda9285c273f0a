namespace ModPlus.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Контекст выбора типов объектов фильтра (<see cref="TypesListEdit"/>): все типы, отмеченные -
    /// типы фильтра, и поиск по имени
    /// </summary>
    public class TypesListEditContext : ObservableObject
    {
        private readonly Action<TypesListEditContext> _accept;
        private readonly Action<TypesListEditContext> _cancel;
        private string _searchText;

        /// <summary>
        /// Контекст выбора типов
        /// </summary>
        /// <param name="accept">Принять выбор</param>
        /// <param name="cancel">Отменить выбор</param>
        /// <param name="selectedTypes">Типы фильтра</param>
        /// <param name="allTypes">Все типы, из которых выбирают</param>
        public TypesListEditContext(
            Action<TypesListEditContext> accept,
            Action<TypesListEditContext> cancel,
            IEnumerable<RengaEntityType> selectedTypes,
            List<RengaEntityType> allTypes)
        {
            _accept = accept;
            _cancel = cancel;
            var selectedIds = selectedTypes.Select(t => t.TypeId).ToList();
            foreach (var type in allTypes)
                type.IsSelected = selectedIds.Contains(type.TypeId);
            Types = allTypes;
        }

        /// <summary>
        /// Все типы
        /// </summary>
        public List<RengaEntityType> Types { get; }

        /// <summary>
        /// Плагин, в окне которого выбирают типы (часть имени его сборки до "_")
        /// </summary>
        public string RelatedPlugin { get; set; }

        /// <summary>
        /// Поиск: видны типы, в имени которых есть этот текст (без учета регистра)
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText == value)
                    return;
                _searchText = value;
                OnPropertyChanged();
                foreach (var type in Types)
                {
                    type.IsVisible = string.IsNullOrEmpty(value) ||
                                     (type.DisplayName ?? string.Empty).IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                }
            }
        }

        /// <summary>
        /// Принять выбор
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand(() => _accept(this));

        /// <summary>
        /// Отменить выбор
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() => _cancel(this));
    }
}
