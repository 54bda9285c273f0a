/*
 * Builds the whole processing report as a tree of strategy, rule, expression and event nodes, and
 * serves it to the report window. During processing, GetStrategyReport returns the node for a
 * strategy: it creates one on first request and calls StartTimer on later requests. Fixate must
 * run after processing ends, because it builds the Header that the text output writes first and it
 * pre-expands small branches. The UI commands expand or collapse the tree, or select or isolate
 * the element ids of the selected event node in Revit. Exports produce either indented text or an
 * Excel workbook with one sheet per strategy.
 */
using belviRex.Services;

namespace belviRex.Models.Report;

using Autodesk.Revit.DB;
using ClosedXML.Excel;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;

/// <summary>
/// Отчет
/// </summary>
internal class Report : ObservableObject
{
    /// <summary>
    /// Max excel strategies
    /// </summary>
    public const int MaxExcelStrategies = 255;

    /// <summary>
    /// This is Excel's character limit per cell. WriteElementIdsToCells splits long id lists over
    /// several rows so that no cell exceeds it.
    /// </summary>
    private const int MaxExcelCellTextLength = 32767;
    private readonly string _configurationName;
    private readonly IList<StrategyReport> _strategyReports;
    /// <summary>
    /// The selected node can sit at any tree level, so it is typed as object.
    /// </summary>
    private object? _selectedTreeItem;

    public Report(string configurationName)
    {
        _configurationName = configurationName;
        _strategyReports = new List<StrategyReport>();
        StrategyReports = new ReadOnlyCollection<StrategyReport>(_strategyReports);
        // Fixate adds this time to the execution times of all strategies to get the total shown in
        // the header.
        FindRelationsTime = TimeSpan.Zero;
    }

    /// <summary>
    /// Заголовок
    /// </summary>
    public string Header { get; private set; } = null!;

    /// <summary>
    /// Время выполнения поиска связей на уровне ПМП (чтобы не выполнять для каждого правила)
    /// </summary>
    public TimeSpan FindRelationsTime { get; set; }

    /// <summary>
    /// Отчеты ПМП
    /// </summary>
    public ReadOnlyCollection<StrategyReport> StrategyReports { get; }

    /// <summary>
    /// Нужно отобразить дерево отчета
    /// </summary>
    public bool IsVisibleStrategyReports => StrategyReports.Count > 0;

    /// <summary>
    /// Можно ли конвертировать в Excel
    /// </summary>
    public bool CanExportToExcel => StrategyReports.Count <= MaxExcelStrategies;

    /// <summary>
    /// The select and isolate commands cast this value to ExpressionReportEvent, so they are
    /// meaningful only while IsVisibleElementIds is true.
    /// </summary>
    public object? SelectedTreeItem
    {
        get => _selectedTreeItem;
        set
        {
            if (_selectedTreeItem == value)
                return;
            _selectedTreeItem = value;
            OnPropertyChanged();
            // IsVisibleElementIds is derived from the selection, so its change is raised here as
            // well, or the id panel would not refresh.
            OnPropertyChanged(nameof(IsVisibleElementIds));
        }
    }

    /// <summary>
    /// Only event nodes carry element ids.
    /// </summary>
    public bool IsVisibleElementIds => SelectedTreeItem is ExpressionReportEvent;

    /// <summary>
    /// Each strategy is marked expanded and then recurses into its own children through ExpandAll.
    /// </summary>
    public ICommand ExpandAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        foreach (StrategyReport strategyReport in StrategyReports)
        {
            strategyReport.IsExpanded = true;
            strategyReport.ExpandAll();
        }
    }));

    public ICommand CollapseAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        foreach (StrategyReport strategyReport in StrategyReports)
        {
            strategyReport.IsExpanded = false;
            strategyReport.CollapseAll();
        }
    }));

    public ICommand ExportToTxtCommand => new RelayCommand(() => SafeExecute.Execute(ExportToTxt));

    public ICommand ExportToExcelCommand => new RelayCommand<ModPlusWindow>(window => SafeExecute.Execute(() => ExportToExcel(window)));

    /// <summary>
    /// The command parameter must be an ElementId. It replaces the current Revit selection with
    /// that single element.
    /// </summary>
    public ICommand SelectElementCommand => new RelayCommand<object>(o => SafeExecute.Execute(() =>
    {
        ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { (ElementId)o! });
    }));

    public ICommand SelectAllElementsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
    {
        ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(((ExpressionReportEvent)SelectedTreeItem!).ElementIds);
    }));

    /// <summary>
    /// The active view is changed inside a Revit transaction. The whole body is handed to
    /// RenbeRiaEvent.Run instead of running directly.
    /// </summary>
    public ICommand IsolateAllElementsCommand => new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
    {
        using Transaction t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document, "Isolate");
        t.Start();
        View view = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
        // Any existing temporary hide or isolate state is disabled first, so the isolation starts
        // from the view's normal state.
        if (view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))
            view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
        view.IsolateElementsTemporary(((ExpressionReportEvent)SelectedTreeItem!).ElementIds);
        t.Commit();
    })));

    /// <summary>
    /// Возвращает существующий отчет по ПМП, если он был создан, иначе создает и возвращает новый пустой отчет
    /// </summary>
    /// <param name="strategy">Параметризация</param>
    /// <returns>Отчет по параметризации</returns>
    public StrategyReport GetStrategyReport(Strategy strategy)
    {
        // Matching is done by StrategyReport.Match. A new report is created only when no existing
        // one matches.
        var strategyReport = _strategyReports.FirstOrDefault(r => r.Match(strategy));
        if (strategyReport is null)
        {
            strategyReport = new StrategyReport(strategy);
            _strategyReports.Add(strategyReport);
        }
        else
        {
            strategyReport.StartTimer();
        }

        return strategyReport;
    }

    /// <summary>
    /// Обработка завершенного отчета с формированием заголовка и разворачиванием отчетов, если 
    /// в отчете всего 3 ПМП и менее, то все развернется при первом открытии окна отчета.
    /// </summary>
    public void Fixate()
    {
        // Arguments are the configuration name, the strategy count, the total rule count across
        // strategies, and the total time. The total time is FindRelationsTime plus each strategy's
        // ExecutionTime, for example 2s + 3s + 4s = 9s.
        Header = string.Format(
            Language.GetItem("t80"),
            _configurationName,
            StrategyReports.Count,
            StrategyReports.Sum(s => s.RuleReports.Count),
            _strategyReports.Aggregate(FindRelationsTime, (current, strategyReport) => current + strategyReport.ExecutionTime));
        Header += Environment.NewLine;
        Header += $"{Language.GetItem("msg5")}: {FindRelationsTime}";
        Header += Environment.NewLine;
        // All ids go into one set, so the final count is distinct across all strategies, rules and
        // events. An element that appears in two events counts once.
        var allElementIds = new HashSet<ElementId>();
        foreach (StrategyReport strategyReport in StrategyReports)
        {
            // Each level is expanded only when it has at most 3 nodes, and each level is checked
            // on its own. With 2 strategies of 5 rules each, the strategies expand but their rules
            // stay collapsed.
            if (StrategyReports.Count <= 3)
                strategyReport.IsExpanded = true;

            foreach (RuleReport ruleReport in strategyReport.RuleReports)
            {
                if (strategyReport.RuleReports.Count <= 3)
                    ruleReport.IsExpanded = true;

                foreach (ExpressionReport expressionReport in ruleReport.ExpressionReports)
                {
                    if (ruleReport.ExpressionReports.Count <= 3)
                        expressionReport.IsExpanded = true;

                    foreach (ExpressionReportEvent eventReport in expressionReport.Events)
                    {
                        if (expressionReport.Events.Count <= 3)
                            eventReport.IsExpanded = true;

                        foreach (ElementId elementId in eventReport.ElementIds)
                        {
                            allElementIds.Add(elementId);
                        }
                    }
                }
            }
        }

        Header += $"{Language.GetItem("t81")}: {allElementIds.Count}";
    }

    /// <summary>
    /// Сохранение в текстовый файл
    /// </summary>
    /// <param name="fileName">Полное имя файла</param>
    public void SaveToTxt(string fileName)
    {
        // UTF8Encoding(true) writes a byte order mark. The content comes from BuildText, so Header
        // must already be set by Fixate.
        File.WriteAllText(fileName, BuildText(), new UTF8Encoding(true));
    }

    /// <summary>
    /// Сохранение в файл Excel
    /// </summary>
    /// <param name="fileName">Полное имя файла</param>
    public void SaveToExcel(string fileName)
    {
        // One list is shared across all sheets, so each strategy's sheet name is made unique among
        // those already added.
        var addedSheetNames = new List<string>();
        using (var xlWorkbook = new XLWorkbook())
        {
            foreach (StrategyReport strategyReport in StrategyReports)
            {
                WriteStrategyReport(xlWorkbook, strategyReport, addedSheetNames);
            }

            xlWorkbook.SaveAs(fileName);
        }
    }

    private void ExportToTxt()
    {
        ModPlusAPI.IO.String.ShowTextWithNotepad(BuildText(), null);
    }

    /// <summary>
    /// The levels are indented by 0, 4, 8 and 12 spaces: strategy, rule, expression, then event
    /// message and ids.
    /// </summary>
    private string BuildText()
    {
        var sb = new StringBuilder();

        sb.AppendLine(Header);
        sb.AppendLine();
        for (var index = 0; index < StrategyReports.Count; index++)
        {
            StrategyReport strategyReport = StrategyReports[index];
            sb.AppendLine(Language.GetItem("t37") + ": " + strategyReport.DisplayName);
            sb.AppendLine($"{Language.GetItem("t81")}: {strategyReport.ProcessedElementsCount}. {Language.GetItem("t82")}: {strategyReport.ExecutionTime}");
            foreach (RuleReport ruleReport in strategyReport.RuleReports)
            {
                sb.AppendLine("    " + ruleReport.DisplayName);
                sb.AppendLine($"    {Language.GetItem("t82")}: {ruleReport.ExecutionTime}");
                sb.AppendLine($"    {Language.GetItem("t84")}: {ruleReport.SuccessProcessedElementsCount}");
                sb.AppendLine($"    {Language.GetItem("t85")}: {ruleReport.SkippedProcessedElementsCount}");
                sb.AppendLine($"    {Language.GetItem("t86")}: {ruleReport.FailedProcessedElementsCount}");
                foreach (ExpressionReport expressionReport in ruleReport.ExpressionReports)
                {
                    sb.AppendLine("        " + expressionReport.DisplayName);
                    foreach (ExpressionReportEvent eventReport in expressionReport.Events)
                    {
                        sb.AppendLine("            " + eventReport.Message);
                        // All ids of an event are joined with ", " on a single line, with no
                        // length limit, unlike the Excel output.
                        sb.AppendLine("            " + string.Join(", ", eventReport.ElementIds));
                    }
                }
            }

            // A blank line separates strategies, but none follows the last one.
            if (index != StrategyReports.Count - 1)
                sb.AppendLine();
        }

        return sb.ToString();
    }

    private void ExportToExcel(ModPlusWindow window)
    {
        // Each strategy gets its own sheet, so a report with more than MaxExcelStrategies
        // strategies only shows a message.
        if (!CanExportToExcel)
        {
            _ = DialogManager.ShowMessageAsync(window, Language.GetItem("msg34"));
        }
        else
        {
            string fileName = ExcelImportExportService.GetFileName(window.Title);
            // A null or empty file name ends the export with no message.
            if (string.IsNullOrEmpty(fileName))
                return;

            // CanOverwrite is also false for read-only files and files held open elsewhere.
            if (!CanOverwrite(fileName))
            {
                _ = DialogManager.ShowMessageAsync(window, Language.GetItem("msg35"));
            }
            else
            {
                SaveToExcel(fileName);
                OpenSavedFile(fileName);
            }
        }
    }

    private static void OpenSavedFile(string fileName)
    {
        try
        {
            // Shell execution opens the file in its associated application. If that throws, the
            // file is shown selected in Explorer instead.
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }
        catch
        {
            FileSystemHelper.OpenExplorerAndSelectFile(fileName);
        }
    }

    private void WriteStrategyReport(XLWorkbook xlWorkbook, StrategyReport strategyReport, List<string> addedSheetNames)
    {
        var sheetName = ExcelImportExportService.MakeUniqueSheetName(strategyReport.DisplayName, addedSheetNames);
        addedSheetNames.Add(sheetName);
        IXLWorksheet worksheet = xlWorkbook.AddWorksheet(sheetName);
        // The first three narrow columns act as indentation. Rules go in column 1, expressions in
        // 2, event messages in 3 and ids in 4.
        worksheet.Column(1).Width = 2;
        worksheet.Column(2).Width = 2;
        worksheet.Column(3).Width = 2;
        var row = 1;
        // A strategy with no rule reports gets a single red message in the first cell.
        if (!strategyReport.IsVisibleRuleReports)
        {
            worksheet.Cell(row, 1).Value = Utils.GetWithFirstLetterUpper(Language.GetItem("msg7"));
            worksheet.Cell(row, 1).Style.Font.FontColor = XLColor.Red;
        }
        else
        {
            foreach (RuleReport ruleReport in strategyReport.RuleReports)
            {
                worksheet.Cell(row, 1).Value = ruleReport.DisplayName;
                row++;
                // A rule with no expression reports writes its reason message in red instead of
                // expression rows.
                if (ruleReport.IsVisibleNoProcessedReasonMessage)
                {
                    worksheet.Cell(row, 1).Value = ruleReport.NoProcessedReasonMessage;
                    worksheet.Cell(row, 1).Style.Font.FontColor = XLColor.Red;
                    row++;
                }
                else
                {
                    foreach (ExpressionReport expressionReport in ruleReport.ExpressionReports)
                    {
                        worksheet.Cell(row, 2).Value = expressionReport.DisplayName;
                        row++;
                        foreach (ExpressionReportEvent eventReport in expressionReport.Events)
                        {
                            worksheet.Cell(row, 3).Value = eventReport.Message;
                            worksheet.Cell(row, 3).Style.Font.FontColor = ToColor(eventReport.EventType);
                            row++;
                            // The row is passed by reference, so the next event starts below
                            // however many id rows were written.
                            WriteElementIdsToCells(worksheet, ref row, 4, eventReport.ElementIds);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Font colour follows the event type: red for failed, dark orange for skipped, green for
    /// success. Any other value throws.
    /// </summary>
    private XLColor ToColor(EventType eventType) =>
        eventType switch
        {
            EventType.Failed => XLColor.Red,
            EventType.Skipped => XLColor.DarkOrange,
            EventType.Success => XLColor.Green,
            _ => throw new ArgumentOutOfRangeException(nameof(eventType), eventType, null)
        };

    private static bool CanOverwrite(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        // A missing file can always be written, so no access check is needed.
        if (!File.Exists(path)) return true; // file does not exist -> no problem

        try
        {
            // try to open file for exclusive access (to ensure not being used by other applications)
            // first, ensure not a read-only file
            var attr = File.GetAttributes(path);
            if ((attr & FileAttributes.ReadOnly) != 0) return false;

            // open exclusive
            using var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes the ids down one column. Each cell joins as many ids with ", " as fit within
    /// MaxExcelCellTextLength, and row is moved past the last cell written. An empty sequence still
    /// uses one row with an empty cell.
    /// </summary>
    private static void WriteElementIdsToCells(IXLWorksheet worksheet, ref int row, int column, IEnumerable<ElementId> elementIds)
    {
        var currentRow = row;

        using var enumerator = elementIds.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            // пустой источник
            worksheet.Cell(currentRow, column).Value = string.Empty;
            currentRow++;
            row = currentRow;
            return;
        }

        // буфер для текущей ячейки
        var sb = new StringBuilder(2048);

        // первый элемент без разделителя
        sb.Append(enumerator.Current);

        while (enumerator.MoveNext())
        {
            string s = enumerator.Current.ToString();

            // длина разделителя вместе с длиной добавляемой строки
            var sepLen = ", ".Length + s.Length;

            // если добавление элемента (и разделителя) выходит за лимит — пишем текущую ячейку и начинаем новую
            if (sb.Length + sepLen > MaxExcelCellTextLength)
            {
                // For example, a 32760-character buffer and a 6-character id need 8 more
                // characters including the separator. 32768 exceeds 32767, so the buffer is
                // written to this row and the id starts the next cell.
                worksheet.Cell(currentRow, column).Value = sb.ToString();
                sb.Clear();
                currentRow++;
                sb.Append(s);
            }
            else
            {
                sb.Append(", ");
                sb.Append(s);
            }
        }

        // записываем последний буфер
        if (sb.Length > 0)
        {
            worksheet.Cell(currentRow, column).Value = sb.ToString();
            currentRow++;
        }

        // The caller's row now points at the first free row below the ids.
        row = currentRow;
    }
}
