/*
 * Turns a parsed Excel range (XTable) into Revit content inside one transaction. On drafting views
 * and legends, each cell becomes detail lines for its borders, a filled region and a text note,
 * and each picture becomes an image instance. On schedules, the body grid is sized, merged and
 * styled cell by cell. The three public DrawTable overloads differ only in where the view comes
 * from (newly created, chosen by id, or stored in an ExcelTable), and each writes an ExcelTable
 * string under the "fenlaLor" key of that view before committing. ClearView, RemoveView and the
 * extensible-data helpers work on the same view and key, and all of them read the document from
 * the active UI document.
 */
#nullable disable
namespace fenlaLor.Services.ExcelToView;

using ClosedXML.Excel;
using Enums;
using Model.ExcelToView;
using Services.ExcelToSchedule;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using fenlaLor.View.ExcelToView;
using Utils;
using View = Autodesk.Revit.DB.View;
using ViewSchedule = Autodesk.Revit.DB.ViewSchedule;

/// <summary>
/// Draws an Excel range either as detail lines, filled regions, text notes and images on a drafting
/// view or legend, or as styled cells in a schedule body. It also stores the link to the source
/// sheet under the "fenlaLor" key so the table can be refreshed or unlinked later.
/// </summary>
public static class DrawTableService
{
    /// <summary>
    /// Очистка вида перед отрисовкой таблицы
    /// </summary>
    /// <param name="viewId">Id вида</param>
    public static void ClearView(Autodesk.Revit.DB.ElementId viewId)
    {
        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
        using (var t = new Autodesk.Revit.DB.Transaction(doc))
        {
            t.Start(Language.GetItem("h22"));
            if (doc.GetElement(viewId) is ViewSchedule viewSchedule)
            {
                var tableSectionData = viewSchedule.GetTableData().GetSectionData(
                    Autodesk.Revit.DB.SectionType.Body);
                // Rows are removed from the bottom up, so removing one never renumbers a row still
                // to be visited. The loop starts one above LastRowNumber, so the last body row
                // stays; this matches the schedule drawing, which inserts only rowsHeight.Length −
                // 1 rows.
                for (var rowNumber = tableSectionData.LastRowNumber - 1;
                     rowNumber >= tableSectionData.FirstRowNumber;
                     rowNumber--)
                {
                    // Rows the schedule refuses to give up are skipped instead of raising inside
                    // the transaction.
                    if (tableSectionData.CanRemoveRow(rowNumber))
                        tableSectionData.RemoveRow(rowNumber);
                }

                // Columns are removed right to left for the same reason, and the last column is
                // kept; schedule drawing inserts one column fewer than it needs.
                for (var columnNumber = tableSectionData.LastColumnNumber - 1;
                     columnNumber >= tableSectionData.FirstColumnNumber;
                     columnNumber--)
                {
                    if (tableSectionData.CanRemoveColumn(columnNumber))
                        tableSectionData.RemoveColumn(columnNumber);
                }
            }
            else
            {
                // A collector built with the view id returns the elements visible in that view.
                // Only elements that have a category are deleted, so elements without one stay.
                var elementIds = new Autodesk.Revit.DB.FilteredElementCollector(doc, viewId)
                    .Where(e => e.Category != null)
                    .Select(e => e.Id)
                    .ToList();
                doc.Delete(elementIds);
            }

            t.Commit();
        }
    }

    /// <summary>
    /// Выбор(Отображение выбора) вида после создания нового и отрисовки на нем
    /// </summary>
    /// <param name="view">Вид</param>
    public static void AskAndOpenView(View view)
    {
        // Nothing happens without a view or when it is already active. The test compares names, so
        // any view named like the active one is also skipped.
        if (view is null ||
            view.Name.Equals(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.ActiveView.Name))
            return;
        // The stored AfterImportAction decides: Open switches at once, Ask shows the dialog, and
        // any other value leaves the active view unchanged.
        if (Utils.AppSettings.Settings.AfterImportAction == AfterImportAction.Open)
        {
            RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
        }
        else if (Utils.AppSettings.Settings.AfterImportAction == AfterImportAction.Ask)
        {
            var instance = new AskOpenView();
            if (RenbeRia.ModPlus.ShowModal(instance) == true)
            {
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
                // A ticked checkbox after agreeing stores Open, so later calls switch without
                // asking.
                if (instance.ChkBox.IsChecked == true)
                    Utils.AppSettings.Settings.AfterImportAction = AfterImportAction.Open;
            }
            else
            {
                // A ticked checkbox after refusing stores DoNotOpen, so later calls neither ask
                // nor switch.
                if (instance.ChkBox.IsChecked == true)
                    Utils.AppSettings.Settings.AfterImportAction = AfterImportAction.DoNotOpen;
            }
        }
    }

    /// <summary>
    /// Удаление вида, который отобразился и был записан средствами плагина, по Id
    /// </summary>
    /// <param name="viewId">Id вида</param>
    public static void RemoveView(Autodesk.Revit.DB.ElementId viewId)
    {
        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
        // The element is fetched only to compare its id with the open UI views. The
        // null-conditional keeps that comparison from throwing when the id no longer resolves.
        var element = doc.GetElement(viewId);
        // With more than one open view, the matching UI view is closed and then deleted. With a
        // single open view, another view is made active first.
        if (RenbeRia.ModPlus.UiApplication.ActiveUIDocument.GetOpenUIViews().Count > 1)
        {
            using (var t = new Autodesk.Revit.DB.Transaction(doc))
            {
                t.Start(Language.GetItem("h23"));
                foreach (var view in RenbeRia.ModPlus.UiApplication.ActiveUIDocument.GetOpenUIViews())
                {
                    if (view.ViewId == element?.Id)
                        view.Close();
                }

                doc.Delete(viewId);
                t.Commit();
            }
        }
        else
        {
            // The first plan view that is not a template becomes the new active view. If the
            // document has none, the view is not deleted.
            var view = new Autodesk.Revit.DB.FilteredElementCollector(doc)
                    .OfClass(typeof(Autodesk.Revit.DB.ViewPlan))
                    .Where(v => !((View)v).IsTemplate)
                    .Cast<Autodesk.Revit.DB.ViewPlan>()
                    .FirstOrDefault();

            if (view != null)
            {
                // The active view is switched before the transaction starts, because Revit does
                // not allow changing the active view while a transaction is open.
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
                using (var t = new Autodesk.Revit.DB.Transaction(doc))
                {
                    t.Start(Language.GetItem("h23"));
                    doc.Delete(viewId);
                    t.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Обновление информации о файле Excel в расширяемых данных вида
    /// </summary>
    /// <param name="table">Созданная таблица (объект класса)</param>
    public static void UpdateExtensibleData(ExcelTable table)
    {
        // Rewrites the stored link from the current state of table in its own transaction.
        // table.ViewId must still resolve to an element, because the result of GetElement is used
        // directly.
        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
        using (var t = new Autodesk.Revit.DB.Transaction(doc))
        {
            t.Start(Language.GetItem("h24"));
            var view = doc.GetElement(table.ViewId);
            view.SetExtParameter("fenlaLor", table.GetStringForExtensibleStorage());
            t.Commit();
        }
    }

    /// <summary>
    /// Удаление связи таблицы с листом Excel в расширяемых данных вида
    /// </summary>
    /// <param name="table">Созданная таблица (объект класса)</param>
    public static void ClearExtensableData(ExcelTable table)
    {
        // Overwrites the same "fenlaLor" entry with an empty string rather than removing the
        // entry.
        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
        using (var t = new Autodesk.Revit.DB.Transaction(doc))
        {
            t.Start(Language.GetItem("h24"));
            var view = doc.GetElement(table.ViewId);
            view.SetExtParameter("fenlaLor", string.Empty);
            t.Commit();
        }
    }

    /// <summary>
    /// Отрисовка таблицы согласно информации из XLTable на новом виде
    /// </summary>
    /// <param name="newView">Информация о новом виде, на котором отрисовывается таблица</param>
    /// <param name="xTable">Таблица Excel (XLTable)</param>
    /// <param name="progressWindow">Информация об окне, где отображается прогресс отрисовки таблицы</param>
    /// <param name="resultService">Сервис для записи результатов выполнения</param>
    /// <param name="excelTable">Объект, записываемый в расшираяемые данные</param>
    public static View DrawTable(
        NewView newView,
        XTable xTable,
        IProgressWindow progressWindow,
        ResultService resultService,
        out ExcelTable excelTable)
    {
        // Creating the view, drawing and writing the link all happen in one transaction. On any
        // exception, the transaction is disposed without Commit, which rolls it back. The error is
        // logged and shown, and the caller gets null for both the view and excelTable.
        try
        {
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Autodesk.Revit.DB.Transaction(doc))
            {
                t.Start(Language.GetItem("h21"));
                PluginLogger.Info(FormattableString.Invariant(
                    $"Отрисовка на новом виде \"{newView.Name}\": тип {newView.ViewType}, масштаб 1:{newView.Scale}, по масштабу вида: {newView.ScaleByView}"));
                View view;
                if (newView.ViewType == AvailableViewType.DraftingView)
                {
                    // Drafting views are created from the drafting view family type found by the
                    // shared collector helper.
                    var viewType = ElementCollectors.GetDraftingViewFamilyType(doc);
                    view = Autodesk.Revit.DB.ViewDrafting.Create(doc, viewType.Id);
                }
                else if (newView.ViewType == AvailableViewType.Legend)
                {
                    // Legends are made by duplicating the first legend that allows plain
                    // duplication, so the document must already contain one. Otherwise First
                    // throws, and the catch returns null.
                    var legend = new Autodesk.Revit.DB.FilteredElementCollector(doc)
                        .OfClass(typeof(View))
                        .OfType<View>()
                        .First(v =>
                            v.ViewType == Autodesk.Revit.DB.ViewType.Legend &&
                            v.CanViewBeDuplicated(Autodesk.Revit.DB.ViewDuplicateOption.Duplicate));
                    var newLegendId = legend.Duplicate(Autodesk.Revit.DB.ViewDuplicateOption.Duplicate);
                    view = (View)doc.GetElement(newLegendId);
                }
                else if (newView.ViewType == AvailableViewType.Schedule)
                {
                    // Schedules are created on the Generic Models category. The schedule drawing
                    // step then adds or reuses a single field and sets one filter on it.
                    var categoryId = Autodesk.Revit.DB.Category.GetCategory(
                            doc,
                            Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel).Id;
                    view = ViewSchedule.CreateSchedule(doc, categoryId);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(newView.ViewType), newView.ViewType, null);
                }

                // Renaming throws when the name is already taken. That error also ends in the
                // catch, so the newly created view is rolled back with everything else.
                view.Name = newView.Name;
                // Schedules get no view scale. Scale and ScaleByView are applied only to drafting
                // views and legends.
                if (newView.ViewType == AvailableViewType.Schedule)
                {
                    DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                }
                else
                {
                    view.Scale = newView.Scale;
                    DrawTable(view, xTable, newView.ScaleByView, progressWindow, resultService);
                }

                // The link record keeps the view, file, sheet, range and scale option, which the
                // update overload later uses to redraw the same view.
                excelTable = new ExcelTable(
                    view,
                    view.Name,
                    xTable.SourceFileName,
                    xTable.ExcelSheetName,
                    xTable.ImportRange,
                    xTable.ImportRangeAddress,
                    newView.ScaleByView);
                // The link is written before Commit, so the drawing and its link are saved or
                // rolled back together.
                view.SetExtParameter(
                    "fenlaLor",
                    excelTable.GetStringForExtensibleStorage());
                t.Commit();
                return view;
            }
        }
        catch (Exception exception)
        {
            PluginLogger.Error(exception, $"Ошибка отрисовки таблицы на новом виде \"{newView.Name}\" ({newView.ViewType})");
            ExceptionBox.ShowInExceptionBox(exception);
            excelTable = null;
            return null;
        }
    }

    /// <summary>
    /// Отрисовка таблицы согласно информации из XLTable на существующем виде
    /// </summary>
    /// <param name="existView">Информация о виде, на котором отрисовывается таблица</param>
    /// <param name="xTable">Таблица Excel (XLTable)</param>
    /// <param name="progressWindow">Информация об окне, где отображается прогресс отрисовки таблицы</param>
    /// <param name="resultService">Сервис для записи результатов выполнения</param>
    /// <param name="excelTable">Объект, записываемый в расшираяемые данные</param>
    public static void DrawTable(
        ExistView existView,
        XTable xTable,
        IProgressWindow progressWindow,
        ResultService resultService,
        out ExcelTable excelTable)
    {
        // Follows the same flow as the new-view overload, but the view is taken by id and only its
        // scale may change. On failure, excelTable is null and nothing is committed.
        try
        {
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Autodesk.Revit.DB.Transaction(doc))
            {
                t.Start(Language.GetItem("h21"));
                // The direct cast needs the id to resolve to a View. Any other result throws and
                // is handled by the catch below.
                var view = (View)doc.GetElement(existView.ViewId);
                PluginLogger.Info(FormattableString.Invariant(
                    $"Отрисовка на существующем виде \"{view.Name}\" (Id {view.Id}): тип {existView.ViewType}, по масштабу вида: {existView.ScaleByView}"));
                if (existView.ViewType == AvailableViewType.Schedule)
                {
                    DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                }
                else
                {
                    // The scale is written only when IsScaleChanged reports a change, so an
                    // untouched view keeps its current scale.
                    if (existView.IsScaleChanged())
                        view.Scale = existView.Scale;
                    DrawTable(view, xTable, existView.ScaleByView, progressWindow, resultService);
                }

                excelTable = new ExcelTable(
                    view,
                    view.Name,
                    xTable.SourceFileName,
                    xTable.ExcelSheetName,
                    xTable.ImportRange,
                    xTable.ImportRangeAddress,
                    existView.ScaleByView);
                view.SetExtParameter(
                    "fenlaLor",
                    excelTable.GetStringForExtensibleStorage());
                t.Commit();
            }
        }
        catch (Exception exception)
        {
            PluginLogger.Error(exception,
                $"Ошибка отрисовки таблицы на существующем виде ({existView.ViewType})");
            ExceptionBox.ShowInExceptionBox(exception);
            excelTable = null;
        }
    }

    /// <summary>
    /// Обновление ранее созданной таблицы
    /// </summary>
    /// <param name="xTable">Таблица Excel (XLTable)</param>
    /// <param name="excelTable">Объект, записываемый в расшираяемые данные</param>
    /// <param name="progressWindow">Информация об окне, где отображается прогресс отрисовки таблицы</param>
    /// <param name="resultService">Сервис для записи результатов выполнения</param>
    public static void DrawTable(
        XTable xTable,
        ExcelTable excelTable,
        IProgressWindow progressWindow,
        ResultService resultService) =>
        SafeExecute.Execute(() =>
        {
            // Redraws into the view stored in excelTable. Schedule or drafting-style drawing is
            // chosen from the view's actual ViewType, not from a stored type, and exceptions are
            // left to SafeExecute.
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Autodesk.Revit.DB.Transaction(doc))
            {
                t.Start(Language.GetItem("h21"));
                var view = (View)doc.GetElement(excelTable.ViewId);
                PluginLogger.Info(FormattableString.Invariant(
                    $"Обновление таблицы на виде \"{view.Name}\" (Id {view.Id}): тип {view.ViewType}, по масштабу вида: {excelTable.ScaleByView}"));
                if (view.ViewType == Autodesk.Revit.DB.ViewType.Schedule)
                {
                    DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                }
                else
                {
                    DrawTable(view, xTable, excelTable.ScaleByView, progressWindow, resultService);
                }

                // The status is reset to Ok and the timestamp renewed only after a successful
                // redraw. The updated record then replaces the old string under the same key.
                excelTable.TableStatus = TableStatus.Ok;
                excelTable.DateCreation = DateTime.Now;
                view.SetExtParameter(
                    "fenlaLor",
                    excelTable.GetStringForExtensibleStorage());
                t.Commit();
            }
        });

    private static void DrawTable(
        View view,
        XTable xTable,
        bool scaleByView,
        IProgressWindow progressWindow,
        ResultService resultService)
    {
        // Draws every cell and then every picture with one shared progress counter. The maximum is
        // cells plus pictures, and index keeps counting across both loops.
        var doc = view.Document;

        // Image types are collected only when pictures exist, so text-only tables skip that query.
        // The list lets InsertImage reuse a type whose name matches a picture's file name.
        List<Autodesk.Revit.DB.ImageType> existImageTypes;
        if (xTable.Pictures.Count > 0)
        {
            existImageTypes = new Autodesk.Revit.DB.FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.ImageType))
                .OfType<Autodesk.Revit.DB.ImageType>()
                .ToList();
        }
        else
        {
            existImageTypes = [];
        }

        progressWindow.SetSecondProgressMaximum(xTable.Cells.Count + xTable.Pictures.Count);
        PluginLogger.Info(FormattableString.Invariant(
            $"Вид \"{view.Name}\": масштаб 1:{view.Scale}, ячеек {xTable.Cells.Count} (для границ {xTable.Cells.Count(c => c.IsForBorderCreation)}), изображений {xTable.Pictures.Count}"));

        // The three type services are created once per drawing, so text, fill and line-style
        // lookups are shared by all cells of the table.
        var textTypeService = new TextTypeService(doc);
        var filledRegionTypeService = new FilledRegionTypeService(doc);
        var lineStyleService = new LineStyleService(doc);
        var index = 0;
        foreach (var cell in xTable.Cells)
        {
            try
            {
                index++;
                progressWindow.SetSecondProgressValue(index);
                // Border lines are built for every cell, including border-only cells. Filled
                // regions and text are created only for cells that are not IsForBorderCreation.
                var cellBorderLines = new CellBorderLines(cell.Borders, cell);
                CreateBorderLines(
                    cellBorderLines,
                    doc,
                    view,
                    lineStyleService,
                    cell,
                    scaleByView);
                if (!cell.IsForBorderCreation)
                {
                    // When GetLinesForCurveLoop returns null, the cell still gets its text but no
                    // filled region.
                    var lines = cellBorderLines.GetLinesForCurveLoop();
                    if (lines != null)
                    {
                        // The lines are scaled in place before the loop is formed, so the region
                        // lines up with the border lines, which CreateBorderLines scales the same
                        // way.
                        if (scaleByView)
                        {
                            for (var i = 0; i < lines.Count; i++)
                            {
                                lines[i] = lines[i].TransformByViewScale(view);
                            }
                        }

                        // Lines are appended in the order returned. CurveLoop requires each line
                        // to start where the previous one ended, so that order comes from
                        // GetLinesForCurveLoop.
                        var curveLoop = new Autodesk.Revit.DB.CurveLoop();
                        foreach (var line in lines)
                        {
                            curveLoop.Append(line);
                        }

                        // The filled region type is chosen per cell by FilledRegionTypeService,
                        // and the region is placed in this view.
                        Autodesk.Revit.DB.FilledRegion.Create(
                            doc,
                            filledRegionTypeService.GetSuitableType(cell).Id,
                            view.Id,
                            new List<Autodesk.Revit.DB.CurveLoop> { curveLoop });
                    }

                    CreateText(cellBorderLines, cell, doc, view, textTypeService, scaleByView);
                }
            }
            catch (Exception ex)
            {
                // A failing cell is logged and reported against its address in resultService. The
                // loop moves on, so one bad cell does not stop the rest of the table.
                PluginLogger.Error(ex, $"Ошибка при обработке ячейки {cell.CellAddress}");
                resultService.Add(
                    $"{Language.GetItem("m16")}: {ex.Message}",
                    cell.CellAddress,
                    ModPlusAPI.Enums.ResultItemType.Error);
            }
        }

        foreach (var picture in xTable.Pictures)
        {
            try
            {
                index++;
                progressWindow.SetSecondProgressValue(index);
                // Only the workbook's file name is passed on. InsertImage uses it to name a
                // per-workbook folder when the model has no local file.
                InsertImage(picture, doc, view, existImageTypes, scaleByView, Path.GetFileName(xTable.SourceFileName));
            }
            catch (Exception exception)
            {
                // Picture failures go to the exception box instead of resultService, and the loop
                // continues with the next picture.
                PluginLogger.Error(exception, "Ошибка вставки изображения");
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }

    private static void DrawTable(
        ViewSchedule viewSchedule,
        XTable xTable,
        IProgressWindow progressWindow,
        ResultService resultService)
    {
        // Maps each distinct Excel row and column number to a dense schedule index, sizes the body
        // grid to match, then writes text, merges and styles per cell.
        var doc = viewSchedule.Document;
        var lineStyleService = new LineStyleService(doc);

        var definition = viewSchedule.Definition;
        var tableData = viewSchedule.GetTableData();
        var tableSectionData = tableData.GetSectionData(Autodesk.Revit.DB.SectionType.Body);

        // The definition ends up with exactly one filter: all existing filters are cleared, then
        // one GreaterThan rule on the first field with a fixed text value is added.
        var scheduleField = GetOrCreateField(definition);
        definition.ClearFilters();
        var filter = new Autodesk.Revit.DB.ScheduleFilter(
            scheduleField.FieldId,
            Autodesk.Revit.DB.ScheduleFilterType.GreaterThan,
            "ModPlus rule!");
        definition.AddFilter(filter);
        // Indexes are dense. For example, Excel rows 3, 5 and 7 become schedule rows 0, 1 and 2,
        // so gaps in the Excel numbers do not create empty schedule rows.
        var rowIndexes = GetIndexes(xTable.Cells.Select(c => c.RowNumber));
        var columnIndexes = GetIndexes(xTable.Cells.Select(c => c.ColumnNumber));

        var columnsWidth = GetColumnWidths(xTable.Cells, columnIndexes);
        var rowsHeight = GetRowHeights(xTable.Cells, rowIndexes);

        // The single field's grid column gets the full table width in feet. Headers are turned
        // off, so only the body drawn here shows.
        var tableWidth = columnsWidth.Sum();
        scheduleField.GridColumnWidth = tableWidth.ConvertPxToFt_Horizontal();
        definition.ShowHeaders = false;
        PluginLogger.Info(FormattableString.Invariant($"Спецификация \"{viewSchedule.Name}\": строк {rowsHeight.Length}, столбцов {columnsWidth.Length}, ширина {tableWidth:0.##} px ({tableWidth.ConvertPxToMm_Horizontal():0.##} мм)"));
        PluginLogger.Info($"Ширина столбцов: {string.Join("; ", columnIndexes.OrderBy(p => p.Value).Select(p => FormattableString.Invariant($"[{p.Value}] {ExcelColumnName(p.Key)} = {columnsWidth[p.Value]:0.##} px ({columnsWidth[p.Value].ConvertPxToMm_Horizontal():0.##} мм)")))}");
        PluginLogger.Info($"Высота строк: {string.Join("; ", rowIndexes.OrderBy(p => p.Value).Select(p => FormattableString.Invariant($"[{p.Value}] {p.Key} = {rowsHeight[p.Value]:0.##} px ({rowsHeight[p.Value].ConvertPxToMm_Horizontal():0.##} мм)")))}");
        // The body is expected to hold one row and one column already, which is what ClearView
        // leaves. Only Length − 1 more of each are inserted, always at position 0.
        var rowsCount = rowsHeight.Length - 1;
        var columnsCount = columnsWidth.Length - 1;
        for (var i = 0; i < columnsCount; i++)
        {
            tableSectionData.InsertColumn(0);
        }

        for (var i = 0; i < rowsCount; i++)
        {
            tableSectionData.InsertRow(0);
        }

        // Each width is set on its own, and a failure is only logged, so the remaining columns
        // still get their widths. Heights below follow the same pattern.
        for (var i = 0; i < columnsWidth.Length; i++)
        {
            try
            {
                tableSectionData.SetColumnWidth(i, columnsWidth[i].ConvertPxToFt_Horizontal());
            }
            catch (Exception ex)
            {
                PluginLogger.Error(ex, FormattableString.Invariant($"Не удалось задать ширину столбца [{i}]: {columnsWidth[i]:0.##} px"));
            }
        }

        for (var i = 0; i < rowsHeight.Length; i++)
        {
            try
            {
                tableSectionData.SetRowHeight(i, rowsHeight[i].ConvertPxToFt_Vertical());
            }
            catch (Exception ex)
            {
                PluginLogger.Error(ex, FormattableString.Invariant($"Не удалось задать высоту строки [{i}]: {rowsHeight[i]:0.##} px"));
            }
        }

        // Here the progress value is set before step is incremented, so it runs from 0 to count −
        // 1.
        progressWindow.SetSecondProgressMaximum(xTable.Cells.Count + xTable.Pictures.Count);
        var step = 0;
        // Ordering by the bool puts content cells (false) first and border-only cells last,
        // keeping the original order within each group. Text and merges therefore exist before
        // border-only cells are styled.
        foreach (var cell in xTable.Cells.OrderBy(c => c.IsForBorderCreation))
        {
            try
            {
                progressWindow.SetSecondProgressValue(step);
                step++;
                // Both dictionaries were built from the same Cells list, so every cell's row and
                // column number has an entry.
                var rowNumber = rowIndexes[cell.RowNumber];
                var columnNumber = columnIndexes[cell.ColumnNumber];
                if (!cell.IsForBorderCreation)
                {
                    // The cell is cleared before writing, so text from an earlier draw disappears.
                    // Empty text is not written at all.
                    tableSectionData.ClearCell(rowNumber, columnNumber);
                    if (!string.IsNullOrEmpty(cell.Text.Text))
                        tableSectionData.SetCellText(rowNumber, columnNumber, cell.Text.Text);
                    if (cell.IsMerged)
                    {
                        // The merge's far corner is the schedule index of the last Excel row and
                        // column the merge covers. When that exact number has no entry,
                        // GetLastIndex uses the nearest mapped number below it.
                        var maxRowIndex = GetLastIndex(rowIndexes, cell.RowNumber + cell.RowsCount - 1);
                        var maxColumnIndex = GetLastIndex(columnIndexes, cell.ColumnNumber + cell.ColumnsCount - 1);
                        tableSectionData.MergeCells(
                            new Autodesk.Revit.DB.TableMergedCell(
                                rowNumber,
                                columnNumber,
                                maxRowIndex,
                                maxColumnIndex));
                    }

                    // AllowOverrideCellStyle is called only for content cells; border-only cells
                    // go straight to the style step below.
                    tableSectionData.AllowOverrideCellStyle(rowNumber, columnNumber);
                }

                // Neighbours are found with InAdress on the address one column to the left and one
                // row up. Column 1 or row 1 leaves the neighbour null, and FirstOrDefault keeps
                // the first match.
                XCell leftXCell = null;
                if (cell.ColumnNumber > 1)
                {
                    leftXCell = xTable.Cells.FirstOrDefault(x => x.InAdress(cell.RowNumber, cell.ColumnNumber - 1));
                }

                XCell upperXCell = null;
                if (cell.RowNumber > 1)
                {
                    upperXCell = xTable.Cells.FirstOrDefault(x => x.InAdress(cell.RowNumber - 1, cell.ColumnNumber));
                }

                // The current style is read, adjusted and written back, so any property
                // FillCellStyle does not touch keeps its existing value.
                var tableCellStyle = FillCellStyle(tableSectionData.GetTableCellStyle(rowNumber, columnNumber), cell, leftXCell, upperXCell, lineStyleService);
                tableSectionData.SetCellStyle(rowNumber, columnNumber, tableCellStyle);
            }
            catch (Exception ex)
            {
                PluginLogger.Error(ex, $"Ошибка при обработке ячейки {cell.CellAddress}");
                resultService.Add(
                    $"{Language.GetItem("m16")}: {ex.Message}",
                    cell.CellAddress,
                    ModPlusAPI.Enums.ResultItemType.Error);
            }
        }
    }

    /// <summary>
    /// Словарь: ключ - порядковый номер строки или столбца из Excel, значение - порядковый номер (индекс) из спецификации Revit
    /// </summary>
    /// <param name="numbers">Все уникальные номера строк или столбцов из Excel по порядку</param>
    /// <returns></returns>
    private static Dictionary<int, int> GetIndexes(IEnumerable<int> numbers) =>
        numbers.Distinct().OrderBy(n => n).Select((n, i) => new { Number = n, Index = i })
            .ToDictionary(x => x.Number, x => x.Index);

    /// <summary>
    /// Для определения и возврата последнего индекса (порядкового номера) строки или столбца по порядковому номеру из Excel
    /// </summary>
    /// <param name="indexes">Словарь индексов строк и столбцов таблицы</param>
    /// <param name="lastNumber">Последнее вычисленное значение - порядковый номер строки или столбца из Excel</param>
    /// <returns></returns>
    private static int GetLastIndex(Dictionary<int, int> indexes, int lastNumber)
    {
        // Example with the map {3:0, 5:1, 7:2}: lastNumber 5 gives 1 directly. lastNumber 6 is
        // missing, so the largest index among keys below 6 is taken, again 1. lastNumber 2 has no
        // smaller key and falls back to 0.
        if (indexes.TryGetValue(lastNumber, out var value))
            return value;
        
        return indexes.Where(p => p.Key < lastNumber)
            .Select(p => p.Value)
            .DefaultIfEmpty(0)
            .Max();
    }

    /// <summary>
    /// Columns use each cell's ColumnsCount as its span and its rectangle width as its size. A cell
    /// merged over rows only still has span 1 here, so it sizes its column.
    /// </summary>
    private static double[] GetColumnWidths(List<XCell> cells, Dictionary<int, int> columnIndexes) =>
        GetSizes(
            cells,
            columnIndexes,
            c => c.ColumnNumber,
            c => c.IsMerged ? c.ColumnsCount : 1,
            c => c.CellRectangle.Width,
            "столбца",
            ExcelColumnName);

    /// <summary>
    /// Rows use RowsCount and the rectangle height. Row labels in warnings are plain invariant
    /// numbers, while columns get letters from ExcelColumnName.
    /// </summary>
    private static double[] GetRowHeights(List<XCell> cells, Dictionary<int, int> rowIndexes) =>
        GetSizes(
            cells,
            rowIndexes,
            c => c.RowNumber,
            c => c.IsMerged ? c.RowsCount : 1,
            c => c.CellRectangle.Height,
            "строки",
            n => n.ToString(CultureInfo.InvariantCulture));

    private static double[] GetSizes(
        List<XCell> cells,
        Dictionary<int, int> indexes,
        Func<XCell, int> getNumber,
        Func<XCell, int> getSpan,
        Func<XCell, double> getSize,
        string itemName,
        Func<int, string> getItemDisplayName)
    {
        // Sizes start as null so unknown can be told apart from zero. Single-span cells set them
        // first, merged cells then fill the gaps, and anything still unknown becomes 0.
        var sizes = new double?[indexes.Count];
        foreach (var cell in cells)
        {
            if (getSpan(cell) > 1)
                continue;
            var index = indexes[getNumber(cell)];
            var size = getSize(cell);
            // The first single-span cell seen for an item sets its size. A later cell differing by
            // more than 0.01 px only produces a warning and does not change that size.
            if (!sizes[index].HasValue)
            {
                sizes[index] = size;
            }
            else
            {
                if (Math.Abs(sizes[index].Value - size) > 0.01)
                {
                    PluginLogger.Warning(FormattableString.Invariant(
                        $"Различный размер {itemName} {getItemDisplayName(getNumber(cell))}: {sizes[index]:0.##} px и {size:0.##} px (ячейка {cell.CellAddress})"));
                }
            }
        }

        // Merged cells fill only items that are still null. Example: Excel columns 1–3 map to 0–2,
        // column 2 is 30 px from a single cell, and a merged cell over columns 1–3 is 100 px.
        // Columns 1 and 3 are unknown and sizesSum is 30, so each gets (100 − 30) / 2 = 35 px.
        if (sizes.Any(s => !s.HasValue))
        {
            // Border-only cells are left out of this pass. Merged cells are handled in list order,
            // so sizes filled by one merged cell count as known for the next.
            var mergedCells = cells.Where(c => !c.IsForBorderCreation && getSpan(c) > 1);
            foreach (var cell in mergedCells)
            {
                var minIndex = getNumber(cell);
                var maxIndex = getNumber(cell) + getSpan(cell) - 1;
                var indexesList = indexes
                    .Where(p => p.Key >= minIndex && p.Key <= maxIndex)
                    .Select(p => p.Value).ToList();
                var possibleItems = indexesList.Where(i => !sizes[i].HasValue).ToList();
                if (possibleItems.Count == 0)
                    continue;
                var sizesSum = indexesList.Where(i => sizes[i].HasValue).Sum(i => sizes[i].Value);
                // Math.Max keeps the shared size at zero or more when the known items are already
                // wider than the merged cell.
                var single = Math.Max(0, getSize(cell) - sizesSum) / possibleItems.Count;
                foreach (var item in possibleItems)
                {
                    sizes[item] = single;
                }

                PluginLogger.Warning(FormattableString.Invariant(
                    $"Размер {itemName} с индексами [{string.Join(", ", possibleItems)}] вычислен по объединенной ячейке {cell.CellAddress}: {single:0.##} px"));
            }
        }

        // Items that no cell could size become 0, so the returned array has no nulls; the warning
        // records each such index.
        for (var i = 0; i < sizes.Length; i++)
        {
            if (sizes[i].HasValue)
                continue;
            sizes[i] = 0d;
            PluginLogger.Warning($"Не удалось определить размер {itemName} с индексом [{i}]");
        }

        return sizes.Select(s => s.Value).ToArray();
    }

    /// <summary>
    /// Converts a 1-based column number to letters without a zero digit. Example 28: (27 % 26) = 1
    /// gives B, then (28 − 1) / 26 = 1, whose remainder 0 gives A, so the result is AB. 26 gives Z
    /// alone, and 0 or less gives an empty string.
    /// </summary>
    private static string ExcelColumnName(int columnNumber)
    {
        var columnName = string.Empty;
        while (columnNumber > 0)
        {
            var remainder = (columnNumber - 1) % 26;
            var letter = (char)('A' + remainder);
            columnName = letter + columnName;
            columnNumber = (columnNumber - remainder) / 26;
        }

        return columnName;
    }

    /// <summary>
    /// Получение поля из спецификации. Если поля нет, поле будет создано.
    /// Будет использоваться системный параметр "Комментарии" для определения соответствующего фильтра
    /// </summary>
    /// <param name="definition">Определение спецификации</param>
    private static Autodesk.Revit.DB.ScheduleField GetOrCreateField(Autodesk.Revit.DB.ScheduleDefinition definition)
    {
        // Only a definition with no fields gets the comments field. Otherwise the field at index 0
        // is returned, whatever parameter it uses.
        if (definition.GetFieldCount() == 0)
        {
            definition.AddField(
                Autodesk.Revit.DB.ScheduleFieldType.Instance,
                new Autodesk.Revit.DB.ElementId(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS));
        }

        return definition.GetField(0);
    }

    private static Autodesk.Revit.DB.TableCellStyle FillCellStyle(
        Autodesk.Revit.DB.TableCellStyle style,
        XCell xCell,
        XCell leftXCell,
        XCell upperXCell,
        LineStyleService lineStyleService)
    {
        // All four border override flags are turned on for every cell, so a side without an Excel
        // border is set to InvalidElementId rather than keeping an earlier line style.
        var cellStyleOverrideOptions = style.GetCellStyleOverrideOptions();
        cellStyleOverrideOptions.BorderLeftLineStyle = true;
        cellStyleOverrideOptions.BorderTopLineStyle = true;
        cellStyleOverrideOptions.BorderRightLineStyle = true;
        cellStyleOverrideOptions.BorderBottomLineStyle = true;
        // A shared edge takes the left neighbour's right border first, so both cells use the same
        // line. The cell's own left border is used only when the neighbour is absent or has no
        // right border.
        if (leftXCell is { Borders.RightBorder: not XLBorderStyleValues.None })
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                leftXCell.Borders.RightBorder,
                leftXCell.Borders.RightBorderColor,
                xCell.XTable);
            style.BorderLeftLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else if (xCell.Borders.LeftBorder != XLBorderStyleValues.None)
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.LeftBorder,
                xCell.Borders.LeftBorderColor,
                xCell.XTable);
            style.BorderLeftLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else
        {
            style.BorderLeftLineStyle = Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        // The top edge follows the same rule, using the upper neighbour's bottom border before the
        // cell's own top border.
        if (upperXCell is { Borders.BottomBorder: not XLBorderStyleValues.None })
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                upperXCell.Borders.BottomBorder,
                upperXCell.Borders.BottomBorderColor,
                xCell.XTable);
            style.BorderTopLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else if (xCell.Borders.TopBorder != XLBorderStyleValues.None)
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.TopBorder,
                xCell.Borders.TopBorderColor,
                xCell.XTable);
            style.BorderTopLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else
        {
            style.BorderTopLineStyle = Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        // Right and bottom edges use only the cell's own borders. The cells to the right and below
        // pick these up through the neighbour rules above.
        if (xCell.Borders.RightBorder != XLBorderStyleValues.None)
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.RightBorder,
                xCell.Borders.RightBorderColor,
                xCell.XTable);
            style.BorderRightLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else
        {
            style.BorderRightLineStyle = Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        if (xCell.Borders.BottomBorder != XLBorderStyleValues.None)
        {
            var ss = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.BottomBorder,
                xCell.Borders.BottomBorderColor,
                xCell.XTable);
            style.BorderBottomLineStyle = ss.GraphicsStyleCategory.Id;
        }
        else
        {
            style.BorderBottomLineStyle = Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        // Border-only cells stop here, so their background, font and alignment are never
        // overridden.
        if (xCell.IsForBorderCreation)
        {
            style.SetCellStyleOverrideOptions(cellStyleOverrideOptions);
            return style;
        }

        // Each flag marks the value set next to it as overridden. Colours go through ToRevitColor,
        // and font name, size and styles are copied from the cell's XFont.
        cellStyleOverrideOptions.BackgroundColor = true;
        style.BackgroundColor = xCell.Fill.BackgroundColor.ToRevitColor();

        cellStyleOverrideOptions.Font = true;
        style.FontName = xCell.Text.XFont.Name;

        cellStyleOverrideOptions.FontSize = true;
        style.TextSize = xCell.Text.XFont.Size;

        cellStyleOverrideOptions.FontColor = true;
        style.TextColor = xCell.Text.XFont.Color.ToRevitColor();

        cellStyleOverrideOptions.Bold = true;
        style.IsFontBold = xCell.Text.XFont.Bold;

        cellStyleOverrideOptions.Italics = true;
        style.IsFontItalic = xCell.Text.XFont.Italic;

        cellStyleOverrideOptions.Underline = true;
        style.IsFontUnderline = xCell.Text.XFont.Underline;

        cellStyleOverrideOptions.HorizontalAlignment = true;
        // Excel alignments without a direct match, such as General, Fill, Justify or Distributed,
        // fall back to Left.
        switch (xCell.HorizontalAlignment)
        {
            case CellRepresentorHorizontalAlignment.Center:
                style.FontHorizontalAlignment = Autodesk.Revit.DB.HorizontalAlignmentStyle.Center;
                break;
            case CellRepresentorHorizontalAlignment.Right:
                style.FontHorizontalAlignment = Autodesk.Revit.DB.HorizontalAlignmentStyle.Right;
                break;
            default:
                style.FontHorizontalAlignment = Autodesk.Revit.DB.HorizontalAlignmentStyle.Left;
                break;
        }

        cellStyleOverrideOptions.VerticalAlignment = true;
        // Every vertical alignment other than Center and Top, including Bottom, Justify and
        // Distributed, maps to Bottom.
        switch (xCell.VerticalAlignment)
        {
            case CellRepresentorVerticalAlignment.Center:
                style.FontVerticalAlignment = Autodesk.Revit.DB.VerticalAlignmentStyle.Middle;
                break;
            case CellRepresentorVerticalAlignment.Top:
                style.FontVerticalAlignment = Autodesk.Revit.DB.VerticalAlignmentStyle.Top;
                break;
            default:
                style.FontVerticalAlignment = Autodesk.Revit.DB.VerticalAlignmentStyle.Bottom;
                break;
        }

        style.SetCellStyleOverrideOptions(cellStyleOverrideOptions);
        return style;
    }

    private static void CreateBorderLines(
        CellBorderLines cellBorderLines,
        Autodesk.Revit.DB.Document doc,
        View view,
        LineStyleService lineStyleService,
        XCell xCell,
        bool scaleByView)
    {
        // Merged cells get no detail lines here; only their filled region and text are drawn by
        // the caller.
        if (xCell.IsMerged)
            return;

        // Each non-null side becomes one detail curve, scaled when requested. Its line style comes
        // from that side's Excel border style and colour for this table.
        if (cellBorderLines.TopLine != null)
        {
            var topLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.TopLine.TransformByViewScale(view) : cellBorderLines.TopLine);
            topLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.TopBorder,
                xCell.Borders.TopBorderColor,
                xCell.XTable);
        }

        if (cellBorderLines.LeftLine != null)
        {
            var leftLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.LeftLine.TransformByViewScale(view) : cellBorderLines.LeftLine);
            leftLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.LeftBorder,
                xCell.Borders.LeftBorderColor,
                xCell.XTable);
        }

        if (cellBorderLines.RightLine != null)
        {
            var rightLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.RightLine.TransformByViewScale(view) : cellBorderLines.RightLine);
            rightLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.RightBorder,
                xCell.Borders.RightBorderColor,
                xCell.XTable);
        }

        if (cellBorderLines.BottomLine != null)
        {
            var bottomLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.BottomLine.TransformByViewScale(view) : cellBorderLines.BottomLine);
            bottomLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.BottomBorder,
                xCell.Borders.BottomBorderColor,
                xCell.XTable);
        }

        // Both diagonals use the single DiagonalBorder style and colour. CellBorderLines decides
        // which of the two lines exist.
        if (cellBorderLines.DiagonalDownLine != null)
        {
            var diagonalDownLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.DiagonalDownLine.TransformByViewScale(view) : cellBorderLines.DiagonalDownLine);
            diagonalDownLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.DiagonalBorder,
                xCell.Borders.DiagonalBorderColor,
                xCell.XTable);
        }

        if (cellBorderLines.DiagonalUpLine != null)
        {
            var diagonalUpLine = doc.Create.NewDetailCurve(
                view,
                scaleByView ? cellBorderLines.DiagonalUpLine.TransformByViewScale(view) : cellBorderLines.DiagonalUpLine);
            diagonalUpLine.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                xCell.Borders.DiagonalBorder,
                xCell.Borders.DiagonalBorderColor,
                xCell.XTable);
        }
    }

    private static void CreateText(
        CellBorderLines cellBorderLines,
        XCell xCell,
        Autodesk.Revit.DB.Document doc,
        View view,
        TextTypeService textTypeService,
        bool scale)
    {
        // Cells whose text cannot become a note return at once. Text rotated by exactly 90 or −90
        // degrees is placed as a vertical note, and every other rotation is drawn horizontally.
        if (!xCell.Text.CanCreateTextNote())
            return;

        var textNoteOptions = new Autodesk.Revit.DB.TextNoteOptions
        {
            TypeId = textTypeService.GetSuitableType(xCell).Id,
            HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Center
        };
        // Both +90 and −90 are created with a rotation of +90 degrees. For these notes, Excel's
        // vertical alignment chooses the note's HorizontalAlignment and Excel's horizontal
        // alignment chooses its VerticalAlignment.
        if (Math.Abs(xCell.TextRotation) == 90)
        {
            textNoteOptions.Rotation = 90.DegreeToRadian();
            var textNoteCoord = cellBorderLines.TopLeftPoint;
            var fixByLength = false;
            var lengthForMoving = double.NaN;
            // General, Justify and Right place the note against the right side of the cell with
            // Middle alignment. Top appears in the first group and again later, so for Top the
            // later branch wins with Right alignment at TopRightPoint.
            if (xCell.HorizontalAlignment is CellRepresentorHorizontalAlignment.General
                                          or CellRepresentorHorizontalAlignment.Justify
                                          or CellRepresentorHorizontalAlignment.Right)
            {
                textNoteOptions.VerticalAlignment = Autodesk.Revit.DB.VerticalTextAlignment.Middle;
                if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Distributed
                    or CellRepresentorVerticalAlignment.Justify
                    or CellRepresentorVerticalAlignment.Top)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Left;
                    textNoteCoord = cellBorderLines.BottomRightPoint;
                }

                if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Center)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Center;
                    textNoteCoord = new Autodesk.Revit.DB.XYZ(
                        cellBorderLines.TopRightPoint.X,
                        (cellBorderLines.TopRightPoint.Y + cellBorderLines.BottomRightPoint.Y) / 2,
                        cellBorderLines.TopRightPoint.Z);
                }

                if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Top)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Right;
                    textNoteCoord = cellBorderLines.TopRightPoint;
                }
            }

            // Center, Distributed and Left place the note on the left side. Left uses Top
            // alignment, while Center and Distributed use Bottom and are moved right by half the
            // cell width after the note is created.
            if (xCell.HorizontalAlignment is CellRepresentorHorizontalAlignment.Center
                                          or CellRepresentorHorizontalAlignment.Distributed
                                          or CellRepresentorHorizontalAlignment.Left)
            {
                if (xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Left)
                {
                    textNoteOptions.VerticalAlignment = Autodesk.Revit.DB.VerticalTextAlignment.Top;
                }
                else
                {
                    textNoteOptions.VerticalAlignment = Autodesk.Revit.DB.VerticalTextAlignment.Bottom;
                    fixByLength = true;
                    // Example: a cell spanning X 1.0 to 1.4 ft gives a lengthForMoving of 0.2 ft.
                    lengthForMoving = (cellBorderLines.BottomRightPoint.X - cellBorderLines.BottomLeftPoint.X) / 2;
                }

                if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Distributed
                    or CellRepresentorVerticalAlignment.Justify
                    or CellRepresentorVerticalAlignment.Top)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Left;
                    textNoteCoord = cellBorderLines.BottomLeftPoint;
                }

                if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Center)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Center;
                    textNoteCoord = new Autodesk.Revit.DB.XYZ(
                        cellBorderLines.BottomLeftPoint.X,
                        (cellBorderLines.TopRightPoint.Y + cellBorderLines.BottomRightPoint.Y) / 2,
                        cellBorderLines.BottomLeftPoint.Z);
                }

                if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Top)
                {
                    textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Right;
                    textNoteCoord = cellBorderLines.TopLeftPoint;
                }
            }

            var textNote = Autodesk.Revit.DB.TextNote.Create(doc, view.Id, textNoteCoord, xCell.Text.Text, textNoteOptions);
            // A rotated note gets a fixed width only when GetTextWidthInFeet reports that the
            // width came from the cell. That width is clamped to the range the note type allows.
            var width = xCell.GetTextWidthInFeet(false, out var widthByCell);
            if (widthByCell)
                textNote.Width = GetCorrectedByAllowableTextWidth(textNote, width);
            // The half-width shift happens after the width is set and before view scaling, so it
            // is measured in unscaled cell units.
            if (fixByLength && !double.IsNaN(lengthForMoving))
            {
                var moveForCoordinates = Autodesk.Revit.DB.XYZ.BasisX * lengthForMoving;
                Autodesk.Revit.DB.ElementTransformUtils.MoveElement(doc, textNote.Id, moveForCoordinates);
            }

            // Scaling moves only the note's anchor away from the view origin; the text size comes
            // from its type and is not multiplied.
            if (scale)
                textNote.Coord = textNote.Coord.TransformByViewScale(view);
            // Rich text replaces the content last, after position and width have been set.
            ReplaceWithRichText(textNote, xCell);
        }
        else
        {
            // Horizontal text starts at the top centre of the cell. That position stays for
            // Center, Distributed and any alignment not handled below.
            var textNoteCoord = new Autodesk.Revit.DB.XYZ(
                (cellBorderLines.TopLeftPoint.X + cellBorderLines.TopRightPoint.X) / 2,
                cellBorderLines.TopLeftPoint.Y,
                cellBorderLines.TopLeftPoint.Z);
            if (xCell.HorizontalAlignment is CellRepresentorHorizontalAlignment.Left
                                          or CellRepresentorHorizontalAlignment.General
                                          or CellRepresentorHorizontalAlignment.Justify
                                          or CellRepresentorHorizontalAlignment.Fill)
            {
                textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Left;
                // Left-type alignments anchor at the top-left corner, shifted right by
                // GetLeftTextMargin.
                textNoteCoord = new Autodesk.Revit.DB.XYZ(
                    cellBorderLines.TopLeftPoint.X + GetLeftTextMargin(xCell),
                    cellBorderLines.TopLeftPoint.Y,
                    cellBorderLines.TopLeftPoint.Z);
            }
            else if (xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Right)
            {
                textNoteOptions.HorizontalAlignment = Autodesk.Revit.DB.HorizontalTextAlignment.Right;
                textNoteCoord = new Autodesk.Revit.DB.XYZ(
                    cellBorderLines.TopRightPoint.X - GetRightTextMargin(xCell),
                    cellBorderLines.TopRightPoint.Y,
                    cellBorderLines.TopRightPoint.Z);
            }

            var textNote = Autodesk.Revit.DB.TextNote.Create(
                doc,
                view.Id,
                textNoteCoord,
                xCell.Text.Text,
                textNoteOptions);
            // The width is clamped first, then the document is regenerated so that Height reflects
            // the new width before TextWidthCorrection measures it.
            textNote.Width = GetCorrectedByAllowableTextWidth(textNote, xCell.GetTextWidthInFeet(true, out var sizeForWidth));
            doc.Regenerate();
            TextWidthCorrection(textNote, doc, sizeForWidth, out var wasCorrection);
            // When the correction widened a centred or right-aligned note, X is reset to the cell
            // centre or to the right edge minus the margin, so the alignment point returns to its
            // place.
            if (wasCorrection && textNote.HorizontalAlignment == Autodesk.Revit.DB.HorizontalTextAlignment.Center)
            {
                // Перемещение при смене выравнивания после изменения ширины текста
                var tmpCoord = textNote.Coord;
                textNote.Coord = new Autodesk.Revit.DB.XYZ(
                    (cellBorderLines.TopLeftPoint.X + cellBorderLines.TopRightPoint.X) / 2,
                    tmpCoord.Y,
                    tmpCoord.Z);
            }

            if (wasCorrection && textNote.HorizontalAlignment == Autodesk.Revit.DB.HorizontalTextAlignment.Right)
            {
                // Перемещение при смене выравнивания после изменения ширины текста
                var tmpCoord = textNote.Coord;
                textNote.Coord = new Autodesk.Revit.DB.XYZ(
                    cellBorderLines.TopRightPoint.X - GetRightTextMargin(xCell),
                    tmpCoord.Y,
                    tmpCoord.Z);
            }

            // The anchor sits at the top of the note, so for Bottom it is set to the cell bottom
            // plus the note height, which puts the last line on the bottom edge.
            if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Bottom)
            {
                var tmpCoord = textNote.Coord;
                textNote.Coord = new Autodesk.Revit.DB.XYZ(
                    tmpCoord.X,
                    cellBorderLines.BottomLeftPoint.Y + textNote.Height,
                    tmpCoord.Z);
            }
            else if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Top
                                              or CellRepresentorVerticalAlignment.Justify)
            {
                // Ничего не делаем, т.к. такое выравнивание уже есть по-умолчанию
            }
            else if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Center or CellRepresentorVerticalAlignment.Distributed)
            {
                // Centering example: for a cell height of 0.03 ft and a note height of 0.01 ft,
                // anchor Y = bottom + (0.03 − 0.01) / 2 + 0.01 = bottom + 0.02, leaving 0.01 ft
                // above and below.
                var tmpCoord = textNote.Coord;
                textNote.Coord = new Autodesk.Revit.DB.XYZ(
                    tmpCoord.X,
                    cellBorderLines.BottomLeftPoint.Y +
                    ((xCell.CellRectangle.Height.ConvertPxToFt_Vertical() - textNote.Height) / 2) +
                    textNote.Height,
                    tmpCoord.Z);
            }

            // As with rotated text, only the anchor is scaled, and only after every alignment
            // step.
            if (scale)
                textNote.Coord = textNote.Coord.TransformByViewScale(view);
            ReplaceWithRichText(textNote, xCell);
        }
    }

    /// <summary>
    /// Левый отступ текста внутри ячейки (от левой границы ячейки) с учётом уровня отступа ячейки
    /// </summary>
    /// <param name="xCell">Ячейка.</param>
    private static double GetLeftTextMargin(XCell xCell)
    {
        // Example: TextMargin 2 px, Indent 1 and IndentWidth 9 px give 11 px, converted to feet
        // with the horizontal factor.
        var table = xCell.XTable;
        return (table.TextMargin + (xCell.Indent * table.IndentWidth)).ConvertPxToFt_Horizontal();
    }

    /// <summary>
    /// Правый отступ текста внутри ячейки (от правой границы ячейки) с учётом ширины линии сетки и уровня отступа ячейки
    /// </summary>
    /// <param name="xCell">Ячейка.</param>
    private static double GetRightTextMargin(XCell xCell)
    {
        // Adds GridLineWidth to the left-margin sum, so with the same numbers and a 1 px grid line
        // the right margin is 12 px.
        var table = xCell.XTable;
        return (table.TextMargin + table.GridLineWidth + (xCell.Indent * table.IndentWidth)).ConvertPxToFt_Horizontal();
    }

    /// <summary>
    /// Pushes each endpoint along its ray from the view origin until its distance is Scale times
    /// larger. Scale 1 returns the line unchanged.
    /// </summary>
    private static Autodesk.Revit.DB.Line TransformByViewScale(this Autodesk.Revit.DB.Line line, View view)
    {
        if (view.Scale == 1)
            return line;
        var ipt = line.GetEndPoint(0);
        var jpt = line.GetEndPoint(1);
        bool firstForFirst;
        Autodesk.Revit.DB.XYZ focusPoint;
        Autodesk.Revit.DB.XYZ nextPoint;
        // The endpoint nearer the origin is processed as focusPoint. firstForFirst records which
        // endpoint that was, so the new line keeps the original start and end order.
        if (view.Origin.DistanceTo(ipt) < view.Origin.DistanceTo(jpt))
        {
            focusPoint = ipt;
            nextPoint = jpt;
            firstForFirst = true;
        }
        else
        {
            focusPoint = jpt;
            nextPoint = ipt;
            firstForFirst = false;
        }

        // Example: at scale 50, a point 0.1 ft from the origin gives realAlength 5 and dist 4.9,
        // so the point moves 4.9 ft outward to 5 ft.
        var a = (focusPoint - view.Origin).Normalize();
        var aLength = focusPoint.DistanceTo(view.Origin);
        var realAlength = aLength * view.Scale;
        var dist = realAlength - aLength;
        focusPoint += a * dist;

        a = (nextPoint - view.Origin).Normalize();
        aLength = nextPoint.DistanceTo(view.Origin);
        realAlength = aLength * view.Scale;
        dist = realAlength - aLength;
        nextPoint += a * dist;

        return firstForFirst
            ? Autodesk.Revit.DB.Line.CreateBound(focusPoint, nextPoint)
            : Autodesk.Revit.DB.Line.CreateBound(nextPoint, focusPoint);
    }

    /// <summary>
    /// Makes the same move for a single point, as used for text anchors and image positions; Scale
    /// 1 returns the point as is.
    /// </summary>
    private static Autodesk.Revit.DB.XYZ TransformByViewScale(this Autodesk.Revit.DB.XYZ pt, View view)
    {
        if (view.Scale == 1)
            return pt;
        var a = (pt - view.Origin).Normalize();
        var aLength = pt.DistanceTo(view.Origin);
        var realAlength = aLength * view.Scale;
        var dist = realAlength - aLength;
        pt += a * dist;
        return pt;
    }

    /// <summary>
    /// Корректирует ширину, если ширина текста была вычислена для двухстрочного текста, но текст оказался фактически однострочный
    /// </summary>
    /// <param name="textNote"></param>
    /// <param name="doc"></param>
    /// <param name="widthByCell">Признак того, что ширена вычислялась по ширине ячейки. 
    /// Если вычисление выполнялось по ширене ячейки, то корректировка не выполняется</param>
    /// <param name="wasCorrection">Выполняние корректировка</param>
    private static void TextWidthCorrection(
        Autodesk.Revit.DB.TextNote textNote,
        Autodesk.Revit.DB.Document doc,
        bool widthByCell,
        out bool wasCorrection)
    {
        // wasCorrection stays false unless the loop below actually widens the note.
        wasCorrection = false;
        if (widthByCell)
            return;
        var text = textNote.Text;
        // Text with a line break before its trailing breaks is meant to be multi-line and is left
        // alone. Trailing breaks alone do not count.
        if (text.TrimEnd("\n".ToCharArray()).Contains("\n") ||
            text.TrimEnd("\r\n".ToCharArray()).Contains("\r\n") ||
            text.TrimEnd("\r".ToCharArray()).Contains("\r"))
            return;
        // oneLine is the text size of the note's type. The note counts as wrapped while its height
        // exceeds two text sizes plus two 4 px gaps.
        var oneLine = textNote.TextNoteType.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.TEXT_SIZE).AsDouble();
        var height = textNote.Height;
        var gap = 4d.ConvertPxToFt_Vertical();
        var i = 1;
        // Each pass widens the note by 0.0001 ft and regenerates so that Height is current. i
        // stops the loop after 1000 passes, so at most about 0.1 ft is added.
        while (oneLine * 2 < height - (gap * 2))
        {
            i++;
            textNote.Width += .0001;
            doc.Regenerate();
            height = textNote.Height;
            wasCorrection = true;
            if (i > 1000)
                return;
        }
    }

    private static void InsertImage(
        XPicture picture,
        Autodesk.Revit.DB.Document doc,
        View view,
        List<Autodesk.Revit.DB.ImageType> existImageTypes,
        bool scaleByView,
        string excelFileName)
    {
        // A model with a local file gets the picture saved next to that file, and the image type
        // is told to delete it when removed. Otherwise the picture goes to a per-workbook folder
        // under the temporary directory and is kept.
        string imagePath;
        bool deleteFileAfterRemove;
        if (File.Exists(doc.PathName))
        {
            // For local models
            imagePath = picture.SaveToFolder(Path.GetDirectoryName(doc.PathName));
            deleteFileAfterRemove = true;
        }
        else
        {
            // For cloud models
            var directoryPath = Path.Combine(Constants.TemporaryDirectory, new ModPlusConnector().Name, excelFileName);
            Directory.CreateDirectory(directoryPath);
            imagePath = picture.SaveToFolder(directoryPath);
            deleteFileAfterRemove = false;
        }

        // An image type whose name equals the picture's file name is reused. Otherwise a new type
        // is created that links the saved file.
        var imageType = existImageTypes.FirstOrDefault(t => t.Name == picture.FileName) ??
            Autodesk.Revit.DB.ImageType.Create(
                doc, 
                new Autodesk.Revit.DB.ImageTypeOptions(
                    imagePath,
                    deleteFileAfterRemove,
                    Autodesk.Revit.DB.ImageTypeSource.Link));

        // Excel measures Top downward while Revit Y grows upward, so Top is negated.
        var coord = new Autodesk.Revit.DB.XYZ(picture.Left, -picture.Top, 0);
        if (scaleByView)
        {
            coord = coord.TransformByViewScale(view);
        }
        
        var placementOptions = new Autodesk.Revit.DB.ImagePlacementOptions(coord, Autodesk.Revit.DB.BoxPlacement.TopLeft);
        var instance = Autodesk.Revit.DB.ImageInstance.Create(doc, view, imageType.Id, placementOptions);
        var scaleX = picture.WidthScale;
        var scaleY = picture.HeightScale;
        // With ScaleByView, the scale factors are also multiplied by the view scale, matching the
        // position scaled above.
        if (scaleByView)
        {
            scaleX *= view.Scale;
            scaleY *= view.Scale;
        }
        
        // Proportions are locked only when both factors agree within 0.0001.
        instance.LockProportions = Math.Abs(scaleX - scaleY) < .0001;
        var beforeWidth = instance.Width;
        var beforeHeight = instance.Height;
        instance.WidthScale = scaleX;
        instance.HeightScale = scaleY;
        // The move shifts by half the change in each size, to the right for width and downward for
        // height. This returns the top-left corner to coord when resizing keeps the centre fixed.
        // Example: width 2 → 4 and height 1 → 3 give a move of (+1, −1).
        var deltaWidth = (beforeWidth - instance.Width) / 2;
        var deltaHeight = (beforeHeight - instance.Height) / 2;
        Autodesk.Revit.DB.ElementTransformUtils.MoveElement(doc, instance.Id, new Autodesk.Revit.DB.XYZ(-deltaWidth, deltaHeight, 0));
    }

    /// <summary>
    /// Получение откорректированной по доступному для текущего настроенного типа ширины значения
    /// </summary>
    /// <param name="textNote">Текстовое примечание</param>
    /// <param name="widthInFeet">Длина в футах, которая должна быть скорректирована по минмальной и максимальной ширине текста</param>
    private static double GetCorrectedByAllowableTextWidth(Autodesk.Revit.DB.TextNote textNote, double widthInFeet)
    {
        // Example: with an allowed range of 0.05–2 ft, 0.01 becomes 0.05, 3 becomes 2, and 1 stays
        // 1.
        var minWidth = textNote.GetMinimumAllowedWidth();
        if (widthInFeet < minWidth)
            return minWidth;
        var maxWidth = textNote.GetMaximumAllowedWidth();
        if (widthInFeet > maxWidth)
            return maxWidth;
        return widthInFeet;
    }

    private static void ReplaceWithRichText(Autodesk.Revit.DB.TextNote textNote, XCell xCell)
    {
        if (!xCell.HasRichText)
            return;

        // The runs are joined into one string, and each run's formatting is applied to its own
        // range. Example: runs "H", "2", "O" give ranges (0,1), (1,1) and (2,1), with subscript
        // set only on the second.
        var str = xCell.RichText.Aggregate(string.Empty, (current, xText) => current + xText.Text);
        var formatText = new Autodesk.Revit.DB.FormattedText(str);
        var current1 = 0;
        foreach (var xText in xCell.RichText)
        {
            var textRange = new Autodesk.Revit.DB.TextRange(current1, xText.Text.Length);
            // Subscript and superscript are only ever switched on, while bold, italic and
            // underline are set explicitly on every run.
            if (xText.XFont.VerticalAlignment == XLFontVerticalTextAlignmentValues.Subscript)
                formatText.SetSubscriptStatus(textRange, true);
            else if (xText.XFont.VerticalAlignment == XLFontVerticalTextAlignmentValues.Superscript)
                formatText.SetSuperscriptStatus(textRange, true);
            formatText.SetBoldStatus(textRange, xText.XFont.Bold);
            formatText.SetItalicStatus(textRange, xText.XFont.Italic);
            formatText.SetUnderlineStatus(textRange, xText.XFont.Underline);
            current1 += xText.Text.Length;
        }

        // The formatted text replaces the note's whole content, including the plain text given at
        // creation.
        textNote.SetFormattedText(formatText);
    }
}
