/*
 * Wraps one floor opening, or a group of nearby openings merged into one, for reinforcement around
 * holes. It keeps the hole sizes in millimetres, the source boundaries and a rectangle aligned
 * with the floor's longitudinal and transverse directions. Each constructor fills the sizes,
 * boundaries and rectangle first. Only then does it run the validity check and, for a valid
 * opening, the size-based preselection and a copy of the default reinforcement data; both steps
 * read that earlier state, so the order matters. DisplaySize and
 * GetBoundaryForReinforcementCreation read the same state later, for display and for building
 * reinforcement.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Reinforcement.Common.Utils;
using pelleLia.Enums;
using pelleLia.Models.ReinforcementAdvancedData;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using pelleLia.Utils;
using GeometryUtils = RenbeRia.Utils.GeometryUtils;

namespace pelleLia.Models
{
    /// <summary>
    /// Отверстие в плите
    /// </summary>
    public class FloorOpening : ModPlusAPI.Mvvm.ObservableObject
    {
        /// <summary>
        /// Backing field for Selected; it stays false for an opening that is not valid for
        /// reinforcement, because only valid openings compute it.
        /// </summary>
        private bool _selected;
        /// <summary>
        /// Length and height of each source geometry: one entry for a single opening, one per
        /// member for a group. Read by the validity check, the selection rule and DisplaySize.
        /// </summary>
        private readonly List<HoleSize> _fromGeometrySizes;

        /// <summary>
        /// Инициализация отверстия из одной геометрии
        /// </summary>
        /// <param name="advancedFloor">AdvancedFloor</param>
        /// <param name="floorOpeningGeometry">FloorOpeningGeometry</param>
        /// <param name="defaultReinforcementData">ReinforcementData</param>
        public FloorOpening(
            AdvancedFloor advancedFloor,
            FloorOpeningGeometry floorOpeningGeometry,
            FloorOpeningReinforcementData defaultReinforcementData)
        {
            // Must be filled before the checks at the end of the constructor, which read these
            // sizes.
            _fromGeometrySizes = new List<HoleSize> { new HoleSize(floorOpeningGeometry.Length, floorOpeningGeometry.Height) };
            IsSingleFormed = true;
            AdvancedFloor = advancedFloor;
            Guid = Guid.NewGuid();
            Boundaries = new List<ExtBoundary> { floorOpeningGeometry.Boundary };
            // The geometry's own rectangle is reused as is; it is null when that geometry found no
            // four corners.
            BoundingBox = floorOpeningGeometry.BoundingBox;

            // Runs after all geometry state is set, because the check reads IsSingleFormed, the
            // sizes, Boundaries and AdvancedFloor.
            IsValidForCreateReinforcement = CheckIsValidForCreateReinforcement(out string alert);
            AlertMessage = alert;
            // For an invalid opening ReinforcementData remains null and Selected remains false, so
            // callers should test IsValidForCreateReinforcement before using them.
            if (IsValidForCreateReinforcement)
            {
                Selected = CheckIsSelected();
                // Each valid opening gets its own instance, populated from the defaults through
                // SetFrom.
                ReinforcementData = new FloorOpeningReinforcementData();
                ReinforcementData.SetFrom(defaultReinforcementData);
            }
        }

        /// <summary>
        /// Инициализация объединённого элемента из нескольких отверстий над одной плитой
        /// </summary>
        /// <param name="advancedFloor">AdvancedFloor</param>
        /// <param name="groupOfFloorOpeningGeometries">Группа геометрий</param>
        /// <param name="defaultReinforcementData">ReinforcementData</param>
        public FloorOpening(
            AdvancedFloor advancedFloor,
            IReadOnlyCollection<FloorOpeningGeometry> groupOfFloorOpeningGeometries,
            FloorOpeningReinforcementData defaultReinforcementData)
        {
            // One size per member geometry, in the group's enumeration order.
            _fromGeometrySizes = new List<HoleSize>();
            foreach (FloorOpeningGeometry geometry in groupOfFloorOpeningGeometries)
            {
                _fromGeometrySizes.Add(new HoleSize(geometry.Length, geometry.Height));
            }

            IsSingleFormed = false;
            AdvancedFloor = advancedFloor;
            Guid = Guid.NewGuid();
            // Boundaries must be assigned before GetBoundingBox, which sums their exact lengths to
            // size its construction lines.
            Boundaries = groupOfFloorOpeningGeometries.Select(o => o.Boundary).ToList();
            // The group's rectangle is rebuilt from the edges of every member rectangle; it is
            // null when the outer lines do not give exactly four corners.
            BoundingBox = GetBoundingBox(
                 groupOfFloorOpeningGeometries.Select(g => g.BoundingBox.GetAllCurvesAsLines()));

            // For a group the check always passes with an empty alert, since only single openings
            // are tested.
            IsValidForCreateReinforcement = CheckIsValidForCreateReinforcement(out string alert);
            AlertMessage = alert;
            if (IsValidForCreateReinforcement)
            {
                Selected = CheckIsSelected();
                ReinforcementData = new FloorOpeningReinforcementData();
                ReinforcementData.SetFrom(defaultReinforcementData);
            }
        }

        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Отверстие сформирована из одного объекта (геометрии)
        /// </summary>
        public bool IsSingleFormed { get; }

        /// <inheritdoc />
        public bool Selected
        {
            get => _selected;
            set
            {
                // Raises PropertyChanged only on an actual change, so assigning the same value
                // does not notify bound views.
                if (_selected == value)
                    return;
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// Является ли объект допустимым для создания армирования
        /// </summary>
        public bool IsValidForCreateReinforcement { get; }

        /// <summary>
        /// Сообщение о недопоустимости
        /// </summary>
        public string AlertMessage { get; }

        /// <summary>
        /// Необходимо отображать сообщение о недопустимости
        /// </summary>
        public bool IsVisibleAlertMessage => !string.IsNullOrEmpty(AlertMessage);

        /// <summary>
        /// Продвинутая плита перекрытия
        /// </summary>
        public AdvancedFloor AdvancedFloor { get; }

        /// <summary>
        /// Данные для создания армирования
        /// </summary>
        public FloorOpeningReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Граница минимального описанного прямоугольника
        /// </summary>
        public ExtBoundary BoundingBox { get; }

        /// <summary>
        /// Граница геометрии
        /// </summary>
        public List<ExtBoundary> Boundaries { get; }

        /// <summary>
        /// Размер для отображения
        /// </summary>
        public string DisplaySize
        {
            get
            {
                try
                {
                    if (_fromGeometrySizes.Any())
                    {
                        if (IsSingleFormed)
                        {
                            // For a single opening whose boundary is all straight lines, the
                            // stored sizes are shown as length x height, e.g. "400x250".
                            HoleSize holeSize = _fromGeometrySizes.First();
                            ExtBoundary boundary = Boundaries.FirstOrDefault();
                            if (boundary != null)
                            {
                                if (boundary.AllLines)
                                {
                                    return $"{holeSize.LengthInMm}x{holeSize.HeightInMm}";
                                }

                                // For an all-arc boundary the list collects distinct radii rounded
                                // to whole millimetres. One distinct radius is shown doubled, e.g.
                                // radius 150 gives "D300"; two distinct radii give e.g.
                                // "R150xR200"; any other count falls through to the fallback text.
                                if (boundary.AllArcs)
                                {
                                    List<int> diameters = new List<int>();
                                    foreach (var arc in boundary.GetAllCurvesAsArcs())
                                    {
                                        int diameterInMm = FtToMmWithRoundToInt(arc.Radius);
                                        if (!diameters.Contains(diameterInMm))
                                            diameters.Add(diameterInMm);
                                    }

                                    if (diameters.Count == 1)
                                    {
                                        return $"D{diameters.First() * 2}";
                                    }

                                    if (diameters.Count == 2)
                                    {
                                        return $"R{diameters[0]}xR{diameters[1]}";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A group shows its rectangle: the longest edge parallel to the
                            // transverse direction is the height, and the longest edge parallel to
                            // the longitudinal direction is the length, both rounded to
                            // millimetres.
                            double height = BoundingBox.GetAllCurvesAsLines()
                                .Where(l => GeometryUtils.IsParallelTo(l, AdvancedFloor.TransverseDirection))
                                .Select(l => l.Length).Max();
                            double length = BoundingBox.GetAllCurvesAsLines()
                                .Where(l => GeometryUtils.IsParallelTo(l, AdvancedFloor.LongitudinalDirection))
                                .Select(l => l.Length).Max();
                            return $"{FtToMmWithRoundToInt(length)}x{FtToMmWithRoundToInt(height)}";
                        }
                    }
                }
                catch
                {
                }

                // Reached for mixed line and arc boundaries, more than two radii, an empty size
                // list or any exception swallowed above (a null rectangle, or no edge in a
                // direction making Max throw); returns the localized text for key h50.
                return Language.GetItem("h50");
            }
        }

        /// <summary>
        /// Получить границу для создания армирования
        /// </summary>
        public ExtBoundary GetBoundaryForReinforcementCreation()
        {
            // Only a single opening whose lines all follow the reinforcement directions uses its
            // real outline; every other opening, including all groups, uses the rectangle.
            if (IsSingleFormed && Boundaries.FirstOrDefault() is ExtBoundary geometryExtBoundary && geometryExtBoundary.IsAllLinesAlignedToReinforcementDirection(AdvancedFloor))
                return geometryExtBoundary;

            return BoundingBox;
        }

        private bool CheckIsValidForCreateReinforcement(out string alertMessage)
        {
            if (IsSingleFormed)
            {
                // Openings under 300 mm in both directions are accepted at once with alert h51,
                // before the alignment test. E.g. 250x280 passes even if skewed, while 250x400
                // goes on to the alignment test.
                if (_fromGeometrySizes.First().LengthInMm < 300 && _fromGeometrySizes.First().HeightInMm < 300)
                {
                    alertMessage = Language.GetItem("h51");
                    return true;
                }

                ExtBoundary boundary = Boundaries.FirstOrDefault();

                // Arc-only boundaries skip the alignment test; a line boundary with any line off
                // the floor directions is rejected with alert h52.
                if (boundary != null && boundary.AllArcs == false && !boundary.IsAllLinesAlignedToReinforcementDirection(AdvancedFloor))
                {
                    alertMessage = Language.GetItem("h52");
                    return false;
                }
            }

            // Groups and passing single openings get an empty alert, which makes
            // IsVisibleAlertMessage false.
            alertMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Builds one rectangle around several member rectangles, aligned to the floor directions.
        /// It gathers their corner points, draws a line through each point along both directions,
        /// keeps the outermost pair in each direction and joins their four crossings.
        /// </summary>
        private ExtBoundary GetBoundingBox(IEnumerable<IEnumerable<Line>> componentBoundingBoxes)
        {
            List<XYZ> points = new List<XYZ>();
            foreach (IEnumerable<Line> boundingBox in componentBoundingBoxes)
            {
                foreach (Line line in boundingBox)
                {
                    // AddIfNotSimilar keeps a corner shared by several member rectangles only
                    // once.
                    points.AddIfNotSimilar(line.GetEndPoint(0));
                    points.AddIfNotSimilar(line.GetEndPoint(1));
                }
            }

            // Сначала удлиняем линии
            double dist = Boundaries.Sum(c => c.GetExactLength());
            // Each construction line runs dist to both sides of its point, dist being the summed
            // exact length of all member boundaries.
            XYZ longitudinalDirection = AdvancedFloor.LongitudinalDirection;
            XYZ transverseDirection = AdvancedFloor.TransverseDirection;

            List<Line> lValues = new List<Line>();
            List<Line> wValues = new List<Line>();
            foreach (var point in points)
            {
                lValues.Add(Line.CreateBound(point + longitudinalDirection * dist, point - longitudinalDirection * dist));
                wValues.Add(Line.CreateBound(point + transverseDirection * dist, point - transverseDirection * dist));
            }

            // затем необходимо выбрать 2 самых дальних линии - начало координат не имеет значения
            double maxLParDist = 0;
            Line maxULine = null;
            Line maxDLine = null;
            // Compares every ordered pair of longitudinal lines and keeps the pair with the
            // greatest distance between them, measured with the floor's up direction; those are
            // the two outer sides. If every pair measures 0, both lines stay null.
            for (int i = 0; i < lValues.Count; i++)
            {
                Line curveFirst = lValues[i];
                for (int j = 0; j < lValues.Count; j++)
                {
                    if (i == j)
                        continue;

                    Line curveSecond = lValues[j];

                    double par = pelleLia.Utils.GeometryUtils.GetDistanceBetweenParallelLines(curveFirst, curveSecond, AdvancedFloor.Geometry.UpDirection);
                    if (par > maxLParDist)
                    {
                        maxLParDist = par;
                        maxULine = curveFirst;
                        maxDLine = curveSecond;
                    }
                }
            }

            // Only the two outer longitudinal lines go on to the corner step.
            lValues = new List<Line> { maxULine, maxDLine };

            double maxWParDist = 0;
            maxULine = null;
            maxDLine = null;
            // The same search for the outermost pair of transverse lines.
            for (int i = 0; i < wValues.Count; i++)
            {
                Line curve = wValues[i];
                for (int j = 0; j < wValues.Count; j++)
                {
                    if (i == j)
                        continue;
                    Line curveSecond = wValues[j];

                    double par = pelleLia.Utils.GeometryUtils.GetDistanceBetweenParallelLines(curve, curveSecond, AdvancedFloor.Geometry.UpDirection);
                    if (par > maxWParDist)
                    {
                        maxWParDist = par;
                        maxULine = curve;
                        maxDLine = curveSecond;
                    }
                }
            }

            wValues = new List<Line> { maxULine, maxDLine };

            // Crossing the two outer lines of one direction with those of the other gives the
            // corners; repeated crossing points are dropped.
            List<XYZ> newBoundsPoints = new List<XYZ>();
            foreach (Line l in lValues)
            {
                foreach (Line w in wValues)
                {
                    if (l.IsIntersectCurve(w, out List<CurveIntersectionPoint> intersectionPoints))
                    {
                        foreach (CurveIntersectionPoint intersectionPoint in intersectionPoints)
                        {
                            newBoundsPoints.AddIfNotSimilar(intersectionPoint.Point);
                        }
                    }
                }
            }

            // Any count other than four corners yields null, which becomes the group's
            // BoundingBox.
            if (newBoundsPoints.Count != 4)
                return null;

            // Tolerance on |dot| − 1 between a unit pair direction and a floor direction.
            double tolerance = 0.01;
            List<Curve> edge = new List<Curve>();

            // Чтобы выбрать ближайшие 4 точки, есть вариант найти 2 противоположные самые дальние точки и вокруг них выбрать из 4х ближайшие.
            // Но есть вариант, что этих точек меньше, поэтому есть вариант, что найдены всего 3 точки.

            // Процедура выглядит более громоздкой, но более надёжной с точки зрения поиска.
            // Проверяем все точки между собой, если линия параллельна одной из BoundingBox геометрии - создаём из них.
            List<Tuple<XYZ, XYZ>> processedPairs = new List<Tuple<XYZ, XYZ>>();
            // Each unordered point pair is handled once, because HasSamePointsPair matches pairs
            // in either order, so four corners give six pairs. A pair becomes an edge when its
            // direction lies within tolerance of the longitudinal or transverse direction; for a
            // rectangle this keeps the four sides and drops both diagonals.
            for (int i = 0; i < newBoundsPoints.Count; i++)
            {
                XYZ curveFirst = newBoundsPoints[i];
                for (int j = 0; j < newBoundsPoints.Count; j++)
                {
                    if (i == j)
                        continue;

                    // Не дублируем существующие пары
                    XYZ curveSecond = newBoundsPoints[j];
                    if (HasSamePointsPair(processedPairs, curveFirst, curveSecond))
                        continue;

                    processedPairs.Add(new Tuple<XYZ, XYZ>(curveFirst, curveSecond));

                    XYZ d = (curveSecond - curveFirst).Normalize();
                    if (Math.Abs(Math.Abs(d.DotProduct(AdvancedFloor.LongitudinalDirection)) - 1) < tolerance)
                        edge.Add(Line.CreateBound(curveFirst, curveSecond));

                    if (Math.Abs(Math.Abs(d.DotProduct(AdvancedFloor.TransverseDirection)) - 1) < tolerance)
                        edge.Add(Line.CreateBound(curveFirst, curveSecond));
                }
            }

            return new ExtBoundary(edge, BoundaryType.HoleBoundingBox);
        }

        /// <summary>
        /// Reports whether processedPairs already holds the two points, in either order, each
        /// matched within 0.01 model units.
        /// </summary>
        private static bool HasSamePointsPair(
            IEnumerable<Tuple<XYZ, XYZ>> processedPairs,
            XYZ p1,
            XYZ p2)
        {
            double tolerance = 0.01;
            foreach (var tuple in processedPairs)
            {
                if (Math.Abs(p1.DistanceTo(tuple.Item1)) < tolerance && Math.Abs(p2.DistanceTo(tuple.Item2)) < tolerance)
                {
                    return true;
                }

                if (Math.Abs(p2.DistanceTo(tuple.Item1)) < tolerance && Math.Abs(p1.DistanceTo(tuple.Item2)) < tolerance)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts with FtToMm and rounds half to even, so 150.5 mm becomes 150 and 151.5 mm
        /// becomes 152.
        /// </summary>
        private static int FtToMmWithRoundToInt(double size)
        {
            double mm = size.FtToMm();
            return (int)Math.Round(mm, 0, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Preselection comes from the plugin settings; with size-based unchecking off, every valid
        /// opening starts selected. Under AnySide, a member whose height or length is below the
        /// minimum unselects the opening; otherwise a member must be below it on both sides. E.g.
        /// with minimum 200, a 150x400 member is unselected under AnySide and selected otherwise.
        /// </summary>
        private bool CheckIsSelected()
        {
            if (Application.Settings.Instance.UncheckHolesBySize)
            {
                var minHoleSize = Application.Settings.Instance.UncheckHolesSideSize;
                if (Application.Settings.Instance.UncheckHolesCondition == UncheckHolesCondition.AnySide)
                {
                    foreach (var holeSize in _fromGeometrySizes)
                    {
                        if (holeSize.HeightInMm < minHoleSize || holeSize.LengthInMm < minHoleSize)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    foreach (var holeSize in _fromGeometrySizes)
                    {
                        if (holeSize.HeightInMm < minHoleSize && holeSize.LengthInMm < minHoleSize)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return true;
        }
    }
}
