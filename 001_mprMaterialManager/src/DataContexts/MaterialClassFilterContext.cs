namespace mprMaterialManager.DataContexts
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;
    using mprMaterialManager.Models;

    /// <summary>
    /// Фильтр материалов по классам: флажки классов в выпадающем окне правятся временно и
    /// применяются кнопкой "Применить"
    /// </summary>
    public class MaterialClassFilterContext : ObservableObject
    {
        private readonly MainContext _mainContext;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MaterialClassFilterContext"/>.
        /// </summary>
        /// <param name="mainContext">Главный контекст</param>
        public MaterialClassFilterContext(MainContext mainContext)
        {
            _mainContext = mainContext;
        }

        /// <summary>
        /// Классы материалов по имени
        /// </summary>
        public ObservableCollection<MaterialClassFilterItem> Items { get; } = new ObservableCollection<MaterialClassFilterItem>();

        /// <summary>
        /// Фильтр действует: снят хотя бы один класс
        /// </summary>
        public bool IsActive => Items.Any(i => !i.IsChecked);

        /// <summary>
        /// Применить временные флажки и отфильтровать материалы
        /// </summary>
        public ICommand ApplyCommand => new RelayCommand(() =>
        {
            foreach (var item in Items)
                item.IsChecked = item.IsTempChecked;
            OnPropertyChanged(nameof(IsActive));
            _mainContext.FilterMaterials();
        });

        /// <summary>
        /// Вернуть временные флажки к действующим
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() =>
        {
            foreach (var item in Items)
                item.IsTempChecked = item.IsChecked;
        });

        /// <summary>
        /// Отметить (true) или снять (false) все временные флажки
        /// </summary>
        public ICommand CheckAllCommand => new RelayCommand<bool>(isChecked =>
        {
            foreach (var item in Items)
                item.IsTempChecked = isChecked;
        });

        /// <summary>
        /// Обновить список классов по материалам: новые классы показываются, флажки прежних сохраняются,
        /// исчезнувшие классы удаляются
        /// </summary>
        /// <param name="materials">Все материалы</param>
        public void UpdateItems(IEnumerable<MaterialWrapper> materials)
        {
            var names = materials.Select(m => m.MaterialClass ?? string.Empty).Distinct().OrderBy(n => n).ToList();
            var items = Items.ToDictionary(i => i.DisplayName);
            Items.Clear();
            foreach (var name in names)
                Items.Add(items.TryGetValue(name, out var item) ? item : new MaterialClassFilterItem(name));
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>
        /// Материал проходит фильтр: его класс отмечен (класс не из списка проходит)
        /// </summary>
        /// <param name="material">Материал</param>
        public bool IsAccepted(MaterialWrapper material)
        {
            var item = Items.FirstOrDefault(i => i.DisplayName == (material.MaterialClass ?? string.Empty));
            return item == null || item.IsChecked;
        }
    }
}
