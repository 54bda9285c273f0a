using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using pelleLia.Models;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Exceptions;

namespace pelleLia.Utils
{
    /// <summary>
    /// Класс, содержащий методы для выполнения геометрических операций и необходимые для этого вспомогательные методы
    /// </summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Выполняет проверку наличия заданной точки внутри заданного геометрического контура
        /// </summary>
        /// <param name="polygon">Заданный геометрический контур</param>
        /// <param name="point">Заданная для проверки точка</param>
        /// <param name="acceptIfOnCurve">Включать ли случай, когда заданная точка находится на кривой заданного контура</param>
        /// <returns>Результат выполнения проверки: true - заданная точка внутри заданного контура, false - заданная точка вне заданного контура</returns>
        public static bool IsPointInside(this IList<Curve> polygon, XYZ point, bool acceptIfOnCurve)
        {
            // The on-curve test runs first because the winding sum below is unreliable for points
            // lying on the boundary itself.
            if (acceptIfOnCurve)
            {
                foreach (var curve in polygon)
                {
                    // The 0.01 tolerance is in Revit internal units (feet), about 3 mm.
                    if (Math.Abs(curve.Project(point).Distance) < 0.01)
                        return true;
                }
            }
            
            // Tessellated points of consecutive curves may repeat at shared ends; a repeated
            // vertex adds a zero angle term, so the sum is unaffected.
            var pointsArray = polygon.SelectMany(c => c.Tessellate()).ToList();
            int n = pointsArray.Count - 1;
            // The closing edge from the last point back to the first is added first, then each
            // consecutive pair. Each term is the signed angle at the test point.
            double angle = GetAngle(pointsArray[n].X, pointsArray[n].Y, point.X, point.Y, pointsArray[0].X, pointsArray[0].Y);
            for (int i = 0; i < n; i++)
            {
                angle += GetAngle(pointsArray[i].X, pointsArray[i].Y, point.X, point.Y, pointsArray[i + 1].X, pointsArray[i + 1].Y);
            }

            // The winding sum is about ±2π inside and about 0 outside, so any threshold between
            // them works; 1.0 rad separates the two cases.
            return Math.Abs(angle) > 1.0;
        }

        /// <summary>
        /// Метод выполняет проверку нахождения всей коллекции заданных линий внутри заданного тела
        /// </summary>
        /// <param name="curves">Заданная коллекция линий</param>
        /// <param name="solid">Заданное тело</param>
        /// <returns>Результат выполнения проверки: true - все линии внутри, false - хотя бы одна линия вне заданного тела</returns>
        public static bool IsAllInsideSolid(this List<Curve> curves, Solid solid)
        {
            // Only segments outside the solid are requested, so any returned segment proves the
            // curve leaves the solid.
            SolidCurveIntersectionOptions opt = new SolidCurveIntersectionOptions()
            {
                ResultType = SolidCurveIntersectionMode.CurveSegmentsOutside
            };

            foreach (var curve in curves)
            {
                // A curve that makes the intersection call throw is skipped and treated as inside.
                try
                {
                    var intersection = solid.IntersectWithCurve(curve, opt);
                    if (intersection != null && intersection.SegmentCount > 0)
                        return false;
                }
                catch
                {
                    // ignored
                }
            }

            return true;
        }

        /// <summary>
        /// Выполняет получение расстояния между заданными параллельными линиями
        /// </summary>
        /// <param name="line1">Первая линия</param>
        /// <param name="line2">Вторая линия</param>
        /// <param name="upDirection">Вектор направления вверх</param>
        /// <returns>Результат выполнения операции</returns>
        public static double GetDistanceBetweenParallelLines(Line line1, Line line2, XYZ upDirection)
        {
            var centerPoint1 = line1.GetCenterPoint();
            // The normal lies in the plane perpendicular to upDirection; the transverse line spans
            // line1.Length each way from the midpoint, so line2 must lie within that distance.
            var normalDirection1 = line1.Direction.CrossProduct(upDirection).Normalize();
            var centreTransverseLine1 = Line.CreateBound(
                centerPoint1 + normalDirection1 * line1.Length,
                centerPoint1 - normalDirection1 * line1.Length);

            // Returns NaN when the transverse line misses line2, for example when line2 is shifted
            // far along its own direction.
            if (centreTransverseLine1.IsIntersectCurve(line2, out var curveIntersections))
            {
                return centerPoint1.DistanceTo(curveIntersections.First().Point);
            }

            return double.NaN;
        }

        /// <summary>
        /// Выполняет получение минимального расстояния между первой и второй коллекцией точек
        /// </summary>
        /// <param name="firstCollection">Коллекция первых точек</param>
        /// <param name="secondCollection">Коллекция вторых точек</param>
        /// <returns>Результат выполнения операции</returns>
        public static double GetMinDistanceBetweenPointLists(List<XYZ> firstCollection, List<XYZ> secondCollection)
        {
            // NaN stays the result when either list is empty, so callers must test for NaN.
            double minDist = double.NaN;
            foreach (var pointFirst in firstCollection)
            {
                foreach (var pointSecond in secondCollection)
                {
                    var distance = pointFirst.DistanceTo(pointSecond);
                    if (double.IsNaN(minDist) || distance < minDist)
                        minDist = distance;
                }
            }

            return minDist;
        }
        
        /// <summary>
        /// Выполняет получение смещенного контура плиты в двух направлениях и возвращает контур с наименьшей длиной
        /// </summary>
        /// <param name="extBoundary">Внешний контур плиты</param>
        /// <param name="longitudinalOffset">Смещение арматуры в направлении оси X</param>
        /// <param name="transverseOffset">Смещение арматуры в направлении оси Y</param>
        /// <param name="upDirection">Вектор направления вверх</param>
        /// <returns>Результат выполнения операции. Null, если контур получить не удалось</returns>
        public static List<Curve> GetAreaReinforcementBoundary(
            ExtBoundary extBoundary,
            double longitudinalOffset,
            double transverseOffset,
            XYZ upDirection)
        {
            // Both offset signs are tried because the side the offset moves toward depends on
            // curve orientation; the shorter result is taken as the inward contour.
            var areaReinBoundaryPositive = GetAreaReinforcementBoundary(extBoundary, longitudinalOffset, transverseOffset, upDirection, -1);
            var areaReinBoundaryNegative = GetAreaReinforcementBoundary(extBoundary, longitudinalOffset, transverseOffset, upDirection, 1);

            // Either side may fail and return null; null is returned only if both fail.
            if (areaReinBoundaryPositive == null)
                return areaReinBoundaryNegative;
            if (areaReinBoundaryNegative == null)
                return areaReinBoundaryPositive;

            return areaReinBoundaryPositive.Sum(c => c.Length) < areaReinBoundaryNegative.Sum(c => c.Length) ? areaReinBoundaryPositive : areaReinBoundaryNegative;
        }

        /// <summary>
        /// Выполняет получение смещенного контура плиты
        /// </summary>
        /// <param name="extBoundary">Внешний контур плиты</param>
        /// <param name="longitudinalOffset">Смещение арматуры в направлении оси X</param>
        /// <param name="transverseOffset">Смещение арматуры в направлении оси Y</param>
        /// <param name="upDirection">Вектор направления вверх</param>
        /// <param name="sign">Знак смещения</param>
        /// <returns>Результат выполнения операции. Null, если контур получить не удалось</returns>
        private static List<Curve> GetAreaReinforcementBoundary(
            ExtBoundary extBoundary, 
            double longitudinalOffset,
            double transverseOffset,
            XYZ upDirection,
            int sign)
        {
            // Упорядоченный листинг кривых внешнего контура
            var curves = GetOrientCurves(new List<CurveInBoundaryData>(extBoundary.Curves)).ToList();

            // Сборка завершенного комплекта данных, включая смещенные кривые
            var curvesWithOffsets = new List<CurveWithOffsets>();
            foreach (var tuple in curves)
            {
                curvesWithOffsets.Add(new CurveWithOffsets(
                    tuple.Item2,
                    tuple.Item1,
                    tuple.Item1.CreateOffset(longitudinalOffset * sign, upDirection),
                    tuple.Item1.CreateOffset(transverseOffset * sign, upDirection)));
            }

            // Выбор смещенных кривых для замкнутого контура
            var offsetCurves = new Curve[extBoundary.Curves.Count];
            for (var i = 0; i < curvesWithOffsets.Count; i++)
            {
                var curve = curvesWithOffsets[i];
                // For lines, the flag chooses which offset applies; arcs have no such flag.
                if (curve.OrientCurve is Line)
                {
                    offsetCurves[i] = curve.OriginCurveInBoundaryData.IsIntersectWithLongitudinalReinforcement 
                        ? curve.FirstOffsetCurve 
                        : curve.SecondOffsetCurve;
                }
                else
                {
                    // Arcs use the smaller of the two offsets, e.g. 25 mm longitudinal and 40 mm
                    // transverse gives the longitudinal offset.
                    offsetCurves[i] = longitudinalOffset < transverseOffset ? curve.FirstOffsetCurve : curve.SecondOffsetCurve;
                }
            }

            var listOfSelectedOffsetCurves = offsetCurves.ToList();
            
            // 100 mm converted to feet, about 0.328 ft.
            double shortCurveTolerance = 100.MmToFt();
            // Расширяем очень короткие линии, потому что OCC криво работает с очень маленькими линиями
            for (int i = 0; i < listOfSelectedOffsetCurves.Count; i++)
            {
                if (listOfSelectedOffsetCurves[i] is Line line && line.Length < shortCurveTolerance)
                    listOfSelectedOffsetCurves[i] = line.GetExtended(shortCurveTolerance);
            }

            // Если есть дуги, то их нужно обрабатывать другим образом
            for (int i = 0; i < listOfSelectedOffsetCurves.Count; i++)
            {
                // Neighbours are read from offsetCurves, not the extended list, so the arc joins
                // the unextended ends of its neighbours and keeps its midpoint as the third point.
                if (listOfSelectedOffsetCurves[i] is Arc arc)
                {
                    var curveBefore = i == 0 ? 
                        offsetCurves[offsetCurves.Length - 1] : 
                        offsetCurves[i - 1];
                    var curveAfter = i == listOfSelectedOffsetCurves.Count - 1 ? 
                        offsetCurves[0] : 
                        offsetCurves[i + 1];

                    listOfSelectedOffsetCurves[i] = Arc.Create(
                        curveBefore.GetEndPoint(1), 
                        curveAfter.GetEndPoint(0), 
                        arc.Evaluate(0.5, normalized: true));
                }
            }
            
            // Проверка и обрезка кривых
            var trimmedCurves = listOfSelectedOffsetCurves.Select(c => new TrimmedCurve(c)).ToList();

            // At most two passes are allowed; a third pass throws OverflowException, which the
            // public overload does not catch.
            int failedCheckCount = 0;
            bool hasNearCurves;
            do
            {
                hasNearCurves = false;
                failedCheckCount++;
                if (failedCheckCount == 3)
                    throw new OverflowException();

                for (int i = 0; i < trimmedCurves.Count; i++)
                {
                    var beforeI = i == 0 ? trimmedCurves.Count - 1 : i - 1;
                    var curveBefore = trimmedCurves[beforeI];
                    var curveAfter = trimmedCurves[i];

                    // Only pairs where at least one curve still lacks a trim point are processed.
                    if (curveBefore.CanBeTrimmed() && curveAfter.CanBeTrimmed())
                        continue;

                    if (!curveBefore.OriginCurve.IsIntersectCurve(curveAfter.OriginCurve, out var curveIntersections))
                    {
                        // When the neighbours do not meet, both are replaced by their chords and
                        // extended by 10000 ft so that parallel-offset lines can still meet at a
                        // corner.
                        var curveBeforeExtended = Line
                            .CreateBound(
                                curveBefore.OriginCurve.GetEndPoint(0),
                                curveBefore.OriginCurve.GetEndPoint(1))
                            .GetExtended(10000.0);
                        var newCurveAfterExtended = Line
                            .CreateBound(
                                curveAfter.OriginCurve.GetEndPoint(0),
                                curveAfter.OriginCurve.GetEndPoint(1))
                            .GetExtended(10000.0);

                        var intersectTwoCurves = curveBeforeExtended.IsIntersectCurve(
                            newCurveAfterExtended,
                            out curveIntersections);

                        var intersectBeforeCurveWithAfter = curveBeforeExtended.IsIntersectCurve(
                            curveAfter.OriginCurve);
                        var intersectAfterCurveWithBefore = newCurveAfterExtended.IsIntersectCurve(
                            curveBefore.OriginCurve);

                        // Intersections found only by the extended chords are kept only if at
                        // least one of the three tests succeeded; otherwise the list is emptied.
                        if (!intersectTwoCurves &&
                            !intersectBeforeCurveWithAfter &&
                            !intersectAfterCurveWithBefore)
                        {
                            curveIntersections.Clear();
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("======== Расширенные кривые пересекаются!!! ========");
                        }
                    }

                    if (curveIntersections.Any())
                    {
                        var curveIntersection = curveIntersections.First().Point;
                        try
                        {
                            // Add stores at most two points; a third point for the same curve is
                            // ignored.
                            curveBefore.Add(curveIntersection);
                            curveAfter.Add(curveIntersection);
                        }
                        catch
                        {
                            // A thrown exception marks a near-touching pair and forces another
                            // pass.
                            hasNearCurves = true;
                        }
                    }
                }
            }
            while (hasNearCurves);

            try
            {
                // Each curve is rebuilt between its stored points; a degenerate point pair makes
                // CreateBound or Arc.Create throw, and that side is reported as null.
                trimmedCurves.ForEach(c => c.Trim());
            }
            catch
            {
                return null;
            }

            var resultCurves = trimmedCurves.Select(c => c.OriginCurve).ToList();
            try
            {
                // Orientation with a 0.01 ft tolerance fails when the trimmed curves do not form a
                // closed chain, so that side also returns null.
                resultCurves.Orient(0.01);
            }
            catch 
            {
                return null;
            }

            return resultCurves;
        }
        
        
        /// <summary>
        /// Выполняет получение сторон упорядоченного по порядку контура плиты
        /// </summary>
        /// <param name="curvesArray">Коллекция сторон контура плиты</param>
        /// <returns>Результат выполнения операции</returns>
        private static IEnumerable<Tuple<Curve, CurveInBoundaryData>> GetOrientCurves(IList<CurveInBoundaryData> curvesArray)
        {
            // The input list is modified in place: used entries are set to null, so callers pass a
            // copy.
            var returnList = new List<Tuple<Curve, CurveInBoundaryData>>();
            var current = curvesArray[0];
            curvesArray[0] = null;
            returnList.Add(new Tuple<Curve, CurveInBoundaryData>(current.Curve, current));
            // The next curve is the nearest unused one by either endpoint; a gap is allowed, and a
            // loose boundary may be ordered oddly.
            while (curvesArray.Any(c => c != null))
            {
                var end = returnList[returnList.Count - 1].Item1.GetEndPoint(1);
                int index = -1;
                double minDistance = double.NaN;
                for (int i = 0; i < curvesArray.Count; i++)
                {
                    var c = curvesArray[i];
                    if (c == null)
                        continue;

                    double dist =
                        Math.Min(
                            c.Curve.GetEndPoint(0).DistanceTo(end),
                            c.Curve.GetEndPoint(1).DistanceTo(end));

                    if (double.IsNaN(minDistance) || dist < minDistance)
                    {
                        minDistance = dist;
                        index = i;
                    }
                }

                if (index != -1)
                {
                    var curveToAdd = curvesArray[index];
                    // A curve is reversed when its end point, rather than its start point, is
                    // nearer the previous end, so the chain runs in one direction.
                    returnList.Add(
                        new Tuple<Curve, CurveInBoundaryData>(
                            curveToAdd.Curve.GetEndPoint(0).DistanceTo(end) < curveToAdd.Curve.GetEndPoint(1).DistanceTo(end) ? curveToAdd.Curve : curveToAdd.Curve.GetSwapped(), 
                            curvesArray[index]));
                    curvesArray[index] = null;
                }
            }
            return returnList;
        }

        /// <summary>
        /// Выполняет получение угла при вершине B между направлениями на точки A и C
        /// </summary>
        /// <returns>Угол в радианах со знаком</returns>
        private static double GetAngle(double ax, double ay, double bx, double by, double cx, double cy)
        {
            // Atan2 of the cross and dot products gives the signed angle ABC in (-π, π]; for
            // example A(1,0), B(0,0), C(0,1) gives +π/2.
            double dotProduct = DotProduct(ax, ay, bx, by, cx, cy);
            double crossProduct = CrossProductLength(ax, ay, bx, by, cx, cy);
            return Math.Atan2(crossProduct, dotProduct);
        }

        /// <summary>
        /// Выполняет получение скалярного произведения векторов BA и BC
        /// </summary>
        /// <returns>Результат выполнения операции</returns>
        private static double DotProduct(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double bax = ax - bx;
            double bay = ay - by;
            double bcx = cx - bx;
            double bcy = cy - by;
            return bax * bcx + bay * bcy;
        }

        /// <summary>
        /// Выполняет получение длины векторного произведения векторов BA и BC
        /// </summary>
        /// <returns>Результат выполнения операции</returns>
        private static double CrossProductLength(double ax, double ay, double bx, double by, double cx, double cy)
        {
            double bax = ax - bx;
            double bay = ay - by;
            double bcx = cx - bx;
            double bcy = cy - by;
            return bax * bcy - bay * bcx;
        }

        /// <summary>
        /// Вспомогательный класс для взаимодействия с кривыми разных видов у 1 границы плиты
        /// </summary>
        private class CurveWithOffsets
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="CurveWithOffsets"/> class.
            /// </summary>
            /// <param name="originCurveInBoundaryData">Данные кривой к которой относятся данные класса</param>
            /// <param name="orientCurve">Кривая, вытянутая под один вектор направления</param>
            /// <param name="firstOffsetCurve">Кривая, смещенная в одну сторону</param>
            /// <param name="secondOffsetCurve">Кривая, смещенная в другую сторону</param>
            public CurveWithOffsets(
                CurveInBoundaryData originCurveInBoundaryData,
                Curve orientCurve,
                Curve firstOffsetCurve,
                Curve secondOffsetCurve)
            {
                OriginCurveInBoundaryData = originCurveInBoundaryData;
                OrientCurve = orientCurve;
                FirstOffsetCurve = firstOffsetCurve;
                SecondOffsetCurve = secondOffsetCurve;
            }
            
            /// <summary>
            /// Gets Данные кривой к которой относятся данные границы плиты
            /// </summary>
            public CurveInBoundaryData OriginCurveInBoundaryData { get; }

            /// <summary>
            /// Gets Кривая, вытянутая под один вектор направления
            /// </summary>
            public Curve OrientCurve { get; }

            /// <summary>
            /// Gets Кривая, смещенная в одну сторону
            /// </summary>
            public Curve FirstOffsetCurve { get; }

            /// <summary>
            /// Gets Кривая, смещенная в другую сторону
            /// </summary>
            public Curve SecondOffsetCurve { get; }
        }
        
        /// <summary>
        /// Класс кривой, которая была обрезана
        /// </summary>
        private class TrimmedCurve
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TrimmedCurve"/> class.
            /// </summary>
            /// <param name="originCurve">Исходная кривая</param>
            public TrimmedCurve(Curve originCurve)
            {
                OriginCurve = originCurve;
            }

            /// <summary>
            /// Gets or sets Исходная кривая
            /// </summary>
            public Curve OriginCurve { get; private set; }

            /// <summary>
            /// Gets or sets Точка пересечения с первой соседней кривой
            /// </summary>
            public XYZ IntersectionPointOne { get; private set; }

            /// <summary>
            /// Gets or sets Точка пересечения со второй соседней кривой
            /// </summary>
            public XYZ IntersectionPointTwo { get; private set; }

            /// <summary>
            /// Обрезка кривой по заранее заданным точкам
            /// </summary>
            public void Trim()
            {
                // With two points the nearer one to the old start becomes the new start, so the
                // curve keeps its direction.
                if (IntersectionPointOne != null && IntersectionPointTwo != null)
                {
                    var p = OriginCurve.GetEndPoint(0);
                    XYZ p1, p2;
                    if (IntersectionPointOne.DistanceTo(p) < IntersectionPointTwo.DistanceTo(p))
                    {
                        p1 = IntersectionPointOne;
                        p2 = IntersectionPointTwo;
                    }
                    else
                    {
                        p1 = IntersectionPointTwo;
                        p2 = IntersectionPointOne;
                    }

                    if (OriginCurve is Line)
                        OriginCurve = Line.CreateBound(p1, p2);
                    else
                        OriginCurve = Arc.Create(p1, p2, OriginCurve.Evaluate(0.5, normalized: true));
                }
                else if (IntersectionPointOne != null || IntersectionPointTwo != null)
                {
                    // With one point, the end nearer to it is replaced and the other end is kept.
                    var p = IntersectionPointOne ?? IntersectionPointTwo;
                    var p1 = OriginCurve.GetEndPoint(0);
                    var p2 = OriginCurve.GetEndPoint(1);
                    
                    if (p1.DistanceTo(p) < p2.DistanceTo(p))
                    {
                        if (OriginCurve is Line)
                            OriginCurve = Line.CreateBound(p, p2);
                        else
                            OriginCurve = Arc.Create(p, p2, OriginCurve.Evaluate(0.5, normalized: true));
                    }
                    else
                    {
                        if (OriginCurve is Line)
                            OriginCurve = Line.CreateBound(p1, p);
                        else
                            OriginCurve = Arc.Create(p1, p, OriginCurve.Evaluate(0.5, normalized: true));
                    }
                }
            }

            /// <summary>
            /// Выполняет проверку возможности обрезки кривой
            /// </summary>
            /// <returns>Результат выполнения проверки</returns>
            public bool CanBeTrimmed() => IntersectionPointOne != null && IntersectionPointTwo != null;

            /// <summary>
            /// Выполняет добавление точки для обрезки
            /// </summary>
            /// <param name="point">Точка для обрезки</param>
            public void Add(XYZ point)
            {
                // Points beyond the second are silently dropped.
                if (IntersectionPointOne == null)
                    IntersectionPointOne = point;
                else if (IntersectionPointTwo == null)
                    IntersectionPointTwo = point;
            }
        }
    }
}
