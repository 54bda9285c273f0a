namespace miveNix.ElementIdsWidget
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using ModPlusAPI.Mvvm;
    using RenbeRia;

    /// <summary>
    /// Модель виджета списка элементов: показывает идентификаторы элементов, выделяет выбранные в нем элементы
    /// в Revit и отражает выделение Revit
    /// </summary>
    public sealed class WidgetModel : ObservableObject
    {
        private bool _isVisible;
        private ISet<ElementId> _selectedElementIds = new HashSet<ElementId>();
        private ISet<ElementId> _expectedSelectionFromUi;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WidgetModel"/>
        /// </summary>
        /// <param name="elementIds">Идентификаторы элементов</param>
        /// <param name="isVisible">Виджет виден</param>
        public WidgetModel(ICollection<ElementId> elementIds, bool isVisible)
        {
            ElementIds = elementIds;
            _isVisible = isVisible;
            SelectInModelCommand = new RelayCommand<IList>(
                items => SelectInModel(items?.OfType<ElementId>() ?? Enumerable.Empty<ElementId>()));
        }

        /// <summary>
        /// Идентификаторы элементов
        /// </summary>
        public ICollection<ElementId> ElementIds { get; }

        /// <summary>
        /// Виджет виден
        /// </summary>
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
        /// Элементы списка, выделенные в Revit
        /// </summary>
        public ISet<ElementId> SelectedElementIds
        {
            get => _selectedElementIds;
            private set
            {
                _selectedElementIds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выделение, заданное в Revit из виджета (ответ документа на него не меняет <see cref="SelectedElementIds"/>
        /// повторно)
        /// </summary>
        public ISet<ElementId> ExpectedSelectionFromUi
        {
            get => _expectedSelectionFromUi;
            private set
            {
                _expectedSelectionFromUi = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выделить в Revit выбранные в виджете элементы
        /// </summary>
        public ICommand SelectInModelCommand { get; }

        /// <summary>
        /// Отметить элементы списка, выделенные в Revit
        /// </summary>
        /// <param name="elementIds">Выделенные элементы списка</param>
        public void SetSelected(ISet<ElementId> elementIds)
        {
            SelectedElementIds = new HashSet<ElementId>(elementIds.Where(ElementIds.Contains));
        }

        /// <summary>
        /// Выделить элементы списка в активном документе Revit
        /// </summary>
        /// <param name="elementIds">Элементы</param>
        public void SelectInModel(IEnumerable<ElementId> elementIds)
        {
            var ids = elementIds.Where(ElementIds.Contains).ToList();
            ExpectedSelectionFromUi = new HashSet<ElementId>(ids);
            ModPlus.UiApplication?.ActiveUIDocument?.Selection.SetElementIds(ids);
            SetSelected(ExpectedSelectionFromUi);
        }
    }
}
