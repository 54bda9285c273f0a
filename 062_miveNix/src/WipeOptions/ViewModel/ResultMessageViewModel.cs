using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;

namespace miveNix.WipeOptions.ViewModel
{
    /// <summary>
    /// Модель представления сообщения в результатах обработки с кнопкой раскрытия списка элементов
    /// </summary>
    public sealed class ResultMessageViewModel : ObservableObject
    {
        private bool _isElementsExpanded;
        private ISet<ElementId> _expectedSelectionFromUi;
        private readonly ElementIdsWidget.WidgetModel _widgetModel;

        /// <summary>
        /// failedElementIds must not be null, since the count properties and ApplyUiSelection read
        /// it directly.
        /// </summary>
        public ResultMessageViewModel(
            string shortDescription,
            string descriptionText,
            ResultItemType messageType,
            ICollection<ElementId> failedElementIds)
        {
            ShortDescription = shortDescription ?? string.Empty;
            DescriptionText = descriptionText ?? string.Empty;
            MessageType = messageType;
            FailedElementIds = failedElementIds;
            // false matches the collapsed starting state of IsElementsExpanded.
            _widgetModel = new ElementIdsWidget.WidgetModel(FailedElementIds, false);
            // The handler is never detached, so the widget model keeps this view model reachable
            // for as long as it lives.
            _widgetModel.PropertyChanged += OnWidgetModelPropertyChanged;
        }

        /// <summary>
        /// Заголовок сообщения
        /// </summary>
        public string ShortDescription { get; }

        /// <summary>
        /// Подробный текст сообщения
        /// </summary>
        public string DescriptionText { get; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public ResultItemType MessageType { get; }

        /// <summary>
        /// Элементы, по которым возникло сообщение
        /// </summary>
        public ICollection<ElementId> FailedElementIds { get; }

        /// <summary>
        /// Количество элементов в сообщении
        /// </summary>
        public int FailedElementIdsCount => FailedElementIds.Count;

        /// <summary>
        /// Есть ли элементы для отображения
        /// </summary>
        public bool HasFailedElementIds => FailedElementIds.Count > 0;

        /// <summary>
        /// Раскрыт ли список элементов
        /// </summary>
        public bool IsElementsExpanded
        {
            get => _isElementsExpanded;
            set
            {
                if (_isElementsExpanded == value) return;
                _isElementsExpanded = value;
                // Widget visibility always follows the expanded state, and only changes when that
                // state changes.
                _widgetModel.IsVisible = value;

                OnPropertyChanged(nameof(IsElementsExpanded));
            }
        }

        /// <summary>
        /// Контроллер отображения списка элементов
        /// </summary>
        public ElementIdsWidget.WidgetModel WidgetModel => _widgetModel;

        /// <summary>
        /// Выделение элементов (только проводится от пользовательского интерфейса),
        /// должно быть проигнорировано в реакции на изменения выбора в документе
        /// при выделении через <see cref="ApplyUiSelection"/>
        /// </summary>
        public ISet<ElementId> ExpectedSelectionFromUi
        {
            get => _expectedSelectionFromUi;
            private set
            {
                // Sets are compared by content, so a new set with the same ids raises no
                // notification.
                if (AreSameIds(_expectedSelectionFromUi, value)) return;
                _expectedSelectionFromUi = value;

                OnPropertyChanged(nameof(ExpectedSelectionFromUi));
            }
        }

        /// <summary>
        /// Применяет выделение от обрабатываемых элементов для Revit
        /// </summary>
        /// <param name="uiSelectionElementIds">Выбранные элементы в Revit</param>
        public void ApplyUiSelection(ISet<ElementId> uiSelectionElementIds)
        {
            // Null is rejected, but an empty set is allowed and clears the widget selection.
            if (uiSelectionElementIds is null)
                throw new ArgumentNullException(nameof(uiSelectionElementIds));

            var selectedElementIds = new HashSet<ElementId>();

            //если не с чем пересекаться, то оставляем пустым
            if (uiSelectionElementIds.Count > 0)
            {
                // Iterating the message's own ids keeps the result limited to them. For example,
                // failed {1, 2, 3} and selection {2, 5} give {2}.
                foreach (var elementId in FailedElementIds)
                {
                    if (uiSelectionElementIds.Contains(elementId))
                        selectedElementIds.Add(elementId);
                }
            }

            // This is called even when the result is empty, so clearing the Revit selection also
            // clears the widget.
            _widgetModel.SetSelected(selectedElementIds);
        }

        private void OnWidgetModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the widget's ExpectedSelectionFromUi is mirrored. A null event argument is
            // ignored.
            if (e?.PropertyName != nameof(ElementIdsWidget.WidgetModel.ExpectedSelectionFromUi))
                return;

            // Copying keeps later changes to the widget's set from altering the value exposed
            // here. Null passes through as null.
            ExpectedSelectionFromUi = _widgetModel.ExpectedSelectionFromUi != null
                ? new HashSet<ElementId>(_widgetModel.ExpectedSelectionFromUi)
                : null;
        }

        private static bool AreSameIds(ISet<ElementId> left, ISet<ElementId> right)
        {
            // Two nulls count as equal here. Null and an empty set do not.
            if (ReferenceEquals(left, right))
                return true;

            return left != null
                   && right != null
                   && left.Count == right.Count
                   && left.SetEquals(right);
        }
    }
}
