using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace drasaTro.Models
{
    /// <summary>
    /// Вид в дереве видов (с зависимыми видами во вложенных элементах)
    /// </summary>
    public class BrowserView : ObservableObject, IBrowserItem
    {
        private bool _isChecked;
        private bool _isExpanded;
        private bool _isVisible = true;

        /// <summary>
        /// Вид в группе
        /// </summary>
        /// <param name="view">Вид Revit</param>
        /// <param name="parentGroup">Группа</param>
        /// <param name="showTitle">Показывать тип вида перед именем (вид вне папок)</param>
        public BrowserView(View view, BrowserGroup parentGroup, bool showTitle = false)
        {
            ViewId = view.Id.IntegerValue;
            ParentGroup = parentGroup;
            Name = showTitle ? $"{view.ViewType}: {view.Name}" : view.Name;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <summary>Идентификатор вида</summary>
        public long ViewId { get; }

        /// <summary>Группа вида</summary>
        public BrowserGroup ParentGroup { get; }

        /// <inheritdoc />
        public IList<IBrowserItem> SubItems { get; } = new ObservableCollection<IBrowserItem>();

        /// <summary>Отметка вида</summary>
        public bool IsChecked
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
        /// Разворачивает группы вида до верхней
        /// </summary>
        public void ExpandParents()
        {
            for (var group = ParentGroup; group != null; group = group.ParentGroup)
                group.IsExpanded = true;
        }
    }
}
