namespace miveNix.Services.Failures.ViewModels
{
    using System;
    using System.Collections.Generic;
    using ModPlusAPI.Mvvm;
    using Autodesk.Revit.DB;
    using ElementIdsWidget;

    /// <summary>
    /// Модель представления сообщения об ошибке
    /// </summary>
    public sealed class FailureUserMessageViewModel : ObservableObject
    {
        /// <summary>
        /// The view model wraps one model message and holds the user's choice and the expanded
        /// state of its element panel.
        /// </summary>
        private bool _isContinueProcessing;
        private bool _isElementsExpanded;
        private ProcessingDecision _processingDecision;
        private readonly WidgetModel _widgetModel;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="FailureUserMessageViewModel"/>
        /// </summary>
        /// <param name="level">Уровень серьезности</param>
        /// <param name="shortDescription">Краткое описание ошибки</param>
        /// <param name="descriptionText">Подробное описание ошибки</param>
        /// <param name="failureElementIds">Идентификаторы элементов с ошибкой</param>
        /// <param name="resolutionActionCaption">Заголовок действия по исправлению ошибки</param>
        /// <param name="hasResolutions">Признак наличия способов исправления ошибки</param>
        /// <param name="failureSnapshotGuids">Уникальные идентификаторы записей об ошибках</param>
        public FailureUserMessageViewModel(
            FailureLevel level,
            string shortDescription,
            string descriptionText,
            IReadOnlyCollection<ElementId> failureElementIds,
            string resolutionActionCaption,
            bool hasResolutions,
            IReadOnlyCollection<Guid> failureSnapshotGuids)
        {
            if (failureElementIds == null)
                throw new ArgumentNullException(nameof(failureElementIds));

            Level = level;
            ShortDescription = shortDescription ?? string.Empty;
            DescriptionText = descriptionText ?? string.Empty;
            // The identifiers are copied into a set, so duplicates collapse. FailingElementCount
            // counts distinct elements, for example 3 for the input [5, 5, 7, 9].
            ElementIds = new HashSet<ElementId>(failureElementIds);
            ResolutionActionCaption = resolutionActionCaption ?? string.Empty;
            HasResolutions = hasResolutions;
            // The incoming collection is copied into a new list, so later changes to the caller's
            // collection do not affect this message. Null becomes an empty collection.
            FailureSnapshotGuids = failureSnapshotGuids == null
                ? Array.Empty<Guid>()
                : (IReadOnlyCollection<Guid>)new List<Guid>(failureSnapshotGuids);
            // Skip is the default decision. It matches _isContinueProcessing being false at
            // creation.
            ProcessingDecision = ProcessingDecision.Skip;
            // The widget gets the same set instance as ElementIds.
            _widgetModel = new WidgetModel(ElementIds, true);
        }

        /// <summary>
        /// Уровень серьезности
        /// </summary>
        public FailureLevel Level { get; }

        /// <summary>
        /// Строковое представление уровня серьезности
        /// </summary>
        public string SeverityDisplayName => Level.ToString();

        /// <summary>
        /// Краткое описание ошибки
        /// </summary>
        public string ShortDescription { get; }

        /// <summary>
        /// Подробное описание ошибки
        /// </summary>
        public string DescriptionText { get; }

        /// <summary>
        /// Идентификаторы элементов с ошибкой
        /// </summary>
        public ISet<ElementId> ElementIds { get; }

        /// <summary>
        /// Количество элементов с ошибкой
        /// </summary>
        public int FailingElementCount => ElementIds.Count;

        /// <summary>
        /// Заголовок действия по исправлению ошибки
        /// </summary>
        public string ResolutionActionCaption { get; }

        /// <summary>
        /// Признак наличия способов исправления ошибки
        /// </summary>
        public bool HasResolutions { get; }

        /// <summary>
        /// Признак того, что есть элементы
        /// </summary>
        public bool HasFailingElements => ElementIds.Count > 0;
        
        /// <summary>
        /// Уникальные идентификаторы записей <see cref="FailureSnapshot"/>,
        /// необработанных этим сообщением.
        /// </summary>
        public IReadOnlyCollection<Guid> FailureSnapshotGuids { get; }

        /// <summary>
        /// Возвращает или задает признак, что нужно продолжить обработку ошибки
        /// </summary>
        public bool IsContinueProcessing
        {
            get => _isContinueProcessing;
            set
            {
                if (_isContinueProcessing == value)
                    return;
                _isContinueProcessing = value;
                OnPropertyChanged();
                // The decision is derived only from the checkbox and is set after the
                // notification, so ProcessingDecision always matches IsContinueProcessing.
                ProcessingDecision = value ? ProcessingDecision.ContinueProcessing : ProcessingDecision.Skip;
            }
        }

        /// <summary>
        /// Возвращает модель виджета для отображения списка элементов
        /// </summary>
        public WidgetModel WidgetModel => _widgetModel;

        /// <summary>
        /// Возвращает или задает признак, что панель элементов раскрыта
        /// </summary>
        public bool IsElementsExpanded
        {
            get => _isElementsExpanded;
            set
            {
                if (_isElementsExpanded == value)
                    return;
                _isElementsExpanded = value;
                // Panel visibility is kept in step with the widget before the notification is
                // raised, so subscribers already see the updated widget state.
                _widgetModel.IsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Возвращает способ обработки ошибки выбранный пользователем
        /// </summary>
        public ProcessingDecision ProcessingDecision
        {
            get => _processingDecision;
            private set
            {
                if (_processingDecision == value)
                    return;
                _processingDecision = value;
                OnPropertyChanged();
            }
        }
    }
}
