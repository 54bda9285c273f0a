/*
 * Copies what sits on one Revit sheet onto a new sheet: viewports with their views or legends,
 * schedule instances, text notes, raster images, generic annotations and lines. It also builds
 * unique names and numbers for copied views, schedules, sheet collections and sheets. Settings in
 * _configuration choose the duplicate option, prefixes, suffixes, find-and-replace, increment and
 * clear rules. Each copy step runs in its own SubTransaction on _doc, so a Transaction must
 * already be open. Per-element failures go to _resultService and the loop moves on, while Abort
 * stops the loops between elements. Numbering flows through SplitOldName and
 * IncrementComplexNumbering, then a uniqueness check.
 */
namespace mprSheetCopy.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using Models;
    using Utils;

    internal partial class CopyService
    {
        /// <summary>
        /// Used here only to push progress text while views and schedules are being copied; it is
        /// not otherwise read.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Every collector, duplicate, viewport creation and SubTransaction in this class works on
        /// this one document, so all element ids handled here belong to it.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// Sheet numbers produced during the current run, keyed the same way as ExistSheetNumbers
        /// (sheet collection id, assembly id, or InvalidElementId). The constructor does not create
        /// it, so it must be assigned before IsUniqueSheetNumber runs, because that method calls
        /// TryGetValue on it.
        /// </summary>
        private Dictionary<ElementId, List<string>> _createdNumbers;

        /// <summary>
        /// User settings that drive almost every method below. The constructor does not set it, so
        /// it must be assigned before any copy or naming method is called.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Collects warnings and errors keyed to view or element ids. Copy loops report failures
        /// here instead of throwing, so one bad view does not stop the rest of the sheet.
        /// </summary>
        private ResultService _resultService;
        /// <summary>
        /// Maps each sheet collection name to its id. It is filled in the constructor.
        /// CreateStandardNewCollectionName checks candidate names against its keys, and
        /// GetNewSheetCollectionName looks a name up by its id value.
        /// </summary>
        private readonly Dictionary<string, ElementId> _sheetCollectionNamesIds;

        private string _standardNewCollectionName;
        /// <summary>
        /// When its Current flag is set, a new sheet takes the title block type of its source
        /// sheet; otherwise the id of its FamilySymbol is used for every new sheet.
        /// </summary>
        private TitleBlock _selectedTitleBlock;
        /// <summary>
        /// ApplyTemplate treats a selection equal to the first entry of this collection as "apply
        /// no template", so the order of the entries matters.
        /// </summary>
        private ICollection<string> _viewTemplates;

        /// <summary>
        /// Sheet numbers already in the document, grouped by sheet collection id, assembly id, or
        /// InvalidElementId for ordinary sheets. IsUniqueSheetNumber uses the indexer for the
        /// assembly and InvalidElementId keys, so those keys must be present or a
        /// KeyNotFoundException is thrown.
        /// </summary>
        public readonly Dictionary<ElementId, List<string>> ExistSheetNumbers;
        public List<View> NewSheets;

        /// <summary>
        /// Stores the window and document, creates the empty dictionaries and list, and indexes
        /// every sheet collection of the document by name. The name index must be complete before
        /// any collection name is generated.
        /// </summary>
        public CopyService(MainWindow mainWindow, Document doc)
        {
            _mainWindow = mainWindow;
            _doc = doc;
            ExistSheetNumbers = new Dictionary<ElementId, List<string>>();
            _sheetCollectionNamesIds = new Dictionary<string, ElementId>();
            NewSheets = new List<View>();
            // Each SheetCollection in the document passes through AddSheetCollectionNameId, so
            // name lookups and the uniqueness test in CreateStandardNewCollectionName see every
            // existing collection.
            foreach (var sheetCollection in new FilteredElementCollector(doc).OfClass(typeof(SheetCollection)))
                AddSheetCollectionNameId(sheetCollection);
        }

        /// <summary>
        /// Polled at the top of each element loop in CopyViews and CopySchedules, and in the group
        /// scan of CopyTextNotes. Setting it ends the loop before the next element, and
        /// SubTransactions that were already committed stay in place.
        /// </summary>
        public bool Abort { get; set; }

        /// <summary>
        /// Создает стандартное имя для комплекта листов
        /// (перевод языкового ключа "Коллекция листов")
        /// При этом проверяет на уникальность
        /// </summary>
        /// <remarks>При создании новых коллекций листов для их имени используем стандартное</remarks>
        /// <returns></returns>
        private string CreateStandardNewCollectionName()
        {
            // Localized base text for the collection name; a number separated by a space is
            // appended to it below.
            string sheetCollection = Language.GetItem("h96");
            // Starts at "0" so the first candidate carries "1". If "<base> 1" and "<base> 2" are
            // already keys in _sheetCollectionNamesIds, the loop tries 1, 2 and 3 and returns
            // "<base> 3".
            string number = "0";
            string result;
            do
            {
                // IncrementComplexNumbering keeps zero padding, so "09" would become "10";
                // starting from "0" the numbers grow 1, 2, 3 and so on with no padding.
                number = IncrementComplexNumbering(number);
                result = $"{sheetCollection} {number}";
            }
            while (_sheetCollectionNamesIds.ContainsKey(result));

            return result;
        }

        /// <summary>
        /// Новое имя комплекта листов
        /// </summary>
        /// <param name="browserSheet"></param>
        /// <param name="copyCounter"></param>
        /// <returns></returns>
        private string GetNewSheetCollectionName(BrowserSheet browserSheet, int copyCounter)
        {
            string newViewName;
            // An empty separator makes SplitOldName fall back to finding digit runs in the name
            // instead of splitting at a separator character.
            string separator = _configuration.SheetCollectionSeparateNumbering
                ? GetNumberingSeparator(_configuration.SheetCollectionNumberingSeparator)
                : string.Empty;
            // Reverse lookup from the sheet's collection id to its name. It takes the first pair
            // whose value matches and yields null when no collection has that id.
            string oldName = _sheetCollectionNamesIds.FirstOrDefault(pair => pair.Value.Equals(browserSheet.SheetCollectionId)).Key;

            string addNumbering;
            string createdName;
            // With existing-numbering search on, find-and-replace runs first and the numbering
            // already in the result is reused. For example, "Set 3" with separator " " at the end
            // splits into numbering "3" and base "Set".
            if (_configuration.SheetCollectionTryFindExistingNumbering)
            {
                SplitOldName(
                    ViewNameWithFindAndReplace(
                        oldName, _configuration.SheetCollectionFindAndReplaceItems),
                    _configuration.SheetCollectionCreateSheetNameAddPosition,
                    separator,
                    out addNumbering,
                    out createdName);
            }
            else
            {
                // Starting at "0" means the added number equals copyCounter: the third copy with
                // copyCounter 3 gets "3".
                addNumbering = "0";
                createdName = ViewNameWithFindAndReplace(
                    oldName, _configuration.SheetCollectionFindAndReplaceItems);
            }

            // No uniqueness loop here: the number depends only on copyCounter. Continuing the
            // example, "3" plus copyCounter 2 gives "5", so the name becomes "Set 5". An empty
            // numbering yields copyCounter itself, and numbering without digits throws
            // ArgumentException.
            addNumbering = IncrementComplexNumbering(addNumbering, copyCounter);

            // The number goes before the prefix when the position is Start, and after the suffix
            // otherwise; the separator always sits between the number and the rest.
            newViewName =
                _configuration.SheetCollectionCreateSheetNameAddPosition == NumberingPosition.Start
                    ? addNumbering + separator +
                      _configuration.SheetCollectionPrefix +
                      createdName +
                      _configuration.SheetCollectionSuffix
                    : _configuration.SheetCollectionPrefix +
                      createdName +
                      _configuration.SheetCollectionSuffix +
                      separator +
                      addNumbering;

            // Braces are swapped for parentheses, as in CreateViewCopyNewName, because Revit does
            // not accept them in names.
            newViewName = newViewName.Replace("{", "(").Replace("}", ")");
            return newViewName;
        }

        /// <summary>
        /// For each viewport on the source sheet, obtains a view for the new sheet: it reuses or
        /// duplicates a legend, duplicates a view, or builds a plan on a higher level. The view is
        /// then renamed and adjusted, placed at the same box position, and given the viewport's
        /// parameters. currentCopyIndex is zero-based: it selects the level and, plus one, becomes
        /// the increment step.
        /// </summary>
        private void CopyViews(
            BrowserSheet sourceBrowserSheet,
            ViewSheet sourceSheet,
            ViewSheet newSheet,
            int currentCopyIndex)
        {
            // Resolved once per sheet from the configuration, because it is the same for every
            // viewport on the sheet.
            var duplicateOption = GetViewDuplicateOption();
            foreach (ElementId elementId in sourceSheet.GetAllViewports())
            {
                // Aborting here leaves earlier viewports already placed, since each was committed
                // in its own SubTransaction.
                if (Abort)
                    break;

                // Skips viewport ids that no longer resolve to a Viewport, and viewports whose
                // view cannot be found.
                if (!(_doc.GetElement(elementId) is Viewport viewport) ||
                    !(_doc.GetElement(viewport.ViewId) is View existView))
                    continue;

                // check if view selected for copy
                if (!sourceBrowserSheet.CopyView(existView.Id))
                    continue;

                // if view is floor or ceiling plan and create copy for next level
                Level level = null;
                // The next-level copy applies only to plan views. The levels above are sorted by
                // rising elevation, so copy index 0 takes the first level above, 1 the second, and
                // so on. Without a level at that index the view gets a warning and is not placed
                // at all.
                if (_configuration.IsCopyForNextLevel && existView is ViewPlan)
                {
                    level = GetLevelsAbove(existView.GenLevel).Skip(currentCopyIndex).FirstOrDefault();
                    if (level == null)
                    {
                        _resultService.Add(Language.GetItem("h90"), existView.Name, ResultItemType.Warning);
                        continue;
                    }
                }

                // копируем
                try
                {
                    // Stays null when the view is not a legend and CopyWithViews is off; the check
                    // after the branches then skips placement, so such views are not put on the
                    // new sheet.
                    View newView = null;
                    // Legends are left off the new sheet entirely unless DuplicateLegends is set;
                    // CreateLegendCopy then picks between reusing the legend and duplicating it.
                    bool legendView = existView.ViewType == ViewType.Legend;
                    if (legendView && !_configuration.DuplicateLegends)
                        continue;

                    // The progress line shows the sheet number, sheet name and the view now being
                    // copied.
                    _mainWindow.SetProgressText(
                        Language.GetItem("h37") + ": " + sourceSheet.SheetNumber + " - " + sourceSheet.Name + ". " + Language.GetItem("h39") + ": " +
                        existView.Name);

                    // These lists are filled only in the branches that create a new view, so a
                    // reused legend never has its parameters edited, incremented or cleared.
                    IList<FindAndReplaceParameter> currentFindAndReplaceParameter = null;
                    IList<IncrementParameter> currentIncrementParameter = null;
                    IList<ClearParameter> currentClearParameters = null;

                    if (legendView && !_configuration.CreateLegendCopy)
                    {
                        // A legend view can be placed on several sheets, so the original legend is
                        // placed again with no copy made.
                        newView = existView;
                    }
                    else if (legendView && _configuration.CreateLegendCopy)
                    {
                        // Legend copies use the legend-specific parameter rules instead of the
                        // ordinary view rules.
                        currentFindAndReplaceParameter = _configuration.LegendParameterFindAndReplaceParameterItems;
                        currentIncrementParameter = _configuration.LegendParameterIncrementParameterItems;
                        currentClearParameters = _configuration.LegendParameterClearParameterValueItems;

                        // If an exception or the continue below leaves this block before Commit,
                        // disposing the SubTransaction rolls back the duplicate.
                        using (SubTransaction subTransaction = new SubTransaction(_doc))
                        {
                            subTransaction.Start();

                            // Throws InvalidOperationException with a localized message when the
                            // view cannot be duplicated; the outer catch records it as an error
                            // for this view.
                            CheckViewCanDuplicate(existView, ViewDuplicateOption.WithDetailing);
                            var viewId = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                            // An invalid id means no copy was made, so the legend is skipped.
                            if (viewId == ElementId.InvalidElementId)
                                continue;

                            newView = _doc.GetElement(viewId) as View;
                            newView = _doc.GetElement(viewId) as View;
                            // A GUID placeholder name keeps the copy's automatic name out of the
                            // way while CreateViewCopyNewName compares candidates against every
                            // view of the same type.
                            newView.Name = Guid.NewGuid().ToString();
                            string newName = CreateViewCopyNewName(
                                existView.Name,
                                newView.ViewType,
                                _configuration.LegendNamePrefix,
                                _configuration.LegendNameSuffix,
                                _configuration.LegendNameFindAndReplaceItems);
                            // An empty name is turned into an InvalidOperationException; the catch
                            // below logs its message with the source view id.
                            if (string.IsNullOrEmpty(newName))
                                throw new InvalidOperationException($"{Language.GetItem("h43")}: {existView.Name}");

                            // Manage View Visibility - UnHide in view - Reset temporary hide/isolate
                            if (_configuration.LegendResetTemporaryView)
                                newView.TemporaryViewModes.DeactivateAllModes();

                            // The final name replaces the GUID placeholder only after any
                            // temporary hide or isolate modes are reset.
                            newView.Name = newName;
                            // Regenerates the document before Commit so the renamed legend is up
                            // to date when its viewport is created.
                            _doc.Regenerate();
                            subTransaction.Commit();
                        }
                    }
                    else if (_configuration.CopyWithViews)
                    {
                        // Ordinary views use the view-specific parameter rules for
                        // find-and-replace, increment and clear.
                        currentFindAndReplaceParameter = _configuration.ViewParameterFindAndReplaceParameterItems;
                        currentIncrementParameter = _configuration.ViewParameterIncrementParameterItems;
                        currentClearParameters = _configuration.ViewParameterClearParameterValueItems;

                        using (SubTransaction subTransaction = new SubTransaction(_doc))
                        {
                            subTransaction.Start();

                            // Stays invalid unless a level copy or a duplicate succeeds; the
                            // checks below test it to choose a fallback or to skip the view.
                            ElementId newViewId = ElementId.InvalidElementId;
                            // For next-level copying a new plan is created on the chosen level,
                            // and its id prevents the generic duplicate below for non-drafting
                            // views.
                            if (_configuration.IsCopyForNextLevel && existView is ViewPlan viewPlan)
                            {
                                newViewId = GetViewCopyForLevel(viewPlan, level).Id;
                            }

                            bool viewDuplicated = false;
                            try
                            {
                                // Drafting views are duplicated WithDetailing whatever option is
                                // chosen, and even when a level copy was made.
                                if (existView is ViewDrafting)
                                {
                                    CheckViewCanDuplicate(existView, ViewDuplicateOption.WithDetailing);
                                    newViewId = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                                }
                                else if (newViewId == ElementId.InvalidElementId)
                                {
                                    // Duplicates with the configured option only when no level
                                    // copy or drafting duplicate has produced an id.
                                    CheckViewCanDuplicate(existView, duplicateOption);
                                    newViewId = existView.Duplicate(duplicateOption);
                                    // Only a view made here with the dependent option is
                                    // marked, and only then are the dependent-view settings
                                    // applied below.
                                    viewDuplicated = duplicateOption == ViewDuplicateOption.AsDependent;
                                }
                            }
                            catch
                            {
                                // A duplication failure is swallowed here. Only the dependent
                                // option logs a warning, because for that option the code below
                                // retries with WithDetailing.
                                if (duplicateOption == ViewDuplicateOption.AsDependent)
                                {
                                    _resultService.Add(
                                        $"{Language.GetItem("h40")}: {existView.Name}" + Environment.NewLine +
                                        Language.GetItem("h41"),
                                        ResultItemType.Warning);
                                }
                            }

                            // Fallback for a failed dependent duplicate: the view is duplicated
                            // WithDetailing instead. This call is outside the inner try, so its
                            // failure goes to the outer catch.
                            if (duplicateOption == ViewDuplicateOption.AsDependent &&
                                newViewId == ElementId.InvalidElementId)
                            {
                                newViewId = existView.Duplicate(ViewDuplicateOption.WithDetailing);
                            }

                            // With no id left after every attempt, the view is skipped; disposing
                            // the SubTransaction rolls back anything it had begun.
                            if (newViewId == ElementId.InvalidElementId)
                                continue;

                            newView = _doc.GetElement(newViewId) as View;
                            // The GUID placeholder serves the same purpose as for legends: the
                            // copy's own name cannot clash with the generated candidates.
                            newView.Name = Guid.NewGuid().ToString();
                            string newName = CreateViewCopyNewName(
                                existView.Name,
                                newView.ViewType,
                                _configuration.ViewNamePrefix,
                                _configuration.ViewNameSuffix,
                                _configuration.ViewNameFindAndReplaceItems);
                            // Same rule as for legends: an empty generated name aborts this view
                            // with an error entry.
                            if (string.IsNullOrEmpty(newName))
                                throw new InvalidOperationException($"{Language.GetItem("h43")}: {existView.Name}");

                            // Manage View Visibility - UnHide in view - Reset temporary hide/isolate
                            if (_configuration.ViewResetTemporaryView)
                                newView.TemporaryViewModes.DeactivateAllModes();

                            newView.Name = newName;
                            // Applies the selected view template, if any, after renaming and
                            // before the annotation crop and view range are adjusted.
                            ApplyTemplate(newView);
                            // The annotation crop flag is copied from the source view. The target
                            // parameter is set only when both views have it.
                            Parameter existAnnotationCrop = existView
                                .get_Parameter(
                                    BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
                            if (existAnnotationCrop != null)
                                newView.get_Parameter(
                                        BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)
                                    ?.Set(existAnnotationCrop.AsInteger());

                            // Изменение свойств видимости зависимого вида
                            if (viewDuplicated)
                                ChangeDependentViewParameters(newView);

                            // Moves every view range plane by the same configured distance. The
                            // value passes through MmToFt, and the sign "-" negates it. With a
                            // delta d, a cut plane offset c becomes c + d, and likewise for the
                            // top and bottom planes. The view depth plane moves only when
                            // OffsetViewDepth is also set.
                            if (_configuration.OffsetViewRange &&
                                newView is ViewPlan newViewPlan)
                            {
                                double offsetSign = _configuration.ViewRangeOrDepthOffsetValue.MmToFt();
                                if (_configuration.ViewRangeOrDepthOffsetSign == "-")
                                    offsetSign *= -1;
                                PlanViewRange viewRange = newViewPlan.GetViewRange();
                                viewRange.SetOffset(
                                    PlanViewPlane.CutPlane,
                                    viewRange.GetOffset(PlanViewPlane.CutPlane) + offsetSign);
                                viewRange.SetOffset(
                                    PlanViewPlane.TopClipPlane,
                                    viewRange.GetOffset(PlanViewPlane.TopClipPlane) + offsetSign);
                                viewRange.SetOffset(
                                    PlanViewPlane.BottomClipPlane,
                                    viewRange.GetOffset(PlanViewPlane.BottomClipPlane) + offsetSign);
                                if (_configuration.OffsetViewDepth)
                                    viewRange.SetOffset(
                                        PlanViewPlane.ViewDepthPlane,
                                        viewRange.GetOffset(PlanViewPlane.ViewDepthPlane) + offsetSign);
                                // The edited range only affects the view once it is written back
                                // with SetViewRange.
                                newViewPlan.SetViewRange(viewRange);
                            }

                            subTransaction.Commit();
                        }
                    }

                    // Covers every path that produced no view, such as non-legend views when
                    // CopyWithViews is off.
                    if (newView == null)
                        continue;

                    _mainWindow.SetProgressText(
                        Language.GetItem("h37") + ": " + sourceSheet.SheetNumber + " - " + sourceSheet.Name + ". " + Language.GetItem("h44") + ": " +
                        viewport.Name);
                    // The source viewport's box is read before the new viewport exists, to serve
                    // as the target position.
                    var outline = viewport.GetBoxOutline();
                    using (SubTransaction subTransaction = new SubTransaction(_doc))
                    {
                        subTransaction.Start();

                        var doc = _doc;
                        // The viewport is created at the origin and then moved so the minimum
                        // corners of the two boxes coincide. With an old minimum of (1, 2, 0) and
                        // a new minimum of (0.3, 0.5, 0), the move is (0.7, 1.5, 0).
                        Viewport newViewport = Viewport.Create(_doc, newSheet.Id, newView.Id, XYZ.Zero);
                        if (newViewport != null)
                        {
                            // The type is changed before the new box is read, so the alignment
                            // uses the box of the final viewport type.
                            newViewport.ChangeTypeId(viewport.GetTypeId());

                            var newOutline = newViewport.GetBoxOutline();
                            ElementTransformUtils.MoveElement(
                                doc,
                                newViewport.Id,
                                new XYZ(
                                    outline.MinimumPoint.X - newOutline.MinimumPoint.X,
                                    outline.MinimumPoint.Y - newOutline.MinimumPoint.Y,
                                    outline.MinimumPoint.Z - newOutline.MinimumPoint.Z));
                            // Label offset and line length are copied so the viewport title sits
                            // where it did on the source sheet.
                            newViewport.LabelOffset = viewport.LabelOffset;
                            newViewport.LabelLineLength = viewport.LabelLineLength;

                            // Copies the remaining matching viewport parameters. The detail number
                            // and sheet name are skipped, along with the fixed skip list and the
                            // family and type parameters inside CopyParametersValues.
                            CopyParametersValues(
                                viewport,
                                newViewport,
                                new[]
                                {
                                    BuiltInParameter.VIEWPORT_DETAIL_NUMBER,
                                    BuiltInParameter.VIEWPORT_SHEET_NAME
                                });

                            // Find-and-replace and increment of view parameters run only when
                            // Command.IsFullVersion is true. The increment step is
                            // currentCopyIndex + 1, so the first copy adds 1 and the second adds
                            // 2.
                            if (Command.IsFullVersion && currentFindAndReplaceParameter != null)
                                FindAndReplaceInParameters(newView, currentFindAndReplaceParameter, _resultService);

                            if (Command.IsFullVersion && currentIncrementParameter != null)
                                IncrementParameterValues(
                                    newView,
                                    currentIncrementParameter,
                                    currentCopyIndex + 1,
                                    _resultService);

                            // Clearing parameter values is not gated by IsFullVersion and runs
                            // whenever a clear list was chosen.
                            if (currentClearParameters != null)
                                ClearParameterValues(newView, currentClearParameters, _resultService);
                        }

                        // Commits the new viewport with its position, label and parameter edits as
                        // one unit.
                        subTransaction.Commit();
                    }
                }
                catch (InvalidOperationException exception)
                {
                    // InvalidOperationException messages built in this class already carry
                    // localized text, so they are logged as they are, with the source view id.
                    _resultService.Add(
                        exception.Message,
                        existView.Id.ToString(),
                        ResultItemType.Error);
                }
                catch (Exception exception)
                {
                    // Any other failure is logged with a localized prefix; the loop then goes on
                    // with the next viewport.
                    _resultService.Add(
                        $"{Language.GetItem("h42")}: {exception.Message}",
                        existView.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Places each schedule instance of the source sheet on the new sheet, centered on the same
        /// point, using either the original schedule or a renamed duplicate whose filters, headers
        /// and parameters are edited. copiedSchedules lets several instances of one schedule on the
        /// sheet share a single duplicate. copyCounter + 1 is the increment step for filters and
        /// parameters.
        /// </summary>
        private void CopySchedules(
            BrowserSheet sourceBrowserSheet,
            ViewSheet sourceSheet,
            ViewSheet newSheet,
            int copyCounter)
        {
            // Maps a source schedule id to its duplicate, so a schedule placed more than once on
            // the sheet is duplicated only once.
            Dictionary<ElementId, ViewSchedule> copiedSchedules = new Dictionary<ElementId, ViewSchedule>();
            // A collector scoped to the sheet id returns the elements owned by that sheet.
            var scheduleInstances = new FilteredElementCollector(_doc, sourceSheet.Id)
                .OfClass(typeof(ScheduleSheetInstance)).OfType<ScheduleSheetInstance>();
            foreach (ScheduleSheetInstance instance in scheduleInstances)
            {
                // Если были инициированы стоп-события
                if (Abort)
                    break;

                // Фильтруем только виды спецификаций
                if (instance.OwnerViewId != sourceSheet.Id || instance.IsTitleblockRevisionSchedule)
                    continue;

                // check if view selected for copy
                if (!sourceBrowserSheet.CopyView(instance.Id))
                    continue;

                // The direct cast throws InvalidCastException if the id is not a ViewSchedule;
                // that exception is outside the try below.
                ViewSchedule existingSchedule = (ViewSchedule)_doc.GetElement(instance.ScheduleId);

                // скопируем спецификацию
                try
                {
                    // The progress line names the sheet and the schedule now being copied.
                    _mainWindow.SetProgressText(
                        Language.GetItem("h37") + ": " + sourceSheet.SheetNumber + " - " + sourceSheet.Name + ". " + Language.GetItem("h45") + ": " +
                        existingSchedule.Name);

                    // Координаты размещения спецификации на листе, выбранный для копирования
                    BoundingBoxXYZ instanceBoundingBox = instance.get_BoundingBox(sourceSheet);
                    // Instances without a bounding box on the sheet are skipped because there is
                    // no position to reproduce.
                    if (instanceBoundingBox == null)
                        continue;

                    // The box center is the reference point. A box from (1, 1, 0) to (3, 2, 0)
                    // gives (2, 1.5, 0).
                    var instanceLocationPoint = (instanceBoundingBox.Max + instanceBoundingBox.Min) / 2;

                    using (SubTransaction subTransaction = new SubTransaction(_doc))
                    {
                        subTransaction.Start();
                        // With CreateScheduleCopy off, the same schedule is placed again and none
                        // of the edits below apply.
                        if (_configuration.CreateScheduleCopy)
                        {
                            // Reuses the duplicate made for an earlier instance of the same
                            // schedule on this sheet.
                            if (copiedSchedules.TryGetValue(instance.ScheduleId, out var s))
                            {
                                existingSchedule = s;
                            }
                            else
                            {
                                // Schedules are duplicated with the plain Duplicate option
                                // regardless of the view copy settings.
                                ElementId newScheduleId = existingSchedule.Duplicate(ViewDuplicateOption.Duplicate);
                                if (newScheduleId != ElementId.InvalidElementId)
                                {
                                    ViewSchedule newView = (ViewSchedule)_doc.GetElement(newScheduleId);
                                    // A GUID placeholder name is used here for the same reason as
                                    // for views, before CreateViewCopyNewName picks the final
                                    // name.
                                    newView.Name = Guid.NewGuid().ToString();
                                    string newName = CreateViewCopyNewName(
                                        existingSchedule.Name,
                                        newView.ViewType,
                                        _configuration.ScheduleNamePrefix,
                                        _configuration.ScheduleNameSuffix,
                                        _configuration.ScheduleNameFindAndReplaceItems);
                                    // An empty name aborts this schedule; the catch logs the
                                    // message with the schedule id.
                                    if (string.IsNullOrEmpty(newName))
                                        throw new InvalidOperationException($"{Language.GetItem("h12")}: {existingSchedule.Name}");

                                    newView.Name = newName;
                                    // From here on, existingSchedule refers to the duplicate, so
                                    // placement and any error entries use the new schedule.
                                    existingSchedule = newView;

                                    // String filter values that match a configured prefix, integer
                                    // and suffix are increased by copyCounter + 1.
                                    IncrementInScheduleFilters(
                                        newView.Definition,
                                        copyCounter + 1);

                                    // Filter find-and-replace runs after the increment, so
                                    // replacements see the already incremented values.
                                    FindAndReplaceInScheduleFilters(newView.Definition);
                                    FindAndReplaceInScheduleHeaders(newView.Definition);

                                    var findReplaceParameters = _configuration.ScheduleParameterFindAndReplaceParameterItems;
                                    // Parameter increment sits inside the same full-version and
                                    // non-null check as find-and-replace, so it does not run when
                                    // the find-and-replace list is null.
                                    if (Command.IsFullVersion && findReplaceParameters != null)
                                    {
                                        FindAndReplaceInParameters(
                                            newView,
                                            findReplaceParameters,
                                            _resultService);
                                        IncrementParameterValues(
                                            newView,
                                            _configuration.ScheduleParameterIncrementParameterItems,
                                            copyCounter + 1,
                                            _resultService);
                                    }

                                    // Clearing schedule parameters happens whatever the version
                                    // flag says.
                                    ClearParameterValues(
                                        newView,
                                        _configuration.ScheduleParameterClearParameterValueItems,
                                        _resultService);

                                    // Only a successful duplicate is cached; a failed Duplicate
                                    // leaves the original schedule in existingSchedule to be
                                    // placed.
                                    copiedSchedules.Add(instance.ScheduleId, existingSchedule);
                                }
                            }
                        }

                        // The instance is created at the origin and then moved so its box center
                        // matches the source center.
                        ScheduleSheetInstance newInstance = ScheduleSheetInstance.Create(
                            _doc, newSheet.Id, existingSchedule.Id, XYZ.Zero);
                        if (newInstance != null)
                        {
                            // The center of the new box is compared with the stored source center;
                            // only X and Y are moved, with Z set to 0.
                            BoundingBoxXYZ newInstanceBoundingBox = newInstance.get_BoundingBox(newSheet);
                            var newInstanceLocationPoint = (newInstanceBoundingBox.Max + newInstanceBoundingBox.Min)
                                                           / 2;
                            ElementTransformUtils.MoveElement(
                                _doc,
                                newInstance.Id,
                                new XYZ(
                                    instanceLocationPoint.X - newInstanceLocationPoint.X,
                                    instanceLocationPoint.Y - newInstanceLocationPoint.Y,
                                    0));
                        }

                        subTransaction.Commit();
                    }
                }
                catch (InvalidOperationException exception)
                {
                    // Localized messages from this method are logged unchanged, with the id of the
                    // schedule in hand at the time.
                    _resultService.Add(
                        exception.Message,
                        existingSchedule.Id.ToString(),
                        ResultItemType.Error);
                }
                catch (Exception exception)
                {
                    // Other failures get a localized prefix; the loop moves on to the next
                    // instance.
                    _resultService.Add(
                        $"{Language.GetItem("h75")}: {exception.Message}",
                        existingSchedule.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Change elements parameter values like name X + 1
        /// <remarks>
        /// If you want decrement - use negative values
        /// </remarks>
        /// </summary>
        /// <param name="view"></param>
        /// <param name="incrementParameterItems"></param>
        /// <param name="incrementValue"></param>
        /// <param name="resultService"></param>
        private void IncrementParameterValues(
            View view,
            IList<IncrementParameter> incrementParameterItems,
            int incrementValue,
            ResultService resultService)
        {
            // Each valid item finds its parameter on the view. The item is applied only when the
            // value is prefix, integer, suffix. For example, value "L07" with prefix "L", no
            // suffix and incrementValue 2 gives numbering "07" and the result "L09". A negative
            // value decreases the number, and a read-only parameter is logged as an error.
            foreach (IncrementParameter incrementParameter in incrementParameterItems.Where(p => p.Valid))
            {
                var param = FindParameter(view, incrementParameter.Parameter);
                if (param != null && param.AsString() is string paramValue)
                {
                    if (TryExtractNumbering(
                        paramValue,
                        incrementParameter.Prefix,
                        incrementParameter.Suffix,
                        out var numbering))
                    {
                        string newParameterValue = incrementParameter.Prefix +
                                                   IncrementComplexNumbering(numbering, incrementValue) +
                                                   incrementParameter.Suffix;
                        if (!param.IsReadOnly)
                        {
                            param.Set(newParameterValue);
                        }
                        else
                        {
                            resultService.Add(
                                string.Format(Language.GetItem("h107"), param.Definition.Name),
                                view.Id.ToString(),
                                ResultItemType.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the incremented string for the first item whose prefix and suffix wrap an
        /// integer, or the input unchanged when no item matches.
        /// </summary>
        private string GetIncrementedString(string str, IEnumerable<StringIncrementData> stringIncrementDataItems, int incrementValue)
        {
            foreach (var incrementData in stringIncrementDataItems)
            {
                if (TryExtractNumbering(
                    str,
                    incrementData.Prefix,
                    incrementData.Suffix,
                    out var numbering))
                {
                    string newScheduleFilterValue = incrementData.Prefix +
                                                    IncrementComplexNumbering(numbering, incrementValue) +
                                                    incrementData.Suffix;
                    return newScheduleFilterValue;
                }
            }

            return str;
        }

        /// <summary>
        /// For each string filter, the first configured item whose prefix and suffix wrap an
        /// integer is applied. The filter is then written back at the same index with SetFilter.
        /// Filters of other value types are left alone.
        /// </summary>
        private void IncrementInScheduleFilters(ScheduleDefinition scheduleDefinition, int incrementValue)
        {
            var filters = scheduleDefinition.GetFilters();
            // Iterates by index because SetFilter needs the position of the filter being replaced.
            for (int i = 0; i < filters.Count(); i++)
            {
                ScheduleFilter filter = filters[i];
                if (filter.IsStringValue)
                {
                    string scheduleFilterValue = filter.GetStringValue();
                    foreach (ScheduleFilterIncrementData incrementData in _configuration.ScheduleFilterIncrementDataItems)
                    {
                        if (TryExtractNumbering(
                            scheduleFilterValue,
                            incrementData.Prefix,
                            incrementData.Suffix,
                            out var numbering))
                        {
                            scheduleFilterValue = incrementData.Prefix +
                                                  IncrementComplexNumbering(numbering, incrementValue) +
                                                  incrementData.Suffix;
                            filter.SetValue(scheduleFilterValue);
                            // After writing the filter, break stops further items, so each filter
                            // is incremented at most once.
                            scheduleDefinition.SetFilter(i, filter);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when the string starts with the prefix, ends with the suffix, and the part
        /// between them parses as an int. For example, "A-12-B" with "A-" and "-B" gives "12". The
        /// length check stops a prefix and suffix that overlap from being stripped twice.
        /// </summary>
        private bool TryExtractNumbering(string sourceString, string prefix, string suffix, out string numbering)
        {
            if (sourceString.Length >= prefix.Length + suffix.Length &&
                sourceString.StartsWith(prefix) &&
                sourceString.EndsWith(suffix))
            {
                // Strips the prefix first; the suffix is removed from the end of what is left.
                numbering = sourceString.Remove(0, prefix.Length);

                // Если суффикс ""
                if (suffix.Length > 0)
                    numbering = numbering.Remove(numbering.Length - suffix.Length);

                // int.TryParse also accepts a sign or surrounding spaces. Text such as "1x" fails,
                // leaving numbering empty.
                if (int.TryParse(numbering, out _))
                    return true;
            }

            // On failure the out value is empty, never partly stripped.
            numbering = string.Empty;
            return false;
        }

        /// <summary>
        /// Standalone text notes are copied in one batch and then get the configured
        /// find-and-replace. Notes inside groups are copied by copying their whole group once per
        /// group, with no text replacement.
        /// </summary>
        private void CopyTextNotes(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            // Отдельные текстовые заметки
            List<TextNote> textNotes = new FilteredElementCollector(_doc, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfClass(typeof(TextNote))
                .Where(e => e.IsValidObject &&
                            e.Category != null &&
                            e.Id != ElementId.InvalidElementId)
                .Cast<TextNote>().ToList();

            // Текстовые заметки в группах
            // Оставляем только уникальные id групп
            List<ElementId> textNotesIdsInGroups = new List<ElementId>();

            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = textNotes.Count - 1; i >= 0; i--)
            {
                if (Abort)
                    break;

                if (textNotes[i].GroupId == ElementId.InvalidElementId)
                    continue;

                textNotesIdsInGroups.Add(textNotes[i].GroupId);
                textNotes.RemoveAt(i);
            }

            // A group holding several notes would otherwise appear several times; Distinct makes
            // each group copy once.
            textNotesIdsInGroups = textNotesIdsInGroups.Distinct().ToList();

            // Отдельные текстовые заметки
            if (textNotes.Any())
            {
                // CopyElements between views with a null transform keeps the notes at the same
                // sheet positions.
                CopyPasteOptions options = new CopyPasteOptions();
                using (SubTransaction subTransaction = new SubTransaction(_doc))
                {
                    subTransaction.Start();
                    ICollection<ElementId> copiedNotesIds = ElementTransformUtils.CopyElements(
                        sourceSheet,
                        textNotes.Select(e => e.Id).ToList(),
                        newSheet,
                        null,
                        options);
                    foreach (ElementId elementId in copiedNotesIds)
                    {
                        TextNote txtNote = (TextNote)_doc.GetElement(elementId);
                        // Valid items are applied in order, so a later item sees the text left by
                        // an earlier one. A note is edited only where the search finds ranges.
                        foreach (var item in _configuration.TextNoteFindAndReplaceItems.Where(i => i.Valid))
                        {
                            var textRanges = TextNoteUtils.GetTextRangesMatchSearch(txtNote, item.ToFind, true, false);
                            if (textRanges.Any())
                            {
                                TextNoteUtils.ReplaceTextRanges(txtNote, item.ToReplace, textRanges);
                            }
                        }
                    }

                    subTransaction.Commit();
                }
            }

            // Копируем заметки, входящие в группы
            if (textNotesIdsInGroups.Any())
            {
                CopyPasteOptions options = new CopyPasteOptions();
                using (SubTransaction subTransaction = new SubTransaction(_doc))
                {
                    subTransaction.Start();
                    // Copies whole groups by their ids, so every member of each group comes along,
                    // not only its text notes.
                    ElementTransformUtils.CopyElements(
                        sourceSheet,
                        textNotesIdsInGroups.Select(e => e).ToList(),
                        newSheet,
                        null,
                        options);
                    subTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Every raster image instance owned by the source sheet is copied in one call at the same
        /// positions; nothing happens when there are none.
        /// </summary>
        private void CopyRasterImages(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            var images = new FilteredElementCollector(_doc, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RasterImages).ToList();
            if (images.Any())
            {
                CopyPasteOptions options = new CopyPasteOptions();
                using (SubTransaction subTransaction = new SubTransaction(_doc))
                {
                    subTransaction.Start();
                    ElementTransformUtils.CopyElements(
                        sourceSheet,
                        images.Select(e => e.Id).ToList(),
                        newSheet,
                        null,
                        options);
                    subTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Copies generic annotation symbols and detail lines owned by the source sheet in one
        /// batch, after removing symbols nested in title block families.
        /// </summary>
        private void CopyGenericAnnotations(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            // Семейства - Обобщенные аннотации
            var annotations = new FilteredElementCollector(_doc, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_GenericAnnotation).ToList();
            // Lines on the sheet are added to the same list, so they are copied in the same
            // CopyElements call.
            annotations.AddRange(new FilteredElementCollector(_doc, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Lines));

            // The empty check runs before the filter loop, and again after it because removal may
            // empty the list.
            if (annotations.Count == 0)
                return;

            // Исключаем аннотации, вложенные в основные надписи
            for (int i = annotations.Count - 1; i >= 0; i--)
            {
                // Removes annotation symbols whose parent family instance is a title block,
                // leaving only annotations placed directly on the sheet.
                if (annotations[i] is AnnotationSymbol annotationSymbol &&
                    annotationSymbol.SuperComponent is FamilyInstance familyInstance &&
                    familyInstance.Category.Is(BuiltInCategory.OST_TitleBlocks))
                    annotations.RemoveAt(i);
            }

            if (annotations.Count == 0)
                return;

            CopyPasteOptions options = new CopyPasteOptions();
            using (SubTransaction subTransaction = new SubTransaction(_doc))
            {
                subTransaction.Start();
                ElementTransformUtils.CopyElements(
                    sourceSheet,
                    annotations.Select(e => e.Id).ToList(),
                    newSheet,
                    null,
                    options);
                subTransaction.Commit();
            }
        }

        /// <summary>
        /// Gets a parameter DuplicateOption for a view
        /// </summary>
        /// <returns></returns>
        private ViewDuplicateOption GetViewDuplicateOption()
        {
            // Maps the configured option to the Revit enum; any other value falls back to
            // Duplicate.
            switch (_configuration.ViewCopyOptions)
            {
                case ViewCopyOptions.Duplicate:
                    return ViewDuplicateOption.Duplicate;
                case ViewCopyOptions.WithDetailing:
                    return ViewDuplicateOption.WithDetailing;
                case ViewCopyOptions.AsDependent:
                    return ViewDuplicateOption.AsDependent;
                default:
                    return ViewDuplicateOption.Duplicate;
            }
        }

        /// <summary>
        /// Returns the localized display name of an option for error messages; an unknown option
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetDuplicateOptionName(ViewDuplicateOption duplicateOption)
        {
            switch (duplicateOption)
            {
                case ViewDuplicateOption.Duplicate:
                    return Language.GetItem("cb1");
                case ViewDuplicateOption.WithDetailing:
                    return Language.GetItem("cb2");
                case ViewDuplicateOption.AsDependent:
                    return Language.GetItem("cb3");
                default:
                    throw new ArgumentOutOfRangeException(nameof(duplicateOption), duplicateOption, null);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when CanViewBeDuplicated returns false; the message
        /// names the view and the option. CopyViews catches it and logs it as an error for that
        /// view.
        /// </summary>
        private void CheckViewCanDuplicate(View existView, ViewDuplicateOption duplicateOption)
        {
            if (!existView.CanViewBeDuplicated(ViewDuplicateOption.WithDetailing))
            {
                throw new InvalidOperationException(
                    string.Format(Language.GetItem("h74"),
                        existView.Name,
                        GetDuplicateOptionName(duplicateOption)));
            }
        }

        /// <summary>
        /// Tries to create a new number for the copied sheet
        /// Result: out "newNumber" - new sheet number
        /// </summary>
        /// <param name="browserSheet">BrowserSheet</param>
        /// <param name="newSheetSheetCollectionId">Sheet Collection id</param>
        /// <param name="newNumber">Out parameter with new sheet number</param>
        /// <returns></returns>
        private bool TryCreateSheetCopyNewNumber(BrowserSheet browserSheet, ElementId newSheetSheetCollectionId, out string newNumber)
        {
            // The first candidate is prefix + number + suffix, after find-and-replace. If
            // NotUseNumeric is set and that candidate is unique, it is returned as it is.
            // Otherwise a number is added and increased until a free one appears. Any exception is
            // shown in ExceptionBox and the method returns false.
            string oldNumber = SheetNumberWithFindAndReplace(browserSheet.SheetNumber);
            newNumber = _configuration.SheetNumberPrefix +
                        oldNumber +
                        _configuration.SheetNumberSuffix;
            try
            {
                if (_configuration.NotUseNumeric)
                {
                    if (IsUniqueSheetNumber(browserSheet, newSheetSheetCollectionId, newNumber))
                        return true;
                }

                // An empty separator makes SplitOldName search for digit runs instead of splitting
                // at a separator character.
                string separator = _configuration.SeparateNumbering
                    ? GetNumberingSeparator(_configuration.NumberingSeparator)
                    : string.Empty;

                string numbering;
                string oldName;
                // With existing-numbering search on, the digits already in the number are reused.
                // For example, "A101" with no separator and position End splits into base "A" and
                // numbering "101", so the first candidate is "A102".
                if (_configuration.TryFindExistingNumbering)
                {
                    SplitOldName(
                        oldNumber,
                        _configuration.CreateSheetNameAddPosition,
                        separator,
                        out numbering,
                        out oldName);
                }
                else
                {
                    // Without the search, the whole number is the base and the added number starts
                    // at 1. For example, "A101" with "-" at the end gives "A101-1", then "A101-2",
                    // and so on.
                    numbering = "0";
                    oldName = oldNumber;
                }

                // Loops until IsUniqueSheetNumber accepts a candidate; each pass raises the number
                // by one.
                while (true)
                {
                    numbering = IncrementComplexNumbering(numbering);
                    // Start puts the number before the prefix and End puts it after the suffix,
                    // the same layout used for view names.
                    newNumber = _configuration.CreateSheetNameAddPosition == NumberingPosition.Start
                        ? numbering + separator + _configuration.SheetNumberPrefix + oldName +
                          _configuration.SheetNumberSuffix
                        : _configuration.SheetNumberPrefix +
                          oldName +
                          _configuration.SheetNumberSuffix +
                          separator +
                          numbering;

                    if (IsUniqueSheetNumber(browserSheet, newSheetSheetCollectionId, newNumber))
                        return true;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return false;
            }
        }

        /// <summary>
        /// Valid replacements are applied in order, each on the result of the previous one. With
        /// "A→B" then "B→C", the number "A" becomes "C".
        /// </summary>
        private string SheetNumberWithFindAndReplace(string sheetNumber)
        {
            foreach (FindAndReplace findAndReplace in _configuration.SheetNumberFindAndReplaceItems.Where(i => i.Valid))
            {
                sheetNumber = sheetNumber.Replace(findAndReplace.ToFind, findAndReplace.ToReplace);
            }

            return sheetNumber;
        }

        /// <summary>
        /// Valid name replacements are applied in order, each on the output of the previous, just
        /// as for sheet numbers.
        /// </summary>
        private string SheetNameWithFindAndReplace(string sheetName)
        {
            foreach (FindAndReplace findAndReplace in _configuration.SheetNameFindAndReplaceItems.Where(i => i.Valid))
            {
                sheetName = sheetName.Replace(findAndReplace.ToFind, findAndReplace.ToReplace);
            }

            return sheetName;
        }

        /// <summary>
        /// Picks the scope for the check: the target sheet collection if one is given, otherwise
        /// the sheet's assembly, otherwise the InvalidElementId key for ordinary sheets. A number
        /// is free only if it is absent from both the existing and the created numbers. The
        /// collection branch tolerates a missing key, while the other two use the ExistSheetNumbers
        /// indexer directly.
        /// </summary>
        private bool IsUniqueSheetNumber(BrowserSheet sheet, ElementId newSheetSheetCollectionId, string number)
        {
            if (newSheetSheetCollectionId != null && newSheetSheetCollectionId != ElementId.InvalidElementId)
            {
                return (!ExistSheetNumbers.TryGetValue(newSheetSheetCollectionId, out var list) ||
                        !list.Contains(number)) &&
                       (!_createdNumbers.TryGetValue(newSheetSheetCollectionId, out var list2) ||
                        !list2.Contains(number));
            }

            if (sheet.AssemblyId != null && sheet.AssemblyId != ElementId.InvalidElementId)
            {
                return !ExistSheetNumbers[sheet.AssemblyId].Contains(number) &&
                       (!_createdNumbers.TryGetValue(sheet.AssemblyId, out var list) || !list.Contains(number));
            }

            return !ExistSheetNumbers[ElementId.InvalidElementId].Contains(number) &&
                   (!_createdNumbers.TryGetValue(ElementId.InvalidElementId, out var list3) ||
                    !list3.Contains(number));
        }

        /// <summary>
        /// Returns the type id of the source sheet's title block when Current is set, otherwise the
        /// id of the selected family symbol.
        /// </summary>
        private ElementId GetTitleBlockForNewSheet(BrowserSheet browserSheet)
        {
            if (_selectedTitleBlock.Current)
            {
                FamilyInstance titleBlock = GetTitleBlockOfSheet(browserSheet.Id);
                // A source sheet without a title block yields InvalidElementId instead of null.
                return titleBlock?.GetTypeId() ?? ElementId.InvalidElementId;
            }

            return _selectedTitleBlock.FamilySymbol.Id;
        }

        private FamilyInstance GetTitleBlockOfSheet(ElementId sheetId)
        {
            // Collects every title block instance in the document on each call and takes the first
            // one owned by the given sheet.
            return GetAllTitleBlockInstances().FirstOrDefault(q => q.OwnerViewId == sheetId);
        }

        private IEnumerable<FamilyInstance> GetAllTitleBlockInstances()
        {
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks).Cast<FamilyInstance>().ToList();
        }

        /// <summary>
        /// Copies parameter values from one element to another by matching definition name and
        /// storage type. Sheet, name and referencing parameters are skipped, and a non-null skip
        /// array adds its entries plus the family and type parameters. A value tied to a global
        /// parameter is copied as that association. Failures on single parameters are ignored.
        /// </summary>
        private void CopyParametersValues(Element sourceElement, Element destinationElement, BuiltInParameter[] skip)
        {
            List<BuiltInParameter> skipList = new List<BuiltInParameter>
            {
                BuiltInParameter.SHEET_NUMBER,
                BuiltInParameter.SHEET_NAME,
                BuiltInParameter.VIEWER_SHEET_NUMBER,
                BuiltInParameter.VIEW_REFERENCING_DETAIL,
                BuiltInParameter.VIEW_REFERENCING_SHEET,
                BuiltInParameter.VIEW_NAME
            };
            // Both callers in this class pass an array, so the family and type parameters are left
            // out there and the target's type is not changed.
            if (skip != null)
            {
                skipList.AddRange(skip);
                skipList.Add(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
                skipList.Add(BuiltInParameter.ELEM_FAMILY_PARAM);
                skipList.Add(BuiltInParameter.ELEM_TYPE_PARAM);
            }

            var sourceParameters = new List<Parameter>();
            foreach (Parameter parameter in sourceElement.Parameters)
            {
                // Параметры только для чтения без глобального параметра пропускаем
                if (parameter.IsReadOnly)
                {
                    // Read-only source parameters are kept only when they are tied to a global
                    // parameter, because that association can still be copied.
                    var gpId = parameter.GetAssociatedGlobalParameter();
                    if (gpId == null || gpId == ElementId.InvalidElementId)
                        continue;
                }

                // Parameters without a value are not copied, so the target keeps its own value.
                if (!parameter.HasValue)
                    continue;

                if (parameter.Definition is InternalDefinition internalDefinition &&
                    skipList.Contains(internalDefinition.BuiltInParameter))
                    continue;

                sourceParameters.Add(parameter);
            }

            foreach (Parameter parameter in destinationElement.Parameters)
            {
                if (parameter.IsReadOnly)
                    continue;

                if (parameter.Definition is InternalDefinition id &&
                    skipList.Contains(id.BuiltInParameter))
                    continue;

                // Matches by name and storage type. When several source parameters share both, the
                // first one wins.
                Parameter sourceParameter = sourceParameters.FirstOrDefault(p =>
                    p.Definition.Name == parameter.Definition.Name && p.StorageType == parameter.StorageType);
                if (sourceParameter != null)
                {
                    try
                    {
                        // A global parameter association takes precedence over copying the raw
                        // value.
                        ElementId associatedElement = sourceParameter.GetAssociatedGlobalParameter();
                        if (associatedElement != null && associatedElement != ElementId.InvalidElementId)
                        {
                            parameter.AssociateWithGlobalParameter(associatedElement);
                        }
                        else
                        {
                            // Values are set by storage type; a storage type of None matches no
                            // case and nothing is written.
                            switch (sourceParameter.StorageType)
                            {
                                case StorageType.Double:
                                    parameter.Set(sourceParameter.AsDouble());
                                    break;
                                case StorageType.Integer:
                                    parameter.Set(sourceParameter.AsInteger());
                                    break;
                                case StorageType.String:
                                    parameter.Set(sourceParameter.AsString());
                                    break;
                                case StorageType.ElementId:
                                    parameter.Set(sourceParameter.AsElementId());
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Builds a unique name among views of the same ViewType, reading the numbering settings
        /// for that type. Without numbering, prefix + name + suffix is returned if free. Otherwise
        /// the number is increased until free. For example, "Plan 1" with " " at the end and
        /// existing-numbering search gives "Plan 2", then "Plan 3".
        /// </summary>
        private string CreateViewCopyNewName(string oldName, ViewType viewType, string prefix, string suffix,
            IList<FindAndReplace> findAndReplaceItems)
        {
            // Использовать префиксы и суффиксы без нумерации
            if ((bool)GetViewNumberingSetting(NumberingSettingName.NotUseNumeric, viewType))
            {
                string result = prefix + ViewNameWithFindAndReplace(oldName, findAndReplaceItems) + suffix;
                if (CheckForUniqViewName(result, viewType))
                {
                    result = result.Replace("{", "(").Replace("}", ")");
                    return result;
                }
            }

            // The separator counts only when separate numbering is on for this view type;
            // otherwise SplitOldName looks for digit runs.
            string separator = (bool)GetViewNumberingSetting(NumberingSettingName.SeparateNumbering, viewType)
                ? GetNumberingSeparator((NumberingSeparator)GetViewNumberingSetting(NumberingSettingName.NumberingSeparator, viewType))
                : string.Empty;
            string numbering;
            string createdName;
            if ((bool)GetViewNumberingSetting(NumberingSettingName.TryFindExistingNumbering, viewType))
            {
                SplitOldName(
                    ViewNameWithFindAndReplace(oldName, findAndReplaceItems),
                    (NumberingPosition)GetViewNumberingSetting(NumberingSettingName.CreateSheetNameAddPosition, viewType),
                    separator,
                    out numbering,
                    out createdName);
            }
            else
            {
                numbering = "0";
                createdName = ViewNameWithFindAndReplace(oldName, findAndReplaceItems);
            }

            // Each pass raises the number by one and rebuilds the name, stopping at the first name
            // unused by views of this type.
            while (true)
            {
                numbering = IncrementComplexNumbering(numbering);
                var newName = (NumberingPosition)GetViewNumberingSetting(NumberingSettingName.CreateSheetNameAddPosition, viewType) == NumberingPosition.Start
                    ? numbering + separator +
                      prefix +
                      createdName +
                      suffix
                    : prefix +
                      createdName +
                      suffix +
                      separator +
                      numbering;

                if (CheckForUniqViewName(newName, viewType))
                {
                    newName = newName.Replace("{", "(").Replace("}", ")");
                    return newName;
                }
            }
        }

        /// <summary>
        /// Получает настройку нумерации для типа вида
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="viewType"></param>
        /// <returns></returns>
        private object GetViewNumberingSetting(NumberingSettingName settingName, ViewType viewType)
        {
            // Returns a boxed setting that callers cast to bool, NumberingSeparator or
            // NumberingPosition. Schedules and legends use their own settings unless their
            // UseCommon flag is set. Every other view type uses the View settings, or the common
            // ones when ViewUseCommonNumberingSettings is set. An unknown setting name throws.
            switch (settingName)
            {
                case NumberingSettingName.NotUseNumeric:
                {
                    bool result;
                    switch (viewType)
                    {
                        case ViewType.Schedule:
                            result = _configuration.ScheduleUseCommonNumberingSettings
                                ? _configuration.NotUseNumeric
                                : _configuration.ScheduleNotUseNumeric;
                            break;
                        case ViewType.Legend:
                            result = _configuration.LegendUseCommonNumberingSettings
                                ? _configuration.NotUseNumeric
                                : _configuration.LegendNotUseNumeric;
                            break;
                        default:
                            result = _configuration.ViewUseCommonNumberingSettings
                                ? _configuration.NotUseNumeric
                                : _configuration.ViewNotUseNumeric;
                            break;
                    }

                    return result;
                }
                case NumberingSettingName.SeparateNumbering:
                {
                    bool result;
                    switch (viewType)
                    {
                        case ViewType.Schedule:
                            result = _configuration.ScheduleUseCommonNumberingSettings
                                ? _configuration.SeparateNumbering
                                : _configuration.ScheduleSeparateNumbering;
                            break;
                        case ViewType.Legend:
                            result = _configuration.LegendUseCommonNumberingSettings
                                ? _configuration.SeparateNumbering
                                : _configuration.LegendSeparateNumbering;
                            break;
                        default:
                            result = _configuration.ViewUseCommonNumberingSettings
                                ? _configuration.SeparateNumbering
                                : _configuration.ViewSeparateNumbering;
                            break;
                    }

                    return result;
                }
                case NumberingSettingName.NumberingSeparator:
                {
                    NumberingSeparator result;
                    switch (viewType)
                    {
                        case ViewType.Schedule:
                            result = _configuration.ScheduleUseCommonNumberingSettings
                                ? _configuration.NumberingSeparator
                                : _configuration.ScheduleNumberingSeparator;
                            break;
                        case ViewType.Legend:
                            result = _configuration.LegendUseCommonNumberingSettings
                                ? _configuration.NumberingSeparator
                                : _configuration.LegendNumberingSeparator;
                            break;
                        default:
                            result = _configuration.ViewUseCommonNumberingSettings
                                ? _configuration.NumberingSeparator
                                : _configuration.ViewNumberingSeparator;
                            break;
                    }

                    return result;
                }
                case NumberingSettingName.TryFindExistingNumbering:
                {
                    bool result;
                    switch (viewType)
                    {
                        case ViewType.Schedule:
                            result = _configuration.ScheduleUseCommonNumberingSettings
                                ? _configuration.TryFindExistingNumbering
                                : _configuration.ScheduleTryFindExistingNumbering;
                            break;
                        case ViewType.Legend:
                            result = _configuration.LegendUseCommonNumberingSettings
                                ? _configuration.TryFindExistingNumbering
                                : _configuration.LegendTryFindExistingNumbering;
                            break;
                        default:
                            result = _configuration.ViewUseCommonNumberingSettings
                                ? _configuration.TryFindExistingNumbering
                                : _configuration.ViewTryFindExistingNumbering;
                            break;
                    }

                    return result;
                }
                case NumberingSettingName.CreateSheetNameAddPosition:
                {
                    NumberingPosition result;
                    switch (viewType)
                    {
                        case ViewType.Schedule:
                            result = _configuration.ScheduleUseCommonNumberingSettings
                                ? _configuration.CreateSheetNameAddPosition
                                : _configuration.ScheduleCreateSheetNameAddPosition;
                            break;
                        case ViewType.Legend:
                            result = _configuration.LegendUseCommonNumberingSettings
                                ? _configuration.CreateSheetNameAddPosition
                                : _configuration.LegendCreateSheetNameAddPosition;
                            break;
                        default:
                            result = _configuration.ViewUseCommonNumberingSettings
                                ? _configuration.CreateSheetNameAddPosition
                                : _configuration.ViewCreateSheetNameAddPosition;
                            break;
                    }

                    return result;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingName), settingName, null);
            }
        }

        /// <summary>
        /// Разделяет имя на номер (нумерацию) и название
        /// </summary>
        private void SplitOldName(
            string oldName,
            NumberingPosition numberingPosition,
            string separator,
            out string numbering,
            out string baseName)
        {
            // With a separator, the name is cut at the first (Start) or last (End) occurrence of
            // the separator's first character. For example, "Plan-3" with "-" at End gives
            // numbering "3" and base "Plan". If the character is absent, numbering is empty and
            // the base is the whole name.
            if (separator.Length > 0)
            {
                if (numberingPosition == NumberingPosition.Start)
                {
                    int firstIndexOfChar = oldName.IndexOf(separator.First());
                    if (firstIndexOfChar >= 0)
                    {
                        numbering = oldName.Substring(0, firstIndexOfChar);
                        baseName = oldName.Substring(firstIndexOfChar + 1);
                        return;
                    }
                }
                else
                {
                    int lastIndexOfChar = oldName.LastIndexOf(separator.First());
                    if (lastIndexOfChar >= 0)
                    {
                        numbering = oldName.Substring(lastIndexOfChar + 1);
                        baseName = oldName.Substring(0, lastIndexOfChar);
                        return;
                    }
                }

                // An empty numbering makes IncrementComplexNumbering return the increment value
                // itself, so the first added number is 1.
                numbering = string.Empty;
            }
            else
            {
                // Without a separator, digit runs decide the split. At Start, the text before the
                // first run joins the numbering: "A12B" gives numbering "A12" and base "B". At
                // End, the text after the last run joins it: "Plan12x" gives base "Plan" and
                // numbering "12x". With no digits, numbering is empty and the base is the whole
                // name.
                string prefix;
                if (numberingPosition == NumberingPosition.Start)
                {
                    // Нужная часть сначала
                    if (TryFindDigits(oldName, true, out prefix, out numbering, out baseName))
                        numbering = prefix + numbering;

                    return;
                }

                // Нумерация в конце
                if (TryFindDigits(oldName, false, out baseName, out numbering, out var suffix))
                    numbering = numbering + suffix;

                return;
            }

            baseName = oldName;
        }

        /// <summary>
        /// Увеличивает сложную нумерацию (допускается значение пустой строки => 1)
        /// </summary>
        /// <param name="complexNumbering"></param>
        /// <param name="incrementValue"></param>
        /// <returns></returns>
        private string IncrementComplexNumbering(string complexNumbering, int incrementValue = 1)
        {
            // Empty input returns the increment value. Otherwise the last digit run is increased
            // and padded with zeros to its old width, keeping the text around it: "A09b" + 1 gives
            // "A10b", and "99" + 1 gives "100". Input without digits throws ArgumentException. A
            // digit run too large for int makes int.Parse throw OverflowException.
            if (complexNumbering == string.Empty)
                return incrementValue.ToString();

            if (TryFindDigits(complexNumbering, false, out var prefix, out var numbering, out var suffix))
            {
                return
                    $"{prefix}{(int.Parse(numbering) + incrementValue).ToString($"D{numbering.Length}")}{suffix}";
            }

            throw new ArgumentException("There are no digits in complexNumbering");
        }

        /// <summary>
        /// Skips leading non-digits and takes the first run: "ab12c34" gives "12"; a string with no
        /// digits gives an empty string.
        /// </summary>
        private string GetFirstDigits(string s) =>
            new string(s
                .SkipWhile(c => !char.IsDigit(c))
                .TakeWhile(char.IsDigit)
                .ToArray());

        /// <summary>
        /// The same scan on the reversed string returns the last run in original order: "a12b34c"
        /// gives "34".
        /// </summary>
        private string GetLastDigits(string s) =>
            new string(s
                .Reverse()
                .SkipWhile(c => !char.IsDigit(c))
                .TakeWhile(char.IsDigit)
                .Reverse()
                .ToArray());

        /// <summary>
        /// Splits the string around the first or last digit run. IndexOf and LastIndexOf find the
        /// right place because no digits lie before the first run or after the last one. With no
        /// digits, it returns false and puts the whole string in suffix (start) or prefix (end).
        /// </summary>
        private bool TryFindDigits(string s, bool start, out string prefix, out string digits, out string suffix)
        {
            digits = start ? GetFirstDigits(s) : GetLastDigits(s);

            if (digits.Equals(string.Empty))
            {
                prefix = start ? string.Empty : s;
                suffix = start ? s : string.Empty;
                return false;
            }

            int digitsStart = start ? s.IndexOf(digits) : s.LastIndexOf(digits);
            prefix = s.Substring(0, digitsStart);
            suffix = s.Substring(digitsStart + digits.Length);

            return true;
        }

        /// <summary>
        /// Valid replacements are applied in order, each on the output of the previous one.
        /// </summary>
        private string ViewNameWithFindAndReplace(string viewName, IEnumerable<FindAndReplace> findAndReplaceItems)
        {
            foreach (FindAndReplace findAndReplace in findAndReplaceItems.Where(i => i.Valid))
            {
                viewName = viewName.Replace(findAndReplace.ToFind, findAndReplace.ToReplace);
            }

            return viewName;
        }

        /// <summary>
        /// Compares the exact, case-sensitive name against all views of the same ViewType,
        /// gathering them anew on each call. Views of other types are not checked, so a legend and
        /// a plan can share a name.
        /// </summary>
        private bool CheckForUniqViewName(string name, ViewType viewType)
        {
            var existViews = new FilteredElementCollector(_doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.ViewType == viewType)
                .ToList();
            foreach (var view in existViews)
            {
                if (view.Name.Equals(name))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Заменяет в фильтрах спецификаций
        /// </summary>
        /// <param name="scheduleDefinition"></param>
        private void FindAndReplaceInScheduleFilters(ScheduleDefinition scheduleDefinition)
        {
            InternalDefinition internalDefinition = null; // Нужно для значения текстового параметра ДА/НЕТ
            var filters = scheduleDefinition.GetFilters();
            for (int i = 0; i < filters.Count(); i++)
            {
                ScheduleFilter filter = filters[i];
                // For string filters, every valid replacement is applied in sequence and the
                // filter is written back even when nothing changed.
                if (filter.IsStringValue)
                {
                    string scheduleFilterValue = filter.GetStringValue();
                    foreach (var findReplace in _configuration.ScheduleFiltersFindAndReplaceItems.Where(item => item.Valid))
                    {
                        scheduleFilterValue = scheduleFilterValue.Replace(findReplace.ToFind, findReplace.ToReplace);
                    }

                    filter.SetValue(scheduleFilterValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
                else if (filter.IsIntegerValue)
                {
                    // For integer filters, the field's parameter element is looked up in the
                    // active document to find out whether it is a Yes/No parameter. The first item
                    // whose find and replace both parse as integers and whose find equals the
                    // current value sets the new value.
                    ScheduleField field = scheduleDefinition.GetField(filter.FieldId);
                    Element fieldElement = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document
                        .GetElement(field.ParameterId);
                    bool isBooleanYesNoFieldParameter = false;
                    if (fieldElement is ParameterElement fieldParameterElement &&
                        fieldParameterElement.GetDefinition() is InternalDefinition td)
                    {
                        internalDefinition = td;
                        ForgeTypeId fieldDataType = td.GetDataType();
                        if (fieldDataType == SpecTypeId.Boolean.YesNo)
                            isBooleanYesNoFieldParameter = true;
                    }

                    int fieldValue = filter.GetIntegerValue();
                    foreach (var findReplace in _configuration.ScheduleFiltersFindAndReplaceItems.Where(item => item.Valid))
                    {
                        if (int.TryParse(findReplace.ToFind, out int toFindValue) &&
                            int.TryParse(findReplace.ToReplace, out int toReplaceValue))
                        {
                            if (fieldValue == toFindValue)
                            {
                                fieldValue = toReplaceValue;
                                break;
                            }
                        }
                    }

                    // A Yes/No filter accepts only 0 or 1; any other replacement leaves the filter
                    // untouched.
                    if (isBooleanYesNoFieldParameter && (fieldValue != 0 && fieldValue != 1))
                        continue;

                    filter.SetValue(fieldValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
                else if (filter.IsDoubleValue)
                {
                    // For double filters, find and replace values are parsed with TryToDouble and,
                    // when the field's parameter is found, converted from its unit to internal
                    // units. A value within 0.0001 internal units of the find value is replaced by
                    // the first matching item.
                    double fieldValue = filter.GetDoubleValue();
                    ScheduleField field = scheduleDefinition.GetField(filter.FieldId);
                    Parameter parameter = FindParameter(field);
                    foreach (var findReplace in _configuration.ScheduleFiltersFindAndReplaceItems.Where(item => item.Valid))
                    {
                        if (ModPlusAPI.IO.String.TryToDouble(findReplace.ToFind, out double toFindValue) &&
                            ModPlusAPI.IO.String.TryToDouble(findReplace.ToReplace, out double toReplaceValue))
                        {
                            if (parameter != null)
                            {
                                toFindValue = UnitUtils.ConvertToInternalUnits(toFindValue, parameter.GetUnitTypeId());
                                toReplaceValue = UnitUtils.ConvertToInternalUnits(toReplaceValue, parameter.GetUnitTypeId());
                            }

                            if (Math.Abs(fieldValue - toFindValue) < 0.0001)
                            {
                                fieldValue = toReplaceValue;
                                break;
                            }
                        }
                    }

                    filter.SetValue(fieldValue);
                    scheduleDefinition.SetFilter(i, filter);
                }
            }
        }

        /// <summary>
        /// Заменяет в заголовках спецификаций
        /// </summary>
        /// <param name="scheduleDefinition"></param>
        private void FindAndReplaceInScheduleHeaders(ScheduleDefinition scheduleDefinition)
        {
            // Does nothing when there are no header items; otherwise each valid replacement is
            // applied in order to the heading of every field.
            if (!_configuration.ScheduleHeadersFindAndReplaceItems.Any())
                return;

            for (int fieldIndex = 0; fieldIndex < scheduleDefinition.GetFieldCount(); fieldIndex++)
            {
                ScheduleField field = scheduleDefinition.GetField(fieldIndex);
                foreach (var findReplace in _configuration.ScheduleHeadersFindAndReplaceItems.Where(i => i.Valid))
                {
                    field.ColumnHeading = field.ColumnHeading.Replace(findReplace.ToFind, findReplace.ToReplace);
                }
            }
        }

        /// <summary>
        /// Находит параметр по ScheduleField
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private Parameter FindParameter(ScheduleField field)
        {
            // Searches the elements owned by the schedule for a parameter whose id equals the
            // field's parameter id, and returns null when none matches.
            foreach (var viewSchedule in new FilteredElementCollector(field.Schedule.Document, field.Schedule.Id))
            {
                foreach (Parameter parameter in viewSchedule.Parameters.OfType<Parameter>())
                {
                    if (parameter.Id == field.ParameterId)
                        return parameter;
                }
            }

            return default;
        }

        /// <summary>
        /// Замена строк в параметрах представления
        /// </summary>
        /// <param name="view"></param>
        /// <param name="findAndReplaceParameters"></param>
        /// <param name="resultService"></param>
        private void FindAndReplaceInParameters(View view, IEnumerable<FindAndReplaceParameter> findAndReplaceParameters, ResultService resultService)
        {
            // Only string parameters are handled. Each valid item replaces text in the current
            // value, and read-only parameters are logged as errors.
            foreach (var item in findAndReplaceParameters.Where(p => p.Valid))
            {
                var param = FindParameter(view, item.Parameter);
                if (param != null && param.AsString() is string paramValue)
                {
                    if (!param.IsReadOnly)
                    {
                        bool res = param.Set(paramValue.Replace(item.ToFind, item.ToReplace));
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h107"), param.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Находит параметр по ViewParameter
        /// </summary>
        /// <param name="view"></param>
        /// <param name="viewParameter"></param>
        /// <returns></returns>
        private Parameter FindParameter(View view, ViewParameter viewParameter)
        {
            // Lookup order: a non-empty GUID first, then a built-in parameter, and only then the
            // parameter name.
            if (viewParameter.Guid != Guid.Empty)
                return view.get_Parameter(viewParameter.Guid);

            if (viewParameter.BuiltInParameter != BuiltInParameter.INVALID)
                return view.get_Parameter(viewParameter.BuiltInParameter);

            return view.LookupParameter(viewParameter.Name);
        }

        private void ApplyTemplate(View newView)
        {
            // Any selection other than the first entry names a template, which is found by exact
            // name among template views. First throws when none matches, and CopyViews logs that
            // as an error. Template parameters are applied before the template id is assigned.
            if (_configuration.SelectedViewTemplate !=
                _viewTemplates.First())
            {
                View viewTemplate = new FilteredElementCollector(_doc)
                    .OfClass(typeof(View)).Cast<View>().Where(v =>
                        v.IsTemplate && v.Name.Equals(_configuration.SelectedViewTemplate))
                    .First();
                newView.ApplyViewTemplateParameters(viewTemplate);
                newView.ViewTemplateId = viewTemplate.Id;
            }
        }

        private void ChangeDependentViewParameters(View view)
        {
            // Each option that is off switches the matching feature off on the dependent view;
            // options that are on leave the duplicated state unchanged.
            if (!_configuration.DependentCropView)
                view.CropBoxActive = false;

            if (!_configuration.DependentCropRegionVisible)
                view.CropBoxVisible = false;

            if (!_configuration.DependentAnnotationCrop)
            {
                // Редактирование обрезки видимости аннотации
                view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)?.Set(0);
            }
        }

        private string GetNumberingSeparator(NumberingSeparator numberingSeparator)
        {
            // Converts the separator enum to a single character; SplitOldName relies on that, as
            // it uses only the first character. Unknown values throw.
            switch (numberingSeparator)
            {
                case NumberingSeparator.Space:
                    return " ";
                case NumberingSeparator.Dot:
                    return ".";
                case NumberingSeparator.Dash:
                    return "-";
                case NumberingSeparator.Sharp:
                    return "#";
                case NumberingSeparator.DollarSign:
                    return "$";
                case NumberingSeparator.Slash:
                    return "/";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets levels above
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private IEnumerable<Level> GetLevelsAbove(Level level)
        {
            // Returns levels with a strictly higher elevation, sorted ascending, so a level at the
            // same elevation is never chosen. The query runs when it is enumerated by Skip and
            // FirstOrDefault in CopyViews.
            return new FilteredElementCollector(_doc)
                .OfClass(typeof(Level))
                .OfType<Level>()
                .Where(l => l.Elevation > level.Elevation)
                .OrderBy(l => l.Elevation);
        }

        /// <summary>
        /// Gets a view copy (floor, ceiling) for level
        /// </summary>
        /// <param name="view"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        private View GetViewCopyForLevel(View view, Level level)
        {
            // Creates a plan of the same view family type on the target level. It takes the
            // source's template id when one is set; otherwise the source view's own settings are
            // applied as template parameters. Then ApplyViewSettings copies parameters and the
            // crop box.
            ViewPlan newViewPlan = ViewPlan.Create(_doc, view.GetTypeId(), level.Id);
            if (view.ViewTemplateId != ElementId.InvalidElementId)
            {
                newViewPlan.ViewTemplateId = view.ViewTemplateId;
            }
            else
            {
                newViewPlan.ApplyViewTemplateParameters(view);
            }

            ApplyViewSettings(view, newViewPlan);

            return newViewPlan;
        }

        private void ApplyViewSettings(View sourceView, View targetView)
        {
            // A null view on either side makes this a no-op.
            if (sourceView == null || targetView == null)
                return;

            // The empty array is still non-null, so family and type parameters are skipped along
            // with the fixed list.
            CopyParametersValues(sourceView, targetView, Array.Empty<BuiltInParameter>());

            // Обрезка вида
            if (sourceView.CropBoxActive)
            {
                // The crop box is copied and activated only when the source crop is active;
                // otherwise the new plan keeps its own crop state.
                targetView.CropBox = sourceView.CropBox;
                targetView.CropBoxActive = true;
            }
        }

        /// <summary>
        /// Применяет задаваемые пользователем параметры очистки значений
        /// </summary>
        /// <param name="view">Новый вид</param>
        /// <param name="clearParameters">Очищаемые параметры</param>
        /// <param name="resultService">Сервис сообщений для вывода сообщений о ошибках, возникающих в настройках</param>
        private void ClearParameterValues(
            View view,
            IEnumerable<ClearParameter> clearParameters,
            ResultService resultService)
        {
            // Entries without a parameter are skipped. A found writable parameter is set to an
            // empty string, and a read-only one is logged as an error.
            foreach (ClearParameter clearParameter in clearParameters)
            {
                if (clearParameter.Parameter == null)
                    continue;

                var param = FindParameter(view, clearParameter.Parameter);
                if (param != null)
                {
                    if (!param.IsReadOnly)
                    {
                        param.Set(string.Empty);
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h107"), param.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }
    }
}
