/*
 * Models a junction of two or more linear elements, each with a location line, width, solid and up
 * direction, as an observable object. The constructor keeps the caller's element list and wraps it
 * read-only, and IntersectionPoint is always recomputed from every point added so far. Callers run
 * InitializeIntersectionType, which classifies a two-element junction from the plan geometry of
 * the location lines and then builds the matching Corner, TShaped or Cross data.
 * InitializeIntersectionPolygon must run before IsInIntersectionPolygon or
 * IsElementEndBelongsToIntersectionPolygon, because both read the four-line polygon it builds.
 * UnionSolid and AngleInDegrees compute their values on first read and cache them.
 */
namespace Reinforcement.Common.Models.Intersections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Models;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Reinforcement.Common.Utils;

    /// <summary>
    /// Пересечение
    /// </summary>
    public abstract class BaseIntersection : ObservableObject
    {
        /// <summary>
        /// This is the caller's own list, not a copy, so AddElement and any change the caller makes
        /// are also seen through Elements and ElementsCount.
        /// </summary>
        private readonly IList<BaseLinearAdvancedElement> _elements;

        private IntersectionType _intersectionType;

        /// <summary>
        /// -1 means not yet computed. 0 is a real result meaning that some pair of consecutive
        /// elements is parallel or perpendicular.
        /// </summary>
        private int _angleInDegrees = -1;

        /// <summary>
        /// Holds every point passed to AddIntersectionPoint, including the one from the
        /// constructor; IntersectionPoint is derived from this whole list.
        /// </summary>
        private List<XYZ> _includedIntersectionPoints;

        /// <summary>
        /// Stays null until UnionSolid is first read, and with a single element it remains null.
        /// </summary>
        private Solid _unionSolid;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseIntersection"/>
        /// </summary>
        /// <param name="elements">Список элементов, входящих в пересечение</param>
        /// <param name="intersectionPoint">Точка пересечения</param>
        protected BaseIntersection(IList<BaseLinearAdvancedElement> elements, XYZ intersectionPoint)
        {
            _elements = elements;
            // ReadOnlyCollection wraps _elements rather than copying it, so elements added later
            // through AddElement show up here too.
            Elements = new ReadOnlyCollection<BaseLinearAdvancedElement>(_elements);
            IntersectionPoint = intersectionPoint;
            // Replaces the point just assigned with the center of the point list, which at this
            // moment holds only this one point.
            AddIntersectionPoint(intersectionPoint);
        }

        /// <summary>
        /// Родительская группа пересечений
        /// </summary>
        public IIntersectionsGroup ParentGroup { get; set; }

        /// <summary>
        /// Тип пересечения
        /// </summary>
        public IntersectionType IntersectionType
        {
            get => _intersectionType;
            private set
            {
                _intersectionType = value;
                // Undefined stores only the type. The other values also create sub data, and sub
                // data set by an earlier classification is not cleared.
                if (value != IntersectionType.Undefined)
                    InitializeSubDataByIntersectionType();
            }
        }

        /// <summary>
        /// <para>Элементы, входящие в пересечение</para>
        /// <para><see cref="ReadOnlyCollection{T}"/></para>
        /// </summary>
        public ReadOnlyCollection<BaseLinearAdvancedElement> Elements { get; }

        /// <summary>Число элементов в пересечении</summary>
        public int ElementsCount => _elements.Count;

        /// <summary>
        /// Точка пересечения
        /// </summary>
        public XYZ IntersectionPoint { get; private set; }

        /// <summary>
        /// Локация точки пересечения с нулевой 0 по Z
        /// </summary>
        public XYZ IntersectionPointWithZeroZ => new XYZ(IntersectionPoint.X, IntersectionPoint.Y, 0);

        /// <summary>
        /// Данные армирования для узла
        /// </summary>
        public Models.ReinforcementAdvancedData.BaseIntersectionReinforcementData ReinforcementData { get; set; }

        /// <summary>
        /// Полигон, образованный граничными линиями, расположенный в области пересечения
        /// </summary>
        public List<Line> IntersectionPolygon { get; private set; }

        /// <summary>
        /// Данные для пересечения (угол/перпендикулярная стена и т.д.)
        /// </summary>
        public CornerData CornerData { get; set; }

        /// <summary>
        /// Данные для пересечения (угол/перпендикулярная стена и т.д.)
        /// </summary>
        public TShapedData TShapedData { get; set; }

        /// <summary>
        /// Данные для пересечения (угол/перпендикулярная стена и т.д.)
        /// </summary>
        public CrossData CrossData { get; set; }

        /// <summary>
        /// <para>Отображаемое имя типа пересечения</para>
        /// <para>С учетом локализации</para>
        /// </summary>
        public string IntersectionTypeDisplayName
        {
            get
            {
                // Each known type maps to its own localization key; Undefined and any other value
                // fall through to the last key.
                return IntersectionType switch
                {
                    IntersectionType.Corner => Language.GetItem("RevitDlls", "ri1"),
                    IntersectionType.Tshaped => Language.GetItem("RevitDlls", "ri2"),
                    IntersectionType.Cross => Language.GetItem("RevitDlls", "ri3"),
                    _ => Language.GetItem("RevitDlls", "ri4")
                };
            }
        }

        /// <summary>
        /// Unions the element solids from left to right: with three elements the result is (S0 ∪
        /// S1) ∪ S2. With one element the loop never runs, so null is returned and nothing is
        /// cached.
        /// </summary>
        public Solid UnionSolid
        {
            get
            {
                if (_unionSolid != null)
                    return _unionSolid;

                // The first pass has no accumulated solid yet, so it unions element 0 with element
                // 1; every later pass adds element i to the running result.
                for (var i = 1; i < Elements.Count; i++)
                {
                    _unionSolid = BooleanOperationsUtils.ExecuteBooleanOperation(
                        _unionSolid == null ? Elements[i - 1].Solid : _unionSolid,
                        Elements[i].Solid,
                        BooleanOperationsType.Union);
                }

                return _unionSolid;
            }
        }

        /// <summary>
        /// Gives the smallest acute angle, in whole degrees, between consecutive element
        /// directions, or 0 if any such pair is parallel or perpendicular. Example: pair angles of
        /// 120° and 45° fold to 60 and 45, so the result is 45. With fewer than two elements it
        /// returns -1, and that value is not cached.
        /// </summary>
        public int AngleInDegrees
        {
            get
            {
                if (_angleInDegrees != -1)
                    return _angleInDegrees;

                var directions = new List<XYZ>();
                foreach (var wall in Elements)
                {
                    directions.Add(wall.LocationLine.Direction);
                }

                for (int i = 1; i < directions.Count; i++)
                {
                    // AngleTo returns 0 to π radians. Rounding to even turns 44.5 into 44 and 45.5
                    // into 46.
                    int angle = (int)Math.Round(directions[i].AngleTo(directions[i - 1]).RadianToDegree(), MidpointRounding.ToEven);
                    // Folds obtuse angles to their acute partner, so 120 becomes 60 and 180
                    // becomes 0.
                    if (angle > 90)
                        angle = 180 - angle;
                    if (angle is 0 or 90 or 180)
                    {
                        // Once set to 0, the value stays 0: a later acute angle is never smaller
                        // than 0, and a later 0 or 90 sets it to 0 again.
                        _angleInDegrees = 0;
                    }
                    else
                    {
                        if (_angleInDegrees == -1)
                            _angleInDegrees = angle;
                        else if (angle < _angleInDegrees)
                            _angleInDegrees = angle;
                    }
                }

                return _angleInDegrees;
            }
        }

        /// <summary>
        /// The complement of AngleInDegrees, so 30 gives 60. The 0 case returns 0 instead of 90.
        /// </summary>
        public int AdjacentAngleInDegrees
        {
            get
            {
                if (AngleInDegrees == 0)
                    return 0;
                return 90 - AngleInDegrees;
            }
        }

        /// <summary>
        /// Инициализирует <see cref="IntersectionType"/>
        /// </summary>
        public void InitializeIntersectionType()
        {
            // Goes through the private setter so that the sub data for the new type is created as
            // well.
            IntersectionType = GetIntersectionType();
        }

        /// <summary>
        /// Only a junction of exactly two elements is classified, and the checks run in a fixed
        /// order: an exact shared end gives a corner; one line ending well inside the other gives a
        /// T; ends within half the smaller width give a corner; after that come the tests on the
        /// extended lines.
        /// </summary>
        private IntersectionType GetIntersectionType()
        {
            // Если угол
            // ПЕРВЫЕ 2
            var ip = new XYZ(IntersectionPoint.X, IntersectionPoint.Y, 0);
            // ip is the intersection point flattened to Z = 0, to match the lines made by
            // CreateWithZeroZ.
            if (Elements.Count == 2)
            {
                var wall0Line0 = Elements[0].LocationLine.CreateWithZeroZ();
                var wall1Line0 = Elements[1].LocationLine.CreateWithZeroZ();

                // If either flattened line cannot be created, the method falls through and returns
                // Undefined.
                if (wall0Line0 != null && wall1Line0 != null)
                {
                    if (wall0Line0.HasSameEndPoint(wall1Line0, 1e-09))
                    {
                        return IntersectionType.Corner;
                    }

                    List<CurveIntersectionPoint> pointsArray;
                    // T when wall 1 ends on wall 0 at least half of wall 1's width plus 50 mm from
                    // both ends of wall 0. Example: wall 0 is 6 m long and wall 1 is 200 mm wide,
                    // ending at the 3 m mark; 3 m ≥ 100 + 50 mm on both sides, so the junction is
                    // a T. An end 120 mm from a wall end fails this test.
                    if (wall0Line0.IsIntersectCurve(wall1Line0, out pointsArray) && pointsArray.Any())
                    {
                        XYZ intersectionPoint = pointsArray.First().Point;
                        if (intersectionPoint != null && wall1Line0.IsEndPoint(intersectionPoint, 1e-09) && wall0Line0.IsPointBelongs(intersectionPoint) &&
                            wall0Line0.GetEndPoint(0).DistanceTo(intersectionPoint) >= Elements[1].Width.GetHalf() + 50.MmToFt() &&
                            wall0Line0.GetEndPoint(1).DistanceTo(intersectionPoint) >= Elements[1].Width.GetHalf() + 50.MmToFt())
                        {
                            return IntersectionType.Tshaped;
                        }
                    }

                    // The same test with the roles swapped: wall 0 ends on wall 1, and wall 0's
                    // half width sets the clearance.
                    if (wall1Line0.IsIntersectCurve(wall0Line0, out pointsArray) && pointsArray.Any())
                    {
                        XYZ intersectionPoint = pointsArray.First().Point;
                        if (intersectionPoint != null && wall0Line0.IsEndPoint(intersectionPoint, 1e-09) && wall1Line0.IsPointBelongs(intersectionPoint) &&
                            wall1Line0.GetEndPoint(0).DistanceTo(intersectionPoint) >= Elements[0].Width.GetHalf() + 50.MmToFt() &&
                            wall1Line0.GetEndPoint(1).DistanceTo(intersectionPoint) >= Elements[0].Width.GetHalf() + 50.MmToFt())
                        {
                            return IntersectionType.Tshaped;
                        }
                    }

                    // VSTFS 681     При пересечении стен под любым углом показывает как крестообразное
                    var widths = Elements.Select(e => e.Width).ToArray();
                    // Half the smaller width. Widths of 0.3 and 0.2 give 0.1; the value rounded to
                    // 4 decimals then serves as the tolerance for matching ends.
                    var minWidth = widths.Min() / 2;
                    var minWidthRounded = Math.Round(minWidth, 4);
                    if (wall0Line0.HasSameEndPoint(wall1Line0, minWidthRounded))
                    {
                        return IntersectionType.Corner;
                    }

                    // Получим линии удлиненные на половину минимальной ширины (так как ось элемента по центру)
                    var wall0Line = wall0Line0.GetExtended(minWidth + 10.MmToFt());
                    // The extra 10 mm lets lines whose ends stop just short of each other still
                    // cross.
                    var wall1Line = wall1Line0.GetExtended(minWidth + 10.MmToFt());

                    // If even the extended lines do not meet, the result is Undefined.
                    if (wall0Line.IsIntersectCurve(wall1Line, out pointsArray))
                    {
                        // Точка пересечения линий на тех же уровнях, что и у линий
                        XYZ intersectionPoint = pointsArray.First().Point;

                        // Обрежем стены (выберем меньшую часть)
                        if (TryCut(wall0Line0, intersectionPoint, out List<Line> lines2))
                        {
                            // Линия стены после вырезания - ближающий конец к точке пересечения
                            var wall0LastLine = lines2.OrderBy(l => l.Length).First();

                            // Проецирование точки пересечения на плоскость стены 1
                            var plane = Plane.CreateByNormalAndOrigin(wall1Line0.Direction, wall1Line0.GetCenterPoint());
                            // Moves the stub so its start lies on the plane through wall 1's
                            // center, normal to wall 1, then places it at wall 1's level. If the
                            // part inside wall 1's solid matches the stub's length within 0.01,
                            // wall 1 covers the stub and the junction is a corner.
                            var proj = plane.ProjectOnto(wall0LastLine.GetEndPoint(0)) - wall0LastLine.GetEndPoint(0);
                            wall0LastLine = (Line)wall0LastLine.CreateTransformed(Transform.CreateTranslation(proj));
                            wall0LastLine = wall0LastLine.CreateWithZ(Elements[1].LocationLine.Origin.Z);

                            var isInside0 = Elements[1].Solid.GetInsideLine(wall0LastLine);

                            if (isInside0 != null && Math.Abs(wall0LastLine.Length - isInside0.Length) < 0.01)
                                return IntersectionType.Corner;
                        }

                        // Mirror of the test above: wall 1's stub is checked against wall 0's
                        // solid.
                        if (TryCut(wall1Line0, intersectionPoint, out List<Line> lines1))
                        {
                            // Линия стены после вырезания - ближающий конец к точке пересечения
                            var wall1LastLine = lines1.OrderBy(l => l.Length).First();

                            // Проецирование точки пересечения на плоскость стены 0
                            var plane = Plane.CreateByNormalAndOrigin(wall0Line0.Direction, wall0Line0.GetCenterPoint());
                            var proj = plane.ProjectOnto(wall1LastLine.GetEndPoint(0)) - wall1LastLine.GetEndPoint(0);
                            wall1LastLine = (Line)wall1LastLine.CreateTransformed(Transform.CreateTranslation(proj));
                            wall1LastLine = wall1LastLine.CreateWithZ(Elements[0].LocationLine.Origin.Z);

                            var isInside0 = Elements[0].Solid.GetInsideLine(wall1LastLine);

                            if (isInside0 != null && Math.Abs(wall1LastLine.Length - isInside0.Length) < 0.01)
                                return IntersectionType.Corner;
                        }

                        // Runs only when the unextended lines do not cross, that is, when the
                        // crossing exists only because of the extension.
                        if (!wall0Line0.IsIntersectCurve(wall1Line0))
                        {
                            // Проверка: если одна из внешних граней анализируемой стены проходит напротив боковой грани основной стены - то тип пересечения Т
                            // Касание:          Пересечение внутри:
                            // |   |             |   |
                            // | \ |             |   |
                            // |X\ |             |   |
                            // |  \|             | \ |
                            // |___|            -|-\-|--Z!
                            // |   |               \|____4
                            // |   |             ___|/
                            // |   |            |   /|
                            //  \  |
                            //   \ |
                            //    \-!Z
                            var plane = Plane.CreateByNormalAndOrigin(wall0Line0.Direction, wall1Line0.Origin);
                            // Projects wall 0's start along wall 0's direction onto the plane
                            // through wall 1's origin. If that point lies on wall 1, wall 0 runs
                            // against wall 1's side, which gives a T.
                            var projBegin = plane.ProjectOnto(wall0Line0.GetEndPoint(0));
                            if (wall1Line0.IsPointBelongs(projBegin, false))
                                return IntersectionType.Tshaped;
                            // The same projection with the roles swapped.
                            plane = Plane.CreateByNormalAndOrigin(wall1Line0.Direction, wall0Line0.Origin);
                            projBegin = plane.ProjectOnto(wall1Line0.GetEndPoint(0));
                            if (wall0Line0.IsPointBelongs(projBegin, false))
                                return IntersectionType.Tshaped;
                        }

                        // Used when the crossing point lies within half the smaller width of an
                        // end of either line. Otherwise both lines pass through the point and the
                        // junction is a cross.
                        if (IsEndPoint(wall0Line0, ip, minWidthRounded) || IsEndPoint(wall1Line0, ip, minWidthRounded))
                        {
                            var width0 = Elements[0].Width;
                            var width1 = Elements[1].Width;

                            // Катет 2, перпендикулярно которому расположен другой элемент
                            // Демонстрация    |X|         x
                            //              _\| |          |\
                            //              O/| |          | \
                            //               | |          | O \
                            var limit0 = Math.Sqrt((width0 * width0) + (width1 * width1));

                            if (wall0Line0.GetMinDistanceBetweenEndPoints(wall1Line0) > limit0)
                            {
                                return IntersectionType.Tshaped;
                            }

                            return IntersectionType.Corner;
                        }

                        // Крест
                        return IntersectionType.Cross;
                    }
                }
            }

            // Reached for any element count other than two, for lines that cannot be flattened,
            // and for extended lines that do not meet.
            return IntersectionType.Undefined;
        }

        /// <summary>
        /// Builds a quadrilateral around the junction from the two widest elements: each location
        /// line is lengthened by the larger width and shifted by half its own width to both faces,
        /// and the four face lines are intersected pairwise to get the corners.
        /// </summary>
        public void InitializeIntersectionPolygon()
        {
            XYZ upperLeft;
            XYZ upperRight;
            XYZ lowerLeft;
            XYZ lowerRight;
            try
            {
                // Найдем два элемента с больше шириной
                List<BaseLinearAdvancedElement> wallsByWidth =
                    Elements.OrderByDescending(e => e.Width).Take(2).ToList();

                // Удлиним линию основной стены, включая в нее максимальную ширину элементов для того, чтобы сформировать полигональную область вокруг точки пересечения
                Line wall0CutLine = wallsByWidth[0].LocationLine.GetExtended(wallsByWidth.Select(e => e.Width).Max());
                Line wall1CutLine = wallsByWidth[1].LocationLine.GetExtended(wallsByWidth.Select(e => e.Width).Max());

                // Direction × UpDirection is the sideways normal of the element, and half the
                // width along it puts the line on one face; the negated normal used below gives
                // the other face.
                var wall0Line0 =
                    wall0CutLine.CreateTransformed(
                        Transform.CreateTranslation(wall0CutLine.Direction.CrossProduct(wallsByWidth[0].UpDirection) *
                                                    (wallsByWidth[0].Width / 2)));

                var wall0Line1 =
                    wall0CutLine.CreateTransformed(
                        Transform.CreateTranslation(
                            wall0CutLine.Direction.CrossProduct(wallsByWidth[0].UpDirection).Negate() *
                            (wallsByWidth[0].Width / 2)));

                var wall1Line0 =
                    wall1CutLine.CreateTransformed(
                        Transform.CreateTranslation(wall1CutLine.Direction.CrossProduct(wallsByWidth[1].UpDirection) *
                                                    (wallsByWidth[1].Width / 2)));

                var wall1Line1 =
                    wall1CutLine.CreateTransformed(
                        Transform.CreateTranslation(
                            wall1CutLine.Direction.CrossProduct(wallsByWidth[1].UpDirection).Negate() *
                            (wallsByWidth[1].Width / 2)));

                var pointList = new List<XYZ>();

                wall0Line0.IsIntersectCurve(wall1Line0, out List<CurveIntersectionPoint> pointsArray); // Точка пересечения смещенных линий
                pointList.Add(pointsArray.First().Point);
                wall0Line0.IsIntersectCurve(wall1Line1, out pointsArray);
                pointList.Add(pointsArray.First().Point);
                wall0Line1.IsIntersectCurve(wall1Line0, out pointsArray);
                pointList.Add(pointsArray.First().Point);
                wall0Line1.IsIntersectCurve(wall1Line1, out pointsArray);
                pointList.Add(pointsArray.First().Point);

                // The two points farthest apart are taken as opposite corners. The remaining two
                // form the other diagonal, so the four lines built below go around the shape
                // without crossing.
                var furtherPoints = pointList.GetFurthestPoints();
                upperLeft = furtherPoints.Item1;
                lowerRight = furtherPoints.Item2;
                pointList.Remove(upperLeft);
                pointList.Remove(lowerRight);
                upperRight = pointList[0];
                lowerLeft = pointList[1];

                // Every corner is set to the intersection point's height, so the polygon is flat
                // at that level.
                upperLeft = upperLeft.GetWithZ(IntersectionPoint.Z);
                upperRight = upperRight.GetWithZ(IntersectionPoint.Z);
                lowerRight = lowerRight.GetWithZ(IntersectionPoint.Z);
                lowerLeft = lowerLeft.GetWithZ(IntersectionPoint.Z);
            }
            catch
            {
                // когда нужно поставить пин для удаленного узла - он не доступен в модели - определим по области элемента
                var wallDirection = Elements.First().LocationLine.Direction;
                var wallOrthoDirection = wallDirection.CrossProduct(XYZ.BasisZ);
                var wallWidth = Elements.Max(aw => aw.Width);

                // Corners are the intersection point ± half the width along the first element and
                // ± half the width across it: a square with side equal to the largest width,
                // centered on the point and aligned with the first element.
                var ip = IntersectionPoint + (wallDirection * (wallWidth / 2));
                upperLeft = ip + (wallOrthoDirection * (wallWidth / 2));
                upperRight = upperLeft - (wallDirection * wallWidth);
                lowerRight = upperRight - (wallOrthoDirection * wallWidth);
                lowerLeft = lowerRight + (wallDirection * wallWidth);
            }

            // The four lines in order form a closed loop, which IsPointInside receives as the
            // polygon.
            IntersectionPolygon = new List<Line>(4)
            {
                Line.CreateBound(upperLeft, upperRight),
                Line.CreateBound(upperRight, lowerRight),
                Line.CreateBound(lowerRight, lowerLeft),
                Line.CreateBound(lowerLeft, upperLeft)
            };
        }

        /// <summary>
        /// Both the polygon and the point are projected to Z = 0, so height is ignored and only the
        /// plan position counts. IntersectionPolygon must already be built.
        /// </summary>
        public bool IsInIntersectionPolygon(XYZ point)
        {
            var zeroPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            var polygon = (from line in IntersectionPolygon
                           select Line.CreateBound(zeroPlane.ProjectOnto(line.GetEndPoint(0)),
                               zeroPlane.ProjectOnto(line.GetEndPoint(1)))).ToList();

            point = zeroPlane.ProjectOnto(point);
            return polygon.IsPointInside(point);
        }

        /// <summary>
        /// Returns false for an element that is not part of this junction. endIndex selects the
        /// location line end, 0 or 1.
        /// </summary>
        public bool IsElementEndBelongsToIntersectionPolygon(BaseLinearAdvancedElement advancedWall, int endIndex)
        {
            if (!HasElement(advancedWall.Id))
                return false;

            var end = advancedWall.LocationLine.GetEndPoint(endIndex);
            // The end keeps its plan position but takes the intersection point's height, which is
            // the level where InitializeIntersectionPolygon placed its corners.
            end = new XYZ(end.X, end.Y, IntersectionPoint.Z);

            return IntersectionPolygon.IsPointInside(end);
        }

        public void AddIntersectionPoint(XYZ point)
        {
            // The list is created on the first call, which comes from the constructor.
            _includedIntersectionPoints ??= new List<XYZ>();
            _includedIntersectionPoints.Add(point);
            // Recomputed from every point collected so far, so adding points moves
            // IntersectionPoint. The polygon and the cached values are not rebuilt.
            IntersectionPoint = _includedIntersectionPoints.GetCenterPoint();
        }

        /// <summary>
        /// Appends to the shared list. UnionSolid and AngleInDegrees keep any values cached before
        /// the element was added.
        /// </summary>
        public void AddElement(BaseLinearAdvancedElement element) => _elements.Add(element);

        public bool HasElement(ElementId id) => Elements.Any(e => e.Id == id);

        /// <summary>
        /// True when at least one id is shared; an empty ids sequence gives false.
        /// </summary>
        public bool HasAnyElement(IEnumerable<ElementId> ids) =>
            new HashSet<ElementId>(Elements.Select(w => w.Id)).Overlaps(ids);

        /// <summary>
        /// Возвращает вектор, образованный линией элемента, направленный от точки пересечения
        /// </summary>
        public XYZ GetLocationVector(BaseLinearAdvancedElement element)
        {
            var e0 = element.LocationLine.GetEndPoint(0);
            var e1 = element.LocationLine.GetEndPoint(1);

            // Points from the end nearer the intersection toward the farther end, away from the
            // junction. If both ends are equally far, the vector runs from end 1 to end 0.
            XYZ vector = e0.DistanceTo(IntersectionPoint) < e1.DistanceTo(IntersectionPoint) ?
                (e1 - e0).Normalize() :
                (e0 - e1).Normalize();

            return vector;
        }

        /// <summary>
        /// Получает планарную грань на пересечении с прямой параллельной <paramref name="line"/>
        /// </summary>
        /// <param name="line">Линия, параллельно которой необходимо получить грани</param>
        /// <remarks>Если несколько граней - то выбирается та, у которой расстояние от начала линии до точки пересечения меньше</remarks>
        public PlanarFace GetOppositePlanarFaceForLine(Line line)
        {
            // Draws a horizontal probe line along the given line, lengthened on both sides by the
            // longest element length plus 10, at each face's center height. Every planar face of
            // every element solid that the probe hits is sorted by plan distance to the point
            // GetFurthestPoint returns. The face whose hit is farthest from that point is
            // returned, or null if the probe hits nothing.
            XYZ farthestPoint = IntersectionPoint.GetFurthestPoint(line);
            var faces = new List<PlanarFace>();
            // The margin lets the probe reach faces of every element, whichever end of the given
            // line they lie beyond.
            var maxLen = Elements.Max(w => w.LocationLine.Length) + 10;
            XYZ e0 = line.GetEndPoint(0) - (line.Direction * maxLen);
            XYZ e1 = line.GetEndPoint(1) + (line.Direction * maxLen);
            var intersectionGeoms = new List<PlanarFaceWithIntersectionPoint>();
            foreach (var wall in Elements)
            {
                foreach (var geom in wall.Solid.Faces)
                {
                    if (geom is PlanarFace planarFace)
                        faces.Add(planarFace);
                }
            }

            foreach (PlanarFace planarFace in faces)
            {
                var planarFaceCenter = planarFace.GetCenterPoint();
                var line0 = Line.CreateBound(
                    new XYZ(e0.X, e0.Y, planarFaceCenter.Z),
                    new XYZ(e1.X, e1.Y, planarFaceCenter.Z));
                // Only an Overlap result counts, and only the first hit point of each face is
                // kept.
                if (planarFace.Intersect(line0, out IntersectionResultArray results) == SetComparisonResult.Overlap)
                {
                    intersectionGeoms.Add(new PlanarFaceWithIntersectionPoint(planarFace, results[0].XYZPoint));
                }
            }

            // Both points are projected to Z = 0, so faces at different heights are ranked by plan
            // distance only.
            var zeroPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            intersectionGeoms.Sort((x1, x2) =>
                zeroPlane.ProjectOnto(x1.IntersectionPoint).DistanceTo(zeroPlane.ProjectOnto(farthestPoint)).CompareTo(
                    zeroPlane.ProjectOnto(x2.IntersectionPoint).DistanceTo(zeroPlane.ProjectOnto(farthestPoint))));
            // The sort is ascending, so Last is the hit farthest from farthestPoint.
            return intersectionGeoms.Any() ? intersectionGeoms.Last().PlanarFace : null;
        }

        private void InitializeSubDataByIntersectionType()
        {
            // Corner data needs exactly two elements, which GetIntersectionType also requires for
            // every Corner result.
            if (IntersectionType == IntersectionType.Corner && Elements.Count == 2)
                CornerData = new CornerData(this);
            if (IntersectionType == IntersectionType.Tshaped)
                TShapedData = new TShapedData(this);
            if (IntersectionType == IntersectionType.Cross)
                CrossData = new CrossData(this);
        }

        // Является ли заданная точка концом стены
        private static bool IsEndPoint(Line line, XYZ point, double tolerance)
        {
            // Distances are rounded to 4 decimals, matching the rounding of the tolerance passed
            // in by GetIntersectionType.
            return Math.Round(Math.Abs(line.GetEndPoint(0).DistanceTo(point)), 4) <= tolerance ||
                   Math.Round(Math.Abs(line.GetEndPoint(1).DistanceTo(point)), 4) <= tolerance;
        }

        /// <summary>
        /// Splits the line at the point into start→point and point→end. On false the result list is
        /// empty, not null.
        /// </summary>
        private static bool TryCut(Line line, XYZ point, out List<Line> result)
        {
            result = new List<Line>();

            // Проверка на то что точка принадлежит линии
            if (line.IsPointBelongs(point, false))
            {
                var line1 = line.GetEndPoint(0).TryCreateLine(point);
                var line2 = point.TryCreateLine(line.GetEndPoint(1));
                if (line1 != null && line2 != null)
                {
                    result.Add(line1);
                    result.Add(line2);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pairs a face with the point where the probe line hit it, so faces can be sorted by that
        /// point.
        /// </summary>
        private class PlanarFaceWithIntersectionPoint
        {
            public PlanarFaceWithIntersectionPoint(PlanarFace planarFace, XYZ intersectionPoint)
            {
                PlanarFace = planarFace;
                IntersectionPoint = intersectionPoint;
            }

            public PlanarFace PlanarFace { get; }

            public XYZ IntersectionPoint { get; }
        }
    }
}
