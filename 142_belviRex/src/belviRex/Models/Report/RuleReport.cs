namespace belviRex.Models.Report;

using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// Сведения о правиле
/// </summary>
internal class RuleReport : BaseTreeItem
{
    private readonly Rule _rule;
    private readonly Stopwatch _timer;
    private readonly List<ExpressionReport> _expressionReports;

    /// <summary>
    /// Initializes a new instance of the <see cref="RuleReport"/> class
    /// </summary>
    /// <param name="rule"><see cref="Rule"/></param>
    public RuleReport(Rule rule)
    {
        _rule = rule;
        // Timing starts when the report is created; StopTimer must be called before ExecutionTime
        // holds a value.
        _timer = Stopwatch.StartNew();
        _expressionReports = new List<ExpressionReport>();
        ExpressionReports = new ReadOnlyCollection<ExpressionReport>(_expressionReports);
    }

    /// <summary>
    /// Сведения о выражениях правила
    /// </summary>
    public ReadOnlyCollection<ExpressionReport> ExpressionReports { get; }

    /// <summary>
    /// Нужно ли отобразить сообщение об причине отсутствии обработки
    /// </summary>
    public bool IsVisibleNoProcessedReasonMessage => ExpressionReports.Count == 0;

    /// <summary>
    /// Сообщение об причине отсутствии обработки
    /// </summary>
    public string? NoProcessedReasonMessage { get; set; }

    /// <summary>
    /// Время параметризации
    /// </summary>
    public TimeSpan ExecutionTime { get; private set; }

    /// <summary>
    /// Имя для отображения
    /// </summary>
    public string DisplayName => $"{Language.GetItem("t39")} {_rule.Id}";

    /// <summary>
    /// Цвет кисти параметризации, определенный в правиле
    /// </summary>
    public SolidColorBrush Color
    {
        get
        {
            // "Standard" and an empty name mean no highlight colour for the rule.
            if (string.IsNullOrEmpty(_rule.BrushName) || _rule.BrushName == "Standard")
            {
                return Brushes.Transparent;
            }

            try
            {
                // A missing resource or one of another type makes this throw; both fall back to
                // transparent.
                return (SolidColorBrush)Command.MainWindow.Resources[_rule.BrushName];
            }
            catch
            {
                return Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// Distinct across all expressions of the rule, so an element that succeeded in several
    /// expressions is counted once.
    /// </summary>
    public int SuccessProcessedElementsCount => ExpressionReports
        .SelectMany(e => e.Events.Where(v => v.EventType == EventType.Success).SelectMany(v => v.ElementIds))
        .Distinct()
        .Count();

    public int SkippedProcessedElementsCount => ExpressionReports
        .SelectMany(e => e.Events.Where(v => v.EventType == EventType.Skipped).SelectMany(v => v.ElementIds))
        .Distinct()
        .Count();

    public int FailedProcessedElementsCount => ExpressionReports
        .SelectMany(e => e.Events.Where(v => v.EventType == EventType.Failed).SelectMany(v => v.ElementIds))
        .Distinct()
        .Count();

    /// <summary>
    /// Развернуть все элементы
    /// </summary>
    public ICommand ExpandAllCommand => new RelayCommand(ExpandAll);

    /// <summary>
    /// Свернуть все элементы
    /// </summary>
    public ICommand CollapseAllCommand => new RelayCommand(CollapseAll);

    /// <summary>
    /// Запустить таймер
    /// </summary>
    public void StartTimer()
    {
        // Stopwatch.Start continues from the elapsed time, so separate runs of one rule add up.
        _timer.Start();
    }

    /// <summary>
    /// Остановить таймер
    /// </summary>
    public void StopTimer()
    {
        _timer.Stop();
        ExecutionTime = _timer.Elapsed;
    }

    /// <summary>
    /// Соответствие правила
    /// </summary>
    /// <param name="rule">Правило</param>
    /// <returns>True - если соответствует</returns>
    public bool Match(Rule rule)
    {
        // Rules are matched by reference, so an equal but separate Rule instance gets its own
        // report.
        return ReferenceEquals(_rule, rule);
    }

    /// <summary>
    /// Добавление события
    /// </summary>
    /// <param name="expressionProcessResult">Результат обработки выражения</param>
    /// <param name="message">Сообщение</param>
    /// <param name="eventType">Тип события</param>
    public void AddEvent(ExpressionProcessResult expressionProcessResult, string message, EventType eventType)
    {
        var expressionReport = GetExpressionReport(expressionProcessResult);
        expressionReport.AddEvent(message, expressionProcessResult.ElementId, eventType);
    }

    private ExpressionReport GetExpressionReport(ExpressionProcessResult expressionProcessResult)
    {
        var report = _expressionReports
            .FirstOrDefault(e => e.ExpressionPosition == expressionProcessResult.ExpressionPosition);
        if (report is null)
        {
            report = new ExpressionReport(expressionProcessResult);
            _expressionReports.Add(report);
            // Kept sorted by position after each insert, so the tree and exports show expressions
            // in rule order whatever order the results arrive in.
            _expressionReports.Sort((e1, e2) => e1.ExpressionPosition.CompareTo(e2.ExpressionPosition));
        }

        return report;
    }

    /// <inheritdoc />
    public override void ExpandAll()
    {
        foreach (ExpressionReport expressionReport in ExpressionReports)
        {
            expressionReport.IsExpanded = true;
            expressionReport.ExpandAll();
        }
    }

    /// <inheritdoc />
    public override void CollapseAll()
    {
        foreach (ExpressionReport expressionReport in ExpressionReports)
        {
            expressionReport.IsExpanded = false;
            expressionReport.CollapseAll();
        }
    }
}
