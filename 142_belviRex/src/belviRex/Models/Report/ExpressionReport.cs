/*
 * Collects the outcome events for one rule expression while elements are processed, and groups
 * element ids under identical messages. AddEvent looks up an event by its message text, creating
 * it with the given type on first use, and then adds the element id to that event's set. The
 * per-type counts then merge ids across all events of that type. ExpressionReportEvent shows its
 * ids to the UI through a paged collection that is built once and has next and previous commands.
 * Both classes override ExpandAll and CollapseAll with empty bodies, so they act as leaves of the
 * report tree.
 */
namespace belviRex.Models.Report;

using Collections;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// Сведения о выражении правила
/// </summary>
internal class ExpressionReport : BaseTreeItem
{
    /// <summary>
    /// Events wraps this list read-only, so events added by AddEvent appear in Events without
    /// rebuilding the wrapper.
    /// </summary>
    private readonly IList<ExpressionReportEvent> _events;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExpressionReport"/> class
    /// </summary>
    /// <param name="expressionProcessResult"><see cref="ExpressionProcessResult"/></param>
    public ExpressionReport(ExpressionProcessResult expressionProcessResult)
    {
        _events = new List<ExpressionReportEvent>();
        Events = new ReadOnlyCollection<ExpressionReportEvent>(_events);
        // The name joins localized text, the position and the expression value. For example,
        // position 2 with value "A+B" gives "<text> 2. A+B".
        DisplayName = $"{Language.GetItem("t40")} {expressionProcessResult.ExpressionPosition}. {expressionProcessResult.ExpressionValue}";
        // RuleReport.GetExpressionReport uses this position as the key that finds this report and
        // the order it is sorted in.
        ExpressionPosition = expressionProcessResult.ExpressionPosition;
    }

    /// <summary>
    /// Отображаемое имя
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Позиция выражения в ПМП для группы событий
    /// </summary>
    public int ExpressionPosition { get; }

    /// <summary>
    /// Сведения о событиях
    /// </summary>
    public ReadOnlyCollection<ExpressionReportEvent> Events { get; }

    /// <summary>
    /// Distinct merges ids across events of the same type. Success events holding {1,2} and {2,3}
    /// give a count of 3, not 4.
    /// </summary>
    public int SuccessProcessedElementsCount => Events
        .Where(v => v.EventType == EventType.Success)
        .SelectMany(v => v.ElementIds)
        .Distinct()
        .Count();

    public int SkippedProcessedElementsCount => Events
        .Where(v => v.EventType == EventType.Skipped)
        .SelectMany(v => v.ElementIds)
        .Distinct()
        .Count();

    public int FailedProcessedElementsCount => Events
        .Where(v => v.EventType == EventType.Failed)
        .SelectMany(v => v.ElementIds)
        .Distinct()
        .Count();

    /// <summary>
    /// Добавление события
    /// </summary>
    /// <param name="message">Сообщение</param>
    /// <param name="elementId">ID элемента</param>
    /// <param name="eventType">Тип события</param>
    public void AddEvent(string message, ElementId elementId, EventType eventType)
    {
        // Events are keyed by message alone. A later call with the same message but a different
        // eventType reuses the existing event, and that event keeps its first type.
        var eventReport = _events.FirstOrDefault(e => e.Message == message);
        if (eventReport is null)
        {
            eventReport = new ExpressionReportEvent(message, eventType);
            _events.Add(eventReport);
        }

        // ElementIds is a HashSet, so recording the same element twice under one message adds it
        // only once.
        eventReport.ElementIds.Add(elementId);
    }

    /// <inheritdoc />
    public override void ExpandAll()
    {
    }

    /// <inheritdoc />
    public override void CollapseAll()
    {
    }
}

/// <summary>
/// Сведения о событиях при обработке выражении
/// </summary>
internal class ExpressionReportEvent : BaseTreeItem
{
    private PagedCollection<ElementId>? _pagedItems;

    public ExpressionReportEvent(string message, EventType eventType)
    {
        Message = message;
        EventType = eventType;
        ElementIds = new HashSet<ElementId>();
    }

    /// <summary>
    /// Сообщение
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// Тип события
    /// </summary>
    public EventType EventType { get; }

    /// <summary>
    /// ID элементов события
    /// </summary>
    public HashSet<ElementId> ElementIds { get; }

    /// <summary>
    /// The paged collection is created on first read and then cached, so the current page survives
    /// repeated binding reads.
    /// </summary>
    public PagedCollection<ElementId> PagedElementIds =>
        _pagedItems ?? (_pagedItems = new PagedCollection<ElementId>(ElementIds, 50));

    /// <summary>
    /// Иконка события
    /// </summary>
    public Geometry IconPath =>
        EventType switch
        {
            EventType.Success => Geometry.Parse(
                "M12 2C6.5 2 2 6.5 2 12S6.5 22 12 22 22 17.5 22 12 17.5 2 12 2M10 17L5 12L6.41 10.59L10 14.17L17.59 6.58L19 8L10 17Z"),
            EventType.Skipped => Geometry.Parse(
                "M13,13H11V7H13M13,17H11V15H13M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2Z"),
            EventType.Failed => Geometry.Parse(
                "M13,13H11V7H13M13,17H11V15H13M12,2A10,10 0 0,0 2,12A10,10 0 0,0 12,22A10,10 0 0,0 22,12A10,10 0 0,0 12,2Z"),
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// A new command object is returned on each read. Next is enabled only while the current page
    /// is below TotalPages.
    /// </summary>
    public ICommand NextPageCommand => new RelayCommand(
        () => PagedElementIds.NextPage(),
        _ => PagedElementIds.CurrentPage < PagedElementIds.TotalPages);

    /// <summary>
    /// Previous is enabled only above page 1, so this check treats 1 as the first page.
    /// </summary>
    public ICommand PreviousPageCommand => new RelayCommand(
        () => PagedElementIds.PreviousPage(),
        _ => PagedElementIds.CurrentPage > 1);

    /// <inheritdoc />
    public override void ExpandAll()
    {
    }

    /// <inheritdoc />
    public override void CollapseAll()
    {
    }
}
