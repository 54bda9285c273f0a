/*
 * Builds Revit rebar around wall openings, as tied stirrups, U-shaped vertical and horizontal bars
 * and diagonal bars, and along floor-to-wall joints. Each method runs the same pipeline: it picks
 * a bar type wrapper from the opening's or plate's ReinforcementData and asks
 * ReinforcementCalculationService for a list of creation data. It then skips entries without a
 * sketch, creates each bar through CreateRebarUtils, stamps the ReinType extended parameter and
 * applies an optional parameter set. Exceptions thrown inside each try block are caught and added
 * to the shared _resultService as errors keyed by the wall id, so the method returns normally.
 * Joint methods turn the joint type into a rebar shape with GetRebarShapeNameForPlateJoints.
 */
#pragma warning disable 1591
namespace jalviTec.ViewModels
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Utils;
    using Utils;
    using Utils.ReinforcementCalculation;

    /// <summary>
    /// View model for main window
    /// </summary>
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Creates girth-shaped tied stirrups on one side of an opening. Top and Bottom each have
        /// their own bar type, ReinType value and parameter set, while Left and Right share the
        /// vertical ones. The calculation is not given a bar type here; the wrapper goes straight
        /// to CreateRebar.
        /// </summary>
        private void CreateOpeningTiedStirrups(AdvancedOpening advancedOpening, OpeningTiedStirrupPosition position)
        {
            var reinData = advancedOpening.ReinforcementData;
            // The switch runs before the try block, so an unlisted position throws
            // ArgumentOutOfRangeException to the caller instead of being reported through
            // _resultService.
            var rebarBarType = position switch
            {
                OpeningTiedStirrupPosition.Top => reinData.TopTiedStirrupsRebarBarType,
                OpeningTiedStirrupPosition.Bottom => reinData.BottomTiedStirrupsRebarBarType,
                OpeningTiedStirrupPosition.Left => reinData.VerticalTiedStirrupsRebarBarType,
                OpeningTiedStirrupPosition.Right => reinData.VerticalTiedStirrupsRebarBarType,
                _ => throw new ArgumentOutOfRangeException(nameof(position))
            };
            try
            {
                // A null result means there is nothing to build for this side, and the method ends
                // with no report.
                var calculationData = ReinforcementCalculationService.CalculateDataForOpeningTiedStirrups(advancedOpening, position);
                if (calculationData != null)
                {
                    foreach (var rebarCreationData in calculationData)
                    {
                        // Entries with a null or empty sketch are skipped, so CreateRebar only
                        // receives bars that have geometry.
                        if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                            continue;
                        var createdRebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.Girth, rebarBarType, rebarCreationData, _resultService);
                        // When creation returns null, that bar is left untagged and the loop moves
                        // on to the next entry.
                        if (createdRebar != null)
                        {
                            if (position == OpeningTiedStirrupPosition.Top)
                            {
                                createdRebar.SetExtParameter(ReinType, OpeningTopTiedStirrups);
                                // SourceId stores the opening's element ids joined by commas; for
                                // example, ids 101 and 102 give "101,102".
                                createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                                reinData.TopTiedStirrupsParameters?.ApplyToElement(createdRebar, _resultService);
                            }
                            else if (position == OpeningTiedStirrupPosition.Bottom)
                            {
                                createdRebar.SetExtParameter(ReinType, OpeningBottomTiedStirrups);
                                createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                                reinData.BottomTiedStirrupsParameters?.ApplyToElement(createdRebar, _resultService);
                            }
                            else
                            {
                                // Reached for both Left and Right, so vertical stirrups on either
                                // side share one ReinType value and one parameter set.
                                createdRebar.SetExtParameter(ReinType, OpeningVerticalTiedStirrups);
                                createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                                reinData.VerticalTiedStirrupsParameters?.ApplyToElement(createdRebar, _resultService);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The message is the localized "re18" text formatted with the wall id, then the
                // exception message; the wall id string is passed as the second argument and the
                // item is flagged as an error.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re18"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Creates U-shaped vertical bars at an opening. The calculation gets the resolved
        /// RebarBarType, while CreateRebar gets the wrapper it came from, so both come from
        /// PshapedVerticalRebarBarType.
        /// </summary>
        private void CreateOpeningUShapedVerticalRebars(AdvancedOpening advancedOpening)
        {
            var reinData = advancedOpening.ReinforcementData;
            // Resolving the bar type happens outside the try block, so an exception here reaches
            // the caller instead of _resultService.
            var rebarBarType = reinData.PshapedVerticalRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            try
            {
                var calculationData = ReinforcementCalculationService
                    .CalculationDataForOpeningUShapedVerticalRebars(advancedOpening, rebarBarType);
                if (calculationData != null)
                {
                    foreach (var rebarCreationData in calculationData)
                    {
                        // Same empty-sketch guard as the other loops: creation data with no curves
                        // produces no bar.
                        if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                            continue;
                        var createdRebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.UShaped, reinData.PshapedVerticalRebarBarType, rebarCreationData, _resultService);
                        if (createdRebar != null)
                        {
                            createdRebar.SetExtParameter(ReinType, OpeningVerticalUshaped);
                            createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                            // The parameter set is optional; when it is null the bar keeps only
                            // the ReinType and SourceId values set above.
                            reinData.PshapedVerticalParameters?.ApplyToElement(createdRebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re14"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Wrapper that fixes isTop to true, so the top U-shaped horizontal bars use the top bar
        /// type, ReinType value, parameters and the "re15" error text.
        /// </summary>
        private void CreateOpeningTopUShapedHorizontalRebars(AdvancedOpening advancedOpening)
        {
            CreateOpeningUShapedHorizontalRebars(advancedOpening, true);
        }

        /// <summary>
        /// Wrapper that fixes isTop to false, giving the bottom bar type, ReinType value,
        /// parameters and the "re19" error text.
        /// </summary>
        private void CreateOpeningBottomUShapedHorizontalRebars(AdvancedOpening advancedOpening)
        {
            CreateOpeningUShapedHorizontalRebars(advancedOpening, false);
        }

        /// <summary>
        /// Shared body for top and bottom U-shaped horizontal bars; isTop picks every top-or-bottom
        /// setting, and the calculation also receives it.
        /// </summary>
        private void CreateOpeningUShapedHorizontalRebars(AdvancedOpening advancedOpening, bool isTop)
        {
            var reinData = advancedOpening.ReinforcementData;
            // The same isTop choice is repeated when calling CreateRebar below, so the resolved
            // type used for calculation and the wrapper used for creation refer to the same
            // setting.
            var rebarBarType = isTop
                ? reinData.TopUShapedHorizontalRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true)
                : reinData.BottomUShapedHorizontalRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            try
            {
                var calculationData = ReinforcementCalculationService
                    .CalculationDataForOpeningUShapedHorizontalRebars(advancedOpening, rebarBarType, isTop);
                if (calculationData != null)
                {
                    foreach (var rebarCreationData in calculationData)
                    {
                        if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                            continue;
                        var createdRebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.UShaped,
                            isTop 
                                ? reinData.TopUShapedHorizontalRebarBarType 
                                : reinData.BottomUShapedHorizontalRebarBarType,
                            rebarCreationData, _resultService);
                        if (createdRebar != null)
                        {
                            // One ReinType value per side keeps top and bottom bars apart, even
                            // though both carry the same SourceId.
                            createdRebar.SetExtParameter(ReinType, isTop ? OpeningHorizontalTopUShaped : OpeningHorizontalBottomUShaped);
                            createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                            if (isTop)
                                reinData.TopUShapedHorizontalParameters?.ApplyToElement(createdRebar, _resultService);
                            else
                                reinData.BottomUShapedHorizontalParameters?.ApplyToElement(createdRebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the localized key depends on isTop here; the wall id is used both in the
                // message and as the reference string.
                _resultService.Add(
                    $"{string.Format(Language.GetItem(isTop ? "re15" : "re19"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Top diagonal bars are requested for every opening, unlike the bottom ones below.
        /// </summary>
        private void CreateOpeningTopDiagonalRebars(AdvancedOpening advancedOpening)
        {
            var reinData = advancedOpening.ReinforcementData;
            CreateOpeningDiagonalRebars(advancedOpening, reinData.TopDiagonalRebarBarType, true);
        }

        private void CreateOpeningBottomDiagonalRebars(AdvancedOpening advancedOpening)
        {
            // Bottom diagonals are skipped when every category of the opening is Doors. All
            // returns true for an empty sequence, so an opening with no categories is also
            // skipped.
            if (advancedOpening.Categories.All(c => c == BuiltInCategory.OST_Doors))
                return;

            var reinData = advancedOpening.ReinforcementData;
            CreateOpeningDiagonalRebars(advancedOpening, reinData.BottomDiagonalRebarBarType, false);
        }

        /// <summary>
        /// Diagonal bars are straight; the calculation is not given a bar type, and the wrapper is
        /// passed straight to CreateRebar. Both top and bottom failures use the "re16" error text.
        /// </summary>
        private void CreateOpeningDiagonalRebars(
            AdvancedOpening advancedOpening, 
            RebarBarTypeWrapper rebarBarTypeWrapper,
            bool isTop)
        {
            try
            {
                var calculationData =
                    ReinforcementCalculationService.CalculateDataForOpeningDiagonalRebars(advancedOpening, isTop);
                if (calculationData != null)
                {
                    foreach (var rebarCreationData in calculationData)
                    {
                        if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                            continue;
                        var createdRebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.Straight, rebarBarTypeWrapper, rebarCreationData, _resultService);
                        if (createdRebar != null)
                        {
                            // The ReinType value tells top diagonals from bottom ones; the
                            // parameter set chosen below follows the same flag.
                            createdRebar.SetExtParameter(ReinType, isTop ? OpeningTopDiagonal : OpeningBottomDiagonal);
                            createdRebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                            if (isTop)
                                advancedOpening.ReinforcementData.TopDiagonalParameters?.ApplyToElement(createdRebar, _resultService);
                            else
                                advancedOpening.ReinforcementData.BottomDiagonalParameters?.ApplyToElement(createdRebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re16"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Creates joint bars between a floor and an inner wall. The joint type sets the shape, the
        /// shape resolves the concrete bar type, and both feed the calculation, which is called
        /// with true. Unlike the outer-wall method, resolving the shape and type is inside the try
        /// block, so an unknown joint type is reported instead of thrown.
        /// </summary>
        private void CreatePlateJointsByMiddleWalls(AdvancedPlate advancedPlate, AdvancedWall advancedWall)
        {
            var reinData = advancedPlate.ReinforcementData;
            try
            {
                var plateJointsType = reinData.ByMiddleWallsJointsType;
                var rebarShapeName = GetRebarShapeNameForPlateJoints(plateJointsType);
                var rebarBarType = reinData.ByMiddleWallsRebarBarType.GetRebarBarType(rebarShapeName, true);

                var calculationData = ReinforcementCalculationService
                    .CalculateDataForPlateJoints(true, advancedPlate, advancedWall, rebarBarType);

                // With no calculation data, the method returns without creating or reporting
                // anything.
                if (calculationData is null)
                    return;

                var firstRebarList = calculationData.FirstDetailRebarData;
                // AddRange appends the end vertical extras to the list held by calculationData
                // itself, so the returned object is changed in place and the extras are built in
                // the same loop.
                firstRebarList.AddRange(calculationData.EndVerticalAdditionalFirstDetailRebarData);
                foreach (var rebarCreationData in firstRebarList)
                {
                    if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                        continue;
                    var createdRebar = CreateRebarUtils.CreateRebar(
                        rebarShapeName, reinData.ByMiddleWallsRebarBarType, rebarCreationData, _resultService);
                    if (createdRebar != null)
                    {
                        createdRebar.SetExtParameter(ReinType, PlateJointsMiddle);
                        // Types A and B map to LShapedWithBigBend, and only those bars go to the
                        // helper with the resolved type, the plate and the flag true; other joint
                        // types skip it.
                        if (plateJointsType is PlateJointsType.TypeA or PlateJointsType.TypeB)
                            LShapedRebarWithBigBendHelper.FindAndChangeParameter(createdRebar, rebarBarType, advancedPlate, true);
                        // Joint bars get no SourceId, only ReinType and the optional parameter
                        // set.
                        reinData.ByMiddleWallsParameters?.ApplyToElement(createdRebar, _resultService);
                    }
                }

                var secondRebarList = calculationData.SecondDetailRebarData;
                // Second-detail bars are built the same way as the first, with the end vertical
                // extras appended to their list.
                secondRebarList.AddRange(calculationData.EndVerticalAdditionalSecondDetailRebarData);
                foreach (var rebarCreationData in secondRebarList)
                {
                    if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                        continue;
                    var createdRebar = CreateRebarUtils.CreateRebar(
                        rebarShapeName, reinData.ByMiddleWallsRebarBarType, rebarCreationData, _resultService);
                    if (createdRebar != null)
                    {
                        createdRebar.SetExtParameter(ReinType, PlateJointsMiddle);
                        if (plateJointsType is PlateJointsType.TypeA or PlateJointsType.TypeB)
                            LShapedRebarWithBigBendHelper.FindAndChangeParameter(createdRebar, rebarBarType, advancedPlate, true);
                        reinData.ByMiddleWallsParameters?.ApplyToElement(createdRebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                // The "re17" text is formatted with both the floor id and the wall id, while the
                // wall id alone is the reference string.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re17"), advancedPlate.Floor.Id, advancedWall.Wall.Id)} {exception.Message}",
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Creates joint bars between a floor and an outer wall. When UseMiddleForOuter is set, the
        /// joint type, bar type and parameter set all come from the middle-wall settings, but the
        /// bars are still tagged PlateJointsOuter and the calculation is called with false.
        /// </summary>
        private void CreatePlateJointsByOuterWalls(AdvancedPlate advancedPlate, AdvancedWall advancedWall)
        {
            var reinData = advancedPlate.ReinforcementData;
            // This selection and the bar type resolution below sit outside the try block, so an
            // unknown joint type or a failed resolution reaches the caller.
            var plateJointsType = reinData.UseMiddleForOuter 
                ? reinData.ByMiddleWallsJointsType 
                : reinData.ByOuterWallsJointsType;
            var rebarShapeName = GetRebarShapeNameForPlateJoints(plateJointsType);
            var rebarBarType = reinData.UseMiddleForOuter
                ? reinData.ByMiddleWallsRebarBarType.GetRebarBarType(rebarShapeName, true)
                : reinData.ByOuterWallsRebarBarType.GetRebarBarType(rebarShapeName, true);
            try
            {
                var calculationData = ReinforcementCalculationService
                    .CalculateDataForPlateJoints(false, advancedPlate, advancedWall, rebarBarType);

                if (calculationData is null)
                    return;

                var firstRebarList = calculationData.FirstDetailRebarData;
                firstRebarList.AddRange(calculationData.EndVerticalAdditionalFirstDetailRebarData);
                foreach (var rebarCreationData in firstRebarList)
                {
                    if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                        continue;
                    // The wrapper is chosen with the same UseMiddleForOuter test as the resolved
                    // type above, so creation and calculation use one setting.
                    var createdRebar = CreateRebarUtils.CreateRebar(
                        rebarShapeName, 
                        reinData.UseMiddleForOuter
                            ? reinData.ByMiddleWallsRebarBarType
                            : reinData.ByOuterWallsRebarBarType,
                        rebarCreationData, _resultService);
                    if (createdRebar != null)
                    {
                        createdRebar.SetExtParameter(ReinType, PlateJointsOuter);
                        // The helper gets false here, matching the false flag passed to the
                        // calculation for outer walls.
                        if (plateJointsType is PlateJointsType.TypeA or PlateJointsType.TypeB)
                            LShapedRebarWithBigBendHelper.FindAndChangeParameter(createdRebar, rebarBarType, advancedPlate, false);
                        // The parameter set follows UseMiddleForOuter, like the joint type and bar
                        // type.
                        if (reinData.UseMiddleForOuter)
                            reinData.ByMiddleWallsParameters?.ApplyToElement(createdRebar, _resultService);
                        else
                            reinData.ByOuterWallsParameters?.ApplyToElement(createdRebar, _resultService);
                    }
                }

                var secondRebarList = calculationData.SecondDetailRebarData;
                secondRebarList.AddRange(calculationData.EndVerticalAdditionalSecondDetailRebarData);
                foreach (var rebarCreationData in secondRebarList)
                {
                    if (rebarCreationData.Sketch is null || !rebarCreationData.Sketch.Any())
                        continue;
                    var createdRebar = CreateRebarUtils.CreateRebar(
                        rebarShapeName,
                        reinData.UseMiddleForOuter
                            ? reinData.ByMiddleWallsRebarBarType
                            : reinData.ByOuterWallsRebarBarType,
                        rebarCreationData, _resultService);
                    if (createdRebar != null)
                    {
                        // Second-detail outer bars repeat the first-detail tagging, helper call
                        // and parameter choice exactly.
                        createdRebar.SetExtParameter(ReinType, PlateJointsOuter);
                        if (plateJointsType is PlateJointsType.TypeA or PlateJointsType.TypeB)
                            LShapedRebarWithBigBendHelper.FindAndChangeParameter(createdRebar, rebarBarType, advancedPlate, false);
                        if (reinData.UseMiddleForOuter)
                            reinData.ByMiddleWallsParameters?.ApplyToElement(createdRebar, _resultService);
                        else
                            reinData.ByOuterWallsParameters?.ApplyToElement(createdRebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                // Outer-wall failures reuse "re17" with the floor id and wall id, so the message
                // alone does not say which joint method failed.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re17"), advancedPlate.Floor.Id, advancedWall.Wall.Id)} {exception.Message}",
                    advancedWall.Wall.Id.ToString(),
                    ResultItemType.Error);
            }
        }

        /// <summary>
        /// Maps a joint type to a rebar shape: A and B give LShapedWithBigBend, C and D give
        /// UShaped, E and F give LShaped, G gives Straight, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private RebarNamedShape GetRebarShapeNameForPlateJoints(PlateJointsType plateJointsType)
        {
            return plateJointsType switch
            {
                PlateJointsType.TypeA => RebarNamedShape.LShapedWithBigBend,
                PlateJointsType.TypeB => RebarNamedShape.LShapedWithBigBend,
                PlateJointsType.TypeC => RebarNamedShape.UShaped,
                PlateJointsType.TypeD => RebarNamedShape.UShaped,
                PlateJointsType.TypeE => RebarNamedShape.LShaped,
                PlateJointsType.TypeF => RebarNamedShape.LShaped,
                PlateJointsType.TypeG => RebarNamedShape.Straight,
                _ => throw new ArgumentOutOfRangeException(nameof(plateJointsType))
            };
        }
    }
}
#pragma warning restore 1591
