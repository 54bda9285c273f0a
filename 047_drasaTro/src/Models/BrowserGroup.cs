using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace drasaTro.Models
{
    /// <summary>
    /// Группа (папка) дерева видов. Отметка группы - как у ее элементов: отмечены все, ни один или часть (null)
    /// </summary>
    public class BrowserGroup : ObservableObject, IBrowserItem
    {
        private bool? _isChecked = false;
        private bool _isExpanded;
        private bool _isVisible = true;

        /// <summary>
        /// Группа верхнего уровня
        /// </summary>
        /// <param name="name">Имя</param>
        public BrowserGroup(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Вложенная группа
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="parentGroup">Родительская группа</param>
        /// <param name="level">Уровень вложенности (от 0 - папка первого уровня)</param>
        public BrowserGroup(string name, BrowserGroup parentGroup, int level)
            : this(name)
        {
            ParentGroup = parentGroup;
            Level = level;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <summary>Уровень вложенности папки</summary>
        public int Level { get; }

        /// <summary>Родительская группа</summary>
        public BrowserGroup ParentGroup { get; set; }

        /// <inheritdoc />
        public IList<IBrowserItem> SubItems { get; } = new ObservableCollection<IBrowserItem>();

        /// <summary>Отметка группы</summary>
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
                ParentGroup?.UpdateCheckState();
            }
        }

        /// <inheritdoc />
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Все виды группы: виды, их зависимые виды и виды вложенных групп
        /// </summary>
        public IEnumerable<BrowserView> GetAllBrowserViews()
        {
            foreach (var item in SubItems)
            {
                switch (item)
                {
                    case BrowserGroup group:
                        foreach (var view in group.GetAllBrowserViews())
                            yield return view;
                        break;
                    case BrowserView view:
                        yield return view;
                        foreach (var subView in view.SubItems.OfType<BrowserView>())
                            yield return subView;
                        break;
                }
            }
        }

        /// <summary>
        /// Сортирует виды группы по имени (папки остаются впереди в своем порядке)
        /// </summary>
        /// <param name="sortOrder">Порядок</param>
        public void SortViews(SortOrder sortOrder)
        {
            var views = SubItems.OfType<BrowserView>().OrderBy(v => v.Name, Comparer<string>.Create(NamingUtils.CompareNames)).ToList();
            if (sortOrder == SortOrder.Descending)
                views.Reverse();
            var groups = SubItems.OfType<BrowserGroup>().ToList();
            SubItems.Clear();
            foreach (var item in groups.Cast<IBrowserItem>().Concat(views))
                SubItems.Add(item);
        }

        /// <summary>
        /// Отметка по видимым элементам группы: все отмечены - true, ни один - false, иначе null
        /// </summary>
        internal void UpdateCheckState()
        {
            var states = SubItems.Select(i => i is BrowserGroup g ? g.IsChecked : ((BrowserView)i).IsChecked).Distinct().ToList();
            IsChecked = states.Count == 1 ? states[0] : states.Count == 0 ? _isChecked : null;
        }
    }
}
