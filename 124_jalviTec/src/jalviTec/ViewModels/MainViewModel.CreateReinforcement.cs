/*
 * Runs one reinforcement pass over the selected wall groups, intersection groups, opening groups
 * and plates, with every model change inside one transaction group that is assimilated at the end.
 * Cached intersection data is reset first. Walls reported with an invalid cover get their
 * structural flag toggled 0 then 1. A single "Create reinforcement" transaction then optionally
 * removes old rebar and creates background, intersection, opening and plate joint reinforcement,
 * as enabled in the settings, while reporting progress to the parent window. Results are gathered
 * in a fresh ResultService and shown before the commit, with RebarShapeCleanService.Collect called
 * before all changes and Clean after them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Utils;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;

namespace jalviTec.ViewModels
{
    /// <summary>
    /// View model of main window
    /// </summary>
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Create reinforcement by selected wall groups
        /// </summary>
        public void CreateReinforcement()
        {
            var doc = RenbeRia.ModPlus.GetCurrentDocument();

            var transactionGroupName = Language.GetPluginLocalName(ModPlusConnector.Instance);

            // All transactions below run inside this group, and Assimilate at the end merges them
            // into one undo entry, so the structural toggle and the rebar creation are undone
            // together.
            using (var tg = new TransactionGroup(doc, transactionGroupName))
            {
                tg.Start();

                // Collect is called before any transaction starts, and its counterpart Clean only
                // after the main transaction has committed, both inside the same group.
                RebarShapeCleanService.Collect();

                // Сброс кэшированных данных по наличию перегуба
                foreach (var intersectionsGroup in IntersectionGroups)
                {
                    // OfType limits the reset to WallsIntersection items; any other intersection
                    // type in a group keeps its cache.
                    foreach (var intersection in intersectionsGroup.Intersections.OfType<WallsIntersection>())
                    {
                        intersection.ClearCache();
                    }
                }

                // The invalid-cover check covers walls reached through all three selections; when
                // none are found, both toggle transactions are skipped.
                var wallsWithInvalidCover = GetWallsWithInvalidCover(_selectedWallGroups, _selectedIntersectionGroups, _selectedOpeningGroups).ToList();
                if (wallsWithInvalidCover.Any())
                {
                    // The flag is set to 0 and committed, then set to 1 in a second committed
                    // transaction; keeping the writes in separate transactions makes each one a
                    // distinct change, while inside one transaction the net result would be no
                    // change. Walls without the parameter are skipped by the null-conditional
                    // call.
                    using (var tStructToZero = new Transaction(doc, "Set is structural to 0"))
                    {
                        // WarningSwallower is attached before Start, and every transaction in this
                        // method follows the same order.
                        WarningSwallower.Set(tStructToZero);

                        tStructToZero.Start();
                        foreach (var w in wallsWithInvalidCover)
                        {
                            var p = w.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
                            p?.Set(0);
                        }

                        tStructToZero.Commit();
                    }

                    using (var tStructToOne = new Transaction(doc, "Set is structural to 1"))
                    {
                        WarningSwallower.Set(tStructToOne);

                        tStructToOne.Start();
                        foreach (var w in wallsWithInvalidCover)
                        {
                            var p = w.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
                            p?.Set(1);
                        }

                        tStructToOne.Commit();
                    }
                }

                using (var t = new Transaction(doc, "Create reinforcement"))
                {
                    WarningSwallower.Set(t);

                    t.Start();

                    // A new ResultService is made on each run, so results of an earlier run with
                    // the window kept open are not shown again; all later steps and union calls
                    // report into this instance.
                    _resultService = new ResultService();

                    RebarBendRuleService.Instance.ClearShowedErrors();

                    // Per-wall state from an earlier run is reset: help lines are cleared and
                    // UpperElementsWereSearched is set to false, so the upper-element search runs
                    // again on this pass.
                    foreach (var wall in _selectedWallGroups
                                         .SelectMany(groupOfAdvancedWalls => groupOfAdvancedWalls.AdvancedWalls))
                    {
                        wall.ClearBackgroundHelpLines();
                        wall.UpperElementsWereSearched = false;
                    }

                    // Polygons are recalculated only for intersections whose elements all still
                    // exist; a failure on one is shown and the loop goes on to the next.
                    foreach (var intersection in WallsIntersections.Value.Where(i => i.Elements.All(e => e.ElementExists())))
                    {
                        try
                        {
                            intersection.CalculatePolygonByVerticalRebarsLocationLines();
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    }

                    RebarTypeService.Instance.ClearCache();

                    // An exception in any creation step stops all remaining steps, but it is only
                    // shown; the transaction is still committed below, so rebar created before the
                    // failure stays in the model.
                    try
                    {
                        // Old reinforcement is removed before any new rebar is created in this
                        // transaction.
                        if (Application.Settings.Instance.RemoveReinforcementOption != RemoveReinforcementOption.NotRemove)
                        {
                            _parentWindow.SetProgressText(Language.GetItem("p8"), DispatcherPriority.Background);
                            RemoveOldReinforcement(_selectedWallGroups, _selectedIntersectionGroups, _selectedOpeningGroups, _selectedAdvancedPlates);
                        }

                        if (Application.Settings.Instance.CreateBackgroundReinforcement)
                        {
                            // The maximum counts only walls that still exist, the same filter the
                            // loop below uses, so the counter reaches exactly the maximum.
                            var allElementsCount = 0;
                            foreach (var group in _selectedWallGroups)
                                allElementsCount += group.AdvancedWalls.Count(w => w.ElementExists());

                            ProgressMaximum = allElementsCount;

                            var currentElement = 1;

                            var unionRebarService = new UnionRebarService();
                            foreach (var group in _selectedWallGroups)
                            {
                                foreach (var advancedWall in group.AdvancedWalls.Where(w => w.ElementExists()))
                                {
                                    _parentWindow.SetProgressText($"{Language.GetItem("p9")}: {currentElement}/{allElementsCount} [id: {advancedWall.Wall.Id}]", DispatcherPriority.Background);
                                    _parentWindow.SetProgressValue(currentElement, DispatcherPriority.Background);

                                    // Cover is set to 0 on each wall before its rebar is created.
                                    RebarCoverUtils.SetRebarCover(advancedWall.Wall, 0, true, true, true);

                                    // Both flags start false for each wall and may be set by the
                                    // tied-stirrup and U-shaped steps passed them by ref; they
                                    // then decide which later steps run for this wall.
                                    var skipOutside = false;
                                    var isStirrupsSkipped = false;
                                    
                                    CreateWallHorizontalTiedStirrups(advancedWall, ref skipOutside, ref isStirrupsSkipped);
                                    CreateWallHorizontalUShaped(advancedWall, ref skipOutside, ref isStirrupsSkipped);

                                    // Background stirrups are skipped only when skipOutside is set
                                    // and the wall's horizontal rebars are located Outside; for
                                    // example, skipOutside true with an inside location still
                                    // creates them.
                                    if (!(skipOutside
                                        && advancedWall.ReinforcementData.HorizontalLocation ==
                                        BackgroundHorizontalRebarsLocation.Outside))
                                    {
                                        // Хомуты
                                        CreateWallBackgroundStirrups(
                                            advancedWall,
                                            Application.Settings.Instance.CreateIntersectionsReinforcement);
                                    }

                                    // Horizontal background bars are handed to unionRebarService
                                    // instead of being finished per wall, so bars from all walls
                                    // can be joined in one Union call after the loop.
                                    if (!skipOutside)
                                    {
                                        CreateWallBackgroundHorizontalReinforcement(
                                            advancedWall, out var backgroundHorizontal);
                                        unionRebarService.AddItems(backgroundHorizontal);
                                    }

                                    // End U-shaped details depend on isStirrupsSkipped, while the
                                    // top and bottom end U-shapes and the vertical rebars are
                                    // created for every existing wall.
                                    if (!isStirrupsSkipped)
                                        CreateWallUShapedDetailsOnEnds(advancedWall);
                                    CreateWallBackgroundTopEndUshaped(advancedWall);
                                    CreateWallBackgroundBottomEndUshaped(advancedWall);
                                    CreateWallBackgroundVerticalReinforcement(advancedWall);
                                    currentElement++;
                                }
                            }

                            _parentWindow.SetProgressText(Language.GetItem("p13"), DispatcherPriority.Background);
                            // Union runs once after all walls and reports into _resultService;
                            // unlike the openings union below, an exception here goes to the outer
                            // catch and stops the remaining steps.
                            unionRebarService.Union(_resultService);
                        }

                        if (Application.Settings.Instance.CreateIntersectionsReinforcement)
                        {
                            var allElementsCount = 0;
                            // This maximum counts every intersection, including those the loop
                            // below skips because one of their elements no longer exists.
                            foreach (var group in _selectedIntersectionGroups)
                                allElementsCount += group.Intersections.Count;

                            ProgressMaximum = allElementsCount;

                            var currentElement = 1;

                            foreach (var group in _selectedIntersectionGroups)
                            {
                                foreach (var intersection in group.Intersections.Where(i => i.Elements.All(e => e.ElementExists())))
                                {
                                    foreach (var wall in intersection.Elements.OfType<AdvancedWall>())
                                    {
                                        RebarCoverUtils.SetRebarCover(wall.Wall, 0, true, true, true);
                                    }
                                    _parentWindow.SetProgressText($"{Language.GetItem("p10")}: {currentElement}/{allElementsCount}", DispatcherPriority.Background);
                                    _parentWindow.SetProgressValue(currentElement, DispatcherPriority.Background);

                                    // The cast through object turns the group item into a
                                    // WallsIntersection; an item of another type throws here and
                                    // the outer catch ends the remaining steps.
                                    CreateIntersectionReinforcement((WallsIntersection)(object)intersection);
                                    currentElement++;
                                }
                            }
                        }

                        if (Application.Settings.Instance.CreateOpeningsReinforcement)
                        {
                            var allElementsCount = 0;
                            foreach (var group in _selectedOpeningGroups)
                                allElementsCount += group.WallOpenings.Count;

                            ProgressMaximum = allElementsCount;

                            var currentElement = 1;
                            // Openings get their own union service, so opening rebars are joined
                            // only with each other and not with the background bars.
                            var unionRebarService = new UnionRebarService();
                            foreach (var group in _selectedOpeningGroups)
                            {
                                foreach (var opening in group.WallOpenings.Where(o => o.AdvancedWall.ElementExists()))
                                {
                                    RebarCoverUtils.SetRebarCover(opening.AdvancedWall.Wall, 0, true, true, true);
                                    _parentWindow.SetProgressText($"{Language.GetItem("p11")}: {currentElement}/{allElementsCount}", DispatcherPriority.Background);
                                    _parentWindow.SetProgressValue(currentElement, DispatcherPriority.Background);
                                    CreateOpeningReinforcement(opening, out var items);
                                    unionRebarService.AddItems(items);

                                    currentElement++;
                                }
                            }

                            _parentWindow.SetProgressText(Language.GetItem("p13"), DispatcherPriority.Background);

                            // A failure while joining opening rebars is shown here and does not
                            // stop plate joint creation.
                            try
                            {
                                unionRebarService.Union(_resultService);
                            }
                            catch (Exception exception)
                            {
                                ExceptionBox.ShowInExceptionBox(exception);
                            }
                        }

                        if (Application.Settings.Instance.CreatePlateJointBarsReinforcement)
                        {
                            var allElementsCount = 0;
                            // The maximum is taken from JointAdvancedWalls, while the loops below
                            // walk MiddleJointAdvancedWalls and OuterJointAdvancedWalls according
                            // to the plate's flags.
                            foreach (var advancedPlate in _selectedAdvancedPlates)
                                allElementsCount += advancedPlate.JointAdvancedWalls.Count;

                            ProgressMaximum = allElementsCount;

                            var currentElement = 1;

                            foreach (var advancedPlate in _selectedAdvancedPlates
                                         .Where(p => p.ElementExists))
                            {
                                // Middle and outer joints are independent, so one plate can get
                                // both, and the shared counter continues across them.
                                if (advancedPlate.ReinforcementData.NeedJointsByMiddleWalls) // По средним стенам
                                {
                                    foreach (var middlePlateAdvancedWall in advancedPlate.MiddleJointAdvancedWalls)
                                    {
                                        _parentWindow.SetProgressText($"{Language.GetItem("p14")}: {currentElement}/{allElementsCount}", DispatcherPriority.Background);
                                        _parentWindow.SetProgressValue(currentElement, DispatcherPriority.Background);
                                        CreatePlateJointsByMiddleWalls(advancedPlate, middlePlateAdvancedWall);
                                        currentElement++;
                                    }
                                }

                                if (advancedPlate.ReinforcementData.NeedJointsByOuterWalls) // По наружным стенам
                                {
                                    foreach (var outerAdvancedWall in advancedPlate.OuterJointAdvancedWalls)
                                    {
                                        _parentWindow.SetProgressText($"{Language.GetItem("p15")}: {currentElement}/{allElementsCount}", DispatcherPriority.Background);
                                        _parentWindow.SetProgressValue(currentElement, DispatcherPriority.Background);
                                        CreatePlateJointsByOuterWalls(advancedPlate, outerAdvancedWall);
                                        currentElement++;
                                    }
                                }
                            }
                        }

                        _parentWindow.SetProgressText(Language.GetItem("p12") + "...", DispatcherPriority.Background);
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.ShowInExceptionBox(exception);
                    }

                    // This runs even after a caught exception: the window is either closed, or
                    // with NotCloseWindow its progress is cleared and it is re-enabled for another
                    // run.
                    if (!Application.Settings.Instance.NotCloseWindow)
                    {
                        _parentWindow.Close();
                    }
                    else
                    {
                        ClearProgressBar();
                        IsEnabled = true;
                    }

                    // With the window kept open it owns the results window; otherwise the Revit
                    // main window handle is used, since the parent window has just been closed.
                    if (Application.Settings.Instance.NotCloseWindow)
                        _resultService.Show(_parentWindow);
                    else
                        _resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle());

                    // The transaction commits whether or not an exception was caught above.
                    t.Commit();
                }

                // Clean runs after the commit but still inside the group, so its changes are
                // merged into the same undo entry by Assimilate.
                RebarShapeCleanService.Clean();

                tg.Assimilate();
            }
        }
    }
}
