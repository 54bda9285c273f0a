/*
 * Builds and refreshes Revit views that reproduce an Excel range already read into an XTable,
 * either as graphics in a drafting view or legend (detail lines, filled regions, text notes,
 * images) or as a schedule whose body cells are sized, merged and styled. Each public DrawTable
 * overload opens one transaction on the active document, creates or fetches the target view,
 * passes it to the private schedule drawer or graphic drawer, then serializes an ExcelTable and
 * stores it on the view under the "fenlaLor" extensible key. The private drawers create elements
 * only inside that caller's transaction, advance the second progress bar, and record per-cell
 * failures in the ResultService instead of stopping. Other methods clear or delete such views,
 * rewrite or blank the stored string, and decide from a saved setting whether to activate a view
 * after import. When scale-by-view is on, every created point is pushed away from the view origin
 * by the view scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using ClosedXML.Excel;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using fenlaLor.Enums;
using fenlaLor.Model.ExcelToSchedule;
using fenlaLor.Model.ExcelToView;
using fenlaLor.Services.ExcelToSchedule;
using fenlaLor.Utils;
using fenlaLor.Utils.AppSettings;
using fenlaLor.View.ExcelToView;

namespace fenlaLor.Services.ExcelToView
{
    /// <summary>
    /// Stateless helper: every method reads the active document through ModPlus.UiApplication, so
    /// callers must run while a document is open in the UI.
    /// </summary>
    public static class DrawTableService
    {
        /// <summary>
        /// Empties a view in one transaction: for a schedule it strips body rows and columns, for
        /// any other view it deletes the categorized elements the collector finds in it.
        /// </summary>
        public static void ClearView(ElementId viewId)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Transaction(doc))
            {
                // The transaction name comes from a localized string looked up by key.
                t.Start(Language.GetItem("h22"));
                if (doc.GetElement(viewId) is ViewSchedule viewSchedule)
                {
                    // Only the Body section is touched; header sections of the schedule are left
                    // as they are.
                    var tableSectionData = viewSchedule.GetTableData().GetSectionData(SectionType.Body);
                    // Walks from high to low index so removing a row never shifts the indices
                    // still to be visited; it starts at LastRowNumber - 1, so the last row itself
                    // is not visited.
                    for (var i = tableSectionData.LastRowNumber - 1; i >= tableSectionData.FirstRowNumber; i--)
                    {
                        // Rows the schedule refuses to remove are skipped rather than raising an
                        // exception.
                        if (tableSectionData.CanRemoveRow(i))
                            tableSectionData.RemoveRow(i);
                    }

                    // Same downward walk for columns, starting one below LastColumnNumber.
                    for (var i = tableSectionData.LastColumnNumber - 1; i >= tableSectionData.FirstColumnNumber; i--)
                    {
                        if (tableSectionData.CanRemoveColumn(i))
                            tableSectionData.RemoveColumn(i);
                    }
                }
                else
                {
                    // The view-scoped collector plus the Category filter limits deletion to
                    // categorized elements found in this view; elements with a null category are
                    // kept.
                    var elements = new FilteredElementCollector(doc, viewId)
                        .Where(e => e.Category != null)
                        .Select(e => e.Id)
                        .ToList();
                    doc.Delete(elements);
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Post-import step: activates the view directly, asks first, or does nothing, depending on
        /// the stored AfterImportAction; a checked box in the dialog turns the user's answer into
        /// the new stored setting.
        /// </summary>
        public static void AskAndOpenView(View? view)
        {
            // A null view, or one whose name equals the active view's name, needs no switch.
            if (view == null || view.Name.Equals(ModPlus.UiApplication.ActiveUIDocument.Document.ActiveView.Name))
                return;

            // Any setting other than Open or Ask (such as DoNotOpen) falls through both branches
            // and leaves the active view unchanged.
            if (Settings.Settings.AfterImportAction == AfterImportAction.Open)
            {
                ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
            }
            else if (Settings.Settings.AfterImportAction == AfterImportAction.Ask)
            {
                var win = new AskOpenView();
                // ShowModal returns a nullable bool, so only an explicit true counts as consent;
                // false or null go to the else branch.
                if (ModPlus.ShowModal(win) == true)
                {
                    ModPlus.UiApplication.ActiveUIDocument.ActiveView = view;
                    // Remembering a "yes" stores Open, so later imports skip the dialog and
                    // activate directly.
                    if (win.ChkBox.IsChecked == true)
                        Settings.Settings.AfterImportAction = AfterImportAction.Open;
                }
                else
                {
                    // Remembering a "no" stores DoNotOpen, so later imports neither ask nor
                    // switch.
                    if (win.ChkBox.IsChecked == true)
                        Settings.Settings.AfterImportAction = AfterImportAction.DoNotOpen;
                }
            }
        }

        /// <summary>
        /// Deletes a view. When other views are open it closes the matching UI view and deletes
        /// inside a transaction; when this is the only open view it first activates another plan
        /// view, because the document always needs a view on screen.
        /// </summary>
        public static void RemoveView(ElementId viewId)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            // Element is fetched only to compare its Id with the open UI views; the
            // null-conditional keeps a missing element from throwing there.
            var element = doc.GetElement(viewId);

            // Можно удалить только вид на котором не открыты другие виды
            if (ModPlus.UiApplication.ActiveUIDocument.GetOpenUIViews().Count > 1)
            {
                using (var t = new Transaction(doc))
                {
                    t.Start(Language.GetItem("h23"));

                    // Any open UI view showing the target is closed before deletion inside the
                    // same transaction.
                    foreach (var openUIView in ModPlus.UiApplication.ActiveUIDocument.GetOpenUIViews())
                    {
                        if (openUIView.ViewId == element?.Id)
                            openUIView.Close();
                    }

                    // Deletion by id follows the close.
                    doc.Delete(viewId);
                    t.Commit();
                }
            }
            else
            {
                // Отображается только один вид, необходимо открыть другой вид и после чего удалить текущий
                var viewPlan = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewPlan))
                    .Where(v => !((View)v).IsTemplate)
                    .Cast<ViewPlan>()
                    .FirstOrDefault();
                // When the project has no non-template plan view, nothing is activated and the
                // view is not deleted.
                if (viewPlan != null)
                {
                    // Activating a different view happens before the transaction starts, leaving
                    // the target view no longer active when it is deleted.
                    ModPlus.UiApplication.ActiveUIDocument.ActiveView = viewPlan;

                    using (var t = new Transaction(doc))
                    {
                        t.Start(Language.GetItem("h23"));

                        doc.Delete(viewId);
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the serialized table description stored on the table's view so the data read
        /// back later matches the current ExcelTable state; needs its own transaction because it
        /// changes the element.
        /// </summary>
        public static void UpdateExtensibleData(ExcelTable table)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Transaction(doc))
            {
                t.Start(Language.GetItem("h24"));

                var viewSchedule = doc.GetElement(table.ViewId);
                // The "fenlaLor" key must match the key the DrawTable overloads write, otherwise
                // the data is stored under a different entry.
                viewSchedule.SetExtParameter("fenlaLor", table.GetStringForExtensibleStorage());

                t.Commit();
            }
        }

        /// <summary>
        /// Blanks the stored description by writing an empty string under the same "fenlaLor" key,
        /// inside its own transaction.
        /// </summary>
        public static void ClearExtensableData(ExcelTable table)
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            using (var t = new Transaction(doc))
            {
                t.Start(Language.GetItem("h24"));

                var viewSchedule = doc.GetElement(table.ViewId);
                viewSchedule.SetExtParameter("fenlaLor", string.Empty);

                t.Commit();
            }
        }

        /// <summary>
        /// Creates a new view of the requested type, names it, draws the table into it, and stores
        /// the describing ExcelTable on it. On any exception the error is shown, both results are
        /// null, and the transaction is disposed without Commit, so Revit rolls back everything
        /// created.
        /// </summary>
        public static View? DrawTable(NewView newView, XTable xTable, IProgressWindow? progressWindow,
            ResultService resultService, out ExcelTable? excelTable)
        {
            View? view;
            try
            {
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                using (var t = new Transaction(doc))
                {
                    t.Start(Language.GetItem("h21"));
                    // Drafting views come from the document's drafting view family type.
                    if (newView.ViewType == AvailableViewType.DraftingView)
                    {
                        var viewFamilyType = doc.GetDraftingViewFamilyType();
                        view = ViewDrafting.Create(doc, viewFamilyType.Id);
                    }
                    else if (newView.ViewType == AvailableViewType.Legend)
                    {
                        // Legends are made by duplicating the first legend that permits
                        // duplication; First throws when the project has none, which lands in the
                        // catch block and returns null.
                        var legendTemplate = new FilteredElementCollector(doc)
                            .OfClass(typeof(View))
                            .OfType<View>()
                            .First(v =>
                                v.ViewType == ViewType.Legend && v.CanViewBeDuplicated(ViewDuplicateOption.Duplicate));
                        var duplicateId = legendTemplate.Duplicate(ViewDuplicateOption.Duplicate);
                        view = (View)doc.GetElement(duplicateId);
                    }
                    else if (newView.ViewType == AvailableViewType.Schedule)
                    {
                        // Schedules are created on the Generic Model category; the private
                        // schedule drawer then adds or reuses a field and builds the body.
                        view = ViewSchedule.CreateSchedule(doc,
                            Category.GetCategory(doc, BuiltInCategory.OST_GenericModel).Id);
                    }
                    else
                    {
                        // Any other AvailableViewType value is rejected; the catch turns this into
                        // a shown error and a null result.
                        throw new ArgumentOutOfRangeException(nameof(newView.ViewType), newView.ViewType, null);
                    }

                    // Setting Name throws if the name is already taken, which also ends in the
                    // catch and a rollback.
                    view.Name = newView.Name;

                    if (newView.ViewType == AvailableViewType.Schedule)
                    {
                        // Schedules take no scale, so only the graphic path uses Scale and
                        // ScaleByView.
                        DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                    }
                    else
                    {
                        // Scale is set before drawing because TransformByViewScale reads
                        // view.Scale when scale-by-view is on.
                        view.Scale = newView.Scale;
                        DrawTable(view, xTable, newView.ScaleByView, progressWindow, resultService);
                    }

                    // ExcelTable captures the source file, sheet, range and the scale mode so a
                    // later refresh can redraw the view the same way.
                    excelTable = new ExcelTable(
                        view,
                        view.Name,
                        xTable.SourceFileName,
                        xTable.ExcelSheetName,
                        xTable.ImportRange,
                        xTable.ImportRangeAddress,
                        newView.ScaleByView);
                    // Stored inside the same transaction, so the view and its description are
                    // committed or rolled back together.
                    view.SetExtParameter("fenlaLor", excelTable.GetStringForExtensibleStorage());

                    t.Commit();
                }
            }
            catch (Exception exception)
            {
                // Shows the exception to the user instead of rethrowing; callers learn of the
                // failure only through the null results.
                exception.ShowInExceptionBox();
                excelTable = null;
                view = null;
            }

            return view;
        }

        /// <summary>
        /// Redraws into an existing view, changing its scale only when the user altered it, then
        /// stores a fresh ExcelTable. On failure the error is shown, excelTable is null and the
        /// uncommitted transaction rolls back.
        /// </summary>
        public static void DrawTable(ExistView existView, XTable xTable, IProgressWindow? progressWindow,
            ResultService resultService, out ExcelTable? excelTable)
        {
            try
            {
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                using (var t = new Transaction(doc))
                {
                    t.Start(Language.GetItem("h21"));
                    // The cast assumes the id names a View; for the schedule branch the existing
                    // view must be a ViewSchedule.
                    var view = (View)doc.GetElement(existView.ViewId);
                    // Branching uses the type recorded in ExistView, not the Revit view's own
                    // type.
                    if (existView.ViewType == AvailableViewType.Schedule)
                    {
                        DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                    }
                    else
                    {
                        // Leaving the scale alone when unchanged avoids an extra view
                        // modification.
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

                    view.SetExtParameter("fenlaLor", excelTable.GetStringForExtensibleStorage());
                    t.Commit();
                }
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
                excelTable = null;
            }
        }

        /// <summary>
        /// Refreshes a view previously drawn from Excel, using the ExcelTable stored for it; unlike
        /// the other overloads this one picks the drawer from the Revit view type and reuses the
        /// stored ScaleByView.
        /// </summary>
        public static void DrawTable(XTable xTable, ExcelTable excelTable, IProgressWindow progressWindow, ResultService resultService)
        {
            // The whole refresh runs through SafeExecute.Execute rather than a local try/catch.
            SafeExecute.Execute(() =>
            {
                var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                using (var t = new Transaction(doc))
                {
                    t.Start(Language.GetItem("h21"));
                    var view = (View)doc.GetElement(excelTable.ViewId);

                    if (view.ViewType == ViewType.Schedule)
                    {
                        DrawTable((ViewSchedule)view, xTable, progressWindow, resultService);
                    }
                    else
                    {
                        DrawTable(view, xTable, excelTable.ScaleByView, progressWindow, resultService);
                    }

                    // Status and date are updated before serializing, so the stored string carries
                    // the refresh result.
                    excelTable.TableStatus = TableStatus.Ok;
                    excelTable.DateCreation = DateTime.Now;
                    view.SetExtParameter("fenlaLor", excelTable.GetStringForExtensibleStorage());
                    t.Commit();
                }
            });
        }

        /// <summary>
        /// Draws the table as graphics into a drafting view or legend: for every cell, detail lines
        /// for its borders, and for cells that are not border-only also a filled region and a text
        /// note; images are inserted afterwards. Needs an open transaction on the view's document.
        /// </summary>
        private static void DrawTable(
            View view,
            XTable xTable,
            bool scaleByView, 
            IProgressWindow progressWindow,
            ResultService resultService)
        {
            var doc = view.Document;
            List<ImageType> imageTypesFromDoc;
            // Existing image types are collected only when there are pictures, so they can be
            // matched by name in InsertImage instead of creating duplicates.
            if (xTable.Pictures.Count > 0)
            {
                imageTypesFromDoc = new FilteredElementCollector(doc)
                    .OfClass(typeof(ImageType))
                    .OfType<ImageType>()
                    .ToList();
            }
            else
            {
                imageTypesFromDoc = new List<ImageType>();
            }

            // One counter covers cells and pictures, so i keeps counting through both loops; e.g.
            // 40 cells and 2 pictures give a maximum of 42 and values 1..42.
            progressWindow.SetSecondProgressMaximum(xTable.Cells.Count + xTable.Pictures.Count);
            // One instance of each type service is created per draw and passed to every cell.
            var textTypeService = new TextTypeService(doc);
            var filledRegionTypeService = new FilledRegionTypeService(doc);
            var lineStyleService = new LineStyleService(doc);
            int i = 0;
            foreach (var xCell in xTable.Cells)
            {
                try
                {
                    i++;
                    progressWindow.SetSecondProgressValue(i);
                    // CellBorderLines turns the cell's rectangle and border settings into separate
                    // lines and corner points, used for border lines, the fill outline and text
                    // placement.
                    var cellBorderLines = new CellBorderLines(xCell.Borders, xCell);
                    CreateBorderLines(cellBorderLines, doc, view, lineStyleService, xCell, scaleByView);

                    // Border-only cells contribute lines, but no fill and no text.
                    if (!xCell.IsForBorderCreation)
                    {
                        // Fill
                        var linesForFill = cellBorderLines.GetLinesForCurveLoop();
                        // A null list means no fill outline is available for the cell, so no
                        // region is created.
                        if (linesForFill != null)
                        {
                            if (scaleByView)
                            {
                                // Lines are replaced in place with scaled copies before being put
                                // into the loop; Line objects are immutable, hence the
                                // reassignment.
                                for (int j = 0; j < linesForFill.Count; j++)
                                {
                                    linesForFill[j] = linesForFill[j].TransformByViewScale(view);
                                }
                            }

                            // Lines are appended in list order, and CurveLoop.Append requires each
                            // line to start where the previous one ended.
                            CurveLoop curveLoop = new CurveLoop();
                            foreach (var line in linesForFill)
                            {
                                curveLoop.Append(line);
                            }

                            // The filled region type is chosen per cell, driven by the cell's
                            // fill.
                            FilledRegion.Create(doc,
                                filledRegionTypeService.GetSuitableType(xCell).Id,
                                view.Id,
                                new List<CurveLoop> { curveLoop });
                        }

                        // Text
                        CreateText(cellBorderLines, xCell, doc, view, textTypeService, scaleByView);
                    }
                }
                catch (Exception e)
                {
                    // A failing cell is logged with its address and the localized message, and
                    // drawing continues with the next cell.
                    resultService.Add($"{Language.GetItem("m16")}: {e.Message}", xCell.CellAddress, ResultItemType.Error);
                }
            }

            // Images
            foreach (var xPicture in xTable.Pictures)
            {
                // Image failures are shown in an exception box instead of the result list, but
                // also do not stop the loop.
                try
                {
                    i++;
                    progressWindow.SetSecondProgressValue(i);
                    // Only the Excel file name (no folder) is passed; InsertImage uses it as a
                    // subfolder name for unsaved projects.
                    InsertImage(xPicture, doc, view, imageTypesFromDoc, scaleByView, Path.GetFileName(xTable.SourceFileName));
                }
                catch (Exception e)
                {
                    e.ShowInExceptionBox();
                }
            }
        }

        /// <summary>
        /// Builds the table inside a schedule body: one field filtered so no elements are listed,
        /// headers hidden, enough rows and columns inserted, then every cell sized, filled with
        /// text, merged and styled. Needs an open transaction.
        /// </summary>
        private static void DrawTable(
            ViewSchedule viewSchedule,
            XTable xTable,
            IProgressWindow progressWindow,
            ResultService resultService)
        {
            var doc = viewSchedule.Document;
            var lineStyleService = new LineStyleService(doc);
            ScheduleDefinition definition = viewSchedule.Definition;
            TableData tableData = viewSchedule.GetTableData();
            TableSectionData tableSectionData = tableData.GetSectionData(SectionType.Body);

            // Получим существующее или создадим свое поле расписания
            var field = GetOrCreateField(definition);

            // Удаляем существующие фильтры
            definition.ClearFilters();

            /* Добавляем фильтр для того, чтобы в расписании не выводились элементы
             * Тем самым мы исключаем их выбор при нажатии на элемент в расписании,
             * так как для этого придется предварительно открыть диалоговое 
             * окно с указанием фильтра, который мы сейчас укажем
             * Это, конечно, себя никак не обезопасит, но даст больший шанс
             */
            ScheduleFilter scheduleFilter = new ScheduleFilter(field.FieldId, ScheduleFilterType.NotEqual, "ModPlus rule!");
            // The filter compares the field value to a fixed text, so only elements whose value
            // differs from it are listed.
            definition.AddFilter(scheduleFilter);

            // Определяем количество столбцов, необходимое для предварительного создания требуемого количества столбцов
            var firstRow = xTable.Cells.Where(c => !c.IsForBorderCreation).GroupBy(c => c.RowNumber).First();
            // The first group is the row of the first non-border cell in Cells order, not
            // necessarily row 1; summing its cell widths gives the total width in pixels.
            double pictureWidth = firstRow.Sum(c => c.CellRectangle.Width);
            // Horizontal pixels are converted to feet before setting the field's column width.
            field.GridColumnWidth = UnitConverters.ConvertPxToFt_Horizontal(pictureWidth);

            // Убираем строку с заголовком
            definition.ShowHeaders = false;

            // Узнаем общее количество строк и столбцов
            int rowsCount = xTable.Cells.Select(c => c.RowNumber).Max() - 1;
            // The highest 1-based row and column numbers minus one give the counts to insert; e.g.
            // a range with columns 1..5 and rows 1..8 inserts 4 columns and 7 rows.
            int columnsCount = xTable.Cells.Select(c => c.ColumnNumber).Max() - 1;

            // Предварительно создаем требуемое количество строк и столбцов
            for (int i = 0; i < columnsCount; i++)
            {
                // Always inserting at index 0 just grows the body; content is written by index
                // afterwards, so where the blank columns go does not matter.
                tableSectionData.InsertColumn(0);
            }
            for (int i = 0; i < rowsCount; i++)
            {
                tableSectionData.InsertRow(0);
            }

            // The maximum includes pictures, but this drawer handles only cells, so the bar does
            // not reach the maximum when pictures exist.
            progressWindow.SetSecondProgressMaximum(xTable.Cells.Count + xTable.Pictures.Count);

            // Для работы с расписанием сначала необходимо объединить ячейки, после - настроить
            int cellIndex = 0;
            // OrderBy on a bool puts false first and is stable, so all content cells (sizing,
            // text, merging) are handled before border-only cells, and each group keeps its
            // original order.
            foreach (XCell xCell in xTable.Cells.OrderBy(c => c.IsForBorderCreation))
            {
                try
                {
                    // The progress value is set before incrementing, so it runs 0..Count-1.
                    progressWindow.SetSecondProgressValue(cellIndex);
                    cellIndex++;
                    // Excel numbers are 1-based, table section indices are 0-based.
                    int rowNumber = xCell.RowNumber - 1;
                    int columnNumber = xCell.ColumnNumber - 1;
                    if (!xCell.IsForBorderCreation)
                    {
                        // Clearing first removes text left over from an earlier draw of the same
                        // schedule.
                        tableSectionData.ClearCell(rowNumber, columnNumber);

                        if (!string.IsNullOrEmpty(xCell.Text.Text))
                            tableSectionData.SetCellText(rowNumber, columnNumber, xCell.Text.Text);
                        // Width and height are set for every content cell, so for cells sharing a
                        // column or row the last one processed wins.
                        tableSectionData.SetColumnWidth(columnNumber,
                            UnitConverters.ConvertPxToFt_Horizontal(xCell.CellRectangle.Width));
                        tableSectionData.SetRowHeight(rowNumber,
                            xCell.CellRectangle.Height.ConvertPxToFt_Vertical());
                        if (xCell.IsMerged)
                        {
                            // The merge spans RowsCount by ColumnsCount cells; e.g. Excel row 3,
                            // column 2 with 2 rows and 3 columns gives zero-based rows 2..3 and
                            // columns 1..3.
                            tableSectionData.MergeCells(new TableMergedCell(rowNumber, columnNumber,
                                rowNumber + xCell.RowsCount - 1, columnNumber + xCell.ColumnsCount - 1));
                        }

                        // Without allowing overrides on this cell, the style set below would not
                        // apply.
                        tableSectionData.AllowOverrideCellStyle(rowNumber, columnNumber);
                    }

                    // The left neighbour is looked up by address, since in a schedule a shared
                    // edge can carry only one line and the left cell's right border may define it.
                    XCell? leftXCell = null;
                    if (xCell.ColumnNumber > 1)
                    {
                        var cell = xCell;
                        leftXCell = xTable.Cells.FirstOrDefault(x => x.InAdress(cell.RowNumber, cell.ColumnNumber - 1));
                    }

                    XCell? upperXCell = null;
                    if (xCell.RowNumber > 1)
                    {
                        // Same lookup for the cell above, whose bottom border may define this
                        // cell's top edge.
                        upperXCell = xTable.Cells.FirstOrDefault(x => x.InAdress(xCell.RowNumber - 1, xCell.ColumnNumber));
                    }

                    var tableCellStyle = FillCellStyle(
                        tableSectionData.GetTableCellStyle(rowNumber, columnNumber),
                        xCell,
                        leftXCell,
                        upperXCell,
                        lineStyleService);

                    // The style is read, changed and written back for the same cell, so earlier
                    // settings not touched by FillCellStyle are kept.
                    tableSectionData.SetCellStyle(rowNumber, columnNumber, tableCellStyle);
                }
                catch (Exception e)
                {
                    // Failures are logged per cell with its address; processing continues.
                    resultService.Add($"{Language.GetItem("m16")}: {e.Message}", xCell.CellAddress, ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Returns the schedule's first field, adding an instance field for the Comments parameter
        /// when the schedule has none, so callers always get a field to size and filter on.
        /// </summary>
        private static ScheduleField GetOrCreateField(ScheduleDefinition definition)
        {
            if (definition.GetFieldCount() == 0)
            {
                // Устанавливаем в качестве группирования параметр, который точно существует
                definition.AddField(ScheduleFieldType.Instance,
                    new ElementId(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS));
            }

            return definition.GetField(0);
        }

        /// <summary>
        /// Applies Excel borders, fill, font and alignment to a schedule cell style and marks each
        /// set property as overridden. Border-only cells get only the four borders.
        /// </summary>
        private static TableCellStyle FillCellStyle(
            TableCellStyle style,
            XCell xCell,
            XCell? leftXCell, 
            XCell? upperXCell,
            LineStyleService lineStyleService)
        {
            // All four border sides are always overridden, so a side with no Excel border is drawn
            // with no line rather than the schedule default.
            var overrideOptions = style.GetCellStyleOverrideOptions();
            overrideOptions.BorderLeftLineStyle = true;
            overrideOptions.BorderTopLineStyle = true;
            overrideOptions.BorderRightLineStyle = true;
            overrideOptions.BorderBottomLineStyle = true;

            // A left neighbour's right border takes precedence over this cell's own left border;
            // if neither is set, InvalidElementId means no line.
            if (leftXCell != null && leftXCell.Borders.RightBorder != XLBorderStyleValues.None)
            {
                var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                    leftXCell.Borders.RightBorder,
                    leftXCell.Borders.RightBorderColor,
                    xCell.XTable);

                // Schedule borders take a line style id, so the category of the found
                // GraphicsStyle is used.
                style.BorderLeftLineStyle = graphicStyle.GraphicsStyleCategory.Id;
            }
            else
            {
                if (xCell.Borders.LeftBorder != XLBorderStyleValues.None)
                {
                    var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                        xCell.Borders.LeftBorder,
                        xCell.Borders.LeftBorderColor,
                        xCell.XTable);

                    style.BorderLeftLineStyle = graphicStyle.GraphicsStyleCategory.Id;
                }
                else
                {
                    style.BorderLeftLineStyle = ElementId.InvalidElementId;
                }
            }

            // Same precedence for the top edge: the upper neighbour's bottom border wins over this
            // cell's own top border.
            if (upperXCell != null && upperXCell.Borders.BottomBorder != XLBorderStyleValues.None)
            {
                var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                    upperXCell.Borders.BottomBorder,
                    upperXCell.Borders.BottomBorderColor,
                    xCell.XTable);

                style.BorderTopLineStyle = graphicStyle.GraphicsStyleCategory.Id;
            }
            else
            {
                if (xCell.Borders.TopBorder != XLBorderStyleValues.None)
                {
                    var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                        xCell.Borders.TopBorder,
                        xCell.Borders.TopBorderColor,
                        xCell.XTable);

                    style.BorderTopLineStyle = graphicStyle.GraphicsStyleCategory.Id;
                }
                else
                {
                    style.BorderTopLineStyle = ElementId.InvalidElementId;
                }
            }
            
            // Right and bottom edges come only from this cell; the neighbour on that side applies
            // them as its left and top.
            if (xCell.Borders.RightBorder != XLBorderStyleValues.None)
            {
                var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.RightBorder,
                    xCell.Borders.RightBorderColor,
                    xCell.XTable);

                style.BorderRightLineStyle = graphicStyle.GraphicsStyleCategory.Id;
            }
            else
            {
                style.BorderRightLineStyle = ElementId.InvalidElementId;
            }

            if (xCell.Borders.BottomBorder != XLBorderStyleValues.None)
            {
                var graphicStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.BottomBorder,
                    xCell.Borders.BottomBorderColor,
                    xCell.XTable);

                style.BorderBottomLineStyle = graphicStyle.GraphicsStyleCategory.Id;
            }
            else
            {
                style.BorderBottomLineStyle = ElementId.InvalidElementId;
            }

            // Border-only cells return here, so their text, font and fill are never touched.
            if (xCell.IsForBorderCreation)
            {
                style.SetCellStyleOverrideOptions(overrideOptions);
                return style;
            }

            overrideOptions.BackgroundColor = true;
            // Excel colours are converted to Revit colours for background and text.
            style.BackgroundColor = xCell.Fill.BackgroundColor.ToRevitColor();

            overrideOptions.Font = true;
            style.FontName = xCell.Text.XFont.Name;

            overrideOptions.FontSize = true;
            style.TextSize = xCell.Text.XFont.Size;

            overrideOptions.FontColor = true;
            style.TextColor = xCell.Text.XFont.Color.ToRevitColor();

            overrideOptions.Bold = true;
            style.IsFontBold = xCell.Text.XFont.Bold;

            overrideOptions.Italics = true;
            style.IsFontItalic = xCell.Text.XFont.Italic;

            overrideOptions.Underline = true;
            style.IsFontUnderline = xCell.Text.XFont.Underline;

            overrideOptions.HorizontalAlignment = true;
            // Center and Right map directly; every other Excel horizontal value (General, Left,
            // Justify, Fill, Distributed...) becomes Left.
            switch (xCell.HorizontalAlignment)
            {
                case CellRepresentorHorizontalAlignment.Center:
                    style.FontHorizontalAlignment = HorizontalAlignmentStyle.Center;
                    break;
                case CellRepresentorHorizontalAlignment.Right:
                    style.FontHorizontalAlignment = HorizontalAlignmentStyle.Right;
                    break;
                default:
                    style.FontHorizontalAlignment = HorizontalAlignmentStyle.Left;
                    break;
            }

            overrideOptions.VerticalAlignment = true;
            // Center maps to Middle and Top to Top; everything else, including General and
            // Distributed, becomes Bottom.
            switch (xCell.VerticalAlignment)
            {
                case CellRepresentorVerticalAlignment.Center:
                    style.FontVerticalAlignment = VerticalAlignmentStyle.Middle;
                    break;
                case CellRepresentorVerticalAlignment.Top:
                    style.FontVerticalAlignment = VerticalAlignmentStyle.Top;
                    break;
                default:
                    style.FontVerticalAlignment = VerticalAlignmentStyle.Bottom;
                    break;
            }

            // Override flags are written back last, after all values they refer to have been set.
            style.SetCellStyleOverrideOptions(overrideOptions);

            return style;
        }

        /// <summary>
        /// Draws detail lines for a cell's borders in the view, each with a line style matched to
        /// the Excel border style and colour. Merged cells are skipped here entirely.
        /// </summary>
        private static void CreateBorderLines(
            CellBorderLines cellBorderLines,
            Document doc,
            View view,
            LineStyleService lineStyleService,
            XCell xCell,
            bool scaleByView)
        {
            if (xCell.IsMerged)
                return;

            if (cellBorderLines.TopLine != null)
            {
                // A null side means CellBorderLines produced no line for it; with scale-by-view
                // the line is scaled about the view origin first.
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.TopLine.TransformByViewScale(view) : cellBorderLines.TopLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.TopBorder,
                    xCell.Borders.TopBorderColor,
                    xCell.XTable);
            }

            if (cellBorderLines.LeftLine != null)
            {
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.LeftLine.TransformByViewScale(view) : cellBorderLines.LeftLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.LeftBorder,
                    xCell.Borders.LeftBorderColor,
                    xCell.XTable);
            }

            if (cellBorderLines.RightLine != null)
            {
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.RightLine.TransformByViewScale(view) : cellBorderLines.RightLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.RightBorder,
                    xCell.Borders.RightBorderColor,
                    xCell.XTable);
            }

            if (cellBorderLines.BottomLine != null)
            {
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.BottomLine.TransformByViewScale(view) : cellBorderLines.BottomLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.BottomBorder,
                    xCell.Borders.BottomBorderColor,
                    xCell.XTable);
            }

            if (cellBorderLines.DiagonalDownLine != null)
            {
                // Both diagonals use the single Diagonal border style and colour, since Excel
                // stores only one for both directions.
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.DiagonalDownLine.TransformByViewScale(view) : cellBorderLines.DiagonalDownLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.DiagonalBorder,
                    xCell.Borders.DiagonalBorderColor,
                    xCell.XTable);
            }

            if (cellBorderLines.DiagonalUpLine != null)
            {
                var line = doc.Create.NewDetailCurve(view, scaleByView ? cellBorderLines.DiagonalUpLine.TransformByViewScale(view) : cellBorderLines.DiagonalUpLine);
                line.LineStyle = lineStyleService.GetSuitableGraphicStyle(
                    xCell.Borders.DiagonalBorder,
                    xCell.Borders.DiagonalBorderColor,
                    xCell.XTable);
            }
        }

        /// <summary>
        /// Places the cell's text as a text note, choosing insertion point and note alignment from
        /// the Excel alignments and rotation, fitting the width, then applying scale-by-view and
        /// rich-text formatting in that order.
        /// </summary>
        private static void CreateText(
            CellBorderLines cellBorderLines,
            XCell xCell,
            Document doc,
            View view,
            TextTypeService textTypeService,
            bool scale)
        {
            // Cells whose text model says no note can be created get none.
            if (!xCell.Text.CanCreateTextNote())
                return;

            TextNoteOptions textNoteOptions = new TextNoteOptions
            {
                TypeId = textTypeService.GetSuitableType(xCell).Id,
                // Все равно пишем по центру
                HorizontalAlignment = HorizontalTextAlignment.Center
            };
            
            // Rotation of +90 and -90 both lead to a 90 degree rotation; other angles are placed
            // as horizontal text.
            if (Math.Abs(xCell.TextRotation) == 90)
            {
                textNoteOptions.Rotation = 90.DegreeToRadian();

                // PickPoint - могут меняться относительно выбранной вершины
                var startPoint = cellBorderLines.TopLeftPoint;
                
                // Для правильного выравнивания сдвигаем на половину ширины текста
                bool correctCoordFlag = false;
                double widthForCorrectCoord = double.NaN;
                // Right-aligned text is handled only by this block; Center and Distributed enter
                // both this block and the next, and the next one overwrites the point and
                // alignments set here.
                if (xCell.HorizontalAlignment is CellRepresentorHorizontalAlignment.Center or
                    CellRepresentorHorizontalAlignment.Distributed or
                    CellRepresentorHorizontalAlignment.Right)
                {
                    // For rotated text the note's vertical alignment works across the cell width
                    // and its horizontal alignment along the cell height, which is why Excel
                    // horizontal values set VerticalAlignment here.
                    textNoteOptions.VerticalAlignment = VerticalTextAlignment.Middle;

                    if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.General or
                        CellRepresentorVerticalAlignment.Justify or
                        CellRepresentorVerticalAlignment.Bottom)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Left;
                        startPoint = cellBorderLines.BottomRightPoint;
                    }
                    if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Center)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Center;
                        // Vertical centre: right edge X, Y midway between the top and bottom
                        // corners.
                        startPoint = new XYZ(cellBorderLines.TopRightPoint.X,
                            (cellBorderLines.TopRightPoint.Y + cellBorderLines.BottomRightPoint.Y) / 2, cellBorderLines.TopRightPoint.Z);
                    }
                    if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Top)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Right;
                        startPoint = cellBorderLines.TopRightPoint;
                    }
                }

                // Left-aligned text uses only this block. General, Justify and Fill enter neither
                // block and keep the top-left point with centred note alignment.
                if (xCell.HorizontalAlignment is CellRepresentorHorizontalAlignment.Center or
                    CellRepresentorHorizontalAlignment.Distributed or
                    CellRepresentorHorizontalAlignment.Left)
                {
                    if (xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Left)
                    {
                        textNoteOptions.VerticalAlignment = VerticalTextAlignment.Top;
                    }
                    else
                    {
                        textNoteOptions.VerticalAlignment = VerticalTextAlignment.Bottom;
                        correctCoordFlag = true;
                        // Half the cell width; e.g. bottom corners at X = 10 and X = 14 give a 2
                        // ft shift to the right after creation.
                        widthForCorrectCoord = (cellBorderLines.BottomRightPoint.X - cellBorderLines.BottomLeftPoint.X) / 2;
                    }

                    if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.General or
                        CellRepresentorVerticalAlignment.Justify or
                        CellRepresentorVerticalAlignment.Bottom)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Left;
                        startPoint = cellBorderLines.BottomLeftPoint;
                    }
                    if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Center)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Center;
                        // Same vertical centre as above but on the left edge.
                        startPoint = new XYZ(cellBorderLines.BottomLeftPoint.X,
                            (cellBorderLines.TopRightPoint.Y + cellBorderLines.BottomRightPoint.Y) / 2, cellBorderLines.BottomLeftPoint.Z);
                    }
                    if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Top)
                    {
                        textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Right;
                        startPoint = cellBorderLines.TopLeftPoint;
                    }
                }

                var textNote = TextNote.Create(doc, view.Id, startPoint, xCell.Text.Text, textNoteOptions);

                // Width is applied only when it is derived from the cell; otherwise the note keeps
                // its default width.
                var textWidthInFeet = xCell.GetTextWidthInFeet(false, out var widthByCell);
                if (widthByCell)
                    textNote.Width = GetCorrectedByAllowableTextWidth(textNote, textWidthInFeet);

                // The shift runs after the width is set and before scaling, so it is in unscaled
                // cell coordinates.
                if (correctCoordFlag && !double.IsNaN(widthForCorrectCoord))
                {
                    var vector = XYZ.BasisX * widthForCorrectCoord;
                    ElementTransformUtils.MoveElement(doc, textNote.Id, vector);
                }

                // Coord is scaled after all placement steps so the whole note moves as one point.
                if (scale)
                    textNote.Coord = textNote.Coord.TransformByViewScale(view);
                
                // Rich-text formatting is applied last, after position and width are final.
                textNote.ReplaceWithRichText(xCell);
            }
            else
            {
                // Default start is the midpoint of the top edge, used for Center, Distributed and
                // any value not handled below.
                var startPoint = new XYZ((cellBorderLines.TopLeftPoint.X + cellBorderLines.TopRightPoint.X) / 2.0,
                    cellBorderLines.TopLeftPoint.Y,
                    cellBorderLines.TopLeftPoint.Z);
                if (xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Left ||
                    xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.General ||
                    xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Justify ||
                    xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Fill)
                {
                    textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Left;
                    // Left-type alignments start at the top-left corner shifted right by the left
                    // margin and indent.
                    startPoint = new XYZ(cellBorderLines.TopLeftPoint.X + GetLeftTextMargin(xCell),
                        cellBorderLines.TopLeftPoint.Y,
                        cellBorderLines.TopLeftPoint.Z);
                }
                else if (xCell.HorizontalAlignment == CellRepresentorHorizontalAlignment.Right)
                {
                    textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Right;
                    // Right alignment starts at the top-right corner shifted left by the right
                    // margin, which also includes the grid line width.
                    startPoint = new XYZ(cellBorderLines.TopRightPoint.X - GetRightTextMargin(xCell),
                        cellBorderLines.TopRightPoint.Y,
                        cellBorderLines.TopRightPoint.Z);
                }

                var textNote = TextNote.Create(doc, view.Id, startPoint, xCell.Text.Text, textNoteOptions);
                
                // The width from the cell text is clamped to what Revit allows for this note.
                textNote.Width = GetCorrectedByAllowableTextWidth(textNote, xCell.GetTextWidthInFeet(true, out var widthByCell));

                // There are possible a problem with width by multi line text
                doc.Regenerate();
                TextWidthCorrection(textNote, doc, widthByCell, out bool widthCorrected);
                // Widening a centred note moves its edges, so X is reset to the cell's horizontal
                // midpoint.
                if (widthCorrected && textNote.HorizontalAlignment == HorizontalTextAlignment.Center)
                {
                    var correctCoord = textNote.Coord;
                    textNote.Coord = new XYZ((cellBorderLines.TopLeftPoint.X + cellBorderLines.TopRightPoint.X) / 2.0,
                        correctCoord.Y,
                        correctCoord.Z);
                }

                // For right-aligned notes the X is reset to the inner right edge after widening.
                if (widthCorrected && textNote.HorizontalAlignment == HorizontalTextAlignment.Right)
                {
                    var correctCoord = textNote.Coord;
                    textNote.Coord = new XYZ(cellBorderLines.TopRightPoint.X - GetRightTextMargin(xCell),
                        correctCoord.Y,
                        correctCoord.Z);
                }

                // При вертикальном выравнивании "по низу" координата текстовой заметки совпадает с 
                // координатой нижней левой грани ячейки. Чтобы этого избежать сдвинем координату по Y вверх
                if (xCell.VerticalAlignment == CellRepresentorVerticalAlignment.Bottom)
                {
                    var correctCoord = textNote.Coord;
                    textNote.Coord = new XYZ(correctCoord.X, cellBorderLines.BottomLeftPoint.Y + textNote.Height, correctCoord.Z);
                }
                else if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Top or
                         CellRepresentorVerticalAlignment.Justify)
                {
                    // Nothing - already at the top
                }
                else if (xCell.VerticalAlignment is CellRepresentorVerticalAlignment.Center or
                         CellRepresentorVerticalAlignment.Distributed)
                {
                    var correctCoord = textNote.Coord;
                    // Coord is the note's top, so centring puts it at bottom + (cellHeight -
                    // textHeight) / 2 + textHeight; e.g. bottom 0, cell height 1 ft, text height
                    // 0.4 ft gives Y = 0.7, leaving 0.3 ft above and below.
                    textNote.Coord = new XYZ(correctCoord.X,
                        cellBorderLines.BottomLeftPoint.Y +
                        (xCell.CellRectangle.Height.ConvertPxToFt_Vertical() - textNote.Height) / 2 + textNote.Height,
                        correctCoord.Z);
                }

                // General and any vertical value not listed keep the top position; scaling follows
                // all position corrections.
                if (scale)
                    textNote.Coord = textNote.Coord.TransformByViewScale(view);

                textNote.ReplaceWithRichText(xCell);
            }
        }

        /// <summary>
        /// Left inset in feet: text margin plus indent level times indent width in pixels, then
        /// converted; e.g. margin 3, indent 2, indent width 9 gives 21 px.
        /// </summary>
        private static double GetLeftTextMargin(XCell xCell)
        {
            var xTable = xCell.XTable;
            return (xTable.TextMargin + (xCell.Indent * xTable.IndentWidth)).ConvertPxToFt_Horizontal();
        }

        /// <summary>
        /// Right inset additionally includes the grid line width, since it is measured from the
        /// cell's right edge.
        /// </summary>
        private static double GetRightTextMargin(XCell xCell)
        {
            var xTable = xCell.XTable;
            return (xTable.TextMargin + xTable.GridLineWidth + (xCell.Indent * xTable.IndentWidth)).ConvertPxToFt_Horizontal();
        }

        /// <summary>
        /// Scales a line about the view origin: each endpoint moves along its ray from the origin
        /// so its distance is multiplied by view.Scale, e.g. origin at 0 and endpoint (2, 1, 0) at
        /// scale 50 becomes (100, 50, 0).
        /// </summary>
        private static Line TransformByViewScale(this Line line, View view)
        {
            if (view.Scale == 1)
                return line;

            var firstPoint = line.GetEndPoint(0);
            var secondPoint = line.GetEndPoint(1);
            bool firstIsCloserFlag;
            XYZ closerPoint;
            XYZ furtherPoint;
            // Knowing which endpoint was first lets the result keep the original start/end order,
            // which CurveLoop ordering depends on.
            if (view.Origin.DistanceTo(firstPoint) < view.Origin.DistanceTo(secondPoint))
            {
                closerPoint = firstPoint;
                furtherPoint = secondPoint;
                firstIsCloserFlag = true;
            }
            else
            {
                closerPoint = secondPoint;
                furtherPoint = firstPoint;
                firstIsCloserFlag = false;
            }

            var direction = (closerPoint - view.Origin).Normalize();
            var distance = closerPoint.DistanceTo(view.Origin);
            var afterScale = distance * view.Scale;
            var diff = afterScale - distance;
            // Adding direction times (distance*scale - distance) is the same as origin + (point -
            // origin) * scale.
            closerPoint += direction * diff;

            direction = (furtherPoint - view.Origin).Normalize();
            distance = furtherPoint.DistanceTo(view.Origin);
            afterScale = distance * view.Scale;
            diff = afterScale - distance;
            furtherPoint += direction * diff;
            // The line is rebuilt in its original direction.
            return firstIsCloserFlag ? Line.CreateBound(closerPoint, furtherPoint) : Line.CreateBound(furtherPoint, closerPoint);
        }

        /// <summary>
        /// Point version of the same scaling about the view origin, used for text note coordinates
        /// and image positions.
        /// </summary>
        private static XYZ TransformByViewScale(this XYZ pt, View view)
        {
            if (view.Scale == 1)
                return pt;

            var direction = (pt - view.Origin).Normalize();
            var distance = pt.DistanceTo(view.Origin);
            var afterScale = distance * view.Scale;
            var diff = afterScale - distance;
            pt += direction * diff;
            return pt;
        }

        /// <summary>
        /// Widens an unconstrained single-line note in tiny steps while its height is still larger
        /// than two text heights plus two small margins, reporting whether any widening happened so
        /// the caller can fix the note's X.
        /// </summary>
        private static void TextWidthCorrection(TextNote textNote, Document doc, bool widthByCell, out bool wasCorrection)
        {
            wasCorrection = false;

            // не применяем для ячеек с явной шириной
            if (widthByCell)
                return;

            var text = textNote.Text;
            // Text with an internal line break is multi-line by design, so only trailing breaks
            // are trimmed before checking and such notes are left alone.
            if (text.TrimEnd("\n".ToCharArray()).Contains("\n") ||
                text.TrimEnd("\r\n".ToCharArray()).Contains("\r\n") ||
                text.TrimEnd("\r".ToCharArray()).Contains("\r"))
                return;

            var textSize = textNote.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble();
            var height = textNote.Height;
            var minimumDiff = 4.0.ConvertPxToFt_Vertical();
            int iterator = 1;
            // The loop runs while height > 2*textSize + 2*minimumDiff, i.e. while the note is
            // still wrapped onto more lines than that allows.
            while (textSize * 2 < height - minimumDiff * 2)
            {
                iterator++;
                // По идее можно менять на любую цифру
                textNote.Width += 0.0001;
                doc.Regenerate();
                height = textNote.Height;
                wasCorrection = true;
                
                // Iterator starts at 1 and grows before this check, so at most 1000 steps (0.1 ft
                // in total) are tried before giving up with the width reached.
                if (iterator > 1000)
                    return;
            }
        }

        /// <summary>
        /// Saves a picture to disk, gets or creates a matching image type, places an instance at
        /// the picture's top-left corner, then applies the Excel width and height scales and shifts
        /// the instance by half of the size change.
        /// </summary>
        private static void InsertImage(XPicture picture, Document doc, View view, List<ImageType> existImageTypes,
            bool scaleByView, string excelFileName)
        {
            string imagePath;
            bool projectSaved;
            // A project saved to disk gets the image next to its file with the relative-path flag
            // set; an unsaved project gets it in a temp folder per add-in and Excel file, with the
            // flag off.
            if (File.Exists(doc.PathName))
            {
                imagePath = picture.SaveToFolder(Path.GetDirectoryName(doc.PathName));
                projectSaved = true;
            }
            else
            {
                // save image to temp folder
                string savePath = Path.Combine(Constants.TemporaryDirectory, new ModPlusConnector().Name, excelFileName);
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(savePath);
                imagePath = picture.SaveToFolder(savePath);
                projectSaved = false;
            }

            // An existing type with the same name as the picture file is reused; otherwise a new
            // type is created from the saved file.
            ImageType imageType = existImageTypes.FirstOrDefault(t => t.Name == picture.FileName) ??
                                  ImageType.Create(doc, new ImageTypeOptions(imagePath, projectSaved, ImageTypeSource.Import));

            // Y is negated because Excel's top offset grows downward while the view's Y grows
            // upward.
            var point = new XYZ(picture.Left, -picture.Top, 0);
            if (scaleByView)
            {
                point = point.TransformByViewScale(view);
            }
            
            var imagePlacementOptions = new ImagePlacementOptions(point, BoxPlacement.TopLeft);

            var imageInstance = ImageInstance.Create(doc, view, imageType.Id, imagePlacementOptions);

            double widthScale = picture.WidthScale;
            double heightScale = picture.HeightScale;
            if (scaleByView)
            {
                // With scale-by-view the scale factors are multiplied by the view scale, matching
                // the scaled position.
                widthScale *= view.Scale;
                heightScale *= view.Scale;
            }
            
            // Proportions are locked only when both factors agree within 0.0001.
            imageInstance.LockProportions = System.Math.Abs(widthScale - heightScale) < 0.0001;

            var startWidth = imageInstance.Width;
            var startHeight = imageInstance.Height;

            imageInstance.WidthScale = widthScale;
            imageInstance.HeightScale = heightScale;

            // Half the size change in each axis; e.g. width 2 to 4 gives dx = -1, so the move is
            // +1 in X, and height 2 to 4 gives dy = -1, so the move is -1 in Y.
            var dx = (startWidth - imageInstance.Width) / 2;
            var dy = (startHeight - imageInstance.Height) / 2;
            ElementTransformUtils.MoveElement(doc, imageInstance.Id, new XYZ(-dx, dy, 0));
        }

        /// <summary>
        /// Clamps a requested width to the note's allowed range, checking the minimum first; e.g.
        /// range 0.1..5 ft turns 0.05 into 0.1 and 7 into 5.
        /// </summary>
        private static double GetCorrectedByAllowableTextWidth(TextNote textNote, double widthInFeet)
        {
            var minWidth = textNote.GetMinimumAllowedWidth();
            if (widthInFeet < minWidth)
                return minWidth;
            var maxWidth = textNote.GetMaximumAllowedWidth();
            if (widthInFeet > maxWidth)
                return maxWidth;
            return widthInFeet;
        }

        /// <summary>
        /// Replaces the note's text with formatted text built from the cell's rich-text runs,
        /// applying sub/superscript and bold, italic and underline per run. Cells without rich text
        /// are left as plain notes.
        /// </summary>
        private static void ReplaceWithRichText(this TextNote textNote, XCell xCell)
        {
            if (!xCell.HasRichText)
                return;

            // The full text is the concatenation of the runs, so run ranges can be computed by
            // summing lengths.
            string text = xCell.RichText.Aggregate(string.Empty, (current, xText) => current + xText.Text);

            var formattedText = new FormattedText(text);

            int startIndex = 0;
            foreach (var xText in xCell.RichText)
            {
                // Ranges follow each other; e.g. runs "H", "2", "O" give ranges (0,1), (1,1),
                // (2,1).
                var textRange = new TextRange(startIndex, xText.Text.Length);

                // Sub- and superscript are set only when flagged, while bold, italic and underline
                // are set to the run's value either way.
                if (xText.XFont.VerticalAlignment == XLFontVerticalTextAlignmentValues.Subscript)
                    formattedText.SetSubscriptStatus(textRange, true);
                else if (xText.XFont.VerticalAlignment == XLFontVerticalTextAlignmentValues.Superscript)
                    formattedText.SetSuperscriptStatus(textRange, true);
                formattedText.SetBoldStatus(textRange, xText.XFont.Bold);
                formattedText.SetItalicStatus(textRange, xText.XFont.Italic);
                formattedText.SetUnderlineStatus(textRange, xText.XFont.Underline);

                startIndex += xText.Text.Length;
            }

            // SetFormattedText replaces both the text and its formatting on the note.
            textNote.SetFormattedText(formattedText);
        }
    }
}
