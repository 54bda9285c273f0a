/*
 * Runs the analysis of the selected walls and sorts the results into reinforcement groups.
 * Analysis may first ask the user to confirm, because it discards earlier groups and plates. It
 * then resets caches, initializes each selected wall, collects neighbouring unprocessed walls,
 * keeps the structural floors that have joint walls, and rebuilds the parameter-name lists. The
 * GroupWalls, GroupIntersections and GroupOpenings methods work the same way: each item joins the
 * first existing group whose first member matches it under the current settings, or else starts a
 * new group. SelectedAdvancedWalls, _unprocessedAdvancedWalls and _wallsIntersections are shared
 * between these methods, and RetrieveIntersections enumerates _unprocessedAdvancedWalls, so
 * FindUnprocessedWalls must have filled that list first.
 */
namespace jalviTec.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Threading;
    using Application;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls.Dialogs;
    using RenbeRia;
    using RenbeRia.Utils;
    using jalviTec.Models.ReinforcementAdvancedData;
    using Models;
    using Reinforcement.Common.Services;
    using Revit;
    using Views;
    using static RenbeRia.ModPlus;
    using Settings = Application.Settings;

    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Because this is async void, every failure has to be handled inside it. The catch shows
        /// the exception, and the finally re-enables the view and clears the progress bar whether
        /// the run succeeds, fails or is cancelled.
        /// </summary>
        private async void Analysis()
        {
            try
            {
                Stopwatch timer = Stopwatch.StartNew();
                // Existing wall groups, intersection groups, opening groups or plates would all be
                // thrown away. A Negative answer returns before anything is cleared, so the
                // previous results stay intact.
                if (GroupsOfAdvancedWalls.Any() ||
                    IntersectionGroups.Any() ||
                    GroupsOfWallOpenings.Any() ||
                    SelectedAdvancedPlates.Any())
                {
                    if (await DialogManager.ShowMessageAsync(
                            _parentWindow,
                            Language.GetItem("m33"),
                            string.Empty,
                            MessageDialogStyle.AffirmativeAndNegative,
                            settings: new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("yes"),
                                NegativeButtonText = Language.GetCommonItem("no")
                            }) ==
                        ModPlusStyle.Controls.Dialogs.MessageDialogResult.Negative)
                    {
                        return;
                    }
                }

                // Disables the view for the length of the run. Every exit path sets it back to
                // true in the finally block.
                IsEnabled = false;
                ClearGroups();
                SelectedAdvancedPlates.Clear();

                // Empties both service caches so that this run does not reuse rebar type or shape
                // lookups from an earlier analysis.
                RebarTypeService.Instance.ClearCache();
                RebarShapeSearchService.Instance.ClearCache();

                // Runs before SelectedAdvancedWalls is iterated and counted, so the cache-clearing
                // loop and ProgressMaximum both use the list as it stands after this call.
                RemoveNotExists();
                foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
                {
                    advancedWall.ClearAnalysisCache();
                }

                _parentWindow.SetProgressText(Language.GetItem("p2"), DispatcherPriority.Render);
                // The progress value is i + 1, so with three walls the bar shows 1, 2 and 3 and
                // reaches the maximum on the last wall.
                ProgressMaximum = SelectedAdvancedWalls.Count;
                for (int i = 0; i < SelectedAdvancedWalls.Count; i++)
                {
                    _parentWindow.SetProgressValue(i + 1, DispatcherPriority.Render);
                    SelectedAdvancedWalls[i].InitializationAdvancedWall();
                }
                
                _parentWindow.SetProgressText(Language.GetItem("p1"), DispatcherPriority.Render);
                // Rebuilds _unprocessedAdvancedWalls from the walls joined to the selection and
                // from the walls in the active view.
                FindUnprocessedWalls();

                _parentWindow.SetProgressText(Language.GetItem("p16"), DispatcherPriority.Render);
                // Only floors that report at least one joint wall are added to
                // SelectedAdvancedPlates.
                FillPlates();

                // Parameter names are gathered only after every selected wall has been
                // initialized. Each collector returns early, without clearing its list, when no
                // walls are selected.
                CollectWallParameters();
                CollectOpeningParameters();
                
                IsEnabled = true;
                // On success both flags become true here. On failure the catch enables
                // reinforcement creation too, so creation is possible after either outcome.
                IsEnableReinforcementCreation = true;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                IsEnableReinforcementCreation = true;
            }
            finally
            {
                IsEnabled = true;
                ClearProgressBar();
            }
        }

        /// <summary>
        /// Builds a fresh _wallsIntersections collection from the selected walls and the
        /// unprocessed neighbours. It then narrows the set to junctions that involve at least one
        /// processed wall, merges them, computes each polygon and type, and finally lets every wall
        /// work out which intersections it belongs to.
        /// </summary>
        private void RetrieveIntersections()
        {
            SafeExecute.Execute(() =>
            {
                _wallsIntersections = new ObservableCollection<WallsIntersection>();
                Stopwatch selfTimer = Stopwatch.StartNew();
                // The ids of both lists together form the candidate set passed to
                // GetIntersections. A selected wall can therefore be matched against an
                // unprocessed neighbour, and the reverse.
                List<ElementId> joinedElements = SelectedAdvancedWalls.Select(aw => aw.Id).ToList();
                joinedElements.AddRange(_unprocessedAdvancedWalls.Select(aw => aw.Id));

                foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
                {
                    List<WallsIntersection> intersections = GetIntersections(advancedWall, joinedElements);
                    intersections.ForEach(_wallsIntersections.Add);
                }
                
                foreach (AdvancedWall advancedWall in _unprocessedAdvancedWalls)
                {
                    List<WallsIntersection> intersections = GetIntersections(advancedWall, joinedElements);
                    intersections.ForEach(_wallsIntersections.Add);
                }

                // Runs on the complete list, before the filter below removes any entries.
                RemoveMatchingBySameWallsIntersections();

                // The loop walks backwards so that RemoveAt never shifts an index that has not
                // been visited yet. For example, a junction of two unprocessed neighbours is
                // removed, while a junction of one selected wall and one neighbour stays.
                for (int i = _wallsIntersections.Count - 1; i >= 0; i--)
                {
                    if (!_wallsIntersections[i].Elements.OfType<AdvancedWall>().Any(aw => aw.IsProcessed))
                        _wallsIntersections.RemoveAt(i);
                }
                
                // Merging happens only after the filter, so intersections that were just dropped
                // cannot be folded into merged ones.
                UnionIntersections();

                foreach (WallsIntersection wallsIntersection in _wallsIntersections)
                {
                    // The polygon is initialized before the intersection type, and this order is
                    // kept for every intersection.
                    wallsIntersection.InitializeIntersectionPolygon();
                    wallsIntersection.InitializeIntersectionType();
                }

                // The unprocessed walls are handled too, so walls on both sides of a junction can
                // see the intersections they belong to.
                foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
                {
                    advancedWall.DetermineWhetherWallBelongsToIntersections();
                }
                
                foreach (AdvancedWall advancedWall in _unprocessedAdvancedWalls)
                {
                    advancedWall.DetermineWhetherWallBelongsToIntersections();
                }
            });
        }

        /// <summary>
        /// Fills _unprocessedAdvancedWalls in two passes. The first takes walls joined to each
        /// selected wall, through geometry joins and through the joins at both ends of its location
        /// curve. The second takes walls from the active view that pass the bearing, straightness
        /// and width filters. AlreadySelected prevents duplicates across both lists.
        /// </summary>
        private void FindUnprocessedWalls()
        {
            // The stored wall reinforcement data is loaded once and handed to every new
            // AdvancedWall created here.
            var selectedWallsSet = ReinforcementDataStorageService.LoadDefault<WallReinforcementData>();
            
            // The list is replaced on every call, so neighbours found in an earlier analysis are
            // not carried over.
            _unprocessedAdvancedWalls = new List<AdvancedWall>();
            foreach (AdvancedWall advancedwall in SelectedAdvancedWalls)
            {
                ICollection<ElementId> joinElements = JoinGeometryUtils.GetJoinedElements(
                    UiApplication.ActiveUIDocument.Document,
                    advancedwall.Wall);
                foreach (ElementId elementId in joinElements)
                {
                    if (!WallsSelectionFilter.IsAllowableElement(UiApplication.ActiveUIDocument.Document.GetElement(elementId)))
                        continue;
                    // Skips the case where the wall's own id appears among its joins.
                    if (advancedwall.Wall.Id == elementId)
                        continue;
                    // AlreadySelected checks both lists, so a wall joined to two selected walls is
                    // wrapped and added only once.
                    if (UiApplication.ActiveUIDocument.Document.GetElement(elementId) is Wall wall && !AlreadySelected(elementId))
                    {
                        AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                        wallElement.InitializationAdvancedWall();
                        _unprocessedAdvancedWalls.Add(wallElement);
                    }
                }

                // A wall's Location is a LocationCurve. Index 0 is the start of its curve and
                // index 1 is the end, so both ends are checked for joined walls.
                ElementArray elementArray = ((LocationCurve)advancedwall.Wall.Location).get_ElementsAtJoin(0);
                foreach (Element element in elementArray)
                {
                    if (!WallsSelectionFilter.IsAllowableElement(element))
                        continue;
                    if (advancedwall.Wall.Id == element.Id)
                        continue;
                    if (UiApplication.ActiveUIDocument.Document.GetElement(element.Id) is Wall wall && !AlreadySelected(element.Id))
                    {
                        AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                        wallElement.InitializationAdvancedWall();
                        _unprocessedAdvancedWalls.Add(wallElement);
                    }
                }

                elementArray = ((LocationCurve)advancedwall.Wall.Location).get_ElementsAtJoin(1);
                foreach (Element element in elementArray)
                {
                    if (!WallsSelectionFilter.IsAllowableElement(element))
                        continue;
                    if (advancedwall.Wall.Id == element.Id)
                        continue;
                    if (UiApplication.ActiveUIDocument.Document.GetElement(element.Id) is Wall wall && !AlreadySelected(element.Id))
                    {
                        AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                        wallElement.InitializationAdvancedWall();
                        _unprocessedAdvancedWalls.Add(wallElement);
                    }
                }
            }

            // Passing the active view's id limits the collector to elements visible in that view.
            List<Wall> allWallsInViews = new FilteredElementCollector(UiApplication.ActiveUIDocument.Document, UiApplication.ActiveUIDocument.Document.ActiveView.Id)
                .OfClass(typeof(Wall))
                .WhereElementIsNotElementType()
                .Cast<Wall>()
                .ToList();

            foreach (Wall wall in allWallsInViews)
            {
                // A wall must pass all of these filters before its joins are examined: the
                // allow-list, not a curtain wall, structural, a straight location line, and at
                // least 100 mm thick.
                if (!WallsSelectionFilter.IsAllowableElement(wall))
                    continue;
                
                // Не учитываем панели витражей
                if (wall.CurtainGrid != null)
                    continue;
                
                // Учитываем только несущие стены
                if (wall.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT).AsInteger() != 1)
                    continue;

                // Не учитываем кривые - только прямые
                if (!(((LocationCurve)wall.Location).Curve is Line))
                    continue;
                
                // Не учитываем стены толщиной менее 100 мм
                if (wall.Width.FtToMm() < 100)
                    continue;

                ICollection<ElementId> joinElements = JoinGeometryUtils.GetJoinedElements(
                    UiApplication.ActiveUIDocument.Document,
                    wall);
                // Here the check uses the view wall's own id, and the view wall itself is the one
                // wrapped. It is therefore added at most once, and only if it has at least one
                // join with another element. After the first add, AlreadySelected is true for it.
                foreach (ElementId elementId in joinElements)
                {
                    if (wall.Id == elementId)
                        continue;
                    if (AlreadySelected(wall.Id))
                        continue;

                    AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                    wallElement.InitializationAdvancedWall();
                    _unprocessedAdvancedWalls.Add(wallElement);
                }

                // The same single-add rule applies to the end joins. A view wall with no geometry
                // join but with an end join is added here.
                ElementArray elementArray = ((LocationCurve)wall.Location).get_ElementsAtJoin(0);
                foreach (Element element in elementArray)
                {
                    if (wall.Id == element.Id)
                        continue;
                    if (AlreadySelected(wall.Id))
                        continue;

                    AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                    wallElement.InitializationAdvancedWall();
                    _unprocessedAdvancedWalls.Add(wallElement);
                }
                
                elementArray = ((LocationCurve)wall.Location).get_ElementsAtJoin(1);
                foreach (Element element in elementArray)
                {
                    if (wall.Id == element.Id)
                        continue;
                    if (AlreadySelected(wall.Id))
                        continue;

                    AdvancedWall wallElement = new AdvancedWall(wall, false, this, selectedWallsSet);
                    wallElement.InitializationAdvancedWall();
                    _unprocessedAdvancedWalls.Add(wallElement);
                }
            }
        }

        /// <summary>
        /// Compares ids against both the unprocessed list and the selected list. This is how the
        /// neighbour search avoids adding duplicates or adding walls that are already selected.
        /// </summary>
        private bool AlreadySelected(ElementId id)
        {
            return _unprocessedAdvancedWalls.Any(w => w.Wall.Id == id) ||
                   SelectedAdvancedWalls.Any(w => w.Wall.Id == id);
        }

        /// <summary>
        /// Builds the list of parameter names that every selected wall has. For example, walls with
        /// {Mark, Comments, Height} and {Mark, Height} give Height and Mark, sorted by ordinal
        /// comparison.
        /// </summary>
        private void CollectWallParameters()
        {
            // Aggregate without a seed throws on an empty sequence, so this guard is required. It
            // also leaves the previous WallParameters untouched when nothing is selected.
            if (!SelectedAdvancedWalls.Any())
                return;
            WallParameters.Clear();
            var parameterNamesTwoDimensionalList = new List<List<string>>();
            foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
            {
                var parametersList = new List<string>();
                foreach (Parameter parameter in advancedWall.Wall.Parameters.OfType<Parameter>())
                    parametersList.Add(parameter.Definition.Name);
                parameterNamesTwoDimensionalList.Add(parametersList);
            }

            // Intersect returns distinct names. With a single wall, though, Aggregate returns that
            // wall's list unchanged, so a name repeated on that wall would be added twice.
            foreach (string parameterName in parameterNamesTwoDimensionalList
                .Aggregate((p1, p2) => p1.Intersect(p2).ToList())
                .OrderBy(p => p, new OrdinalStringComparer()))
                WallParameters.Add(parameterName);
        }
        
        /// <summary>
        /// Builds the union, rather than the intersection, of the parameter names on all elements
        /// of all openings of the selected walls. The HashSet removes names that appear on several
        /// elements.
        /// </summary>
        private void CollectOpeningParameters()
        {
            if (!SelectedAdvancedWalls.Any())
                return;
            OpeningParameters.Clear();
            HashSet<string> parameterNames = new HashSet<string>();
            foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
            {
                foreach (AdvancedOpening advancedOpening in advancedWall.WallOpenings.Value)
                {
                    // Null elements in an opening are skipped, so they contribute no names.
                    foreach (Element element in advancedOpening.Elements.Where(e => e != null))
                    {
                        foreach (Parameter parameter in element.Parameters.OfType<Parameter>())
                        {
                            parameterNames.Add(parameter.Definition.Name);
                        }
                    }
                }
            }
            foreach (string parameterName in parameterNames.OrderBy(p => p, new OrdinalStringComparer()))
            {
                OpeningParameters.Add(parameterName);
            }
        }

        /// <summary>
        /// Clears each wall group before emptying the collection itself, and then empties the
        /// intersection and opening group collections.
        /// </summary>
        private void ClearGroups()
        {
            foreach (GroupOfAdvancedWalls groupOfAdvancedWalls in GroupsOfAdvancedWalls)
                groupOfAdvancedWalls.Clear();
            GroupsOfAdvancedWalls.Clear();
            IntersectionGroups.Clear();
            GroupsOfWallOpenings.Clear();
        }

        /// <summary>
        /// Regroups the selected walls from scratch using the background-reinforcement grouping
        /// settings. A new group starts with the stored default wall reinforcement data.
        /// </summary>
        private void GroupWalls()
        {
            try
            {
                IsEnabled = false;
                foreach (GroupOfAdvancedWalls groupOfAdvancedWalls in GroupsOfAdvancedWalls)
                    groupOfAdvancedWalls.Clear();
                GroupsOfAdvancedWalls.Clear();
                RemoveNotExists();

                ProgressMaximum = SelectedAdvancedWalls.Count;
                Stopwatch selfTimer = Stopwatch.StartNew();
                
                // The settings are read once before the loop, so every wall is grouped under the
                // same criteria.
                bool groupByLevel = Settings.Instance.BackgroundReinforcementGroupByLevel;
                bool groupByWallWidth = Settings.Instance.BackgroundReinforcementGroupByWallWidth;
                bool groupByWallHeight = Settings.Instance.BackgroundReinforcementGroupByWallHeight;
                bool groupByWallParameter = Settings.Instance.BackgroundReinforcementGroupByWallParameter;
                var selectedWallsSet = ReinforcementDataStorageService.LoadDefault<WallReinforcementData>();
                for (int i = 0; i < SelectedAdvancedWalls.Count; i++)
                {
                    _parentWindow.SetProgressValue(i + 1, DispatcherPriority.Render);
                    AdvancedWall advancedWall = SelectedAdvancedWalls[i];
                    // The first matching group is taken, so the result depends on the order of the
                    // walls. The first wall of each group is the reference that later walls are
                    // compared against.
                    GroupOfAdvancedWalls fromCache = GetAllowableGroupOfAdvancedWalls(
                        advancedWall,
                        groupByLevel,
                        groupByWallWidth,
                        groupByWallHeight,
                        groupByWallParameter);
                    if (fromCache != null)
                    {
                        fromCache.AddAdvancedWall(advancedWall);
                    }
                    else
                    {
                        var newGroupOfAdvancedWalls = new GroupOfAdvancedWalls(selectedWallsSet);
                        newGroupOfAdvancedWalls.AddAdvancedWall(advancedWall);
                        GroupsOfAdvancedWalls.Add(newGroupOfAdvancedWalls);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Collects the structural floors from the current document and from every loaded link. A
        /// floor is kept only if it has joint walls.
        /// </summary>
        private void FillPlates() => SafeExecute.Execute(() =>
        {
            Document doc = UiApplication.ActiveUIDocument.Document;

            var plateJointsReinforcementData = ReinforcementDataStorageService
                .LoadDefault<PlateJointsReinforcementData>();
            
            // Выбираем плиты только текущего проекта
            var floors = GetFloors(doc);
            foreach (Floor floor in floors)
            {
                // Current-document floors have no try block, so any exception from AdvancedPlate
                // here ends the whole collection.
                var floorElement = new AdvancedPlate(floor, this, plateJointsReinforcementData);
                if (floorElement.JointAdvancedWalls.Any())
                {
                    SelectedAdvancedPlates.Add(floorElement);
                }
            }
            
            // Выбираем плиты из связей
            foreach (RevitLinkInstance link in new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
            {
                var linkDoc = link.GetLinkDocument();
                // GetLinkDocument returns null for a link that is not loaded, and such a link is
                // skipped.
                if (linkDoc == null)
                    continue;
                var floors2 = GetFloors(linkDoc);
                foreach (Floor floor in floors2)
                {
                    try
                    {
                        var floorElement = new AdvancedPlate(floor, this, plateJointsReinforcementData, link);
                        if (floorElement.JointAdvancedWalls.Any())
                        {
                            SelectedAdvancedPlates.Add(floorElement);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A floor whose failure message starts with this text is skipped, and the
                        // loop moves on to the next floor. Any other exception is rethrown and
                        // ends the collection.
                        if (exception.Message.StartsWith("Failed retrieve solid from element"))
                            continue;
                        throw;
                    }
                }
            }

            // This flag is only ever set to true here. When no plates are found, it keeps whatever
            // value it already had.
            if (SelectedAdvancedPlates.Any())
                IsEnablePlateJointsSetup = true;
        });

        /// <summary>
        /// Only structural floors (the hosts of the joint bars) are returned.
        /// </summary>
        private IEnumerable<Floor> GetFloors(Document doc) =>
            new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Floor)).OfType<Floor>()
                .Where(f => f.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL)?.AsInteger() == 1);

        /// <summary>
        /// Groups wall intersections using the intersection grouping settings, with the same
        /// first-match approach as GroupWalls. It reads WallsIntersections.Value, and a new group
        /// starts with the stored intersection reinforcement data.
        /// </summary>
        private void GroupIntersections()
        {
            try
            {
                IsEnabled = true;
                IntersectionGroups.Clear();
                // The backing field is cleared before WallsIntersections.Value is first read.
                // RetrieveIntersections is the method in this code that assigns a new collection
                // to that field.
                _wallsIntersections = null;
                ProgressMaximum = WallsIntersections.Value.Count;

                bool groupByIntersectionType = Settings.Instance.IntersectionsGroupByIntersectionType;
                bool groupByWallLevels = Settings.Instance.IntersectionsGroupByWallLevels;
                bool groupByWallWidths = Settings.Instance.IntersectionsGroupByWallWidths;
                bool groupByWallHeights = Settings.Instance.IntersectionsGroupByWallHeights;
                bool groupByWallParameter = Settings.Instance.IntersectionsGroupByWallParameter;

                var intersectionReinforcementData
                    = ReinforcementDataStorageService.LoadDefault<WallsIntersectionReinforcementData>();
                for (int i = 0; i < WallsIntersections.Value.Count; i++)
                {
                    _parentWindow.SetProgressValue(i + 1, DispatcherPriority.Render);
                    WallsIntersection wallsIntersection = WallsIntersections.Value[i];
                    IntersectionsGroup allowableIntersectionsGroup =
                        GetAllowableIntersectionsGroup(
                            wallsIntersection,
                            groupByIntersectionType,
                            groupByWallLevels,
                            groupByWallWidths,
                            groupByWallHeights,
                            groupByWallParameter);
                    if (allowableIntersectionsGroup != null)
                    {
                        allowableIntersectionsGroup.Add(wallsIntersection);
                    }
                    else
                    {
                        var intersectionsGroup = new IntersectionsGroup(intersectionReinforcementData);
                        intersectionsGroup.Add(wallsIntersection);
                        IntersectionGroups.Add(intersectionsGroup);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Groups the openings of all selected walls. The first pass detects the size group of
        /// every opening and counts the openings for ProgressMaximum. The second pass places each
        /// opening into the first matching group or into a new one.
        /// </summary>
        private void GroupOpenings()
        {
            var dispatcherPriority = DispatcherPriority.Render;
            try
            {
                IsEnabled = true;
                GroupsOfWallOpenings.Clear();
                RemoveNotExists();
                int progressMaximum = 0;
                foreach (AdvancedWall advancedWall in SelectedAdvancedWalls)
                {
                    foreach (AdvancedOpening wallOpening in advancedWall.WallOpenings.Value)
                    {
                        // Every opening gets its size group before any grouping starts, so
                        // GetAllowableGroupOfOpenings compares values that are already set.
                        wallOpening.DetectSizeGroup();
                    }
                    progressMaximum += advancedWall.WallOpenings.Value.Count;
                }
                ProgressMaximum = progressMaximum;

                bool groupByWallWidths = Settings.Instance.OpeningsGroupByWallWidths;
                bool groupBySize = Settings.Instance.OpeningsGroupBySize;
                bool groupByFamilyCategory = Settings.Instance.OpeningsGroupByFamilyCategory;
                bool groupBySourceParameter = Settings.Instance.OpeningsGroupBySourceParameter;

                var openingReinforcementData
                    = ReinforcementDataStorageService.LoadDefault<WallOpeningReinforcementData>();
                for (int i = 0; i < SelectedAdvancedWalls.Count; i++)
                {
                    _parentWindow.SetProgressValue(i + 1, dispatcherPriority);
                    AdvancedWall advancedWall = SelectedAdvancedWalls[i];
                    foreach (AdvancedOpening wallOpening in advancedWall.WallOpenings.Value)
                    {
                        GroupOfWallOpenings allowableGroupOfOpenings =
                            GetAllowableGroupOfOpenings(
                                wallOpening,
                                groupByWallWidths,
                                groupBySize,
                                groupByFamilyCategory,
                                groupBySourceParameter);
                        if (allowableGroupOfOpenings != null)
                        {
                            allowableGroupOfOpenings.AddWallOpening(wallOpening);
                        }
                        else
                        {
                            var groupOfWallOpenings = new GroupOfWallOpenings(openingReinforcementData);
                            groupOfWallOpenings.AddWallOpening(wallOpening);
                            GroupsOfWallOpenings.Add(groupOfWallOpenings);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
            finally
            {
                ClearProgressBar();
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the first non-empty group whose first wall matches the given wall on every
        /// enabled criterion, or null when no group matches. If every flag is false, the first
        /// non-empty group is returned, so all walls end up in one group.
        /// </summary>
        private GroupOfAdvancedWalls GetAllowableGroupOfAdvancedWalls(
            AdvancedWall advancedWall,
            bool groupByLevel,
            bool groupByWallWidth,
            bool groupByWallHeight,
            bool groupByWallParameter)
        {
            foreach (GroupOfAdvancedWalls groupOfAdvancedWalls in GroupsOfAdvancedWalls)
            {
                // An empty group has no reference wall and is skipped.
                AdvancedWall aWall = groupOfAdvancedWalls.AdvancedWalls.FirstOrDefault();
                if (aWall == null)
                    continue;
                if (groupByLevel)
                {
                    if (aWall.Level != advancedWall.Level)
                        continue;
                }

                if (groupByWallWidth)
                {
                    // Revit widths are in feet, so the 0.01 tolerance is about 3 mm. For example,
                    // 0.656 ft and 0.663 ft differ by 0.007 and match.
                    if (Math.Abs(aWall.Wall.Width - advancedWall.Wall.Width) > 0.01)
                        continue;
                }

                if (groupByWallHeight)
                {
                    // Compared as sets, so order and repeated values are ignored. For example,
                    // [3000, 2800] matches [2800, 3000, 3000].
                    if (!new HashSet<int>(aWall.HeightsInMm).SetEquals(advancedWall.HeightsInMm))
                        continue;
                }

                if (groupByWallParameter)
                {
                    if (aWall.ParameterForGrouping != advancedWall.ParameterForGrouping)
                        continue;
                }

                return groupOfAdvancedWalls;
            }

            return null;
        }
    }
}
