/*
 * Builds interior dimension chains in the active plan view from the selected walls, grids, doors
 * and windows. Process merges both selector lists and hands ProcessWalls to RenbeRiaEvent.Run.
 * ProcessWalls sorts the elements into wall and grid wrappers held in fields, turns each accepted
 * wall into analytic dimensions on both of its faces, and passes them through
 * AnalyticDimensionsService to get mapped dimensions. CreateDimensions then makes the Revit
 * dimensions inside one transaction group: each chain is split into two-reference segments,
 * FilterSplittedDimensions and CompareOfTwoDimAndLine drop short and repeated segments between
 * chains of the same orientation, and the remaining segments are merged back into chains. A
 * progress window on its own STA thread reports the eleven steps.
 */
namespace mprInteriorPlanDimensions.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Enums;
    using Models;
    using Models.Wrappers;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Utils;
    using View;
    using Application = Autodesk.Revit.Creation.Application;
    using Document = Autodesk.Revit.DB.Document;
    using Dimension = Autodesk.Revit.DB.Dimension;
    using Grid = Autodesk.Revit.DB.Grid;
    using Line = Autodesk.Revit.DB.Line;

    /// <summary>
    /// Сервис для обработки внутренних стен по периметру помещения
    /// </summary>
    public class FloorWallsService : BaseService
    {
        /// <summary>
        /// Document of the active UI document, captured once in the constructor; the dimensions,
        /// transactions and deletions of this class go into it.
        /// </summary>
        private readonly Document _doc;

        private readonly FloorWallsConfiguration _configuration;
        /// <summary>
        /// Filled only by ProcessWalls and then read by CreateAnalyticDimensions,
        /// AnalyticDimensionsService and FilteringReferences, so ProcessWalls must fill them before
        /// those run.
        /// </summary>
        private readonly List<LinearWallWrapper> _advancedWalls;
        /// <summary>
        /// Holds grids only when FloorWallsDimGrids is on; FilteringReferences uses their
        /// references to trim chain ends.
        /// </summary>
        private readonly List<LinearGridWrapper> _advancedGrids;

        /// <summary>
        /// Инициализирует новый экземпляр сервиса для обработки внутренних стен по периметру помещения
        /// </summary>
        /// <param name="configuration">Конфигурация сервиса</param>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        public FloorWallsService(FloorWallsConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
            _doc = uiApplication.ActiveUIDocument.Document;
            _advancedGrids = new List<LinearGridWrapper>();
            _advancedWalls = new List<LinearWallWrapper>();
        }

        /// <summary>
        /// Запуск сервиса
        /// </summary>
        public override void Process()
            => SafeExecute.Execute(() =>
            {
                // Walls come first and grids after, but ProcessWalls decides each element's kind
                // by its Revit type, not by the list it came from.
                ObservableCollection<SelectedElementWrapper> selectedWallWrappers = _configuration.FloorWallsSelectorContext.Elements;
                ObservableCollection<SelectedElementWrapper> selectedGridWrappers = _configuration.GridSelectorContext.Elements;
                List<SelectedElementWrapper> allSelectedElements = selectedWallWrappers.Concat(selectedGridWrappers).ToList();

                // ProcessWalls, with all of its transactions, is run through RenbeRiaEvent.Run
                // rather than directly inside SafeExecute.
                RenbeRia.RenbeRiaEvent.Run(() =>
                {
                    ProcessWalls(allSelectedElements);
                });
            });

        private void ProcessWalls(IReadOnlyList<SelectedElementWrapper> selectedElements)
        {
            ProgressWindow? progressWindow = null;
            try
            {
                // ShowDialog blocks the thread it runs on, so the progress window gets its own
                // thread, which is made STA before Start.
                Thread loaderThread = new Thread(() =>
                {
                    // Maximum 11 matches the eleven SetStep calls: steps 1 to 8 here and 9 to 11
                    // in CreateDimensions.
                    progressWindow = new ProgressWindow { ProgressBar = { Maximum = 11 } };
                    progressWindow.ShowDialog();
                });

                loaderThread.SetApartmentState(ApartmentState.STA);
                // As a background thread it does not keep the process alive if the dialog is still
                // open.
                loaderThread.IsBackground = true;
                loaderThread.Start();

                // The window is assigned inside the thread delegate, so this thread waits until it
                // exists. Every later call goes through the same variable.
                while (progressWindow == null)
                    Thread.Sleep(10);

                // Step 1 classifies the selection; the sub-progress counts the selected elements
                // one by one.
                progressWindow.SetStep("1/11", Language.GetItem("s1"), 1);
                progressWindow.SetSubProgressMaximum(selectedElements.Count);
                List<FamilyInstance> doors = new List<FamilyInstance>();
                List<FamilyInstance> windows = new List<FamilyInstance>();
                for (int i = 0; i < selectedElements.Count; i++)
                {
                    progressWindow.SetSubProgressValue(i + 1);
                    SelectedElementWrapper sElem = selectedElements[i];

                    Element? element = sElem.Element;

                    // Only walls, grids and family instances are taken; any other element is
                    // passed over.
                    switch (element)
                    {
                        case Wall wall:
                            // A wall is kept only if it passes the width and exclusion filters and
                            // its LinearWallWrapper reports IsDefined.
                            if (IsAllowableWallByWidthAndName(wall))
                            {
                                var advancedWall = new LinearWallWrapper(sElem);
                                if (advancedWall.IsDefined)
                                {
                                    _advancedWalls.Add(advancedWall);
                                }
                            }

                            break;
                        case Grid _:
                        {
                            // With FloorWallsDimGrids off, selected grids are dropped here and
                            // never reach the dimensions.
                            if (_configuration.FloorWallsDimGrids)
                            {
                                LinearGridWrapper advancedGrid = new LinearGridWrapper(sElem);
                                if (advancedGrid.IsDefined)
                                {
                                    _advancedGrids.Add(advancedGrid);
                                }
                            }

                            break;
                        }
                        case FamilyInstance inst:
                        {
                            // Windows and doors are gathered separately for OpeningsHolder;
                            // instances of other categories are ignored.
                            if (inst.Category.Is(BuiltInCategory.OST_Windows))
                            {
                                windows.Add(inst);
                            }

                            if (inst.Category.Is(BuiltInCategory.OST_Doors))
                            {
                                doors.Add(inst);
                            }

                            break;
                        }
                    }
                }

                progressWindow.SetSubProgressValue(0);

                // Two exits with different messages: no wall survived classification, or none is
                // left after FilterByCutPlan.
                if (!_advancedWalls.Any())
                {
                    MessageBox.Show(Language.GetItem("err11"), MessageBoxIcon.Close);
                    progressWindow.CloseIt();
                    return;
                }

                // FilterByCutPlan may shrink the list in place, which is why it is tested for
                // emptiness again.
                _advancedWalls.FilterByCutPlan(UiApplication.ActiveUIDocument.Document);

                if (!_advancedWalls.Any())
                {
                    MessageBox.Show(Language.GetItem("err2"), MessageBoxIcon.Close);
                    progressWindow.CloseIt();
                    return;
                }

                progressWindow.SetStep("2/11", Language.GetItem("s2"), 2);

                // Must run before CreateAnalyticDimensions, which splits the walls by IsOuterWall.
                _advancedWalls.DefineOuterWalls();

                // Built from the final wall list, after cut-plan filtering, together with the
                // collected doors and windows.
                var openingsHolder = new OpeningsHolder(_advancedWalls, doors, windows);

                // Аналитические размеры формируются как Через стены и Вдоль стены
                List<AnalyticDimension> analyticDimensionsBetweenPlans = new List<AnalyticDimension>();
                List<AnalyticDimension> analyticDimensionsByLength = new List<AnalyticDimension>();

                progressWindow.SetStep("3/11", Language.GetItem("s3"), 3);
                // Fills both lists from the two faces of each wall, reporting per-wall
                // sub-progress.
                CreateAnalyticDimensions(
                    analyticDimensionsByLength,
                    analyticDimensionsBetweenPlans,
                    openingsHolder,
                    progressWindow);

                progressWindow.SetSubProgressValue(0);

                // The service gets both analytic lists together with the walls, grids and
                // configuration; the calls below run in the order of steps 4 to 7.
                var dimensionsService = new AnalyticDimensionsService(
                    analyticDimensionsBetweenPlans,
                    analyticDimensionsByLength,
                    _advancedWalls,
                    _advancedGrids,
                    _configuration,
                    UiApplication);

                progressWindow.SetStep("4/11", Language.GetItem("s4"), 4);
                dimensionsService.Filter();

                progressWindow.SetStep("5/11", Language.GetItem("s5"), 5);
                dimensionsService.GetMapped();

                progressWindow.SetStep("6/11", Language.GetItem("s6"), 6);
                dimensionsService.FilterMapped();

                progressWindow.SetStep("7/11", Language.GetItem("s7"), 7);
                var resultMappedDimensions = dimensionsService.GetResultMappedDimensions();

                progressWindow.SetStep("8/11", Language.GetItem("s8"), 8);
                // Grid references are trimmed from chain ends before any Revit dimension is
                // created.
                FilteringReferences(resultMappedDimensions);

                // The value 11 is used only to label steps 9 to 11.
                CreateDimensions(progressWindow, 11, resultMappedDimensions);
                progressWindow.CloseIt();
            }
            catch
            {
                // The dialog is closed before the rethrow; progressWindow is still null if the
                // failure came before the window existed.
                progressWindow?.CloseIt();
                throw;
            }
        }

        /// <summary>
        /// Создание аналитических размеров
        /// </summary>
        /// <param name="analyticDimensionsThrough">Аналитические размеры между планами</param>
        /// <param name="analyticDimensionsByWallLength">Аналитические размеры вдоль стены</param>
        /// <param name="openingsHolder"><see cref="OpeningsHolder"/></param>
        /// <param name="progressWindow">ProgressWindow</param>
        private void CreateAnalyticDimensions(
            List<AnalyticDimension> analyticDimensionsThrough,
            List<AnalyticDimension> analyticDimensionsByWallLength,
            OpeningsHolder openingsHolder,
            ProgressWindow progressWindow)
        {
            // анализ по стенам
            progressWindow.SetSubProgressMaximum(_advancedWalls.Count);
            // The cast throws unless the active view is a ViewPlan; z places every start point at
            // the view's cut plane height.
            double z = ((ViewPlan)_doc.ActiveView).GetViewPlanCutPlaneElevation();
            // Inner and outer wall lists are split by IsOuterWall, which DefineOuterWalls set
            // earlier, and every AnalyticDimension receives both.
            var wallsInBounds = _advancedWalls.Where(w => !w.IsOuterWall).ToList();
            var wallsOnBounds = _advancedWalls.Where(w => w.IsOuterWall).ToList();
            // The configured offset is converted with MmToFt and multiplied by the view scale, so
            // at scale 100 an offset of 5 becomes MmToFt(5) × 100.
            var offset = _configuration.FloorWallsFirstOffset.MmToFt() * _doc.ActiveView.Scale;
            var counting = 1;
            foreach (var advancedWall in _advancedWalls)
            {
                progressWindow.SetSubProgressValue(counting);
                counting++;

                // Wall.Orientation is the wall's normal, so this point lies half the wall width
                // plus the offset beyond one face; with a width of 0.5 and an offset of 3 it is
                // 3.25 from MidPoint along the normal.
                XYZ startPoint = new XYZ(
                        advancedWall.MidPoint.X,
                        advancedWall.MidPoint.Y,
                        z) +
                    (advancedWall.Wall.Orientation * ((advancedWall.Wall.Width / 2d) + offset));

                // Each start point is tried twice, as ThroughPlan and as ByWallLength, and only
                // IsDefined results are kept, so a wall yields between zero and four analytic
                // dimensions.
                var analyticDimension = new AnalyticDimension(
                    advancedWall,
                    startPoint,
                    _advancedWalls,
                    wallsOnBounds,
                    wallsInBounds,
                    AnalyticDimPassType.ThroughPlan,
                    openingsHolder);

                if (analyticDimension.IsDefined)
                    analyticDimensionsThrough.Add(analyticDimension);

                analyticDimension = new AnalyticDimension(
                    advancedWall,
                    startPoint,
                    _advancedWalls,
                    wallsOnBounds,
                    wallsInBounds,
                    AnalyticDimPassType.ByWallLength,
                    openingsHolder);

                if (analyticDimension.IsDefined)
                    analyticDimensionsByWallLength.Add(analyticDimension);

                // Same construction on the opposite face: the shift along the normal is subtracted
                // instead of added.
                startPoint = new XYZ(
                        advancedWall.MidPoint.X,
                        advancedWall.MidPoint.Y,
                        z) -
                    (advancedWall.Wall.Orientation * ((advancedWall.Wall.Width / 2d) + offset));

                analyticDimension = new AnalyticDimension(
                    advancedWall,
                    startPoint,
                    _advancedWalls,
                    wallsOnBounds,
                    wallsInBounds,
                    AnalyticDimPassType.ThroughPlan,
                    openingsHolder);

                if (analyticDimension.IsDefined)
                    analyticDimensionsThrough.Add(analyticDimension);

                analyticDimension = new AnalyticDimension(
                    advancedWall,
                    startPoint,
                    _advancedWalls,
                    wallsOnBounds,
                    wallsInBounds,
                    AnalyticDimPassType.ByWallLength,
                    openingsHolder);

                if (analyticDimension.IsDefined)
                    analyticDimensionsByWallLength.Add(analyticDimension);
            }
        }

        /// <summary>
        /// Turns mapped dimensions into Revit dimensions in three passes: split each chain into
        /// segments, filter the segments across chains, then rebuild one chain per remaining group
        /// and remove zero segments.
        /// </summary>
        private void CreateDimensions(
            ProgressWindow progressWindow,
            int maxSteps,
            IReadOnlyList<MappedDimension> mappedDims)
        {
            List<Dimension> simpleDimensions = new List<Dimension>();
            List<DimAndLine> splittedDimensions = new List<DimAndLine>();
            // The same dimension type is used for every dimension created below.
            DimensionType dimType = _configuration.SelectedDimensionType.DimensionType;
            // All transactions below are collected in this group and merged by Assimilate into one
            // undo entry.
            using (TransactionGroup transG = new TransactionGroup(
                _doc,
                $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h9")}"))
            {
                transG.Start();

                progressWindow.SetStep($"9/{maxSteps}", Language.GetItem("s9"), 9);
                progressWindow.SetSubProgressMaximum(mappedDims.Count);

                for (int i = 0; i < mappedDims.Count; i++)
                {
                    progressWindow.SetSubProgressValue(i + 1);

                    var mappedDim = mappedDims[i];

                    // GetResultMappedDimensions may return null entries, and references that are
                    // null are skipped as well.
                    if (mappedDim == null)
                        continue;

                    if (!mappedDim.AnalyticDimension.References.Any())
                        continue;

                    var references = new ReferenceArray();
                    foreach (var reference in mappedDim.AnalyticDimension.References)
                    {
                        if (reference is null)
                        {
                            continue;
                        }
                        // Each reference passes through TransformReference of the wall's
                        // SelectedElement before it is added to the array.
                        references.Append(mappedDim.AnalyticDimension.BasicWall.SelectedElement.TransformReference(reference));
                    }

                    if (references.IsEmpty)
                        continue;

                    // One transaction per mapped dimension: the catch swallows any failure of
                    // NewDimension or of the split and Commit still runs, so one bad chain does
                    // not undo the others.
                    using (Transaction trans = new Transaction(_doc, "Create"))
                    {
                        trans.Start();

                        try
                        {
                            ReferenceArray refArr = references;
                            // When SelectedElement is null, the analytic IntersectionLine is used
                            // as it is.
                            Line line = mappedDim.AnalyticDimension.BasicWall.SelectedElement?.TransformLine(
                                            mappedDim.AnalyticDimension.IntersectionLine) ??
                                        mappedDim.AnalyticDimension.IntersectionLine;
                            // The full chain is created first and its References are then read
                            // back in the order Revit returns them.
                            Dimension dim = _doc.Create.NewDimension(_doc.ActiveView, line, refArr, dimType);
                            // This also makes dimType the document's default linear dimension
                            // type.
                            _doc.SetDefaultElementTypeId(
                                ElementTypeGroup.LinearDimensionType,
                                dimType.Id);

                            if (dim != null)
                            {
                                List<Dimension> newDims = new List<Dimension>();
                                var counter = 0;
                                Reference? lastReference = null;
                                // Consecutive references are paired, so a chain with references A,
                                // B, C and D becomes three segments: A–B, B–C and C–D.
                                foreach (Reference reference in dim.References)
                                {
                                    // Grid references are rebuilt before pairing so each segment
                                    // references the grid element itself.
                                    Reference currentReference = FixGridReference(reference);
                                    if (counter == 0)
                                    {
                                        lastReference = currentReference;
                                    }
                                    else
                                    {
                                        refArr = new ReferenceArray();
                                        refArr.Append(lastReference);
                                        refArr.Append(currentReference);
                                        Dimension newDim = _doc.Create.NewDimension(
                                            _doc.ActiveView,
                                            line,
                                            refArr,
                                            dimType);
                                        if (newDim != null)
                                        {
                                            newDims.Add(newDim);
                                        }

                                        lastReference = currentReference;
                                    }

                                    counter++;
                                }

                                // Only the segments stay; the full chain is deleted in the same
                                // transaction.
                                _doc.Delete(dim.Id);

                                // The segments are kept with their mapped dimension so the line
                                // and orientation can be recovered later; the list may be empty if
                                // every segment failed.
                                splittedDimensions.Add(new DimAndLine(newDims, mappedDim));
                            }
                        }
                        catch (Exception)
                        {
                            // ignore
                        }

                        trans.Commit();
                    }
                }

                progressWindow.SetSubProgressValue(0);

                progressWindow.SetStep($"10/{maxSteps}", Language.GetItem("s10"), 10);
                // The window belongs to its own thread, so its property is set through its
                // Dispatcher; it is indeterminate because FilterSplittedDimensions reports no
                // progress.
                progressWindow?.Dispatcher.Invoke(() => progressWindow.SubProgress.IsIndeterminate = true);
                progressWindow.DoEvents();
                var compareDims = FilterSplittedDimensions(splittedDimensions);

                progressWindow.SetStep($"11/{maxSteps}", Language.GetItem("s11"), 11);
                progressWindow?.Dispatcher.Invoke(() => progressWindow.SubProgress.IsIndeterminate = false);
                progressWindow.SetSubProgressMaximum(compareDims.Count);
                // Step 11 merges each group's surviving segments back into a single chain, one
                // transaction per group.
                for (int i = 0; i < compareDims.Count; i++)
                {
                    using (Transaction trans = new Transaction(_doc, "Create"))
                    {
                        trans.Start();

                        try
                        {
                            progressWindow.SetSubProgressValue(i + 1);
                            var dimResult = compareDims[i];

                            List<Reference> currentRefs = new List<Reference>();

                            // Segments deleted during filtering are still listed here, which is
                            // why invalid objects are skipped.
                            foreach (Dimension currentDim in dimResult.SplittedDimensions)
                            {
                                if (currentDim is null)
                                {
                                    continue;
                                }
                                if (!currentDim.IsValidObject)
                                    continue;
                                // Segments of zero length contribute no references but are still
                                // deleted below.
                                if (currentDim.Value.HasValue && Math.Abs(currentDim.Value.Value) > 1E-06)
                                {
                                    foreach (Reference reference in currentDim.References)
                                    {
                                        Reference currentReference = FixGridReference(reference);
                                        // Neighbouring segments share an end, so segments A–B and
                                        // B–C give references A, B, C after this check.
                                        if (!HasReference(currentRefs, currentReference))
                                        {
                                            // добавляем вместе с номерами осей, т.е., element None
                                            currentRefs.Add(currentReference);
                                        }
                                    }
                                }

                                // Every listed segment is deleted once its references have been
                                // read.
                                _doc.Delete(currentDim.Id);
                            }

                            ReferenceArray refArr = new ReferenceArray();
                            foreach (Reference reference in currentRefs)
                                refArr.Append(reference);
                            if (refArr.IsEmpty)
                                continue;

                            Line? line = dimResult.MappedDimension.AnalyticDimension.BasicWall.SelectedElement?
                                             .TransformLine(
                                                 dimResult.MappedDimension.AnalyticDimension.IntersectionLine) ??
                                         dimResult.MappedDimension.AnalyticDimension.IntersectionLine;
                            // New chains are collected for the zero-removal pass that follows.
                            Dimension dim = _doc.Create.NewDimension(_doc.ActiveView, line, refArr, dimType);

                            if (dim != null)
                            {
                                simpleDimensions.Add(dim);
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }

                        trans.Commit();
                    }
                }

                // rounding
                using (Transaction trans = new Transaction(_doc, "Remove zeroes"))
                {
                    // Separate transaction for removing zero segments from the rebuilt chains.
                    trans.Start();
                    // One array passed by ref to every TryRemoveZeroes call, which supplies the
                    // references for the replacement.
                    ReferenceArray? roundRefArr = null;
                    foreach (Dimension dimension in simpleDimensions)
                    {
                        // When TryRemoveZeroes returns true and the curve is a Line, the dimension
                        // is replaced by one on the same line using roundRefArr; the replacements
                        // are not added to simpleDimensions.
                        if (Dimensions.TryRemoveZeroes(dimension, ref roundRefArr) &&
                            dimension.Curve is Line curve)
                        {
                            _doc.Delete(dimension.Id);
                            _doc.Create.NewDimension(_doc.ActiveView, curve, roundRefArr, dimType);
                        }
                    }

                    trans.Commit();
                }

                progressWindow.SetSubProgressValue(0);
                transG.Assimilate();
            }
        }

        /// <summary>
        /// Accepts a wall only if it is at least FloorWallsMinWallWidth wide after FtToMm and
        /// neither its type name nor its structural material name contains an excluded fragment.
        /// </summary>
        private bool IsAllowableWallByWidthAndName(Wall wall)
        {
            if (wall.Width.FtToMm() < _configuration.FloorWallsMinWallWidth)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(_configuration.FloorWallsExclusionByTypeName))
            {
                // The exclusions are comma-separated and trimmed, so "Partition, Curtain" gives
                // two fragments and a wall type named "Curtain Wall 1" is rejected.
                List<string> exclusionsNames = _configuration.FloorWallsExclusionByTypeName.Split(',')
                    .Select(s => s.Trim()).ToList();

                string wallTypeName = wall.WallType.Name;
                foreach (string exclusionName in exclusionsNames)
                {
                    // Both sides are lowered, so the match is a case-insensitive substring test.
                    if (wallTypeName.ToLower().Contains(exclusionName.ToLower()))
                    {
                        return false;
                    }
                }
            }

            if (!string.IsNullOrEmpty(_configuration.FloorWallsExclusionByMaterialName))
            {
                List<string> exclusionsNames = _configuration.FloorWallsExclusionByMaterialName.Split(',')
                    .Select(s => s.Trim()).ToList();

                Document doc = UiApplication.ActiveUIDocument.Document;
                CompoundStructure? cs = wall.WallType.GetCompoundStructure();
                // Only the first layer whose function is Structure is checked, and only if the
                // type has a compound structure.
                var layer = cs?.GetLayers()?.FirstOrDefault(l => l.Function == MaterialFunctionAssignment.Structure);
                // A wall type without a structural layer is never excluded by material name.
                if (layer is not null)
                {
                    Element? material = doc.GetElement(layer.MaterialId);
                    // A missing material or name parameter gives an empty name, which matches no
                    // non-empty fragment.
                    var materialName = material?.get_Parameter(BuiltInParameter.MATERIAL_NAME)?.AsString() ?? string.Empty;
                    foreach (string exclusionsName in exclusionsNames)
                    {
                        if (materialName.ToLower().Contains(exclusionsName.ToLower()))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Grid references are swapped for a new Reference built from the grid element; every other
        /// reference is returned unchanged.
        /// </summary>
        private Reference FixGridReference(Reference reference)
        {
            if (_doc.GetElement(reference.ElementId) is Grid grid)
            {
                // need to remove name
                return new Reference(grid);
            }

            return reference;
        }

        /// <summary>
        /// Compares by stable representation, because two Reference objects for the same geometry
        /// are different instances; each call scans the whole list.
        /// </summary>
        private bool HasReference(IEnumerable<Reference> references, Reference reference)
        {
            try
            {
                Document doc = UiApplication.ActiveUIDocument.Document;
                foreach (Reference r in references)
                {
                    if (r.ConvertToStableRepresentation(doc) == reference.ConvertToStableRepresentation(doc))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // On failure the error and stack trace are shown and false is returned, so the
                // caller adds the reference anyway.
                MessageBox.Show($"{e.Message}{Environment.NewLine}{e.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Splits the segment groups into two orientation sets, removes short and repeated segments
        /// between groups of the same set, deletes them, and returns the groups that still have
        /// segments.
        /// </summary>
        private List<DimAndLine> FilterSplittedDimensions(List<DimAndLine> splittedDimensions)
        {
            List<DimAndLine> result = new List<DimAndLine>();

            List<DimAndLine> single = new List<DimAndLine>();
            List<DimAndLine> occurs = new List<DimAndLine>();

            // The first group opens occurs; later groups join occurs or single when parallel to
            // that set's first group, the first non-parallel one opens single, and a group
            // parallel to neither is not kept.
            foreach (DimAndLine dimAndLine in splittedDimensions)
            {
                if (single.Count == 0 && occurs.Count == 0)
                {
                    occurs.Add(dimAndLine);
                }
                else if (occurs.Count > 0
                         && occurs.First().MappedDimension.AnalyticDimension.WallOrientation.IsParallelTo(
                             dimAndLine.MappedDimension.AnalyticDimension.WallOrientation))
                {
                    // Добавление в разделенные размеры
                    occurs.Add(dimAndLine);
                }
                else if (single.Count > 0
                         && single.First().MappedDimension.AnalyticDimension.WallOrientation.IsParallelTo(
                             dimAndLine.MappedDimension.AnalyticDimension.WallOrientation))
                {
                    // Добавление в неразделенные размеры
                    single.Add(dimAndLine);
                }
                else if (single.Count == 0)
                {
                    // Если еще ничего не добавлено в неразделенные размеры - то зная ориентацию, добавим в неразделенные
                    single.Add(dimAndLine);
                }
            }

            // Sorting ascending and then reversing leaves the groups with the most segments first,
            // so longer chains act as sources before shorter ones.
            occurs.Sort((sd1, sd2) => sd1.SplittedDimensions.Count.CompareTo(sd2.SplittedDimensions.Count));
            occurs.Reverse();
            single.Sort((sd1, sd2) => sd1.SplittedDimensions.Count.CompareTo(sd2.SplittedDimensions.Count));
            single.Reverse();

            var exception = false;
            var counter = 0;
            List<ElementId> dimsToDelete = new List<ElementId>();
            // A pass resumes at the last source index that caused a split instead of starting from
            // zero.
            var indexToConti = 0;
            do
            {
                counter++;
                // Caps the number of passes at 1000; reaching it shows err3 and goes on with what
                // has been filtered so far.
                if (counter == 1000)
                {
                    exception = true;
                    break;
                }

                var goNext = false;
                for (int i = indexToConti; i < occurs.Count; i++)
                {
                    DimAndLine sourceDims = occurs[i];
                    for (int j = i + 1; j < occurs.Count; j++)
                    {
                        DimAndLine currentDims = occurs[j];
                        // CompareOfTwoDimAndLine marks segments for deletion and, on a split,
                        // inserts the pieces of currentDims into occurs.
                        CompareOfTwoDimAndLine(sourceDims, currentDims, occurs, dimsToDelete, out bool wasBreaking);
                        if (wasBreaking)
                        {
                            indexToConti = i;
                            // The split group has been replaced by its pieces, so it is removed,
                            // and i-- makes the for loop re-examine the same source.
                            occurs.RemoveAt(j);
                            goNext = true;
                            i--;
                            break;
                        }
                    }
                }

                // A pass with no split means no more changes can come from comparing these groups.
                if (!goNext)
                {
                    break;
                }
            }
            while (true);

            if (exception)
            {
                MessageBox.Show(Language.GetItem("err3"));
            }

            // The collected segment ids are deleted together in one transaction; they remain
            // listed in the groups.
            using (Transaction trans = new Transaction(_doc, "Delete"))
            {
                trans.Start();
                _doc.Delete(dimsToDelete);
                trans.Commit();
            }

            // Groups whose MappedDimension is null or that have no segments are left out of the
            // result.
            foreach (DimAndLine dimAndLine in occurs)
            {
                if (dimAndLine?.MappedDimension is null)
                {
                    continue;
                }
                if (dimAndLine.SplittedDimensions.Any())
                {
                    result.Add(dimAndLine);
                }
            }

            // The same filtering is repeated for the single set with fresh state.
            exception = false;
            counter = 0;
            dimsToDelete = new List<ElementId>();
            indexToConti = 0;
            do
            {
                counter++;
                if (counter == 1000)
                {
                    exception = true;
                    break;
                }

                var goNext = false;
                for (int i = indexToConti; i < single.Count; i++)
                {
                    DimAndLine sourceDims = single[i];
                    for (int j = i + 1; j < single.Count; j++)
                    {
                        DimAndLine currentDims = single[j];
                        CompareOfTwoDimAndLine(sourceDims, currentDims, single, dimsToDelete, out bool wasBreaking);
                        if (wasBreaking)
                        {
                            indexToConti = i;
                            single.RemoveAt(j);
                            goNext = true;
                            i--;
                            break;
                        }
                    }
                }

                if (!goNext)
                {
                    break;
                }
            }
            while (true);

            if (exception)
            {
                MessageBox.Show(Language.GetItem("err3"));
            }

            using (Transaction trans = new Transaction(_doc, "Delete"))
            {
                trans.Start();
                _doc.Delete(dimsToDelete);
                trans.Commit();
            }

            foreach (DimAndLine dimAndLine in single)
            {
                if (dimAndLine?.MappedDimension is null)
                {
                    continue;
                }
                if (dimAndLine.SplittedDimensions.Any())
                {
                    result.Add(dimAndLine);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares every live segment of sourceDims against the segments of checkedDims, marking
        /// short segments and duplicates for deletion; when a hit falls inside checkedDims, it is
        /// split around the hit and wasBreaking is set.
        /// </summary>
        private void CompareOfTwoDimAndLine(
            DimAndLine sourceDims,
            DimAndLine checkedDims,
            List<DimAndLine> sourceDimsCollection,
            List<ElementId> dimsToDelete,
            out bool wasBreaking)
        {
            wasBreaking = false;
            for (int i = 0; i < sourceDims.SplittedDimensions.Count; i++)
            {
                Dimension currentDimension = sourceDims.SplittedDimensions[i];
                if (dimsToDelete.Contains(currentDimension.Id))
                {
                    continue;
                }

                // A source segment shorter than 50 after FtToMm, such as one of 40, or close to
                // zero, is only marked for deletion and not compared.
                if (currentDimension.Value.HasValue
                    && (Math.Abs(currentDimension.Value.Value) < 1E-06
                        || currentDimension.Value.Value.FtToMm() < 50))
                {
                    if (!dimsToDelete.Contains(currentDimension.Id))
                        dimsToDelete.Add(currentDimension.Id);
                    continue;
                }

                List<Dimension> intelligentDims;

                intelligentDims = new List<Dimension>();
                for (int j = 0; j < checkedDims.SplittedDimensions.Count; j++)
                {
                    Dimension checkDim = checkedDims.SplittedDimensions[j];
                    if (dimsToDelete.Contains(checkDim.Id))
                    {
                        continue;
                    }

                    // Operator precedence makes this "short or zero" or "equal to
                    // currentDimension", so an equal segment is caught even without a value.
                    if (checkDim.Value.HasValue
                        && (Math.Abs(checkDim.Value.Value) < 1E-06
                            || checkDim.Value.Value.FtToMm() < 50)
                        || IsEqualDimensions(currentDimension, checkDim))
                    {
                        if (!dimsToDelete.Contains(checkDim.Id))
                            dimsToDelete.Add(checkDim.Id);

                        // With earlier segments already gathered, the hit sits inside the chain:
                        // for segments c1, c2, c3 and c4 with c3 the hit, the pieces c1–c2 and c4
                        // are inserted.
                        if (intelligentDims.Any())
                        {
                            wasBreaking = true;

                            // так как размеры расположены периметром. - разобъем по размерам
                            DimAndLine newDimAndLine = new DimAndLine(checkedDims.MappedDimension);
                            foreach (Dimension dimension in intelligentDims)
                            {
                                if (!dimsToDelete.Contains(dimension.Id))
                                    newDimAndLine.SplittedDimensions.Add(dimension);
                            }

                            if (newDimAndLine.SplittedDimensions.Any())
                            {
                                // Insertion before the first group with fewer segments keeps the
                                // descending order: with counts 5, 3 and 2, a piece with 3
                                // segments goes before the 2.
                                var allDimsWithThisCount = sourceDimsCollection.FirstOrDefault(sd => sd.SplittedDimensions.Count < newDimAndLine.SplittedDimensions.Count);

                                if (allDimsWithThisCount != null)
                                {
                                    sourceDimsCollection.Insert(
                                        sourceDimsCollection.IndexOf(allDimsWithThisCount),
                                        newDimAndLine);
                                }
                                else
                                {
                                    sourceDimsCollection.Add(newDimAndLine);
                                }
                            }

                            // The second piece takes the segments after the hit, skipping any
                            // already marked.
                            newDimAndLine = new DimAndLine(checkedDims.MappedDimension);
                            for (int k = j + 1; k < checkedDims.SplittedDimensions.Count; k++)
                            {
                                if (!dimsToDelete.Contains(checkedDims.SplittedDimensions[k].Id))
                                    newDimAndLine.SplittedDimensions.Add(checkedDims.SplittedDimensions[k]);
                            }

                            if (newDimAndLine.SplittedDimensions.Any())
                            {
                                var allDimsWithThisCount = sourceDimsCollection.FirstOrDefault(sd => sd.SplittedDimensions.Count < newDimAndLine.SplittedDimensions.Count);

                                if (allDimsWithThisCount != null)
                                {
                                    sourceDimsCollection.Insert(
                                        sourceDimsCollection.IndexOf(allDimsWithThisCount),
                                        newDimAndLine);
                                }
                                else
                                {
                                    sourceDimsCollection.Add(newDimAndLine);
                                }
                            }

                            return;
                        }

                        // A hit at the first live segment is only marked; nothing is split, and
                        // the next source segment is checked.
                        break;
                    }

                    // Segments that are neither short nor equal are gathered as the part before a
                    // later hit.
                    intelligentDims.Add(checkDim);
                }
            }
        }

        /// <summary>
        /// Two segments are equal when their values agree within 1E-06 and they join the same pair
        /// of elements in either order, so A–B equals B–A.
        /// </summary>
        private bool IsEqualDimensions(Dimension firstDimension, Dimension secondDimension)
        {
            if (firstDimension.Value.HasValue && secondDimension.Value.HasValue)
            {
                if (Math.Abs(firstDimension.Value.Value - secondDimension.Value.Value) < 1E-06)
                {
                    ElementId firFirId;
                    ElementId firSecId;
                    ElementId secFirId;
                    ElementId secSecId;
                    // If the first dimension's first reference points into a linked element,
                    // linked ids are compared for all four references; otherwise host element ids
                    // are used.
                    if (!firstDimension.References[0].LinkedElementId.Equals(ElementId.InvalidElementId))
                    {
                        firFirId = firstDimension.References[0].LinkedElementId;
                        firSecId = firstDimension.References[1].LinkedElementId;
                        secFirId = secondDimension.References[0].LinkedElementId;
                        secSecId = secondDimension.References[1].LinkedElementId;
                    }
                    else
                    {
                        firFirId = firstDimension.References[0].ElementId;
                        firSecId = firstDimension.References[1].ElementId;
                        secFirId = secondDimension.References[0].ElementId;
                        secSecId = secondDimension.References[1].ElementId;
                    }

                    if ((firFirId == secFirId && firSecId == secSecId) || (firFirId == secSecId && firSecId == secFirId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Drops the first and then the last reference of each chain when it belongs to a selected
        /// grid, so chains do not begin or end on a grid.
        /// </summary>
        private void FilteringReferences(List<MappedDimension> mappedDims)
        {
            var noDuplicateMDims = mappedDims.Where(md => md != null);
            foreach (var mappedDimension in noDuplicateMDims)
            {
                var gridReferences = _advancedGrids.Select(g => g.Reference).ToList();
                // The last reference is read after the first may have been removed, so a chain
                // with two grid ends loses both.
                Reference firstRef = mappedDimension.AnalyticDimension.References.First();
                if (gridReferences.Contains(firstRef))
                {
                    mappedDimension.AnalyticDimension.References.RemoveAt(0);
                }

                Reference lastRef = mappedDimension.AnalyticDimension.References.Last();
                if (gridReferences.Contains(lastRef))
                {
                    mappedDimension.AnalyticDimension.References.RemoveAt(mappedDimension.AnalyticDimension.References.Count - 1);
                }
            }
        }
    }
}
