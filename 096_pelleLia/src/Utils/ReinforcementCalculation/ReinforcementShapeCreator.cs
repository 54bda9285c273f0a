using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using pelleLia.Models;
using RenbeRia.Enums;
using RenbeRia.Utils;
using NumericExtensions = RenbeRia.Utils.NumericExtensions;

namespace pelleLia.Utils.ReinforcementCalculation
{
    /// <summary>
    /// Creation different shapes of rebar
    /// </summary>
    public class ReinforcementShapeCreator
    {
        /// <summary>
        /// Get geometry curves for U-shaped rebar
        /// </summary>
        /// <param name="basePoint">Base point for U-shaped rebar</param>
        /// <param name="endsDirection">Direction of ends rebar</param>
        /// <param name="upDirection">The upward direction for the shape</param>
        /// <param name="floorSolid">Solid</param>
        /// <param name="rebarBarType">Type of rebar</param>
        /// <param name="width">width of whole rebar shape</param>
        /// <param name="length">Length of whole rebar shape</param>
        /// <param name="endCover">Cover on ends</param>
        /// <param name="cutBySolid">True - в цикле будут проведены вычисления по урезке отрезков по толщине с учетом площадного проема</param>
        /// <param name="minLength">Укороченная длина отрезка, которую будем проверять</param>
        /// <returns></returns>
        public static List<Curve> GetCurvesForUShapedRebar(
            XYZ basePoint, 
            XYZ endsDirection, 
            XYZ upDirection, 
            Solid floorSolid,
            RebarBarType rebarBarType, 
            double width,
            double length,
            double endCover,
            bool cutBySolid,
            double minLength = double.NaN)
        {
            // Радиус гиба
            var bendingRadius = ReinforcementUtils.GetRadiusForUShapedRebarInFt(rebarBarType);

            // Диаметр стержня
            var diameter = RebarUtils.GetDiameter(rebarBarType, DiameterType.Nominal);

            // The bend radius is measured to the bar centreline, so half the nominal diameter is
            // added; the two bends must fit in the width with at least 1 mm left over.
            bendingRadius += diameter / 2;

            // Если ширины не хватает
            if (2 * bendingRadius + 1.MmToFt() > width)
                return null;

            // Shifts the base by half a diameter along the legs so the bar face, not its axis,
            // sits at the base point.
            basePoint += endsDirection * (diameter / 2);
            var endPoint = basePoint + endsDirection * length;
            var first = basePoint - upDirection * (width / 2);
            var second = basePoint + upDirection * (width / 2);
            // Degenerate width check: Revit cannot create a bound line shorter than its tolerance,
            // so a width under 1 mm gives no shape.
            if (first.DistanceTo(second) < 1.0.MmToFt())
                return null;
            var third = endPoint - upDirection * (width / 2);
            var fourth = endPoint + upDirection * (width / 2);
            // Order is leg, back, leg: third to first, first to second, second to fourth, so the
            // curves form one continuous chain starting at a free end.
            var curves = new List<Curve>
            {
                cutBySolid 
                    ? GetLineIntersectedWithSolid(Line.CreateBound(third, first), first, floorSolid, endCover) 
                    : Line.CreateBound(third, first),
                Line.CreateBound(first, second),
                cutBySolid 
                    ? GetLineIntersectedWithSolid(Line.CreateBound(second, fourth), second, floorSolid, endCover) 
                    : Line.CreateBound(second, fourth)
            };

            // Half a diameter is added back to each trimmed leg so it compares with minLength on
            // the same basis. Both values are rounded to 3 places, so lengths within rounding
            // noise do not reject the shape.
            if (cutBySolid)
            {
                // длина отрезка после урезания (округляем до 3 чисел для точности)
                var firstCurveLength = Math.Round(curves[0].Length + diameter / 2, 3);
                var lastCurveLength = Math.Round(curves[2].Length + diameter / 2, 3);
                if (!double.IsNaN(minLength)) minLength = Math.Round(minLength, 3);

                // The shape is dropped only when both legs come out shorter than minLength; one
                // short leg is accepted. A NaN minLength disables the check.
                if (!double.IsNaN(minLength) && firstCurveLength < minLength && lastCurveLength < minLength)
                    return null;
            }

            // Counts the curves that have any segment inside the solid. The shape is rejected only
            // when no curve touches the slab body.
            int i = 0;
            foreach (var curve in curves)
            {
                //  Иногда отрезки могут не попадать в оболочку, даже если они нарисованы внутри нее визуально
                // Это связано с погрешностью при определении точек нижней и верхней грани плиты и очертаний проемов
                try
                {
                    var intersect = floorSolid.IntersectWithCurve(curve, new SolidCurveIntersectionOptions
                    {
                        ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
                    });

                    if (intersect.SegmentCount > 0)
                    {
                        i++;
                    }
                }
                catch
                {
                    // вроде как некритично, т.к. будет создано, просто ПО выдаст окно с ошибкой
                }
            }

            return i == 0 ? null : curves;
        }

        /// <summary>
        /// Get curvesfor horizontal tie for opening by top (upside)
        /// </summary>
        /// <param name="basePoint">Base point</param>
        /// <param name="widthInFt">Width in feet</param>
        /// <param name="heightInFt">Height in feet</param>
        /// <param name="diameterInFt">Ties diameter in feet</param>
        /// <param name="outsideDirection"><see cref="XYZ"/> Direction outside
        /// (direction for calculation of height)</param>
        /// <param name="advancedFloor">Floor</param>
        /// <returns></returns>
        public static List<Curve> GetCurvesForOpeningTopTiedStirrup(
            AdvancedFloor advancedFloor,
            XYZ basePoint,
            double widthInFt,
            double heightInFt,
            double diameterInFt,
            XYZ outsideDirection)
        {
            // Half a diameter, added to the side toward point1 so the closing leg overlaps past
            // the corner by one bar radius.
            double width1 = diameterInFt / 2;

            XYZ point1 = basePoint + advancedFloor.Geometry.UpDirection * (widthInFt / 2);
            XYZ point2 = basePoint - advancedFloor.Geometry.UpDirection * (widthInFt / 2);
            XYZ second = point1 + outsideDirection * (heightInFt + width1);
            XYZ third = point2 + outsideDirection * heightInFt;
            XYZ fourth = third + advancedFloor.Geometry.UpDirection * (widthInFt + width1);

            // Outline order is fourth, third, point2, point1, second: a four-segment chain
            // wrapping the opening edge. The first and last legs are left open at different
            // heights.
            var curves = new List<Curve>
            {
                Line.CreateBound(fourth, third),
                Line.CreateBound(third, point2),
                Line.CreateBound(point2, point1),
                Line.CreateBound(point1, second)
            };

            return curves;
        }

        /// <summary>
        /// Trims a leg to the part inside the solid, keeping constPoint fixed and pulling the free
        /// end back by the cover. Returns the original line when no inside segment touches
        /// constPoint or the trimmed line is too short to create.
        /// </summary>
        private static Line GetLineIntersectedWithSolid(Line checkedLine, XYZ constPoint, Solid solid, double coverInFt)
        {
            foreach (var curve in solid.IntersectWithCurve(checkedLine, new SolidCurveIntersectionOptions
            {
                ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
            }))
            {
                if (curve is Line resultLine)
                {
                    // если длина равна исходной 
                    if (Math.Abs(resultLine.Length - checkedLine.Length) < 0.01)
                        return checkedLine;

                    // The segment end matching constPoint decides which end is free. The returned
                    // line keeps constPoint at its start or end to match how the caller ordered
                    // the leg.
                    if (Math.Abs(resultLine.GetEndPoint(0).DistanceTo(constPoint)) < 0.01)
                    {
                        var endP = resultLine.GetEndPoint(1) +
                                   (resultLine.GetEndPoint(0) - resultLine.GetEndPoint(1)).Normalize() * coverInFt;
                        var l = RenbeRia.Utils.GeometryUtils.TryCreateLine(constPoint, endP);
                        if (l != null)
                            return l;
                    }
                    else if (Math.Abs(resultLine.GetEndPoint(1).DistanceTo(constPoint)) < 0.01)
                    {
                        var endP = resultLine.GetEndPoint(0) +
                                   (resultLine.GetEndPoint(1) - resultLine.GetEndPoint(0)).Normalize() * coverInFt;
                        var l = RenbeRia.Utils.GeometryUtils.TryCreateLine(endP, constPoint);
                        if (l != null)
                            return l;
                    }
                }
            }

            return checkedLine;
        }
    }
}
