/*
 * Finds which linear elements meet another element at a given end, and where two location lines
 * cross in plan. It also turns a detected corner, T-shaped or cross intersection into per-bar
 * curve data for reinforcement details. The three public CreateDetailsData methods switch on the
 * reinforcement type stored in the intersection's ReinforcementData and pass the shared
 * IntersectionsDetailData to one private builder per type. Each builder reads CornerData,
 * TShapedData or CrossData, moves every point of data.Points to a computed plan position while
 * keeping its Z, and works out leg lengths. It then appends what
 * RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints returns to DataForFirstDetail or
 * DataForSecondDetail; that helper calls back into the L-shaped, straight, bow or U-shaped curve
 * factories at the bottom, which cut bar legs against a solid.
 */
namespace Reinforcement.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using RenbeRia.Enums;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using Models;
    using Models.Intersections;

    /// <summary>
    /// Утилиты для работы с пересечениями
    /// </summary>
    public static class IntersectionUtils
    {
        /// <summary>
        /// Пересечения конкретного элемента по -ому концу
        /// </summary>
        /// <param name="linearAdvancedElement">Элемент</param>
        /// <param name="allSelectedElements">Все выбранные элементы</param>
        /// <param name="end">Конец (0 or 1)</param>
        /// <returns></returns>
        public static List<BaseLinearAdvancedElement> GetElementsIntersectedWithCurveByEnd(BaseLinearAdvancedElement linearAdvancedElement, IEnumerable<BaseLinearAdvancedElement> allSelectedElements, int end)
        {
            // Collects every other element whose location line crosses this element's line at the
            // requested end; the list stays empty when none qualifies.
            var result = new List<BaseLinearAdvancedElement>();
            foreach (var otherElement in allSelectedElements)
            {
                // Skips the element itself by Id, since its line would otherwise be tested against
                // itself.
                if (linearAdvancedElement.Id == otherElement.Id)
                    continue;
                var otherLocationLine = otherElement.LocationLine;
                // Parallel elements are skipped before any curve test, because two parallel lines
                // give no single crossing point to compare with the end.
                if (GeomUtils.IsParallelTo(linearAdvancedElement, otherElement))
                    continue;

                // Only the first reported intersection is used below, so an element whose line
                // meets this one at several points is judged by that first point alone.
                if (GeometryUtils.IsIntersectCurve(
                        linearAdvancedElement.LocationLine,
                        otherLocationLine,
                        out var intersections) &&
                    intersections.Any())
                {
                    // The end is chosen by the end argument passed to GetEndPoint (0 for the
                    // start, 1 for the end), and the tolerance 0.01 is in Revit internal feet,
                    // about 3 mm. Example: a line from (0,0,0) to (10,0,0) with end = 1 and a
                    // crossing at (10.005,0,0) gives a distance of 0.005, so the other element is
                    // added; a crossing at (9.9,0,0) gives 0.1 and is ignored.
                    if (Math.Abs(intersections.First().Point.DistanceTo(
                            linearAdvancedElement.LocationLine.GetEndPoint(end))) < 0.01)
                        result.Add(otherElement);
                }
            }

            // The result keeps the order of allSelectedElements.
            return result;
        }

        /// <summary>
        /// Определение точки пересечения вне элементов
        /// </summary>
        /// <param name="firstElementLocationLine">Первая линия</param>
        /// <param name="secondElementLocationLine">Вторая линия</param>
        /// <returns>Null или точка пересечения вне элементов</returns>
        public static XYZ GetIntersectionPoint(Line firstElementLocationLine, Line secondElementLocationLine)
        {
            // Any exception from the geometry calls below is caught, shown to the user through
            // ModPlusAPI's exception box, and turned into a null result.
            try
            {
                // Both lines are flattened to Z = 0 first, so elements at different heights can
                // still meet in plan. They are then lengthened by 500 mm (about 1.64 ft after
                // MmToFt), which lets two lines that stop short of each other still produce a
                // crossing point lying outside both elements.
                var ln1 = GeometryUtils.GetExtended(GeomUtils.CreateWithZeroZ(firstElementLocationLine), 500d.MmToFt());
                var ln2 = GeometryUtils.GetExtended(GeomUtils.CreateWithZeroZ(secondElementLocationLine), 500d.MmToFt());
                // When the extended lines cross, the first intersection point is returned; it
                // comes from the flattened lines, not from the original heights.
                if (GeometryUtils.IsIntersectCurve(ln1, ln2, out var intersections) && intersections.Any())
                {
                    return intersections.First().Point;
                }
            }
            catch (Exception exception)
            {
                ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
            }

            // Null means either no crossing within the extended lengths or a caught exception, so
            // callers must check for it before use.
            return null;
        }

        /// <summary>
        /// Создание данных для размещения вспомогательных элементов на видах
        /// </summary>
        /// <param name="data">Общие данные</param>
        public static void CreateDetailsDataForCornerIntersection(IntersectionsDetailData data)
        {
            // Picks the builder by the corner type stored in the intersection's reinforcement
            // settings; each builder only appends to data and returns nothing.
            switch (data.Intersection.ReinforcementData.CornerReinforcementType)
            {
                case IntersectionCornerReinforcementType.TypeA:
                    CreateDetailsDataForIntersectionCornerTypeA(data);
                    break;
                case IntersectionCornerReinforcementType.TypeB:
                    CreateDetailsDataForIntersectionCornerTypeB(data);
                    break;
                case IntersectionCornerReinforcementType.TypeC:
                    CreateDetailsDataForIntersectionCornerTypeC(data);
                    break;
                case IntersectionCornerReinforcementType.TypeD:
                    CreateDetailsDataForIntersectionCornerTypeD(data);
                    break;
                case IntersectionCornerReinforcementType.TypeE:
                    CreateDetailsDataForIntersectionCornerTypeE(data);
                    break;
                default:
                    // A value outside TypeA to TypeE throws, so a new enum member also needs a
                    // case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Создание данных для размещения вспомогательных элементов на видах
        /// </summary>
        /// <param name="data">Общие данные</param>
        public static void CreateDetailsDataForTShapedIntersection(IntersectionsDetailData data)
        {
            // Same dispatch as for corners, keyed on the T-shaped type stored in the reinforcement
            // settings.
            switch (data.Intersection.ReinforcementData.TshapedReinforcementType)
            {
                case IntersectionTshapedReinforcementType.TypeA:
                    CreateDetailsDataForIntersectionTShapedTypeA(data);
                    break;
                case IntersectionTshapedReinforcementType.TypeB:
                    CreateDetailsDataForIntersectionTShapedTypeB(data);
                    break;
                case IntersectionTshapedReinforcementType.TypeC:
                    CreateDetailsDataForIntersectionTshapedTypeC(data);
                    break;
                case IntersectionTshapedReinforcementType.TypeD:
                    CreateDetailsDataForIntersectionTShapedTypeD(data);
                    break;
                default:
                    // Any T-shaped type other than TypeA to TypeD throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Создание данных для размещения вспомогательных элементов на видах
        /// </summary>
        /// <param name="data">Общие данные</param>
        public static void CreateDetailsDataForCrossIntersection(IntersectionsDetailData data)
        {
            // Only TypeA is handled for cross intersections; every other value of the enum reaches
            // the default branch and throws.
            switch (data.Intersection.ReinforcementData.CrossReinforcementType)
            {
                case IntersectionCrossReinforcementType.TypeA:
                    CreateDetailsForIntersectionCrossTypeA(data);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Corner type A builds one L-shaped bar per point, placed at the base point from
        /// GetOutsideDetailBasePoint, with its two legs running along both elements.
        /// </summary>
        private static void CreateDetailsDataForIntersectionCornerTypeA(IntersectionsDetailData data)
        {
            var cornerData = data.Intersection.CornerData;
            // Without corner data there is nothing to measure from, so the method returns and data
            // is left unchanged.
            if (cornerData is null)
                return;
            // Elements[0] and Elements[1] are read by index, so the intersection must hold at
            // least two elements; their order decides which one counts as first in all later
            // lengths.
            var firstElement = data.Intersection.Elements[0];
            var secondElement = data.Intersection.Elements[1];
            var reinforcementData = data.Intersection.ReinforcementData;
            var insidePoint = cornerData.InsidePoint;
            // InsidePoint can be null; in that case no bar is produced either.
            if (insidePoint is null)
                return;
            // The base point is derived from each element's detail binding in feet, both taken for
            // the first bar type.
            var outsideDetailBasePoint = cornerData.GetOutsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType));
            // Every placement point takes the base point's X and Y and keeps its own Z, so all
            // bars of this detail stack vertically above one plan position.
            var pointsForFirstDetail = data.Points.Select(point => new XYZ(outsideDetailBasePoint.X, outsideDetailBasePoint.Y, point.Z)).ToList();
            // A horizontal line from the inside point to the outside base point, at the inside
            // point's height; its length serves as a hypotenuse below.
            var insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(outsideDetailBasePoint.X, outsideDetailBasePoint.Y, insidePoint.Z));
            // The perpendicular offset used with the first element: its width minus its detail
            // binding.
            double distanceToBaseLine = firstElement.Width - firstElement.GetDetailBindingInFt(data.FirstRebarBarType);
            // Pythagoras gives the leg along the first element as sqrt(L² − d²), where L is the
            // line above and d the offset, plus the first-bar anchoring converted from mm.
            // Example: L = 1.0 ft and d = 0.6 ft give 0.8 ft; with 500 mm anchoring (≈1.64 ft) the
            // leg is ≈2.44 ft. L must be at least d, otherwise Math.Sqrt returns NaN.
            var firstEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            // The same calculation is repeated with the second element's width and binding,
            // reusing the same hypotenuse.
            distanceToBaseLine = secondElement.Width - secondElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var secondEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            // The bar is hosted by the element that receives the longer leg. The point index
            // passed to the callback is ignored because every bar has the same shape.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                firstEndLength > secondEndLength ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    cornerData.FirstElementLocationVector,
                    firstEndLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    cornerData.SecondElementLocationVector,
                    secondEndLength,
                    secondElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// Corner type B builds two L-shaped bars per point, one from the outside base point and
        /// one from the inside base point. Each is shifted along the first element, and its leg
        /// ends are set by anchoring planes.
        /// </summary>
        private static void CreateDetailsDataForIntersectionCornerTypeB(IntersectionsDetailData data)
        {
            var cornerData = data.Intersection.CornerData;
            if (cornerData is null)
                return;
            var firstElement = data.Intersection.Elements[0];
            var secondElement = data.Intersection.Elements[1];
            var reinforcementData = data.Intersection.ReinforcementData;
            // The adjacent angle is converted to radians for the cosine corrections below; at 0°
            // the cosine is 1 and the lengths are unchanged.
            var angleInRad = data.Intersection.AdjacentAngleInDegrees.DegreeToRadian();
            var insidePoint = cornerData.InsidePoint;
            if (insidePoint is null)
                return;
            // A plane perpendicular to the first element's direction, placed at the inside point
            // moved along the first element by the first-bar anchoring; a leg's length is its
            // distance to this plane.
            var firstPlane = Plane.CreateByNormalAndOrigin(
                firstElement.LocationLine.Direction,
                insidePoint + (cornerData.FirstElementLocationVector *
                               reinforcementData.CornerFirstBarAnchoring.MmToFt()));
            // The matching plane for the second element, using the same anchoring length.
            var secondPlane = Plane.CreateByNormalAndOrigin(
                secondElement.LocationLine.Direction,
                insidePoint + (cornerData.SecondElementLocationVector *
                               reinforcementData.CornerFirstBarAnchoring.MmToFt()));
            // The clear width of the second element between its two bindings, stretched by 1/cos
            // of the angle for an oblique crossing. Example: width 0.8 ft and binding 0.15 ft give
            // 0.5 ft; at 30° that becomes 0.5 / 0.866 ≈ 0.577 ft.
            double baseLineLess = secondElement.Width - (secondElement.GetDetailBindingInFt(data.FirstRebarBarType) * 2);
            baseLineLess /= Math.Cos(angleInRad);
            // The outside base point is pushed along the first element's location vector by that
            // stretched width.
            var tmpOutsideInsertPoint = cornerData.GetOutsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType)) + (cornerData.FirstElementLocationVector * baseLineLess);
            var pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpOutsideInsertPoint.X, tmpOutsideInsertPoint.Y, point.Z)).ToList();
            // Each leg length is the perpendicular distance from the insert point to the
            // corresponding anchoring plane, found by projecting the point onto the plane.
            var firstDetailFirstEndLength = GeometryUtils.ProjectOnto(firstPlane, tmpOutsideInsertPoint).DistanceTo(tmpOutsideInsertPoint);
            var firstDetailSecondEndLength = GeometryUtils.ProjectOnto(secondPlane, tmpOutsideInsertPoint).DistanceTo(tmpOutsideInsertPoint);
            // As in type A, the host is the element receiving the longer leg.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                firstDetailFirstEndLength > firstDetailSecondEndLength ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    cornerData.FirstElementLocationVector,
                    firstDetailFirstEndLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    cornerData.SecondElementLocationVector,
                    firstDetailSecondEndLength,
                    secondElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            // The stretched width is recomputed from the same inputs, so it has the same value as
            // above.
            baseLineLess = secondElement.Width - (secondElement.GetDetailBindingInFt(data.FirstRebarBarType) * 2);
            baseLineLess /= Math.Cos(angleInRad);
            // The inside bar starts from the inside base point, moved the opposite way along the
            // first element's vector.
            var tmpInsideInsertPoint = cornerData.GetInsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType)) - (cornerData.FirstElementLocationVector * baseLineLess);
            // pointsForFirstDetail is reused to hold the inside bars' placement points, again
            // sharing one plan position.
            pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, point.Z)).ToList();
            var secondDetailFirstEndLength = GeometryUtils.ProjectOnto(firstPlane, tmpInsideInsertPoint).DistanceTo(tmpInsideInsertPoint);
            var secondDetailSecondEndLength = GeometryUtils.ProjectOnto(secondPlane, tmpInsideInsertPoint).DistanceTo(tmpInsideInsertPoint);
            // The inside bars go to the second detail, lifted one first-bar diameter above the
            // first detail so the two rows do not coincide. Their legs are listed second element
            // first, the reverse of the outside bar.
            data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                secondDetailFirstEndLength > secondDetailSecondEndLength ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    cornerData.SecondElementLocationVector,
                    secondDetailSecondEndLength,
                    secondElement.GetIntersectionDetailsEndCover(),
                    cornerData.FirstElementLocationVector,
                    secondDetailFirstEndLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// Corner type C builds an outside L-shaped bar as in type A, plus two straight inside
        /// bars, one lying in each element.
        /// </summary>
        private static void CreateDetailsDataForIntersectionCornerTypeC(IntersectionsDetailData data)
        {
            var cornerData = data.Intersection.CornerData;
            if (cornerData is null)
                return;
            var firstElement = data.Intersection.Elements[0];
            var secondElement = data.Intersection.Elements[1];
            var reinforcementData = data.Intersection.ReinforcementData;
            var angleInRad = data.Intersection.AdjacentAngleInDegrees.DegreeToRadian();
            var insidePoint = cornerData.InsidePoint;
            if (insidePoint is null)
                return;
            var tmpInsertPoint = cornerData.GetOutsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType));
            var pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsertPoint.X, tmpInsertPoint.Y, point.Z)).ToList();
            var insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(tmpInsertPoint.X, tmpInsertPoint.Y, insidePoint.Z));
            double distanceToBaseLine = firstElement.Width - firstElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var firstEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            distanceToBaseLine = secondElement.Width - secondElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var secondEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                firstEndLength > secondEndLength ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    cornerData.FirstElementLocationVector,
                    firstEndLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    cornerData.SecondElementLocationVector,
                    secondEndLength,
                    secondElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            // The inside base point uses bindings for the second bar type, which the straight bars
            // are built from.
            var tmpInsideInsertPoint = cornerData.GetInsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.SecondRebarBarType), secondElement.GetDetailBindingInFt(data.SecondRebarBarType));
            pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, point.Z)).ToList();
            // The hypotenuse is rebuilt from the inside point to this new base point.
            insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, insidePoint.Z));
            {
                // For the straight bars the perpendicular offset is the binding itself, not width
                // minus binding as for the outer L bar.
                distanceToBaseLine = firstElement.GetDetailBindingInFt(data.SecondRebarBarType);
                // The leg inside the first element on the corner side is the second-bar anchoring
                // plus sqrt(L² − d²), as for the L bar.
                var inFirstWallLeftLength =
                    reinforcementData.CornerSecondBarAnchoring.MmToFt() +
                    Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                              (distanceToBaseLine * distanceToBaseLine));
                // The leg reaching across the second element is its width minus binding, divided
                // by cos of the angle, less the first element's end cover converted from mm.
                var inFirstWallRightLength =
                    (secondElement.Width - secondElement.GetDetailBindingInFt(data.SecondRebarBarType)) /
                    Math.Cos(angleInRad) -
                    firstElement.GetIntersectionDetailsEndCover().MmToFt();
                // The first straight bar is hosted by the first element and lifted one second-bar
                // diameter; the callback lays it along the first element's location vector.
                data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement + data.SecondRebarBarType.GetDiameter(),
                    firstElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        cornerData.FirstElementLocationVector,
                        inFirstWallLeftLength,
                        inFirstWallRightLength,
                        firstElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }
            {
                // The same calculation for the bar lying in the second element, using that
                // element's binding as the offset.
                distanceToBaseLine = secondElement.GetDetailBindingInFt(data.SecondRebarBarType);
                var inSecondWallLeftLength =
                    reinforcementData.CornerSecondBarAnchoring.MmToFt() +
                    Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                              (distanceToBaseLine * distanceToBaseLine));
                // Mirrors the first bar: the first element's width minus binding over cos of the
                // angle, less the second element's end cover.
                var inSecondWallRightLength = (firstElement.Width - firstElement.GetDetailBindingInFt(data.SecondRebarBarType)) /
                                           Math.Cos(angleInRad) - secondElement.GetIntersectionDetailsEndCover().MmToFt();
                // The second straight bar is lifted two diameters, so the L bar and the two
                // straight bars sit at three distinct heights.
                data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement + (data.SecondRebarBarType.GetDiameter() * 2),
                    secondElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        cornerData.SecondElementLocationVector,
                        inSecondWallLeftLength,
                        inSecondWallRightLength,
                        secondElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }
        }

        /// <summary>
        /// Corner type D builds an outside L-shaped bar as in type A, plus one bow-shaped inside
        /// bar running through both elements.
        /// </summary>
        private static void CreateDetailsDataForIntersectionCornerTypeD(IntersectionsDetailData data)
        {
            var cornerData = data.Intersection.CornerData;
            if (cornerData is null)
                return;
            var firstElement = data.Intersection.Elements[0];
            var secondElement = data.Intersection.Elements[1];
            var reinforcementData = data.Intersection.ReinforcementData;
            var angleInRad = data.Intersection.AdjacentAngleInDegrees.DegreeToRadian();
            var insidePoint = cornerData.InsidePoint;
            if (insidePoint is null)
                return;
            var tmpInsertPoint = cornerData.GetOutsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType));
            var pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsertPoint.X, tmpInsertPoint.Y, point.Z)).ToList();
            var insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(tmpInsertPoint.X, tmpInsertPoint.Y, insidePoint.Z));
            double distanceToBaseLine = firstElement.Width - firstElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var firstEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            distanceToBaseLine = secondElement.Width - secondElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var secondEndLength = Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) - (distanceToBaseLine * distanceToBaseLine)) + reinforcementData.CornerFirstBarAnchoring.MmToFt();
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                firstEndLength > secondEndLength ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    cornerData.FirstElementLocationVector,
                    firstEndLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    cornerData.SecondElementLocationVector,
                    secondEndLength,
                    secondElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            // The inside base point and hypotenuse are built from second-bar bindings, as in type
            // C.
            var tmpInsideInsertPoint = cornerData.GetInsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.SecondRebarBarType), secondElement.GetDetailBindingInFt(data.SecondRebarBarType));
            pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, point.Z)).ToList();
            insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, insidePoint.Z));

            // As in type C, the offset is the binding and the corner-side lengths add the
            // second-bar anchoring.
            distanceToBaseLine = firstElement.GetDetailBindingInFt(data.SecondRebarBarType);
            var inFirstWallLeftLength =
                reinforcementData.CornerSecondBarAnchoring.MmToFt() +
                Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                          (distanceToBaseLine * distanceToBaseLine));
            // The return leg spans the second element between both bindings, stretched by 1/cos of
            // the angle; unlike type C, no end cover is subtracted here.
            var inFirstWallRightLength =
                (secondElement.Width - secondElement.GetDetailBindingInFt(data.SecondRebarBarType) - secondElement.GetDetailBindingInFt(data.SecondRebarBarType)) /
                Math.Cos(angleInRad);
            distanceToBaseLine = secondElement.GetDetailBindingInFt(data.SecondRebarBarType);
            var inSecondWallLeftLength =
                reinforcementData.CornerSecondBarAnchoring.MmToFt() +
                Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                          (distanceToBaseLine * distanceToBaseLine));
            // The same return-leg length for the first element's span.
            var inSecondWallRightLength = (firstElement.Width - firstElement.GetDetailBindingInFt(data.SecondRebarBarType) - firstElement.GetDetailBindingInFt(data.SecondRebarBarType)) /
                                       Math.Cos(angleInRad);

            // The bow bar is hosted by the wider element (the second one when widths are equal)
            // and lifted one first-bar diameter above the outside bar.
            data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                firstElement.Width > secondElement.Width ? firstElement.Element : secondElement.Element,
                (xyz, _) => GetCurvesForBowRebar(
                    xyz,
                    cornerData.FirstElementLocationVector,
                    inFirstWallLeftLength,
                    inFirstWallRightLength,
                    cornerData.SecondElementLocationVector,
                    inSecondWallLeftLength,
                    inSecondWallRightLength,
                    firstElement.GetIntersectionDetailsEndCover(),
                    secondElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// Corner type E builds two U-shaped bars per point, one lying mainly in each element, with
        /// both closing at the outside base point.
        /// </summary>
        private static void CreateDetailsDataForIntersectionCornerTypeE(IntersectionsDetailData data)
        {
            var cornerData = data.Intersection.CornerData;
            if (cornerData is null)
                return;
            var firstElement = data.Intersection.Elements[0];
            var secondElement = data.Intersection.Elements[1];
            var reinforcementData = data.Intersection.ReinforcementData;
            var angleInRad = data.Intersection.AdjacentAngleInDegrees.DegreeToRadian();
            var insidePoint = cornerData.InsidePoint;
            if (insidePoint is null)
                return;
            // Outside and inside base points both use first-bar bindings, and the outside points
            // are kept per placement point so each U bar can close at its own height.
            var tmpOutsideInsertPoint = cornerData.GetOutsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType));
            var insertOutsidePoints = data.Points.Select(point => new XYZ(tmpOutsideInsertPoint.X, tmpOutsideInsertPoint.Y, point.Z)).ToList();
            var tmpInsideInsertPoint = cornerData.GetInsideDetailBasePoint(firstElement.GetDetailBindingInFt(data.FirstRebarBarType), secondElement.GetDetailBindingInFt(data.FirstRebarBarType));
            var pointsForFirstDetail = data.Points.Select(point => new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, point.Z)).ToList();
            // The hypotenuse from the inside point to the inside base point is shared by both U
            // bars.
            var insertLineForSecondDetail = Line.CreateBound(insidePoint, new XYZ(tmpInsideInsertPoint.X, tmpInsideInsertPoint.Y, insidePoint.Z));
            double distanceToBaseLine = firstElement.GetDetailBindingInFt(data.FirstRebarBarType);
            // The leg inside the first element is the first-bar anchoring plus sqrt(L² −
            // binding²).
            var inFirstWallLeftLength =
                reinforcementData.CornerFirstBarAnchoring.MmToFt() +
                Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                          (distanceToBaseLine * distanceToBaseLine));
            // The return leg across the second element spans between both bindings, stretched by
            // 1/cos of the angle.
            var inFirstWallRightLength = (secondElement.Width - secondElement.GetDetailBindingInFt(data.FirstRebarBarType) - secondElement.GetDetailBindingInFt(data.FirstRebarBarType)) /
                                       Math.Cos(angleInRad);
            // The clear width of the first element between both bindings; it is also the width
            // checked against the bend size in GetCurvesForUShapedRebar.
            var inFirstWallWidth = firstElement.Width - (firstElement.GetDetailBindingInFt(data.FirstRebarBarType) * 2);
            // The callback's index i picks the outside point at the same position in
            // insertOutsidePoints, which has one entry per element of data.Points. That point is
            // moved along LayoutDirection by the same displacement given to this call.
            data.DataForFirstDetail.AddRange(
                RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement,
                    firstElement.Element,
                    (xyz, i) => GetCurvesForUShapedRebar(
                        xyz,
                        cornerData.FirstElementLocationVector,
                        insertOutsidePoints[i] + (data.LayoutDirection * data.FirstDetailVerticalDisplacement),
                        inFirstWallLeftLength,
                        inFirstWallRightLength,
                        inFirstWallWidth,
                        firstElement,
                        data.FirstRebarBarType,
                        angleInRad,
                        data.Intersection.UnionSolid)));
            // The same lengths for the U bar lying in the second element, using its binding as the
            // offset.
            distanceToBaseLine = secondElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var inSecondWallLeftLength =
                reinforcementData.CornerFirstBarAnchoring.MmToFt() +
                Math.Sqrt((insertLineForSecondDetail.Length * insertLineForSecondDetail.Length) -
                          (distanceToBaseLine * distanceToBaseLine));
            var inSecondWallRightLength = (firstElement.Width - firstElement.GetDetailBindingInFt(data.FirstRebarBarType) - firstElement.GetDetailBindingInFt(data.FirstRebarBarType)) /
                                       Math.Cos(angleInRad);
            var inSecondWallWidth = secondElement.Width - (secondElement.GetDetailBindingInFt(data.FirstRebarBarType) * 2);
            // The second U bar also goes to the first detail, lifted one first-bar diameter, and
            // its outside point gets the same extra lift so the bar closes at its own height.
            data.DataForFirstDetail.AddRange(
                RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                    secondElement.Element,
                    (xyz, i) => GetCurvesForUShapedRebar(
                        xyz,
                        cornerData.SecondElementLocationVector,
                        insertOutsidePoints[i] + (data.LayoutDirection * (data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter())),
                        inSecondWallLeftLength,
                        inSecondWallRightLength,
                        inSecondWallWidth,
                        secondElement,
                        data.FirstRebarBarType,
                        angleInRad,
                        data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// T-shaped type A builds one U-shaped bar per point lying in the web element, closing
        /// along a line through the outside base point parallel to the flange.
        /// </summary>
        private static void CreateDetailsDataForIntersectionTShapedTypeA(IntersectionsDetailData data)
        {
            var tshapedData = data.Intersection.TShapedData;
            // When TShapedData is null the method adds nothing.
            if (tshapedData is not null)
            {
                var outsideBasePoint = tshapedData.GetOutsideBasePoint(data.FirstRebarBarType);
                var pointsForFirstDetail = data.Points
                    .Select(point => new XYZ(outsideBasePoint.X, outsideBasePoint.Y, point.Z)).ToList();
                var flangeWallDirection = tshapedData.FlangeElement.LocationLine.Direction;
                // The bar width and centre length inside the web both come from the T-shaped data
                // for the first bar type.
                var detailWidthInFt = tshapedData.GetDetailWidthInWebElement(data.FirstRebarBarType);
                var centerLengthInFt = tshapedData.GetCenterDetailLengthInWebWall(data.FirstRebarBarType);
                var webElement = tshapedData.WebElement;
                // Uses the public U-shaped overload. For each bar, a line ±100 ft along the flange
                // direction through the bar's base point serves as the closing side, long enough
                // for both legs of the U to cross it.
                data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement,
                    webElement.Element,
                    (xyz, _) => GetCurvesForUShapedRebar(
                        xyz,
                        tshapedData.WebElementLocationVector,
                        centerLengthInFt,
                        Line.CreateBound(
                            xyz - (flangeWallDirection * 100d),
                            xyz + (flangeWallDirection * 100d)),
                        detailWidthInFt,
                        webElement,
                        data.FirstRebarBarType)));
            }
        }

        /// <summary>
        /// T-shaped type B builds the web U-shaped bar of type A, plus two straight bars along the
        /// flange: one near the web element start and one near the outside face.
        /// </summary>
        private static void CreateDetailsDataForIntersectionTShapedTypeB(IntersectionsDetailData data)
        {
            var tshapedData = data.Intersection.TShapedData;
            if (tshapedData is null)
                return;
            var reinforcementData = data.Intersection.ReinforcementData;
            var outsideBasePoint = tshapedData.GetOutsideBasePoint(data.FirstRebarBarType);
            var pointsForFirstDetail = data.Points
                .Select(point => new XYZ(outsideBasePoint.X, outsideBasePoint.Y, point.Z)).ToList();
            var flangeElementDirection = tshapedData.FlangeElement.LocationLine.Direction;
            var flangeElement = tshapedData.FlangeElement;
            var detailWidthInFt = tshapedData.GetDetailWidthInWebElement(data.FirstRebarBarType);
            var centerLengthInFt = tshapedData.GetCenterDetailLengthInWebWall(data.FirstRebarBarType);
            var webElement = tshapedData.WebElement;
            // The U bar goes to the first detail but is lifted by the second detail's displacement
            // plus one second-bar diameter.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.SecondDetailVerticalDisplacement + data.SecondRebarBarType.GetDiameter(),
                webElement.Element,
                (xyz, _) => GetCurvesForUShapedRebar(
                    xyz,
                    tshapedData.WebElementLocationVector,
                    centerLengthInFt,
                    Line.CreateBound(
                        xyz - (flangeElementDirection * 100d),
                        xyz + (flangeElementDirection * 100d)),
                    detailWidthInFt,
                    webElement,
                    data.FirstRebarBarType)));

            // The left and right end planes inside the flange are placed using the second-bar
            // T-shaped anchoring, and the straight bars end on them.
            var planeL = tshapedData.GetInFlangeElementDetailEndLeftPlane(reinforcementData.TshapedSecondBarAnchoring);
            var planeR = tshapedData.GetInFlangeElementDetailEndRightPlane(reinforcementData.TshapedSecondBarAnchoring);
            var basePointNearWebElementStart = tshapedData.GetDetailBasePointNearWebElementStart(data.SecondRebarBarType);
            // Lengths to each plane are measured from the base point near the web element start,
            // then reused for the outside-face row below.
            var leftLength = GeometryUtils.ProjectOnto(planeL, basePointNearWebElementStart).DistanceTo(basePointNearWebElementStart);
            var rightLength = GeometryUtils.ProjectOnto(planeR, basePointNearWebElementStart).DistanceTo(basePointNearWebElementStart);
            pointsForFirstDetail = data.Points
                .Select(point => new XYZ(basePointNearWebElementStart.X, basePointNearWebElementStart.Y, point.Z)).ToList();

            // The second row sits near the outside face and gets the same left and right lengths
            // as the first row.
            var basePointNearOutsideFace = tshapedData.GetDetailBasePointNearOutsideFace(data.SecondRebarBarType);
            var pointsForSecondDetail = data.Points
                .Select(point => new XYZ(basePointNearOutsideFace.X, basePointNearOutsideFace.Y, point.Z)).ToList();

            // Both straight rows go to the second detail at the same displacement and are hosted
            // by the flange element, differing only in plan position.
            data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstDetail,
                data.LayoutDirection,
                data.SecondDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLinearRebar(
                    xyz,
                    flangeElement.LocationLine.Direction,
                    leftLength,
                    rightLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForSecondDetail,
                data.LayoutDirection,
                data.SecondDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLinearRebar(
                    xyz,
                    flangeElement.LocationLine.Direction,
                    leftLength,
                    rightLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// T-shaped type C builds two L-shaped bars per point, one on either side of the web, each
        /// with one leg in the web and one turning into the flange.
        /// </summary>
        private static void CreateDetailsDataForIntersectionTshapedTypeC(IntersectionsDetailData data)
        {
            var tshapedData = data.Intersection.TShapedData;
            if (tshapedData is null)
                return;
            var reinforcementData = data.Intersection.ReinforcementData;
            var outsideBasePoint = tshapedData.GetOutsideBasePoint(data.FirstRebarBarType);
            var pointsForFirstDetail = data.Points
                .Select(point => new XYZ(outsideBasePoint.X, outsideBasePoint.Y, point.Z)).ToList();
            // Uses AngleInDegrees here, not the adjacent angle used by the corner builders.
            var angleInRad = data.Intersection.AngleInDegrees.DegreeToRadian();

            var flangeElement = tshapedData.FlangeElement;
            var detailWidth = tshapedData.GetDetailWidthInWebElement(data.FirstRebarBarType);
            var webWallPlane = tshapedData.GetInWebElementDetailEndPlane(data.FirstRebarBarType);
            var detailEndWidth = detailWidth;
            // The bar width across the web is widened to its length along the flange by dividing
            // by sin of the angle, and the guard avoids dividing by sin 0 = 0. Example: width 0.5
            // ft at 60° gives 0.5 / 0.866 ≈ 0.577 ft.
            if (data.Intersection.AngleInDegrees != 0)
                detailEndWidth = detailWidth / Math.Sin(angleInRad);
            // The flange end planes are placed with the first-bar T-shaped anchoring.
            var flangeElementPlaneL = tshapedData.GetInFlangeElementDetailEndLeftPlane(reinforcementData.TshapedFirstBarAnchoring);
            var flangeElementPlaneR = tshapedData.GetInFlangeElementDetailEndRightPlane(reinforcementData.TshapedFirstBarAnchoring);
            // The left placement points are shifted half the end width against the flange
            // direction from the outside base point.
            var basePointL = pointsForFirstDetail
                .Select(point => point - (flangeElement.LocationLine.Direction * (detailEndWidth / 2)))
                .ToList();
            // Lengths are measured from the first left point only and reused for every bar;
            // indexing [0] requires data.Points to hold at least one point.
            var leftDetailInFlangeElementLength = GeometryUtils.ProjectOnto(flangeElementPlaneL, basePointL[0]).DistanceTo(basePointL[0]);
            var leftDetailInWebElementLength = GeometryUtils.ProjectOnto(webWallPlane, basePointL.First()).DistanceTo(basePointL.First());

            // The right points mirror the left ones along the flange direction.
            var basePointR = pointsForFirstDetail
                .Select(point => point + (flangeElement.LocationLine.Direction * (detailEndWidth / 2)))
                .ToList();
            var rightDetailInFlangeElementLength = GeometryUtils.ProjectOnto(flangeElementPlaneR, basePointR[0]).DistanceTo(basePointR[0]);
            var rightDetailInWebElementLength = GeometryUtils.ProjectOnto(webWallPlane, basePointR.First()).DistanceTo(basePointR.First());

            var webElement = tshapedData.WebElement;
            // Left bars turn into the flange against its direction, and right bars (next call)
            // turn along it, so the two flange legs point away from each other; both are hosted by
            // the flange.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                basePointL,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    tshapedData.WebElementLocationVector,
                    leftDetailInWebElementLength,
                    webElement.GetIntersectionDetailsEndCover(),
                    -flangeElement.LocationLine.Direction,
                    leftDetailInFlangeElementLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                basePointR,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    tshapedData.WebElementLocationVector,
                    rightDetailInWebElementLength,
                    webElement.GetIntersectionDetailsEndCover(),
                    flangeElement.LocationLine.Direction,
                    rightDetailInFlangeElementLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// T-shaped type D builds two crossing L-shaped bars per point, whose flange legs reach
        /// past the web to the opposite side, plus one straight flange bar.
        /// </summary>
        private static void CreateDetailsDataForIntersectionTShapedTypeD(IntersectionsDetailData data)
        {
            var tshapedData = data.Intersection.TShapedData;
            if (tshapedData is null)
                return;
            var reinforcementData = data.Intersection.ReinforcementData;
            var outsideBasePoint = tshapedData.GetOutsideBasePoint(data.FirstRebarBarType);
            var pointsForFirstDetail = data.Points
                .Select(point => new XYZ(outsideBasePoint.X, outsideBasePoint.Y, point.Z)).ToList();
            var angleInRad = data.Intersection.AngleInDegrees.DegreeToRadian();

            var flangeElement = tshapedData.FlangeElement;
            var webElement = tshapedData.WebElement;
            var detailWidth = tshapedData.GetDetailWidthInWebElement(data.FirstRebarBarType);
            var webWallPlane = tshapedData.GetInWebElementDetailEndPlane(data.FirstRebarBarType);
            var detailEndWidth = detailWidth;
            if (data.Intersection.AngleInDegrees != 0)
                detailEndWidth = detailWidth / Math.Sin(angleInRad);
            // Both flange end planes use the larger of the two T-shaped anchorings, so the
            // crossing bars and the straight bar end on the same planes.
            var flangeWallPlaneL = tshapedData.GetInFlangeElementDetailEndLeftPlane(Math.Max(reinforcementData.TshapedFirstBarAnchoring, reinforcementData.TshapedSecondBarAnchoring));
            var flangeWallPlaneR = tshapedData.GetInFlangeElementDetailEndRightPlane(Math.Max(reinforcementData.TshapedFirstBarAnchoring, reinforcementData.TshapedSecondBarAnchoring));
            var basePointL = pointsForFirstDetail
                .Select(point => point - (flangeElement.LocationLine.Direction * (detailEndWidth / 2)))
                .ToList();
            // The left bar's flange length is measured to the right plane, and the right bar's to
            // the left plane, because these legs run across the web to the far side.
            var leftDetailInWebWallLength = GeometryUtils.ProjectOnto(webWallPlane, basePointL.First()).DistanceTo(basePointL.First());
            var leftDetailInFlangeWallLength = GeometryUtils.ProjectOnto(flangeWallPlaneR, basePointL[0]).DistanceTo(basePointL[0]);
            var basePointR = pointsForFirstDetail
                .Select(point => point + (flangeElement.LocationLine.Direction * (detailEndWidth / 2)))
                .ToList();
            var rightDetailInWebWallLength = GeometryUtils.ProjectOnto(webWallPlane, basePointR.First()).DistanceTo(basePointR.First());
            var rightDetailInFlangeWallLength = GeometryUtils.ProjectOnto(flangeWallPlaneL, basePointR[0]).DistanceTo(basePointR[0]);
            // The left bar's flange leg runs along the flange direction, the opposite of type C.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                basePointL,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    tshapedData.WebElementLocationVector,
                    leftDetailInWebWallLength,
                    webElement.GetIntersectionDetailsEndCover(),
                    flangeElement.LocationLine.Direction,
                    leftDetailInFlangeWallLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
            // The right bar is lifted one first-bar diameter so the two crossing legs do not sit
            // at the same height.
            data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                basePointR,
                data.LayoutDirection,
                data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                flangeElement.Element,
                (xyz, _) => GetCurvesForLShapedRebar(
                    xyz,
                    tshapedData.WebElementLocationVector,
                    rightDetailInWebWallLength,
                    webElement.GetIntersectionDetailsEndCover(),
                    -flangeElement.LocationLine.Direction,
                    rightDetailInFlangeWallLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));

            // The straight flange bar spans from the left to the right end plane, with both
            // lengths measured from the base point near the web element start.
            var basePointNearWebElementStart = tshapedData.GetDetailBasePointNearWebElementStart(data.SecondRebarBarType);
            var leftLength = GeometryUtils.ProjectOnto(flangeWallPlaneL, basePointNearWebElementStart).DistanceTo(basePointNearWebElementStart);
            var rightLength = GeometryUtils.ProjectOnto(flangeWallPlaneR, basePointNearWebElementStart).DistanceTo(basePointNearWebElementStart);
            // Its points are lowered by twice the second-detail displacement before the helper
            // receives that same displacement value.
            var pointsForFirstSecond = data.Points
                .Select(point => new XYZ(
                    basePointNearWebElementStart.X,
                    basePointNearWebElementStart.Y,
                    point.Z - (data.SecondDetailVerticalDisplacement * 2)))
                .ToList();
            data.DataForSecondDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                pointsForFirstSecond,
                data.LayoutDirection,
                data.SecondDetailVerticalDisplacement,
                flangeElement.Element,
                (xyz, _) => GetCurvesForLinearRebar(
                    xyz,
                    flangeElement.LocationLine.Direction,
                    leftLength,
                    rightLength,
                    flangeElement.GetIntersectionDetailsEndCover(),
                    data.Intersection.UnionSolid)));
        }

        /// <summary>
        /// Cross type A builds four straight bars per point, two laid across each element at that
        /// element's two middle points.
        /// </summary>
        private static void CreateDetailsForIntersectionCrossTypeA(IntersectionsDetailData data)
        {
            // Returns early when there are no points, so nothing is appended.
            if (!data.Points.Any())
                return;
            var crossData = data.Intersection.CrossData;
            if (crossData is null)
                return;
            var reinforcementData = data.Intersection.ReinforcementData;
            // The cross anchoring is converted to feet once and added to each half-length.
            var anchoring = reinforcementData.CrossFirstBarAnchoring.MmToFt();
            var firstElement = crossData.FirstElement;
            var secondElement = crossData.SecondElement;
            // Element widths are stretched by 1/cos of the adjacent angle; at 0° the guard only
            // skips a division by cos 0 = 1. Example: width 0.66 ft at 30° gives 0.66 / 0.866 ≈
            // 0.762 ft.
            var firstDetailFirstEndLength = firstElement.Width;
            if (data.Intersection.AdjacentAngleInDegrees != 0)
                firstDetailFirstEndLength /= Math.Cos(data.Intersection.AdjacentAngleInDegrees.DegreeToRadian());
            var firstDetailSecondEndLength = secondElement.Width;
            if (data.Intersection.AdjacentAngleInDegrees != 0)
                firstDetailSecondEndLength /= Math.Cos(data.Intersection.AdjacentAngleInDegrees.DegreeToRadian());

            // Bindings offset each bar's base point: the second element's binding for bars laid
            // along the second element, and the first element's binding for bars laid along the
            // first.
            var firstDetailLeftEndLength = firstElement.GetDetailBindingInFt(data.FirstRebarBarType);
            var firstDetailRightEndLength = secondElement.GetDetailBindingInFt(data.FirstRebarBarType);

            #region Horizontal - left

            {
                // A unit vector from the first element's middle point toward its projection on the
                // second element's location plane.
                var direction = (GeometryUtils.ProjectOnto(secondElement.LocationPlane,
                    crossData.FirstElementUnidirectionalMiddlePoints[0]) -
                                 crossData.FirstElementUnidirectionalMiddlePoints[0]).Normalize();
                // The base point moves that way by the second element's binding.
                var insertBasePoint = crossData.FirstElementUnidirectionalMiddlePoints[0] +
                                      direction * firstDetailRightEndLength;
                var pointsForFirstDetail = data.Points
                    .Select(point => new XYZ(insertBasePoint.X, insertBasePoint.Y, point.Z))
                    .ToList();
                // A symmetric bar: half the stretched first-element width plus anchoring on each
                // side of the base point, laid along the second element's direction.
                var halfLength = (firstDetailFirstEndLength / 2) + anchoring;
                data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement,
                    firstElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        secondElement.LocationLine.Direction,
                        halfLength,
                        halfLength,
                        firstElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }

            #endregion

            #region Horizontal - right

            {
                // Same as the left bar, using the second middle point, so
                // FirstElementUnidirectionalMiddlePoints must hold at least two points.
                var direction = (GeometryUtils.ProjectOnto(secondElement.LocationPlane,
                    crossData.FirstElementUnidirectionalMiddlePoints[1]) -
                                 crossData.FirstElementUnidirectionalMiddlePoints[1]).Normalize();
                var insertBasePoint = crossData.FirstElementUnidirectionalMiddlePoints[1] +
                                      direction * firstDetailRightEndLength;
                var pointsForFirstDetail = data.Points
                    .Select(point => new XYZ(insertBasePoint.X, insertBasePoint.Y, point.Z))
                    .ToList();
                var halfLength = (firstDetailFirstEndLength / 2) + anchoring;
                data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement,
                    firstElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        secondElement.LocationLine.Direction,
                        halfLength,
                        halfLength,
                        firstElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }

            #endregion

            #region Vertical - left

            {
                // The vertical bars mirror the horizontal ones with the elements swapped, using
                // the first element's binding and the second element's stretched width.
                var direction = (GeometryUtils.ProjectOnto(firstElement.LocationPlane,
                    crossData.SecondElementUnidirectionalMiddlePoints[0]) -
                                 crossData.SecondElementUnidirectionalMiddlePoints[0]).Normalize();
                var insertBasePoint = crossData.SecondElementUnidirectionalMiddlePoints[0] +
                                      direction * firstDetailLeftEndLength;
                var pointsForFirstDetail = data.Points
                    .Select(point => new XYZ(insertBasePoint.X, insertBasePoint.Y, point.Z))
                    .ToList();
                var halfLength = (firstDetailSecondEndLength / 2) + anchoring;
                // They are hosted by the second element and lifted one first-bar diameter above
                // the horizontal bars; the end cover still comes from the first element.
                data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                    secondElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        firstElement.LocationLine.Direction,
                        halfLength,
                        halfLength,
                        firstElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }

            #endregion

            #region Vertical - right

            {
                // The second middle point of the second element, so
                // SecondElementUnidirectionalMiddlePoints must hold at least two points.
                var direction = (GeometryUtils.ProjectOnto(firstElement.LocationPlane,
                    crossData.SecondElementUnidirectionalMiddlePoints[1]) -
                                 crossData.SecondElementUnidirectionalMiddlePoints[1]).Normalize();
                var insertBasePoint = crossData.SecondElementUnidirectionalMiddlePoints[1] +
                                      direction * firstDetailLeftEndLength;
                var pointsForFirstDetail = data.Points
                    .Select(point => new XYZ(insertBasePoint.X, insertBasePoint.Y, point.Z))
                    .ToList();
                var halfLength = (firstDetailSecondEndLength / 2) + anchoring;
                data.DataForFirstDetail.AddRange(RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                    pointsForFirstDetail,
                    data.LayoutDirection,
                    data.FirstDetailVerticalDisplacement + data.FirstRebarBarType.GetDiameter(),
                    secondElement.Element,
                    (xyz, _) => GetCurvesForLinearRebar(
                        xyz,
                        firstElement.LocationLine.Direction,
                        halfLength,
                        halfLength,
                        firstElement.GetIntersectionDetailsEndCover(),
                        data.Intersection.UnionSolid)));
            }

            #endregion
        }

        /// <summary>
        /// Builds an L bar as two legs meeting at basePoint, firstPoint→basePoint and
        /// basePoint→secondPoint, with leg lengths in feet and end covers in millimetres.
        /// </summary>
        private static List<Curve> GetCurvesForLShapedRebar(
            XYZ basePoint,
            XYZ firstEndDirection,
            double firstEndLength,
            int firstElementEndCoverInMm,
            XYZ secondEndDirection,
            double secondEndLength,
            int secondElementEndCoverInMm,
            Solid unionSolid)
        {
            var firstPoint = basePoint + (firstEndDirection * firstEndLength);
            var secondPoint = basePoint + (secondEndDirection * secondEndLength);
            var leftLine = GeometryUtils.TryCreateLine(firstPoint, basePoint);
            var rightLine = GeometryUtils.TryCreateLine(basePoint, secondPoint);
            // If either leg cannot be created, the whole bar is dropped by returning null rather
            // than an empty list.
            if (leftLine == null || rightLine == null)
                return null;
            // Each leg is passed to GetLineIntersectedWithSolid with basePoint as the shared
            // corner, the intersection's union solid, and that element's end cover.
            var data = new List<Curve>
            {
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    leftLine,
                    basePoint,
                    unionSolid,
                    firstElementEndCoverInMm),
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    rightLine,
                    basePoint,
                    unionSolid,
                    secondElementEndCoverInMm)
            };
            return data;
        }

        /// <summary>
        /// Builds a straight bar from basePoint + leftLength along elementVector to basePoint −
        /// rightLength, cut to the part GetInsideLine finds inside the union solid.
        /// </summary>
        private static List<Curve> GetCurvesForLinearRebar(
            XYZ basePoint,
            XYZ elementVector,
            double leftLength,
            double rightLength,
            int endCoverInMm,
            Solid unionSolid)
        {
            var startPoint = basePoint + (elementVector * leftLength);
            var endPoint = basePoint - (elementVector * rightLength);
            var simpleLine = Line.CreateBound(startPoint, endPoint);
            var insideLine = GeomUtils.GetInsideLine(unionSolid, simpleLine, false);
            // A null result from GetInsideLine is treated as no bar.
            if (insideLine != null)
            {
                // An end that moved more than 0.01 ft (about 3 mm) during cutting is pulled back
                // along the line by the end cover, while an end that did not move stays put.
                // Example: a 25 mm cover moves the end by about 0.082 ft.
                if (simpleLine.GetEndPoint(0).DistanceTo(insideLine.GetEndPoint(0)) > 0.01)
                {
                    insideLine = Line.CreateBound(
                        insideLine.GetEndPoint(0) + (insideLine.Direction * endCoverInMm.MmToFt()),
                        insideLine.GetEndPoint(1));
                }

                // The same check for the far end, pulling it back toward the start.
                if (simpleLine.GetEndPoint(1).DistanceTo(insideLine.GetEndPoint(1)) > 0.01)
                {
                    insideLine = Line.CreateBound(
                        insideLine.GetEndPoint(0),
                        insideLine.GetEndPoint(1) - (insideLine.Direction * endCoverInMm.MmToFt()));
                }

                return new List<Curve>(1)
                {
                    insideLine
                };
            }

            // An empty list, not null, is returned when no inside line was found.
            return new List<Curve>();
        }

        private static List<Curve> GetCurvesForBowRebar(
            XYZ basePoint,
            XYZ firstEndDirection,
            double inFirstWallLeftLength,
            double inFirstWallRightLength,
            XYZ secondEndDirection,
            double inSecondWallLeftLength,
            double inSecondWallRightLength,
            int firstElementEndCoverInMm,
            int secondElementEndCoverInMm,
            Solid unionSolid)
        {
            // первая точка
            var firstPoint = basePoint + (firstEndDirection * inFirstWallLeftLength);

            // вторая
            var secondPoint = basePoint - (firstEndDirection * inFirstWallRightLength);

            // третья
            var thirdPoint = secondPoint - (secondEndDirection * inSecondWallRightLength);

            // четвёртая
            var fourthPoint = thirdPoint + (firstEndDirection * inFirstWallRightLength);

            // пятая
            var fifthPoint = basePoint + (secondEndDirection * inSecondWallLeftLength);
            // The five points run along the first vector by the left length, then back past
            // basePoint by the right length, then across by the second element's right length. The
            // path then runs forward by the first right length again, making segment three
            // parallel to segment one, and finally to basePoint plus the second element's left
            // length.
            var l1 = GeometryUtils.TryCreateLine(firstPoint, secondPoint);
            var l2 = GeometryUtils.TryCreateLine(secondPoint, thirdPoint);
            var l3 = GeometryUtils.TryCreateLine(thirdPoint, fourthPoint);
            var l4 = GeometryUtils.TryCreateLine(fourthPoint, fifthPoint);
            // Any segment that cannot be created drops the whole bar with null.
            if (l1 == null || l2 == null || l3 == null || l4 == null)
                return null;
            // Only the two end legs are cut against the solid with end cover, anchored at
            // secondPoint and fourthPoint; the two middle segments are kept as built.
            var data = new List<Curve>(4)
            {
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l1,
                    secondPoint,
                    unionSolid,
                    firstElementEndCoverInMm),
                l2,
                l3,
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l4,
                    fourthPoint,
                    unionSolid,
                    secondElementEndCoverInMm)
            };
            return data;
        }

        private static List<Curve> GetCurvesForUShapedRebar(
            XYZ basePoint,
            XYZ endDirection,
            XYZ outsidePoint,
            double leftLengthInFt,
            double rightLengthInFt,
            double detailWidthInFt,
            BaseLinearAdvancedElement linearAdvancedElement,
            RebarBarType rebarBarType,
            double angleInRad,
            Solid unionSolid)
        {
            // rad adds half the bar diameter to the bend radius for P-shaped bars, both in feet.
            var rad = rebarBarType.GetRadiusForPshapedRebarInFt();
            rad += rebarBarType.GetDiameter() / 2;
            // The bar is rejected with null when two bends plus 1 mm do not fit the width
            // stretched by 1/cos of the angle. Example: rad = 0.12 ft gives 0.24 + 0.0033 ≈ 0.243
            // ft, which fits a 0.5 ft width at 0°.
            if ((2 * rad) + 1.MmToFt() > detailWidthInFt / Math.Cos(angleInRad))
                return null;
            // The first leg runs from leftLength along endDirection to rightLength against it, and
            // the closing segment then goes from secondPoint to outsidePoint.
            var firstPoint = basePoint + (endDirection * leftLengthInFt);
            var secondPoint = basePoint - (endDirection * rightLengthInFt);
            var fourthPoint = outsidePoint;
            // A plane through the element's location line origin, with normal direction ×
            // UpDirection, so it contains the location line and the up direction.
            var endWireDeletePlane = Plane.CreateByNormalAndOrigin(
                linearAdvancedElement.LocationLine.Direction.CrossProduct(linearAdvancedElement.UpDirection),
                linearAdvancedElement.LocationLine.Origin);
            // A unit vector from firstPoint toward that plane; thirdPoint lies detailWidth along
            // it and is where the return leg from outsidePoint ends.
            var thirdPointD = (GeometryUtils.ProjectOnto(endWireDeletePlane, firstPoint) - firstPoint).Normalize();
            var thirdPoint = firstPoint + (thirdPointD * detailWidthInFt);
            var l1 = GeometryUtils.TryCreateLine(firstPoint, secondPoint);
            var l2 = GeometryUtils.TryCreateLine(secondPoint, fourthPoint);
            var l3 = GeometryUtils.TryCreateLine(fourthPoint, thirdPoint);
            // Any segment that cannot be created drops the whole bar with null.
            if (l1 == null || l2 == null || l3 == null)
                return null;
            // The two legs are cut against the solid with the element's end cover, anchored at
            // secondPoint and fourthPoint; the closing segment is kept whole.
            var data = new List<Curve>(3)
            {
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l1,
                    secondPoint,
                    unionSolid,
                    linearAdvancedElement.GetIntersectionDetailsEndCover()),
                l2,
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l3,
                    fourthPoint,
                    unionSolid,
                    linearAdvancedElement.GetIntersectionDetailsEndCover())
            };
            return data;
        }

        /// <summary>
        /// П-образная арматура в Т-образного типа узле
        /// </summary>
        public static List<Curve> GetCurvesForUShapedRebar(
            XYZ basePoint,
            XYZ endDirection,
            double centerLengthInFt,
            Line outsideBasePointLine,
            double detailWidthInFt,
            BaseLinearAdvancedElement linearAdvancedElement,
            RebarBarType rebarBarType)
        {
            // Again, rad adds half the bar diameter to the bend radius, as in the corner overload.
            var rad = rebarBarType.GetRadiusForPshapedRebarInFt();
            rad += rebarBarType.GetDiameter() / 2;
            // centerPoint is the middle of the U's open end, centerLengthInFt along endDirection
            // from basePoint.
            var centerPoint = basePoint + (endDirection * centerLengthInFt);
            // A direction perpendicular to both the element's location direction and its
            // UpDirection; the U's legs are spread along it.
            var flangeWallDirection = linearAdvancedElement.LocationLine.Direction
                .CrossProduct(linearAdvancedElement.UpDirection);
            // The open ends sit half the detail width on either side of centerPoint.
            var firstPoint = centerPoint - (flangeWallDirection * (detailWidthInFt / 2));
            // A 200 ft line along endDirection through firstPoint is crossed with
            // outsideBasePointLine to find where the leg meets the closing side.
            var tmpL = Line.CreateBound(
                firstPoint + (endDirection * 100d),
                firstPoint - (endDirection * 100d));
            // Only the out list is used; First() needs at least one intersection, so the two lines
            // must cross.
            GeometryUtils.IsIntersectCurve(tmpL, outsideBasePointLine, out var tmpIntersections);
            var firstPointOutside = tmpIntersections.First().Point;
            var secondPoint = centerPoint + (flangeWallDirection * (detailWidthInFt / 2));
            tmpL = Line.CreateBound(
                secondPoint + (endDirection * 100d),
                secondPoint - (endDirection * 100d));
            GeometryUtils.IsIntersectCurve(tmpL, outsideBasePointLine, out tmpIntersections);
            var secondPointOutside = tmpIntersections.First().Point;
            // The bend check here uses the actual length of the closing side between the two
            // crossing points, rather than a width over cos as in the corner overload.
            var targetWidth = firstPointOutside.DistanceTo(secondPointOutside);
            // Returns null when two bends plus 1 mm do not fit that length.
            if ((2 * rad) + 1.MmToFt() > targetWidth)
                return null;
            var l1 = GeometryUtils.TryCreateLine(firstPoint, firstPointOutside);
            var l2 = GeometryUtils.TryCreateLine(firstPointOutside, secondPointOutside);
            var l3 = GeometryUtils.TryCreateLine(secondPointOutside, secondPoint);
            // Any segment that cannot be created drops the whole bar with null.
            if (l1 == null || l2 == null || l3 == null)
                return null;
            // The legs are cut against the element's own union solid from GetUnionSolid rather
            // than the intersection's, each anchored at its outside point; the closing side is
            // kept whole.
            var data = new List<Curve>(3)
            {
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l1,
                    firstPointOutside,
                    linearAdvancedElement.GetUnionSolid(),
                    linearAdvancedElement.GetIntersectionDetailsEndCover()),
                l2,
                RebarSketchUtils.GetLineIntersectedWithSolid(
                    l3,
                    secondPointOutside,
                    linearAdvancedElement.GetUnionSolid(),
                    linearAdvancedElement.GetIntersectionDetailsEndCover())
            };
            return data;
        }
    }
}
