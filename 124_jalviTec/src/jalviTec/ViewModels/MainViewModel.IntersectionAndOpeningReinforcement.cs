/*
 * Turns computed reinforcement layouts into Revit rebar elements for wall bottom ends, wall
 * background stirrups, corner, T-shaped and cross wall intersections, and openings. Each method
 * reads the element's reinforcement settings and resolves a Revit bar type for the chosen named
 * shape. It then asks ReinforcementCalculationService for per-detail creation data (sketch curves,
 * layout direction, host) and builds rebar through CreateRebarUtils, skipping data whose sketch is
 * null or empty. Each created rebar gets its ReinType parameter tagged and its optional user
 * parameter set applied. Exceptions inside each method's try block end only that method's work and
 * are logged as warnings in _resultService. The straight opening bars are also returned as
 * UnionRebarItem records and gathered through CreateOpeningReinforcement's out list.
 */
namespace jalviTec.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Models;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Utils;
    using Utils;

    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Builds the U-shaped bars at a wall's bottom end, but only when
        /// BottomEndUshapedRebarsCreate is set.
        /// </summary>
        private void CreateWallBackgroundBottomEndUshaped(AdvancedWall advancedWall)
        {
            var reinData = advancedWall.ReinforcementData;
            if (!reinData.BottomEndUshapedRebarsCreate)
                return;

            // The resolved bar type is used only for the calculation; CreateRebar below receives
            // the raw setting instead. This lookup sits before the try, so any exception it throws
            // reaches the caller rather than the warning list.
            var barType = reinData.BottomEndUshapedRebarBarType.GetRebarBarType(RebarNamedShape.UShaped, true);
            try
            {
                var allData = ReinforcementCalculationService.CalculateDataForWallBottomEndUshapedRebars(
                    advancedWall,
                    barType);
                // Data with a null or empty sketch is filtered out here, so CreateRebar only ever
                // sees usable curves.
                foreach (var data in allData.Where(d => d.Sketch != null && d.Sketch.Count > 0))
                {
                    var rebar = CreateRebarUtils.CreateRebar(
                        RebarNamedShape.UShaped,
                        reinData.BottomEndUshapedRebarBarType,
                        data,
                        _resultService,
                        null,
                        false);
                    if (rebar != null)
                    {
                        // The ReinType value lets these bars be told apart from the other groups,
                        // which all use the same parameter name.
                        rebar.SetExtParameter(ReinType, BackgroundBottomEndUshaped);
                        reinData.BottomUShapedParameters?.ApplyToElement(rebar, _resultService);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure in calculation or creation stops the remaining bars for this wall
                // and becomes one warning. The warning text comes from the localized "re21" item,
                // formatted with the wall id, followed by the exception message.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re21"), advancedWall.Wall.Id)}: {exception.Message}",
                    advancedWall.Wall.Id.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }

        /// <summary>
        /// Builds the wall's background stirrups. isCreatedIntersectionsReinforcement is only
        /// handed on to the calculation and does not change anything else here.
        /// </summary>
        private void CreateWallBackgroundStirrups(
            AdvancedWall advancedWall,
            bool isCreatedIntersectionsReinforcement)
        {
            var reinData = advancedWall.ReinforcementData;
            if (!reinData.StirrupsCreate)
                return;
            try
            {
                // The shape comes from two settings: the stirrup type (C or S) and the hook type
                // (Revit hook or sketch hook). For example, Sshaped with a non-RevitHook hook
                // gives SShapedWithSketchHook. Any other stirrup type throws, but inside the try,
                // so it ends up as a warning and no stirrups are made.
                RebarNamedShape shape;
                if (reinData.StirrupType == Enums.StirrupType.Cshaped)
                    shape = reinData.StirrupHookType == Enums.StirrupHookType.RevitHook
                        ? RebarNamedShape.CShapedWithRevitHook
                        : RebarNamedShape.CShapedWithSketchHook;
                else if (reinData.StirrupType == Enums.StirrupType.Sshaped)
                    shape = reinData.StirrupHookType == Enums.StirrupHookType.RevitHook
                        ? RebarNamedShape.SShapedWithRevitHook
                        : RebarNamedShape.SShapedWithSketchHook;
                else
                    throw new ArgumentOutOfRangeException(nameof(reinData.StirrupType));

                // Unlike the other methods, this lookup runs inside the try, so a failed lookup is
                // also reported as a warning.
                var barType = reinData.StirrupRebarBarType.GetRebarBarType(shape, true);

                var allData = ReinforcementCalculationService.CalculateDataForBackgroundStirrupRebars(
                    advancedWall,
                    barType,
                    isCreatedIntersectionsReinforcement);
                // Each data item describes one stirrup set: a sketch, a layout direction, a step,
                // a count and a base point.
                foreach (var data in allData)
                {
                    if (data.Sketch == null || data.Sketch.Count == 0)
                        continue;

                    // When the setting is on, the set is split into data.Count single rebars
                    // instead of one rebar set.
                    if (reinData.StirrupCreateEachDetailWithSeparateRebar)
                    {
                        // create each detail
                        for (var i = 0; i < data.Count; i++)
                        {
                            // Detail i is the first sketch shifted by LayoutDirection * Step * i.
                            // For example, with a step of 0.5 and i = 3, the curves move 1.5 along
                            // the layout direction. Detail 0 reuses the original curves
                            // untransformed.
                            var newSketch = i == 0
                                ? data.Sketch
                                : data
                                    .Sketch
                                    .Select(curve => curve.CreateTransformed(Autodesk.Revit.DB.Transform.CreateTranslation(
                                        data.LayoutDirection * data.Step * i)))
                                    .ToList();
                            // The new creation data carries only the shifted sketch, the layout
                            // direction and the host, so each call builds one bar from that sketch
                            // alone.
                            var thisRebar = CreateRebarUtils.CreateRebar(
                                shape,
                                reinData.StirrupRebarBarType,
                                new RebarCreationData(newSketch, data.LayoutDirection, data.HostElement),
                                _resultService,
                                null,
                                true);
                            // A rebar that failed to be created (null) is skipped without tagging
                            // or rotation.
                            if (thisRebar != null)
                            {
                                thisRebar.SetExtParameter(ReinType, BackgroundStirrups);
                                reinData.StirrupParameters?.ApplyToElement(thisRebar, _resultService);
                                // Optional tilt of each stirrup by 45 degrees about an axis
                                // through its own base point.
                                if (reinData.StirrupRotate)
                                {
                                    // The base point is shifted by the same LayoutDirection * Step
                                    // * i as the sketch, so each bar turns about its own position
                                    // rather than the first bar's.
                                    var detailBasePoint = data.BasePoint + (data.LayoutDirection * data.Step * i);
                                    // The axis runs along the wall's Orientation vector. Its
                                    // 100-unit length only fixes the line's direction, because the
                                    // rotation angle does not depend on it.
                                    var axis = Autodesk.Revit.DB.Line.CreateBound(
                                        detailBasePoint,
                                        detailBasePoint + (advancedWall.Wall.Orientation * 100));
                                    // The rotation sign follows the wall's Flipped state: +45
                                    // degrees when flipped, -45 otherwise. This keeps the tilt
                                    // consistent relative to the wall's two faces. The rotation
                                    // acts on the active UI document's Document, so the rebar is
                                    // expected to live there.
                                    if (advancedWall.Wall.Flipped)
                                        Autodesk.Revit.DB.ElementTransformUtils.RotateElement(
                                            RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                                            thisRebar.Id,
                                            axis,
                                            45.0.DegreeToRadian());
                                    else
                                        Autodesk.Revit.DB.ElementTransformUtils.RotateElement(
                                            RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                                            thisRebar.Id,
                                            axis,
                                            -45.0.DegreeToRadian());
                                }
                            }
                        }
                    }
                    else
                    {
                        // create one rebar
                        var rebar = CreateRebarUtils.CreateRebar(
                            shape,
                            reinData.StirrupRebarBarType,
                            data,
                            _resultService,
                            null,
                            true);
                        // In this branch the whole set is one element, tagged and parameterized
                        // once.
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, BackgroundStirrups);
                            reinData.StirrupParameters?.ApplyToElement(rebar, _resultService);
                            if (reinData.StirrupRotate)
                            {
                                // The single set is rotated as one element about an axis through
                                // data.BasePoint parallel to the wall orientation, using the same
                                // flip-dependent sign as the per-detail branch.
                                var axis = Autodesk.Revit.DB.Line.CreateBound(
                                    data.BasePoint,
                                    data.BasePoint + (advancedWall.Wall.Orientation * 100));
                                if (advancedWall.Wall.Flipped)
                                    Autodesk.Revit.DB.ElementTransformUtils.RotateElement(
                                        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                                        rebar.Id,
                                        axis,
                                        45.0.DegreeToRadian());
                                else
                                    Autodesk.Revit.DB.ElementTransformUtils.RotateElement(
                                        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                                        rebar.Id,
                                        axis,
                                        -45.0.DegreeToRadian());
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors from shape selection, bar type lookup, calculation, creation or rotation
                // all land here and are reported against the wall id using the "re8" item.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re8"), advancedWall.Wall.Id)} {exception.Message}",
                    advancedWall.Wall.Id.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }

        /// <summary>
        /// Dispatches by intersection kind. Each kind is built only when its own Create flag is
        /// set, and Undefined intersections are silently ignored.
        /// </summary>
        private void CreateIntersectionReinforcement(WallsIntersection wallsIntersection)
        {
            switch (wallsIntersection.IntersectionType)
            {
                case IntersectionType.Corner:
                    if (wallsIntersection.ReinforcementData.CornerCreate)
                        CreateCornerIntersectionReinforcement(wallsIntersection);
                    break;
                case IntersectionType.Tshaped:
                    if (wallsIntersection.ReinforcementData.TshapedCreate)
                        CreateTShapedIntersectionReinforcement(wallsIntersection);
                    break;
                case IntersectionType.Cross:
                    if (wallsIntersection.ReinforcementData.CrossCreate)
                        CreateCrossIntersectionReinforcement(wallsIntersection);
                    break;
                case IntersectionType.Undefined:
                    break;
                default:
                    // This throw is not caught in this method, so an unknown enum value reaches
                    // the caller.
                    throw new ArgumentOutOfRangeException(nameof(wallsIntersection.IntersectionType));
            }
        }

        private void CreateCornerIntersectionReinforcement(WallsIntersection wallsIntersection)
        {
            // The cast happens before the try. If ReinforcementData is some other runtime type, an
            // InvalidCastException goes to the caller instead of becoming a warning.
            var reinData = (Models.ReinforcementAdvancedData.WallsIntersectionReinforcementData)wallsIntersection.ReinforcementData;
            var type = reinData.CornerReinforcementType;

            // Maps the corner type to shapes. TypeA and TypeB use one L-shaped bar. TypeC adds a
            // straight second bar, TypeD adds a knot-shaped second bar, and TypeE uses one
            // U-shaped bar. Only TypeC and TypeD set isCreateSecondRebar.
            var isCreateSecondRebar = false;
            RebarNamedShape firstRebarType;
            var secondRebarType = RebarNamedShape.Straight;
            if (type == IntersectionCornerReinforcementType.TypeA)
            {
                firstRebarType = RebarNamedShape.LShaped;
            }
            else if (type == IntersectionCornerReinforcementType.TypeB)
            {
                firstRebarType = RebarNamedShape.LShaped;
            }
            else if (type == IntersectionCornerReinforcementType.TypeC)
            {
                firstRebarType = RebarNamedShape.LShaped;
                secondRebarType = RebarNamedShape.Straight;
                isCreateSecondRebar = true;
            }
            else if (type == IntersectionCornerReinforcementType.TypeD)
            {
                firstRebarType = RebarNamedShape.LShaped;
                secondRebarType = RebarNamedShape.Knot;
                isCreateSecondRebar = true;
            }
            else if (type == IntersectionCornerReinforcementType.TypeE)
            {
                firstRebarType = RebarNamedShape.UShaped;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            var firstRebarBarType = reinData.CornerFirstBarRebarBarType.GetRebarBarType(firstRebarType, true);
            // Without a second bar, the calculation receives the first bar type for both details,
            // so no separate second bar type is ever resolved.
            var secondRebarBarType = isCreateSecondRebar
                ? reinData.CornerSecondBarRebarBarType.GetRebarBarType(secondRebarType, true)
                : firstRebarBarType;
            try
            {
                var data = ReinforcementCalculationService.CalculateDataForCornerIntersectionDetails(
                    wallsIntersection,
                    firstRebarBarType,
                    secondRebarBarType);
                if (data != null)
                {
                    // First-detail data always uses the first shape, the first bar type setting
                    // and the first parameter set.
                    foreach (var d1 in data.FirstDetailRebarData)
                    {
                        if (d1.Sketch == null || d1.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(
                            firstRebarType, reinData.CornerFirstBarRebarBarType, d1, _resultService, null, false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            reinData.CornerFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    // This loop runs even when isCreateSecondRebar is false. For TypeA,
                    // second-detail data is then built as Straight (the default secondRebarType)
                    // with CornerFirstBarRebarBarType and CornerFirstParameters.
                    foreach (var d2 in data.SecondDetailRebarData)
                    {
                        if (d2.Sketch == null || d2.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(secondRebarType,
                            isCreateSecondRebar ? reinData.CornerSecondBarRebarBarType : reinData.CornerFirstBarRebarBarType,
                            d2,
                            _resultService,
                            null,
                            false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            if (isCreateSecondRebar)
                                reinData.CornerSecondParameters?.ApplyToElement(rebar, _resultService);
                            else
                                reinData.CornerFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The warning lists every element of the intersection, for example
                // "id=101,id=102". The same string fills both the formatted "re9" message and the
                // element ids field.
                var ids = string.Join(",", wallsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re9"), ids)} {exception.Message}",
                    ids,
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }

        /// <summary>
        /// Same flow as the corner case, with its own setting set and calculation method.
        /// </summary>
        private void CreateTShapedIntersectionReinforcement(WallsIntersection wallsIntersection)
        {
            // Cast outside the try, so a type mismatch reaches the caller.
            var reinData = (Models.ReinforcementAdvancedData.WallsIntersectionReinforcementData)wallsIntersection.ReinforcementData;
            var type = reinData.TshapedReinforcementType;

            // TypeA uses a U-shaped bar, and TypeB uses a U-shaped bar plus a straight second bar.
            // TypeC uses an L-shaped bar, and TypeD uses an L-shaped bar plus a straight second
            // bar. Any other value throws before the try.
            var isCreateSecondRebar = false;
            RebarNamedShape firstRebarType;
            var secondRebarType = RebarNamedShape.Straight;
            if (type == IntersectionTshapedReinforcementType.TypeA)
            {
                firstRebarType = RebarNamedShape.UShaped;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeB)
            {
                firstRebarType = RebarNamedShape.UShaped;
                secondRebarType = RebarNamedShape.Straight;
                isCreateSecondRebar = true;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeC)
            {
                firstRebarType = RebarNamedShape.LShaped;
            }
            else if (type == IntersectionTshapedReinforcementType.TypeD)
            {
                firstRebarType = RebarNamedShape.LShaped;
                secondRebarType = RebarNamedShape.Straight;
                isCreateSecondRebar = true;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            var firstRebarBarType = reinData.TshapedFirstBarRebarBarType.GetRebarBarType(firstRebarType, true);
            // When there is no second bar, the first bar type stands in for both details in the
            // calculation.
            var secondRebarBarType = isCreateSecondRebar
                ? reinData.TshapedSecondBarRebarBarType.GetRebarBarType(secondRebarType, true)
                : firstRebarBarType;
            try
            {
                var data = ReinforcementCalculationService.CalculationDataForTShapedIntersectionDetails(
                    wallsIntersection,
                    firstRebarBarType,
                    secondRebarBarType);
                if (data != null)
                {
                    foreach (var d1 in data.FirstDetailRebarData)
                    {
                        if (d1.Sketch == null || d1.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(
                            firstRebarType, reinData.TshapedFirstBarRebarBarType, d1, _resultService, null, false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            reinData.TshapedFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    // Second-detail data is still built when isCreateSecondRebar is false. In that
                    // case it is straight, with the first bar type setting and the first parameter
                    // set.
                    foreach (var d2 in data.SecondDetailRebarData)
                    {
                        if (d2.Sketch == null || d2.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(secondRebarType,
                            isCreateSecondRebar ? reinData.TshapedSecondBarRebarBarType : reinData.TshapedFirstBarRebarBarType,
                            d2,
                            _resultService,
                            null,
                            false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            if (isCreateSecondRebar)
                                reinData.TshapedSecondParameters?.ApplyToElement(rebar, _resultService);
                            else
                                reinData.TshapedFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are reported against all intersection element ids using the "re10"
                // item.
                var ids = string.Join(",", wallsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re10"), ids)} {exception.Message}",
                    ids,
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }

        /// <summary>
        /// Cross intersections always use straight bars for both details, each with its own bar
        /// type setting and parameter set. No cast is needed here.
        /// </summary>
        private void CreateCrossIntersectionReinforcement(WallsIntersection wallsIntersection)
        {
            var reinData = wallsIntersection.ReinforcementData;
            // Both bar type lookups run outside the try, so a failing lookup is not turned into a
            // warning.
            var firstBarType = reinData.CrossFirstBarRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);
            var secondBarType = reinData.CrossSecondBarRebarBarType.GetRebarBarType(RebarNamedShape.Straight, true);
            try
            {
                var data = ReinforcementCalculationService.CalculationDataForCrossIntersectionDetails(
                    wallsIntersection,
                    firstBarType,
                    secondBarType);
                if (data != null)
                {
                    foreach (var d1 in data.FirstDetailRebarData)
                    {
                        if (d1.Sketch == null || d1.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight, reinData.CrossFirstBarRebarBarType,
                            d1, _resultService, null, false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            reinData.CrossFirstParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }

                    // The second set uses CrossSecondBarRebarBarType and CrossSecondParameters
                    // unconditionally, unlike the corner and T-shaped cases.
                    foreach (var d2 in data.SecondDetailRebarData)
                    {
                        if (d2.Sketch == null || d2.Sketch.Count == 0)
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight,
                            reinData.CrossSecondBarRebarBarType, d2, _resultService, null, false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, IntersectionDetail);
                            reinData.CrossSecondParameters?.ApplyToElement(rebar, _resultService);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Uses the "re11" item with the comma-joined "id=..." list of intersection
                // elements.
                var ids = string.Join(",", wallsIntersection.Elements.Select(w => $"id={w.Id}"));
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re11"), ids)} {exception.Message}",
                    ids,
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }
        }

        /// <summary>
        /// The out list is always assigned a new list, so it is empty rather than null when nothing
        /// is requested. Only the straight vertical, top and bottom bars add items to it; stirrups,
        /// U-shaped and diagonal bars add nothing.
        /// </summary>
        private void CreateOpeningReinforcement(AdvancedOpening advancedOpening, out List<UnionRebarItem> unionRebarItems)
        {
            unionRebarItems = new List<UnionRebarItem>();
            var reinData = advancedOpening.ReinforcementData;
            if (reinData.NeedVerticalRebars)
                unionRebarItems.AddRange(CreateOpeningVerticalRebars(advancedOpening));
            if (reinData.NeedTopHorizontalRebars)
                unionRebarItems.AddRange(CreateOpeningTopHorizontalRebars(advancedOpening));
            if (reinData.NeedBottomHorizontalRebars)
                unionRebarItems.AddRange(CreateOpeningBottomHorizontalRebars(advancedOpening));
            // Tied stirrups for a side are made only when that side's straight bars are requested
            // and the stirrups are both possible (Can...) and wanted (Need...).
            if (reinData.NeedTopHorizontalRebars && reinData.CanCreateTopTiedStirrups && reinData.NeedTopTiedStirrups)
                CreateOpeningTiedStirrups(advancedOpening, Enums.OpeningTiedStirrupPosition.Top);
            if (reinData.NeedBottomHorizontalRebars && reinData.CanCreateBottomTiedStirrups && reinData.NeedBottomTiedStirrups)
                CreateOpeningTiedStirrups(advancedOpening, Enums.OpeningTiedStirrupPosition.Bottom);
            // Vertical tied stirrups come in a pair, one call for the left side and one for the
            // right.
            if (reinData.NeedVerticalRebars && reinData.CanCreateVerticalTiedStirrups && reinData.NeedVerticalTiedStirrups)
            {
                CreateOpeningTiedStirrups(advancedOpening, Enums.OpeningTiedStirrupPosition.Left);
                CreateOpeningTiedStirrups(advancedOpening, Enums.OpeningTiedStirrupPosition.Right);
            }

            // U-shaped and diagonal bars follow the straight bars and stirrups and depend only on
            // their own flags.
            if (reinData.NeedPshapedVerticalRebars)
                CreateOpeningUShapedVerticalRebars(advancedOpening);
            if (reinData.NeedTopUShapedHorizontalRebars)
                CreateOpeningTopUShapedHorizontalRebars(advancedOpening);
            if (reinData.NeedBottomUShapedHorizontalRebars)
                CreateOpeningBottomUShapedHorizontalRebars(advancedOpening);
            if (reinData.NeedTopDiagonalRebars)
                CreateOpeningTopDiagonalRebars(advancedOpening);
            if (reinData.NeedBottomDiagonalRebars)
                CreateOpeningBottomDiagonalRebars(advancedOpening);
        }

        /// <summary>
        /// Builds the straight vertical bars around an opening and returns one UnionRebarItem per
        /// created rebar.
        /// </summary>
        private IEnumerable<UnionRebarItem> CreateOpeningVerticalRebars(AdvancedOpening advancedOpening)
        {
            var result = new List<UnionRebarItem>();

            var reinData = advancedOpening.ReinforcementData;
            try
            {
                // A null result from the calculation is treated as nothing to build.
                var allData =
                    ReinforcementCalculationService.CalculationDataForOpeningVerticalRebars(advancedOpening);
                if (allData != null)
                {
                    foreach (var data in allData)
                    {
                        if (data.Sketch == null || !data.Sketch.Any())
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.Straight, reinData.VerticalRebarBarType, data, _resultService, null, false);
                        if (rebar != null)
                        {
                            rebar.SetExtParameter(ReinType, OpeningVertical);
                            // SourceId holds the opening's element ids joined by commas. This ties
                            // each bar to the elements it reinforces.
                            rebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                            reinData.VerticalParameters?.ApplyToElement(rebar, _resultService);
                            // The two string lists are parallel: index 0 pairs the ReinType name
                            // with OpeningVertical, and index 1 pairs SourceId with the id list.
                            // The values match what was just written to the rebar.
                            result.Add(new UnionRebarItem(
                                rebar,
                                reinData.VerticalParameters,
                                new List<string> { ReinType, SourceId },
                                new List<string>
                                {
                                    OpeningVertical,
                                    string.Join(",", advancedOpening.GetElementIds())
                                }));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Items are added one by one, so after a failure the returned list still holds the
                // bars created before it. The warning uses the wall id of the opening's host wall
                // and the "re12" item.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re12"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }

            // Returns the list even when it is empty or partly filled.
            return result;
        }

        /// <summary>
        /// Top variant of the shared horizontal bar routine.
        /// </summary>
        private IEnumerable<UnionRebarItem> CreateOpeningTopHorizontalRebars(AdvancedOpening advancedOpening)
        {
            return CreateOpeningHorizontalRebars(advancedOpening, true);
        }

        /// <summary>
        /// Bottom variant of the shared horizontal bar routine.
        /// </summary>
        private IEnumerable<UnionRebarItem> CreateOpeningBottomHorizontalRebars(AdvancedOpening advancedOpening)
        {
            return CreateOpeningHorizontalRebars(advancedOpening, false);
        }

        /// <summary>
        /// isTop selects the calculation side, the bar type setting, the ReinType value and the
        /// parameter set. The item structure stays the same as for vertical bars.
        /// </summary>
        private IEnumerable<UnionRebarItem> CreateOpeningHorizontalRebars(AdvancedOpening advancedOpening, bool isTop)
        {
            var result = new List<UnionRebarItem>();
            var reinData = advancedOpening.ReinforcementData;
            try
            {
                var allData = ReinforcementCalculationService.CalculationDataForOpeningHorizontalRebars(advancedOpening, isTop);
                if (allData != null)
                {
                    foreach (var data in allData)
                    {
                        if (data.Sketch == null || !data.Sketch.Any())
                            continue;
                        var rebar = CreateRebarUtils.CreateRebar(
                            RebarNamedShape.Straight,
                            isTop ? reinData.TopHorizontalRebarBarType : reinData.BottomHorizontalRebarBarType,
                            data,
                            _resultService,
                            null,
                            false);
                        if (rebar != null)
                        {
                            // Top bars are tagged OpeningTopHorizontal and bottom bars
                            // OpeningBottomHorizontal. SourceId gets the same comma-joined element
                            // ids as the vertical bars.
                            rebar.SetExtParameter(ReinType, isTop ? OpeningTopHorizontal : OpeningBottomHorizontal);
                            rebar.SetExtParameter(SourceId, string.Join(",", advancedOpening.GetElementIds()));
                            if (isTop)
                                reinData.TopHorizontalParameters?.ApplyToElement(rebar, _resultService);
                            else
                                reinData.BottomHorizontalParameters?.ApplyToElement(rebar, _resultService);
                            // The parameter set and ReinType value stored in the item mirror the
                            // ones chosen for the rebar above, keeping the item consistent with
                            // the element.
                            result.Add(new UnionRebarItem(
                                rebar,
                                isTop
                                    ? reinData.TopHorizontalParameters
                                    : reinData.BottomHorizontalParameters,
                                new List<string> { ReinType, SourceId },
                                new List<string>
                                {
                                    isTop ? OpeningTopHorizontal : OpeningBottomHorizontal,
                                    string.Join(",", advancedOpening.GetElementIds())
                                }));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Top and bottom failures share the "re13" item and the host wall id, so the
                // warning does not say which side failed.
                _resultService.Add(
                    $"{string.Format(Language.GetItem("re13"), advancedOpening.AdvancedWall.Wall.Id)} {exception.Message}",
                    advancedOpening.AdvancedWall.Wall.Id.ToString(),
                    ModPlusAPI.Enums.ResultItemType.Warning);
            }

            // Holds every bar created before any failure, or nothing if no data had a usable
            // sketch.
            return result;
        }
    }
}
