using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;
using jalviTec.Enums;
using jalviTec.Models.ReinforcementAdvancedData;
using RenbeRia.Utils;

namespace jalviTec.Models
{
    /// <summary>
    /// Пара вертикальных стержней или фоновых плоскостей арматуры
    /// </summary>
    public sealed class VerticalLinePair : ICloneable<VerticalLinePair>
    {
        /// <summary>
        /// Создание нового экземпляра <see cref="VerticalLinePair"/> для заданного <see cref="AdvancedWall"/>
        /// По умолчанию тип - Background
        /// </summary>
        public VerticalLinePair(
            XYZ middlePoint, 
            AdvancedWall advancedWall, 
            double modelRebarDiameter, 
            bool isBottom, 
            bool canProcessedForJoints = true)
        {
            MiddlePoint = middlePoint;
            // A pair built from a wall always starts as Background, and callers may change Type
            // later.
            Type = VerticalLinePairType.Background;
            ModelRebarDiameter = modelRebarDiameter;
            IsBottom = isBottom;

            WallReinforcementData reinforcementData = advancedWall.ReinforcementData;
            var binding = reinforcementData.VerticalBinding.MmToFt();
            // The offset from the axis to each line is half the wall width minus the cover. For
            // example, a wall 0.8 ft wide with 50 mm of cover (about 0.164 ft) gives about 0.236
            // ft to each side.
            var delta = advancedWall.Wall.Width / 2 - binding;
            var height = advancedWall.GetFullHeightOfWall();

            // The line is offset along the wall orientation, so it sits on the side the
            // orientation points to.
            var p1 = middlePoint + advancedWall.Wall.Orientation * delta;
            // The line runs one foot past the full wall height, so it is never shorter than the
            // wall when tested against the solid.
            var goingVector1 = XYZ.BasisZ * (height + 1);
            var innerLine = Line.CreateBound(p1, p1 + goingVector1);
            // The line is kept only if some part of it lies inside the wall solid. Otherwise
            // FirstLine stays null, and callers must handle a pair with one line or none.
            if (advancedWall.Geometry.WallSolid.IntersectWithCurve(
                innerLine, new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }).SegmentCount > 0)
            {
                FirstLine = innerLine;
            }

            // The line is offset against the wall orientation, mirroring the first line through
            // the middle point.
            var p2 = middlePoint - advancedWall.Wall.Orientation * delta;
            var goingVector2 = XYZ.BasisZ * (height + 1);
            var outerLine = Line.CreateBound(p2, p2 + goingVector2);
            if (advancedWall.Geometry.WallSolid.IntersectWithCurve(
                outerLine, new SolidCurveIntersectionOptions() { ResultType = SolidCurveIntersectionMode.CurveSegmentsInside }).SegmentCount > 0)
            {
                SecondLine = outerLine;
            }

            CanProcessedForJoints = canProcessedForJoints;
        }

        /// <summary>
        /// Создание нового экземпляра <see cref="VerticalLinePair"/>
        /// </summary>
        public VerticalLinePair(
            XYZ middlePoint, 
            Line firstLine, 
            Line secondLine,
            VerticalLinePairType type,
            double modelRebarDiameter, 
            bool isBottom, 
            bool canProcessedForJoints = true)
        {
            MiddlePoint = middlePoint;
            FirstLine = firstLine;
            SecondLine = secondLine;
            Type = type;
            ModelRebarDiameter = modelRebarDiameter;
            IsBottom = isBottom;
            CanProcessedForJoints = canProcessedForJoints;
        }

        /// <summary>
        /// Тип пары вертикальных плоскостей\стержней
        /// </summary>
        public VerticalLinePairType Type { get; set; }

        /// <summary>
        /// Возможность линий пары участвовать в отрисовке стыков
        /// </summary>
        public bool CanProcessedForJoints { get; } // если ранее была найдена пара вертикальных плоскостей, то линии из данного набора не могут быть использованы при анализе стыков

        /// <summary>
        /// Точка-середина
        /// </summary>
        public XYZ MiddlePoint { get; private set; }

        /// <summary>
        /// Точка-середина с нулевым значением координаты Z
        /// </summary>
        public XYZ ZeroZMiddlePoint => new XYZ(MiddlePoint.X, MiddlePoint.Y, 0);

        /// <summary>
        /// Плоскость-линия для арматуры
        /// </summary>
        public Line FirstLine { get; set; }

        /// <summary>
        /// Плоскость-линия для арматуры
        /// </summary>
        public Line SecondLine { get; set; }

        /// <summary>
        /// Признак наличия хотя бы одной из линий пары
        /// </summary>
        public bool HasAnyLine => FirstLine != null || SecondLine != null;

        /// <summary>
        /// Направление формирования набора вертикальной арматуры
        /// </summary>
        public XYZ LayoutDirection { get; set; }

        /// <summary>
        /// Диаметр модельной арматуры для определения типа - она-ли это
        /// </summary>
        public double ModelRebarDiameter { get; }

        /// <summary>
        /// Признак формирования арматурного каркаса для нижней грани
        /// </summary>
        public bool IsBottom { get; }

        /// <summary>
        /// Любая из непустых линий пары
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Line> GetLines()
        {
            // FirstLine is always returned before SecondLine, so end points come in the order
            // first line start, first line end, second line start, second line end.
            if (FirstLine != null)
                yield return FirstLine;
            if (SecondLine != null)
                yield return SecondLine;
        }

        /// <summary>
        /// Оконечные точки любой из непустых линий пары
        /// </summary>
        /// <returns></returns>
        public IEnumerable<XYZ> GetLineEndPoints()
        {
            foreach (var line in GetLines())
            {
                yield return line.GetEndPoint(0);
                yield return line.GetEndPoint(1);
            }
        }

        /// <summary>
        /// Ширина пары согласно осевой линии и размерам элементов
        /// </summary>
        /// <returns></returns>
        public double GetWidth()
        {
            XYZ firstLinePoint = null;
            {
                if (FirstLine != null)
                    firstLinePoint = FirstLine.GetEndPoint(0);
                else if (SecondLine != null)
                    firstLinePoint = SecondLine.GetEndPoint(0);
            }

            // End point 0 has the same Z as the middle point, so this distance is the horizontal
            // offset and the width is twice it. For example, an offset of 0.236 ft gives a width
            // of 0.472 ft. With no lines the result is NaN, not zero.
            return firstLinePoint?.DistanceTo(MiddlePoint) * 2 ?? double.NaN;
        }

        /// <summary>
        /// Смещение линии в заданном направлении
        /// </summary>
        public void Move(XYZ direction, double distance)
        {
            // The lines are replaced with transformed copies, so a clone that shares the old lines
            // keeps its position.
            var transform = Transform.CreateTranslation(direction * distance);
            if (FirstLine != null)
                FirstLine = (Line)FirstLine.CreateTransformed(transform);
            if (SecondLine != null)
                SecondLine = (Line)SecondLine.CreateTransformed(transform);
            // The middle point moves by the same vector as the lines, so GetWidth and IsMatch stay
            // consistent after a move.
            MiddlePoint += direction * distance;
        }

        /// <summary>
        /// Сравнение с другим набором. Сравнивает линии с точностью 0.01ft
        /// </summary>
        public bool IsMatch(VerticalLinePair otherPair)
        {
            const double comparisonAccuracy = 0.01;

            // Pairs whose middle points differ by 0.01 ft or more never match, and their end
            // points are not checked.
            if (MiddlePoint.DistanceTo(otherPair.MiddlePoint) < comparisonAccuracy)
            {
                var points = GetLineEndPoints().ToList();
                var otherPoints = otherPair.GetLineEndPoints().ToList();
                // A pair with one line never matches a pair with two, even if the shared line
                // coincides.
                if (points.Count != otherPoints.Count)
                    return false;

                // Every close pair of end points adds to the count, and all of them together must
                // equal the number of this pair's end points.
                var matchCount = 0;
                foreach (var ep in points)
                {
                    foreach (var oep in otherPoints)
                    {
                        if (ep.DistanceTo(oep) < comparisonAccuracy)
                            matchCount++;
                    }
                }

                return matchCount == points.Count;
            }

            return false;
        }

        /// <inheritdoc />
        public VerticalLinePair Clone()
        {
            // The clone shares the middle point and line objects with this pair instead of
            // building new geometry.
            return new VerticalLinePair(
                MiddlePoint, 
                FirstLine, 
                SecondLine,
                Type,
                ModelRebarDiameter,
                IsBottom,
                CanProcessedForJoints)
            {
                LayoutDirection = LayoutDirection
            };
        }
    }
}
