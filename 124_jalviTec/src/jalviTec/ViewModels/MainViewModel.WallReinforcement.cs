/*
 * Removes rebars made by earlier runs from walls, intersections, openings and floor plates, and
 * creates the background reinforcement of one wall: vertical grid, extra end bars, horizontal
 * grid, tied stirrups, horizontal U-shaped bars and U-shaped end and top-end bars. Each creation
 * method reads flags, bar types and parameter sets from the wall's ReinforcementData. It gets
 * sketches from ReinforcementCalculationService, builds bars through CreateRebarUtils.CreateRebar
 * and tags each bar with a ReinType extended parameter. RemoveOldReinforcement later reads that
 * tag to pick which hosted bars to delete, so the tag values written here and those matched on
 * removal must stay in step. Exceptions are caught per block and sent to _resultService with the
 * wall id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using jalviTec.Enums;
using jalviTec.Models;
using jalviTec.Models.ReinforcementAdvancedData;
using jalviTec.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia;
using RenbeRia.Utils;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Models.Intersections;
using Reinforcement.Common.Utils;
using Application = jalviTec.Application;
using RemoveReinforcementOption = Reinforcement.Common.Enums.RemoveReinforcementOption;

namespace jalviTec.ViewModels
{
    /// <summary>
    /// Вью-модель главного окна
    /// </summary>
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Collects element ids in four independent passes (walls, intersections, openings, plate
        /// joints) and deletes them all in one Document.Delete call at the end. Each pass runs when
        /// its creation setting is on or when the option is RemoveAll. With RemoveAll every tag
        /// test in the wall pass is true, so every bar hosted by a processed wall is collected.
        /// </summary>
        private void RemoveOldReinforcement(
            IEnumerable<GroupOfAdvancedWalls> selectedWallGroups,
            IEnumerable<IntersectionsGroup> selectedIntersectionGroups,
            IEnumerable<GroupOfWallOpenings> selectedOpeningGroups,
            IEnumerable<AdvancedPlate> selectedAdvancedPlates)
        {
            // Ids are deleted from the active document, and Document.Delete needs a Revit
            // transaction that is already open, because this method does not start one.
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var rebarIdsToRemove = new List<ElementId>();

            // Under RemoveAll every pass below runs regardless of its creation setting, and within
            // the wall pass the per-category flags no longer matter.
            var removeAll = Application.Settings.Instance.RemoveReinforcementOption == RemoveReinforcementOption.RemoveAll;

            if (Application.Settings.Instance.CreateBackgroundReinforcement || removeAll)
            {
                foreach (var group in selectedWallGroups)
                {
                    // Removal is decided by the group's ReinforcementData, while creation reads
                    // each wall's own ReinforcementData.
                    var reinforcementData = group.ReinforcementData;
                    // Walls that were not processed or that no longer exist in the model are
                    // skipped, so their bars are left untouched.
                    foreach (var aw in group.AdvancedWalls.Where(w => w.IsProcessed && w.ElementExists()))
                    {
                        // Hosted rebars are fetched through RebarHostData, and a null result is
                        // handled by skipping the wall.
                        var wallRebarHostData = RebarHostData.GetRebarHostData(aw.Wall);
                        var rebarsInHost = wallRebarHostData.GetRebarsInHost();
                        if (rebarsInHost != null)
                        {
                            foreach (var exRebar in rebarsInHost)
                            {
                                // The tag read here is the value that Straight, Bottle and the
                                // other creators write with SetExtParameter.
                                var reinType = exRebar.GetExtParameter(ReinType);
                                // && binds tighter than ||, so a bar is collected when it has this
                                // tag and its category will be regenerated, or when RemoveAll is
                                // set. Example: tag BackgroundVertical, VerticalCreate false and
                                // RemoveAll off means the bar stays in the model.
                                if (reinType == BackgroundVertical && reinforcementData.VerticalCreate || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if (reinType == BackgroundVerticalAdditionalOnEnd && reinforcementData.EndVerticalAdditionalBarsCreate || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if (reinType == BackgroundVerticalAdditionalNearIntersections && reinforcementData.NearIntersectionsAdditionalBarsCreate || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                // Straight retags any sketch whose ExtData names a joint shape as
                                // one of these two joint tags, whichever vertical category
                                // produced it. Both tags are therefore removed under the vertical
                                // grid flag.
                                if (reinType == BackgroundVerticalLShapedBendJoints && reinforcementData.VerticalCreate || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if (reinType == BackgroundVerticalSingleUShapedJoints && reinforcementData.VerticalCreate || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                // The horizontal grid bars are removed under HorizontalCreate and
                                // the U-shaped end bars under UshapedVerticalCreate.
                                if ((reinType == BackgroundHorizontal && reinforcementData.HorizontalCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == BackgroundUshapedOnEnds && reinforcementData.UshapedVerticalCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == BackgroundTopEndUshaped && reinforcementData.TopEndUshapedRebarsCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == BackgroundBottomEndUshaped && reinforcementData.BottomEndUshapedRebarsCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == BackgroundStirrups && reinforcementData.StirrupsCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == HorizontalTiedStirrups && reinforcementData.HorizontalTiedStirrupsCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);

                                if ((reinType == HorizontalUShaped && reinforcementData.HorizontalUShapedCreate) || removeAll)
                                    rebarIdsToRemove.Add(exRebar.Id);
                            }
                        }
                    }
                }
            }

            // Every bar tagged IntersectionDetail is removed from the processed walls of the
            // selected intersections; no per-category flag filters this pass.
            if (Application.Settings.Instance.CreateIntersectionsReinforcement || removeAll)
            {
                foreach (var intersectionsGroup in selectedIntersectionGroups)
                {
                    // An intersection is considered only if all of its elements still exist, so
                    // one deleted wall excludes the whole intersection.
                    foreach (var intersection in intersectionsGroup.Intersections.Where(i => i.Elements.All(e => e.ElementExists())))
                    {
                        // Only AdvancedWall elements of the intersection are scanned for hosted
                        // bars.
                        foreach (var advancedWall in intersection.Elements.OfType<AdvancedWall>().Where(w => w.IsProcessed))
                        {
                            var wallRebarHostData = RebarHostData.GetRebarHostData(advancedWall.Wall);
                            var rebarsInHost = wallRebarHostData.GetRebarsInHost();
                            if (rebarsInHost != null)
                            {
                                foreach (var exRebar in rebarsInHost)
                                {
                                    var reinType = exRebar.GetExtParameter(ReinType);
                                    if (reinType == IntersectionDetail)
                                        rebarIdsToRemove.Add(exRebar.Id);
                                }
                            }
                        }
                    }
                }
            }

            if (Application.Settings.Instance.CreateOpeningsReinforcement || removeAll)
            {
                // Удаление ранее созданных элементов
                foreach (var openingGroup in selectedOpeningGroups)
                {
                    foreach (var op in openingGroup.WallOpenings)
                    {
                        // The ids of the elements that make up this opening; bars are attributed
                        // to the opening by comparing against this list.
                        var opIds = op.GetElementIds().ToList();
                        var wallRebarHostData = RebarHostData.GetRebarHostData(op.AdvancedWall.Wall);
                        var rebarsInHost = wallRebarHostData.GetRebarsInHost();
                        if (rebarsInHost != null)
                        {
                            foreach (var exRebar in rebarsInHost)
                            {
                                var reinType = exRebar.GetExtParameter(ReinType);
                                // SourceId holds a comma-separated list of element ids that a bar
                                // was created for.
                                var sourceId = exRebar.GetExtParameter(SourceId);
                                // Only bars with one of these opening tags are considered; other
                                // tags in the same wall are left alone.
                                if (reinType == OpeningTopHorizontal ||
                                    reinType == OpeningTopTiedStirrups ||
                                    reinType == OpeningBottomTiedStirrups ||
                                    reinType == OpeningVerticalTiedStirrups ||
                                    reinType == OpeningBottomHorizontal ||
                                    reinType == OpeningVertical ||
                                    reinType == OpeningVerticalUshaped ||
                                    reinType == OpeningHorizontalTopUShaped ||
                                    reinType == OpeningHorizontalBottomUShaped ||
                                    reinType == OpeningTopDiagonal ||
                                    reinType == OpeningBottomDiagonal)
                                {
                                    if (!string.IsNullOrEmpty(sourceId))
                                    {
                                        // A bar is removed only when every parseable id in
                                        // SourceId belongs to this opening. Example: SourceId
                                        // "101,102" with opIds {101,102,103} is removed; "101,200"
                                        // is kept. Entries that fail to parse are ignored.
                                        var allExists = true;
                                        var splittedIds = sourceId.Split(',');
                                        foreach (var source in splittedIds)
                                        {
                                            // The parsed long is narrowed to int to build the
                                            // ElementId that is compared with the opening's ids.
                                            if (long.TryParse(source, out var l)
                                                && !opIds.Contains(new ElementId((int)l)))
                                            {
                                                allExists = false;

                                                // The first id not found in the opening settles the
                                                // result, so the rest of the list is not checked.
                                                break;
                                            }
                                        }

                                        if (allExists)
                                            rebarIdsToRemove.Add(exRebar.Id);
                                    }
                                    else
                                    {
                                        // A bar without SourceId cannot be tied to a specific
                                        // opening, so every such opening-tagged bar in the wall is
                                        // removed.
                                        rebarIdsToRemove.Add(exRebar.Id); // старый вариант
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Joint bars are hosted by the floor, so they are found through the plate's host data
            // rather than through the walls.
            if (Application.Settings.Instance.CreatePlateJointBarsReinforcement || removeAll)
            {
                // Стыки в плитах перекрытий/покрытий
                foreach (var plate in selectedAdvancedPlates.Where(p => p.ElementExists))
                {
                    // Solids of the walls that form joints with this plate; they decide which
                    // joint bars belong to the current joints.
                    var jointSolids = plate.JointAdvancedWalls.Select(aw => aw.Geometry.WallSolid).ToList();
                    var rebarHost = RebarHostData.GetRebarHostData(plate.Floor);
                    var rebarsInHost = rebarHost.GetRebarsInHost();
                    if (rebarsInHost != null)
                    {
                        foreach (var exRebar in rebarsInHost)
                        {
                            var reinType = exRebar.GetExtParameter(ReinType);
                            if (reinType == PlateJoints || reinType == PlateJointsMiddle || reinType == PlateJointsOuter)
                            {
                                // Only joint-tagged bars that intersect at least one of these wall
                                // solids are collected. Joint bars that meet none of them stay in
                                // the floor.
                                if (ReinforcementUtils.RebarIntersectWithAnySolid(jointSolids, exRebar))
                                    rebarIdsToRemove.Add(exRebar.Id);
                            }
                        }
                    }
                }
            }

            // Delete is called only when something was collected, and it is called once for the
            // whole batch.
            if (rebarIdsToRemove.Any())
                doc.Delete(rebarIdsToRemove);
        }

        #region Wall reinforcement

        /// <summary>
        /// Runs up to three independent blocks (vertical grid with intersection bars, extra end
        /// bars, extra bars near intersections), each with its own try, so an exception in one is
        /// reported and the next still runs.
        /// </summary>
        private void CreateWallBackgroundVerticalReinforcement(AdvancedWall advancedWall)
        {
            var rd = advancedWall.ReinforcementData;

            // Вертикальная сетка
            if (rd.VerticalCreate)
            {
                try
                {
                    // Returns the sketches for straight bars and, through the out list, the
                    // sketches that need a bottle shape with a bottom shelf.
                    var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForBackgroundVerticalRebars(
                        advancedWall, VerticalLinePairType.Background, out var rebarCreationDataListForBottleCreation);

                    foreach (var data in rebarCreationDataList)
                    {
                        // Straight may replace the shape, bar type, tag and parameters when the
                        // sketch's ExtData names a joint shape.
                        Straight(rd, rd.VerticalRebarBarType, data, rd.VerticalParameters, BackgroundVertical);
                    }

                    // Полки снизу
                    foreach (var data in rebarCreationDataListForBottleCreation)
                    {
                        Bottle(rd.VerticalRebarBarType, data, rd.VerticalParameters, BackgroundVertical);
                    }
                }
                catch (Exception exception)
                {
                    // The report text is the localized format filled with the wall id, followed by
                    // the exception message. The wall id string is passed as the second argument.
                    _resultService.Add(
                        string.Format(Language.GetItem("re1"), advancedWall.Wall.Id) + " " + exception.Message,
                        advancedWall.Wall.Id.ToString(),
                        ResultItemType.Error);
                }

                // Вертикальная арматура у примыканий
                try
                {
                    // When intersection bars use the main vertical settings, both bar type and
                    // parameters come from the vertical grid; otherwise both come from the
                    // intersection-specific settings.
                    var rbt = rd.VerticalInIntersectionsUseMainVerticalSettings ? rd.VerticalRebarBarType : rd.VerticalInIntersectionsRebarBarType;
                    var data = ReinforcementCalculationService.CalculateDataForIntersectionsVerticalRebars(advancedWall);

                    // With bottle joints every intersection sketch becomes a bottle bar. Otherwise
                    // Straight builds each one, which may still turn it into an L- or U-shaped
                    // joint bar from its ExtData.
                    if (rd.IntersectionVerticalJointsType == IntersectionVerticalJointsType.Bottle)
                    {
                        foreach (var rebarCreationData in data)
                        {
                            Bottle(
                                rbt,
                                rebarCreationData,
                                rd.VerticalInIntersectionsUseMainVerticalSettings ? rd.VerticalParameters : rd.VerticalInIntersectionsParameters,
                                BackgroundVertical);
                        }
                    }
                    else
                    {
                        // L-уголки и прямые без изменений
                        foreach (var rebarCreationData in data)
                        {
                            Straight(
                                rd,
                                rbt,
                                rebarCreationData,
                                rd.VerticalInIntersectionsUseMainVerticalSettings ? rd.VerticalParameters : rd.VerticalInIntersectionsParameters,
                                BackgroundVertical);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _resultService.Add(
                        string.Format(Language.GetItem("re2"), advancedWall.Wall.Id) + " " + exception.Message,
                        advancedWall.Wall.Id.ToString(),
                        ResultItemType.Error);
                }
            }

            // Дополнительные стержни на торцах
            if (rd.EndVerticalAdditionalBarsCreate)
            {
                // The end-bar type is used for both straight and bottle bars of this block.
                // Straight may still swap it for a joint bar type based on ExtData.
                var rbt = rd.EndVerticalAdditionalBarRebarBarType;
                try
                {
                    var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForBackgroundVerticalRebars(
                        advancedWall, VerticalLinePairType.EndAdditional, out var rebarCreationDataListForBottleCreation);

                    foreach (var data in rebarCreationDataList)
                    {
                        Straight(
                            rd,
                            rbt,
                            data,
                            rd.EndVerticalAdditionalBarParameters,
                            BackgroundVerticalAdditionalOnEnd);
                    }

                    // Полки снизу
                    foreach (var data in rebarCreationDataListForBottleCreation)
                    {
                        Bottle(
                            rbt,
                            data,
                            rd.EndVerticalAdditionalBarParameters,
                            BackgroundVerticalAdditionalOnEnd);
                    }
                }
                catch (Exception exception)
                {
                    _resultService.Add(
                        string.Format(Language.GetItem("re3"), advancedWall.Wall.Id) + " " + exception.Message,
                        advancedWall.Wall.Id.ToString(),
                        ResultItemType.Error);
                }
            }

            // Дополнительные стержни на торцах вблизи примыканий
            if (rd.NearIntersectionsAdditionalBarsCreate)
            {
                try
                {
                    // Same calculation as the main grid, but the NearIntersectionAdditional line
                    // pair type selects the bars near intersections.
                    var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForBackgroundVerticalRebars(
                        advancedWall, VerticalLinePairType.NearIntersectionAdditional, out var rebarCreationDataListForBottleCreation);

                    foreach (var data in rebarCreationDataList)
                    {
                        Straight(
                            rd,
                            rd.NearIntersectionsAdditionalBarRebarBarType,
                            data,
                            rd.NearIntersectionsAdditionalBarParameters,
                            BackgroundVerticalAdditionalNearIntersections);
                    }

                    // Полки снизу
                    foreach (var data in rebarCreationDataListForBottleCreation)
                    {
                        Bottle(
                            rd.NearIntersectionsAdditionalBarRebarBarType,
                            data,
                            rd.NearIntersectionsAdditionalBarParameters,
                            BackgroundVerticalAdditionalNearIntersections);
                    }
                }
                catch (Exception exception)
                {
                    _resultService.Add(
                        string.Format(Language.GetItem("re24"), advancedWall.Wall.Id) + " " + exception.Message,
                        advancedWall.Wall.Id.ToString(),
                        ResultItemType.Error);
                }
            }
        }

        /// <summary>
        /// Builds one vertical bar from a sketch. The shape is straight by default, and a
        /// recognised ExtData value switches to an L- or U-shaped joint bar with its own tag and
        /// settings. The tag and parameters are applied only when creation returns a bar.
        /// </summary>
        private void Straight(
            WallReinforcementData rd,
            RebarBarTypeWrapper rebarBarTypeWrapper,
            RebarCreationData data,
            RebarParameters rebarParameters,
            string extName)
        {
            // A missing sketch creates nothing and reports nothing.
            if (data.Sketch == null)
                return;

            var rns = RebarNamedShape.Straight;

            // LShapedBend keeps the bar type passed in and changes only the shape, tag and
            // parameters. The other three ExtData values also replace the bar type.
            if (data.ExtData == "LShapedBend")
            {
                rns = RebarNamedShape.LShaped;
                extName = BackgroundVerticalLShapedBendJoints;
                rebarParameters = rd.BackgroundVerticalLShapedBendBarsParameters;
            }
            else if (data.ExtData == "StraightAndLShapedBend")
            {
                rns = RebarNamedShape.LShaped;
                rebarBarTypeWrapper = rd.BackgroundVerticalSingleLShapedBendBarsRebarBarType;
                extName = BackgroundVerticalLShapedBendJoints;
                rebarParameters = rd.BackgroundVerticalLShapedBendBarsParameters;
            }
            else if (data.ExtData == "AdditionalLShapedBend")
            {
                rns = RebarNamedShape.LShaped;
                rebarBarTypeWrapper = rd.BackgroundVerticalStraightJointsAdditionalLShapedBarBarType;
                extName = BackgroundVerticalLShapedBendJoints;
                rebarParameters = rd.BackgroundVerticalStraightJointsAdditionalLShapedBarParameters;
            }
            else if (data.ExtData == "UShapedJoints")
            {
                rns = RebarNamedShape.UShaped;
                rebarBarTypeWrapper = rd.BackgroundVerticalSingleUShapedBarsRebarBarType;
                extName = BackgroundVerticalSingleUShapedJoints;
                rebarParameters = rd.BackgroundVerticalSingleUShapedBarsParameters;
            }

            // CreateRebar can return null (it gets _resultService); in that case no tag or
            // parameters are set.
            var rebar = CreateRebarUtils.CreateRebar(rns, rebarBarTypeWrapper, data, _resultService, null, false);
            if (rebar != null)
            {
                rebar.SetExtParameter(ReinType, extName);
                // Parameters are optional; a null set leaves the new bar with only its ReinType
                // tag.
                rebarParameters?.ApplyToElement(rebar, _resultService);
            }
        }

        /// <summary>
        /// Always builds a bottle-shaped bar with the given type, tag and parameters. It applies no
        /// ExtData override and no null-sketch check.
        /// </summary>
        private void Bottle(RebarBarTypeWrapper rebarBarTypeWrapper, RebarCreationData data, RebarParameters rebarParameters, string extName)
        {
            var rebar = CreateRebarUtils.CreateRebar(
                RebarNamedShape.Bottle,
                rebarBarTypeWrapper,
                data,
                _resultService,
                null,
                false);
            if (rebar != null)
            {
                rebar.SetExtParameter(ReinType, extName);
                rebarParameters?.ApplyToElement(rebar, _resultService);
            }
        }

        /// <summary>
        /// Creates horizontal tied stirrups (girth shape). It also tells the caller through the two
        /// ref flags that the horizontal grid and the U-shaped end bars may be skipped.
        /// </summary>
        private void CreateWallHorizontalTiedStirrups(AdvancedWall advancedWall, ref bool skipHorizontalRebars, ref bool skipWallEndsUShaped)
        {
            var rd = advancedWall.ReinforcementData;
            if (!rd.HorizontalTiedStirrupsCreate)
                return;

            // With the free-ends-only option, a wall with an intersection at either end gets no
            // stirrups.
            if (rd.HorizontalTiedStirrupsOnlyFreeEndsWalls && (advancedWall.AdvancedEnd0Intersection != null || advancedWall.AdvancedEnd1Intersection != null))
                return;

            // The wall length is compared in feet, Revit's internal unit, against the limit set in
            // millimetres. Example: a 3000 mm limit is about 9.84 ft, so a 4 m wall (about 13.12
            // ft) gets no stirrups.
            if (rd.HorizontalTiedStirrupsSortWithWallLengthLimit && advancedWall.LocationLine.Length > rd.HorizontalTiedStirrupsMaxWallLength.MmToFt())
                return;

            // The flags are set before the try block, so they hold even if the calculation throws.
            // skipWallEndsUShaped becomes true, and neither flag is ever reset to false here.
            skipHorizontalRebars = rd.HorizontalTiedStirrupsNotCreateHorizontalRebars;
            skipWallEndsUShaped = true;
            try
            {
                var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForHorizontalTiedStirrups(advancedWall);

                foreach (var rebarCreationData in rebarCreationDataList)
                {
                    // CreateRebar may return null for a sketch; such sketches are skipped without
                    // tagging.
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.Girth,
                        rd.HorizontalTiedStirrupsRebarBarType,
                        rebarCreationData,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ReinType, HorizontalTiedStirrups);
                        rd.HorizontalTiedStirrupsParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re4"), advancedWall.Wall.Id) + " " + exception.Message,
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Same flow as the tied stirrups, but it builds U-shaped horizontal bars and uses its own
        /// free-ends, length-limit and skip settings.
        /// </summary>
        private void CreateWallHorizontalUShaped(AdvancedWall advancedWall, ref bool skipHorizontalRebars, ref bool skipWallEndsUShaped)
        {
            var rd = advancedWall.ReinforcementData;
            if (!rd.HorizontalUShapedCreate)
                return;

            if (rd.HorizontalUShapedOnlyFreeEndsWalls && (advancedWall.AdvancedEnd0Intersection != null || advancedWall.AdvancedEnd1Intersection != null))
                return;

            // Same unit rule as for the stirrups: the millimetre limit is converted to feet before
            // it is compared with the location line length.
            if (rd.HorizontalUShapedSortWithWallLengthLimit && advancedWall.LocationLine.Length > rd.HorizontalUShapedMaxWallLength.MmToFt())
                return;

            // Both ref flags are written before any bar is built. If both this method and the
            // stirrup method pass their checks, the later call's skipHorizontalRebars value wins.
            skipHorizontalRebars = rd.HorizontalUShapedNotCreateHorizontalRebars;
            skipWallEndsUShaped = true;
            try
            {
                var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForHorizontalUShaped(advancedWall);

                foreach (var rebarCreationData in rebarCreationDataList)
                {
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.UShaped,
                        rd.HorizontalUShapedRebarBarType,
                        rebarCreationData,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ReinType, HorizontalUShaped);
                        rd.HorizontalUShapedParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re23"), advancedWall.Wall.Id) + " " + exception.Message,
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Builds straight horizontal grid bars. Every bar it creates is also returned as a
        /// UnionRebarItem.
        /// </summary>
        private void CreateWallBackgroundHorizontalReinforcement(
            AdvancedWall advancedWall,
            out List<UnionRebarItem> unionRebarItems)
        {
            // The out list is created first, so the caller gets an empty list when the flag is off
            // or an exception occurs.
            unionRebarItems = new List<UnionRebarItem>();

            var rd = advancedWall.ReinforcementData;

            // Горизонтальная сетка
            if (!rd.HorizontalCreate)
                return;

            try
            {
                var rebarCreationDataList = ReinforcementCalculationService.CalculateDataForBackgroundHorizontalRebars(advancedWall);

                foreach (var rebarCreationData in rebarCreationDataList)
                {
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.Straight,
                        rd.HorizontalRebarBarType,
                        rebarCreationData,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ReinType, BackgroundHorizontal);
                        rd.HorizontalParameters?.ApplyToElement(rebar, _resultService);
                        // Each item pairs the bar with its parameter set and the ReinType name and
                        // value, so later processing of these items can reapply the same tag and
                        // parameters.
                        unionRebarItems.Add(
                            new UnionRebarItem(
                                rebar,
                                rd.HorizontalParameters,
                                new List<string> { ReinType },
                                new List<string> { BackgroundHorizontal }));
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re5"), advancedWall.Wall.Id) + " " + exception.Message,
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Builds U-shaped vertical bars at the wall ends from sketches that depend on the resolved
        /// RebarBarType.
        /// </summary>
        private void CreateWallUShapedDetailsOnEnds(AdvancedWall advancedWall)
        {
            var rd = advancedWall.ReinforcementData;

            // U-образные стержни на торцах
            if (!rd.UshapedVerticalCreate)
                return;

            // The RebarBarType is resolved before the try block, so an exception here is not
            // reported through _resultService and reaches the caller.
            var rebarBarType = rd.UshapedVerticalRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            try
            {
                var rebarCreationDataList =
                    ReinforcementCalculationService.CalculateDataForWallEndsUShapedRebars(advancedWall, rebarBarType);

                // Sketches that are null or empty are skipped rather than passed to CreateRebar.
                foreach (var rebarCreationData in rebarCreationDataList.Where(d =>
                             d.Sketch != null && d.Sketch.Count > 0))
                {
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.UShaped,
                        rd.UshapedVerticalRebarBarType,
                        rebarCreationData,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ReinType, BackgroundUshapedOnEnds);
                        // End U-shaped bars take UShapedVerticalParameters, the set paired with
                        // UshapedVerticalRebarBarType.
                        rd.UShapedVerticalParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re6"), advancedWall.Wall.Id) + " " + exception.Message,
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Builds U-shaped bars at the top of the wall ends. It follows the same resolve,
        /// calculate, filter, create and tag steps as the end U-shaped bars, with its own flag, bar
        /// type and parameters.
        /// </summary>
        private void CreateWallBackgroundTopEndUshaped(AdvancedWall advancedWall)
        {
            var rd = advancedWall.ReinforcementData;

            // U-образные стержни сверху у торцов
            if (!rd.TopEndUshapedRebarsCreate)
                return;

            // As with the end bars, this resolution is outside the try, so its exception is not
            // caught here.
            var rebarBarType = rd.TopEndUshapedRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            try
            {
                var rebarCreationDataList =
                    ReinforcementCalculationService.CalculateDataForWallTopEndUshapedRebars(advancedWall, rebarBarType);

                foreach (var rebarCreationData in rebarCreationDataList.Where(d =>
                             d.Sketch != null && d.Sketch.Count > 0))
                {
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.UShaped,
                        rd.TopEndUshapedRebarBarType,
                        rebarCreationData,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        rebar.SetExtParameter(ReinType, BackgroundTopEndUshaped);
                        // Top-end bars take TopUShapedParameters, and the tag
                        // BackgroundTopEndUshaped is the value matched under
                        // TopEndUshapedRebarsCreate during removal.
                        rd.TopUShapedParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(Language.GetItem("re7"), advancedWall.Wall.Id) + " " + exception.Message,
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        #endregion
    }
}
