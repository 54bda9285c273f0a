using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Mvvm;
using RenbeRia.Models;

namespace RenbeRia.ViewModels
{
    /// <summary>
    /// Редактирование списка категорий: все категории для выбора с отметками у уже выбранных
    /// </summary>
    public class CategoriesListEditViewModel : ObservableObject
    {
        private readonly Action<CategoriesListEditViewModel> _accept;
        private readonly Action<CategoriesListEditViewModel> _cancel;
        private string _searchValue = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoriesListEditViewModel"/> class.
        /// </summary>
        /// <param name="accept">Действие по кнопке "Принять"</param>
        /// <param name="cancel">Действие по кнопке "Отмена"</param>
        /// <param name="selectedCategories">Уже выбранные категории</param>
        /// <param name="allCategories">Категории для выбора</param>
        public CategoriesListEditViewModel(
            Action<CategoriesListEditViewModel> accept,
            Action<CategoriesListEditViewModel> cancel,
            IEnumerable<RevitBuiltInCategory> selectedCategories,
            IEnumerable<RevitBuiltInCategory> allCategories)
        {
            _accept = accept;
            _cancel = cancel;
            var selected = new HashSet<Autodesk.Revit.DB.BuiltInCategory>(
                (selectedCategories ?? Enumerable.Empty<RevitBuiltInCategory>()).Select(c => c.SourceBuiltInCategory));
            Categories = new ObservableCollection<RevitBuiltInCategory>(allCategories.Select(c =>
            {
                var category = c.Clone();
                category.IsSelected = selected.Contains(c.SourceBuiltInCategory);
                return category;
            }));
        }

        /// <summary>
        /// Категории для выбора
        /// </summary>
        public ObservableCollection<RevitBuiltInCategory> Categories { get; }

        /// <summary>
        /// Категории выбираются для привязки параметров
        /// </summary>
        public bool IsSelectingCategoriesForBindParameters { get; set; }

        /// <summary>
        /// Доступна отметка всех категорий
        /// </summary>
        public bool IsEnabledCheckAll { get; set; }

        /// <summary>
        /// Плагин, в окне которого открыт список
        /// </summary>
        public string RelatedPlugin { get; set; }

        /// <summary>
        /// Строка поиска категорий
        /// </summary>
        public string SearchValue
        {
            get => _searchValue;
            set
            {
                _searchValue = value ?? string.Empty;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FilteredCategories));
            }
        }

        /// <summary>
        /// Категории, подходящие под строку поиска
        /// </summary>
        public IEnumerable<RevitBuiltInCategory> FilteredCategories =>
            Categories.Where(c => c.DisplayName.IndexOf(SearchValue, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// Отметить все категории или снять отметки
        /// </summary>
        public ICommand CheckAllCommand => new RelayCommand<bool>(isChecked =>
        {
            foreach (var category in FilteredCategories)
                category.IsSelected = isChecked;
        });

        /// <summary>
        /// Принять
        /// </summary>
        public ICommand AcceptCommand => new RelayCommand(() => _accept?.Invoke(this));

        /// <summary>
        /// Отмена
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() => _cancel?.Invoke(this));
    }
}
