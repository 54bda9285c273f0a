/*
 * Builds the geometric description of a Revit column wrapped by AdvancedColumn: its main solid,
 * its bottom and top faces, a horizontal profile loop classified as circle, square or rectangle,
 * the profile sizes, the height in millimetres, a size label and the cross-section area.
 * TryGetGeometryData is the entry point and must run first. It fills the location, the symbol and
 * model solids, the faces, the work Solid, the profile, Height and DisplaySize in that order, and
 * each step reads fields set by the step before. The public helpers for planes, help lines, the
 * bigger-side vector and the outline read those fields and store their first result in private
 * fields, so later calls return that stored value.
 */
namespace elmeVio.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using ModPlusAPI.Windows;
    using Reinforcement.Common.Utils;
    using static RenbeRia.Utils.GeometryUtils;

    /// <summary>
    /// Класс геометрии колонны
    /// </summary>
    public class AdvancedColumnGeometry
    {
        /// <summary>
        /// Main solid taken from the family symbol geometry and placed with the instance transform;
        /// it is merged into the work solid only when symbol geometry is requested.
        /// </summary>
        private Solid _symbolSolid;
        /// <summary>
        /// Main solid from the instance's model geometry; the top and bottom faces come from its
        /// faces, and it is the work solid when symbol geometry is not used.
        /// </summary>
        private Solid _modelSolid;
        /// <summary>
        /// Centre lines spanning the two pairs of opposite sides; GetProfile sets them only in its
        /// branch for loops that IsRectangular rejects.
        /// </summary>
        private Line _firstMiddleLine;
        private Line _secondMiddleLine;
        /// <summary>
        /// Stored result of GetProfileBiggerSideNormalVector for the square, circle and middle-line
        /// cases.
        /// </summary>
        private XYZ _profileBiggestSideVector;
        /// <summary>
        /// Centre points and help lines stored on first request; the help lines keep the length
        /// given on that first call.
        /// </summary>
        private XYZ _topFaceCenterPoint;
        private XYZ _bottomFaceCenterPoint;
        private Line _topUpVerticalHelpLine;
        private Line _bottomDownVerticalHelpLine;
        /// <summary>
        /// Plane caches filled by the LongitudinalCenterPlane and TransverseCenterPlane properties.
        /// </summary>
        private Plane _longitudinalCenterPlane;
        private Plane _transverseCenterPlane;
        /// <summary>
        /// Downward-facing planar face of the model solid with the lowest centre; null until
        /// GetBottomAndTopFace finds one.
        /// </summary>
        private PlanarFace _bottomFace;
        private Plane _bottomPlane;
        /// <summary>
        /// Upward-facing planar face of the model solid with the highest centre.
        /// </summary>
        private PlanarFace _topFace;
        private Plane _topPlane;
        /// <summary>
        /// Bounding box read once with a null view, so it is in model coordinates and independent
        /// of any view.
        /// </summary>
        private BoundingBoxXYZ _bb;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="AdvancedColumnGeometry"/> class.
        /// </summary>
        /// <param name="advancedColumn"></param>
        public AdvancedColumnGeometry(AdvancedColumn advancedColumn)
        {
            AdvancedColumn = advancedColumn;
        }

        /// <summary>
        /// Колонна
        /// </summary>
        public AdvancedColumn AdvancedColumn { get; }

        /// <summary>
        /// Базовая точка колонны
        /// </summary>
        public LocationPoint LocationPoint { get; private set; }

        /// <summary>
        /// Солид колонны (при расчете армирования переопределяется)
        /// </summary>
        public Solid Solid { get; private set; }

        /// <summary>
        /// Контур профиля
        /// </summary>
        public CurveLoop ProfileCurveLoop { get; private set; }

        /// <summary>
        /// Тип профиля
        /// </summary>
        public ColumnProfileType ProfileType { get; private set; } = ColumnProfileType.Undefined;
        
        /// <summary>
        /// Первая длина прямоугольного профиля
        /// </summary>
        public double RectangularProfileFirstLength { get; private set; } = double.NaN;

        /// <summary>
        /// Вторая длина прямоугольного профиля 
        /// </summary>
        public double RectangularProfileSecondLength { get; private set; } = double.NaN;

        /// <summary>
        /// Радиус кругового профиля
        /// </summary>
        public double CircleProfileRadius { get; private set; } = double.NaN;

        /// <summary>
        /// Высота колонны
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Строка отображения размера профиля
        /// </summary>
        public string DisplaySize { get; private set; }

        /// <summary>
        /// Площадь сечения в мм2
        /// </summary>
        public double CrossSectionArea { get; private set; } = double.NaN;

        /// <summary>
        /// Плоскость продольной оси профиля
        /// </summary>
        public Plane LongitudinalCenterPlane =>
            _longitudinalCenterPlane ?? (_longitudinalCenterPlane = Plane.CreateByNormalAndOrigin(
                GetProfileBiggerSideNormalVector().CrossProduct(XYZ.BasisZ),
                GetCenterPoint(ProfileCurveLoop)));

        /// <summary>
        /// Плоскость вдоль наибольшей стороны профиля (по аналогии с большей стороной в арматурных кареках)
        /// </summary>
        public Plane TransverseCenterPlane =>
            _transverseCenterPlane ?? (_transverseCenterPlane = Plane.CreateByNormalAndOrigin(
                GetProfileBiggerSideNormalVector(),
                GetCenterPoint(ProfileCurveLoop)));

        /// <summary>
        /// Получить геометрию колонны
        /// </summary>
        /// <param name="useSymbolGeometry">Использовать геометрию внутренних элементов семейства</param>
        /// <param name="errorMessage">Сообщение в случае возникновения ошибки</param>
        /// <returns>True - если успешно</returns>
        public bool TryGetGeometryData(bool useSymbolGeometry, out string errorMessage)
        {
            // Any exception is shown in the exception box and the method returns false with a null
            // message, so a false result with no message means the error has already been shown to
            // the user.
            try
            {
                // The cast expects a point-based column; any other location type throws and ends
                // in the catch block.
                LocationPoint = (LocationPoint)AdvancedColumn.Column.Location;

                // Both solids are required whatever useSymbolGeometry says, because the faces come
                // from the model solid and the union needs both.
                _symbolSolid = GetMainSolid(GetAllSolids(true).ToList());
                _modelSolid = GetMainSolid(GetAllSolids(false).ToList());

                if (_symbolSolid == null || _modelSolid == null)
                {
                    // The message is a localized item looked up by key.
                    errorMessage = ModPlusAPI.Language.GetItem("e3");
                    return false;
                }

                // The faces must exist before ConstructWorkSolid, which cuts with their planes,
                // and before GetProfile, which uses their centres to place the slices.
                GetBottomAndTopFace();
                if (_bottomFace == null || _topFace == null)
                {
                    errorMessage = ModPlusAPI.Language.GetItem("e5");
                    return false;
                }

                Solid = ConstructWorkSolid(useSymbolGeometry);
                if (Solid == null)
                {
                    errorMessage = ModPlusAPI.Language.GetItem("e4");
                    return false;
                }

                // GetProfile slices Solid, so it has to run after the work solid is built.
                GetProfile();
                if (ProfileCurveLoop == null ||
                    ProfileType == ColumnProfileType.Undefined)
                {
                    errorMessage = ModPlusAPI.Language.GetItem("e6");
                    return false;
                }

                // Height is measured on the work Solid; the display-size call also sets
                // CrossSectionArea.
                Height = GetHeight();
                DisplaySize = GetProfileDisplaySizeAndCrossSectionArea();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                errorMessage = null;
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Применим ли заданный тип профиля
        /// </summary>
        /// <param name="profileType">Тип профиля</param>
        /// <returns>true - если применим</returns>
        public bool IsApplicableProfileType(ColumnProfileType profileType)
        {
            // Nothing is applicable while this column's profile is unknown, and an Undefined
            // request is never applicable.
            if (ProfileType == ColumnProfileType.Undefined ||
                profileType == ColumnProfileType.Undefined)
                return false;

            // A circular column accepts only Circle. A square or rectangular column accepts any
            // defined type, including Circle.
            switch (ProfileType)
            {
                case ColumnProfileType.Circle when profileType != ColumnProfileType.Circle:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Вектор, проходящий через длинную сторону профиля
        /// </summary>
        /// <returns>XYZ</returns>
        public XYZ GetProfileBiggerSideNormalVector()
        {
            // The square, circle and middle-line results are stored; the rectangular-loop branch
            // below returns without storing and is recomputed on each call.
            if (_profileBiggestSideVector == null)
            {
                switch (ProfileType)
                {
                    // For these types the direction is the X axis turned by the instance rotation
                    // about Z. For example, a rotation of π/2 gives the Y axis.
                    case ColumnProfileType.Square:
                    case ColumnProfileType.Circle:
                        var transform = Transform.CreateRotation(XYZ.BasisZ, LocationPoint.Rotation);
                        _profileBiggestSideVector = transform.OfVector(XYZ.BasisX);
                        break;
                    case ColumnProfileType.Rectangle:
                        // A loop that IsRectangular accepts yields the direction of its longest
                        // curve, or null if that curve is not a Line.
                        if (ProfileCurveLoop.IsRectangular(ProfileCurveLoop.GetPlane()))
                        {
                            var curves = ProfileCurveLoop.ToList();
                            curves.Sort((c1, c2) => c1.Length.CompareTo(c2.Length));
                            return (curves.LastOrDefault() as Line)?.Direction;
                        }

                        // Other rectangle loops use the longer of the two middle lines built by
                        // GetProfile.
                        _profileBiggestSideVector = _firstMiddleLine.Length > _secondMiddleLine.Length
                            ? _firstMiddleLine.Direction
                            : _secondMiddleLine.Direction;
                        break;
                    default:
                        // Undefined or any other type throws; inside TryGetGeometryData such an
                        // exception would be caught there.
                        throw new ArgumentOutOfRangeException(nameof(ProfileType));
                }
            }

            return _profileBiggestSideVector;
        }

        /// <summary>
        /// Вспомагательная вертикальная линия, идущая вверх
        /// </summary>
        /// <param name="centerPointOfTopFace">Центр верхней грани</param>
        /// <param name="length">Длина вспомагательной линии</param>
        /// <returns>Экземпляр <see cref="Line"/></returns>
        public Line GetTopUpVerticalHelpLine(out XYZ centerPointOfTopFace, double length = 1000)
        {
            // The out point is always the top face centre. The line is built once, and later calls
            // return it unchanged whatever length they pass.
            centerPointOfTopFace = GetTopFaceCenterPoint();
            // The length is added to Z in Revit internal units (feet) without conversion.
            return _topUpVerticalHelpLine ?? (_topUpVerticalHelpLine = Line.CreateBound(
                       centerPointOfTopFace,
                       new XYZ(
                           centerPointOfTopFace.X,
                           centerPointOfTopFace.Y,
                           centerPointOfTopFace.Z + length)));
        }

        /// <summary>
        /// Вспомагательная вертикальная линия, идущая вниз
        /// </summary>
        /// <param name="centerPointOfBottomFace">Центр нижней грани</param>
        /// <param name="length">Длина вспомагательной линии</param>
        /// <returns>Экземпляр <see cref="Line"/></returns>
        public Line GetBottomDownVerticalHelpLine(out XYZ centerPointOfBottomFace, double length = 1000)
        {
            // Mirrors the upward help line: it starts at the bottom face centre, goes down by
            // length in feet, and is built only once.
            centerPointOfBottomFace = GetBottomFaceCenterPoint();
            return _bottomDownVerticalHelpLine ?? (_bottomDownVerticalHelpLine = Line.CreateBound(
                       centerPointOfBottomFace,
                       new XYZ(
                           centerPointOfBottomFace.X,
                           centerPointOfBottomFace.Y,
                           centerPointOfBottomFace.Z - length)));
        }

        /// <summary>
        /// Плоскость верхней грани колонны (без учета ее наклона)
        /// </summary>
        /// <returns>Экземпляр <see cref="Plane"/></returns>
        public Plane GetTopPlane()
        {
            // Normal and origin come from the chosen top face, so the normal points up within the
            // 0.01 dot-product tolerance used when the face was picked.
            return _topPlane ?? (_topPlane = Plane.CreateByNormalAndOrigin(_topFace.FaceNormal, _topFace.Origin));
        }

        /// <summary>
        /// Плоскость нижней грани колонны (без учета ее наклона)
        /// </summary>
        /// <returns>Экземпляр <see cref="Plane"/></returns>
        public Plane GetBottomPlane()
        {
            // Same as the top plane, built from the bottom face, so its normal points down.
            return _bottomPlane ?? (_bottomPlane = Plane.CreateByNormalAndOrigin(_bottomFace.FaceNormal, _bottomFace.Origin));
        }

        /// <summary>
        /// Получить экстра контур
        /// </summary>
        /// <param name="transform">Трансформация</param>
        /// <returns>Экземпляр <see cref="Outline"/></returns>
        public Outline GetExtraOutline(Transform transform = null)
        {
            // The box is read on the first call and reused for every later transform.
            if (_bb == null)
                _bb = AdvancedColumn.Column.get_BoundingBox(null);
            // Only the two stored corners are mapped into the transform's local frame, not all
            // eight box corners.
            var min = transform == null ? _bb.Min : transform.Inverse.OfPoint(_bb.Min);
            var max = transform == null ? _bb.Max : transform.Inverse.OfPoint(_bb.Max);
            // The min–max diagonal is passed to GetExtended with 200 mm converted to feet, and the
            // outline spans the endpoints of the resulting line.
            Line line = Line.CreateBound(min, max).GetExtended(200.MmToFt());
            return new Outline(line.GetEndPoint(0), line.GetEndPoint(1));
        }

        /// <summary>
        /// Slices the work Solid at eleven heights and keeps the section faces found at each cut.
        /// The shortest-perimeter loop among them becomes ProfileCurveLoop. That loop is then
        /// classified and its sizes are set, and the middle lines are built when needed.
        /// </summary>
        private void GetProfile()
        {
            // Это будет делать плоскости пилонов каждые 10% от высоты. 

            var ptOnLine = _bottomFace.GetCenterPoint();
            // Only Z is taken from the top face centre, so hgt is the pure vertical distance. For
            // example, bottom centre Z = 0 and top Z = 10 ft give inc = 1 ft and cut levels 0, 1,
            // … 10 ft.
            var ptAtTop = new XYZ(ptOnLine.X, ptOnLine.Y, _topFace.GetCenterPoint().Z);
            var hgt = ptAtTop.DistanceTo(ptOnLine);
            var inc = hgt / 10;
            var appropriateProfiles = new List<CurveLoop>();

            // i runs from 0 to 10, so the first and last cuts lie on the bottom and top faces;
            // cuts that return null are skipped.
            for (var i = 0; i < 11; i++)
            {
                var pt = ptOnLine + XYZ.BasisZ * (inc * i);
                var pln = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, pt);
                // CutWithHalfSpace keeps the part on the positive side of a +Z plane, the part
                // above the cut, so the new section face has an outward normal of −Z at the cut
                // height.
                var slice = BooleanOperationsUtils.CutWithHalfSpace(Solid, pln);
                if (slice != null)
                {
                    foreach (Face f in slice.Faces)
                    {
                        // Only the section face at this cut is kept: it must be planar, its normal
                        // must be within 0.01 of −Z, and its origin must be within 0.01 ft of the
                        // cut height.
                        if (!(f is PlanarFace p) ||
                            Math.Abs(p.FaceNormal.DotProduct(XYZ.BasisZ) - -1) >= 0.01 ||
                            Math.Abs(p.Origin.Z - pt.Z) >= 0.01)
                            continue;

                        CurveLoop cl = null;
                        // A face with holes has several loops; the one with the largest exact
                        // length is kept.
                        foreach (var cLoop in p.GetEdgesAsCurveLoops())
                        {
                            if (cl == null)
                            {
                                cl = cLoop;
                            }
                            else
                            {
                                // use biggest profile
                                var cLoopExactLength = cLoop.GetExactLength();
                                if (cl.GetExactLength() < cLoopExactLength)
                                    cl = cLoop;
                            }
                        }

                        if (cl == null)
                            continue;
                        // Collinear segments are merged and the loop is reoriented; if rebuilding
                        // the loop fails, the unmerged loop is kept.
                        try
                        {
                            var cLoopCurvesMerged = cl.ToList();
                            cLoopCurvesMerged = GeometryUtils.MergeStraightLines(cLoopCurvesMerged);
                            GeometryUtils.Orient(cLoopCurvesMerged);
                            cl = CurveLoop.Create(cLoopCurvesMerged);
                        }
                        catch (Exception)
                        {
                            // ignore
                        }

                        // Every matching face adds one loop, so a cut through separate parts adds
                        // several candidates.
                        appropriateProfiles.Add(cl);
                    }
                }
            }

            if (appropriateProfiles.Any())
            {
                // The shortest perimeter across all cuts wins. For example, a shaft of 1.6 ft
                // perimeter under a wider 2.4 ft head gives the shaft section.
                ProfileCurveLoop = appropriateProfiles.OrderBy(l => l.GetExactLength()).FirstOrDefault();
                if (ProfileCurveLoop != null)
                {
                    // A loop made only of arcs is a circle, and its radius is read from the first
                    // arc; any mix with other curves falls through to the branches below.
                    if (ProfileCurveLoop.All(c => c is Arc))
                    {
                        // Круг
                        ProfileType = ColumnProfileType.Circle;
                        CircleProfileRadius = (ProfileCurveLoop.FirstOrDefault() as Arc)?.Radius ?? double.NaN;
                    }
                    else
                    {
                        if (ProfileCurveLoop.IsRectangular(ProfileCurveLoop.GetPlane()))
                        {
                            // Rectangle or Square
                            var dbRectDimensions = new List<double>
                            {
                                ProfileCurveLoop.GetRectangularHeight(ProfileCurveLoop.GetPlane()),
                                ProfileCurveLoop.GetRectangularWidth(ProfileCurveLoop.GetPlane())
                            };
                            // Square when four times one side equals the perimeter within 0.01 ft.
                            // For example, 1×1 ft gives 4 = 4 and Square, while 1×2 ft gives 4 or
                            // 8 against 6 and Rectangle.
                            var extCalcBase = dbRectDimensions.First() * 4;
                            ProfileType = Math.Abs(extCalcBase - ProfileCurveLoop.GetExactLength()) < 0.01
                                ? ColumnProfileType.Square
                                : ColumnProfileType.Rectangle;
                            // The first length is always the smaller side and the second the
                            // larger, whichever of height and width they came from.
                            RectangularProfileFirstLength = dbRectDimensions.Min();
                            RectangularProfileSecondLength = dbRectDimensions.Max();
                        }
                        else
                        {
                            // Rectangle
                            var curves = ProfileCurveLoop
                                .OrderByDescending(c => c.Length).ToList();
                            // This branch is for loops that IsRectangular rejects. It needs the
                            // longest line, a line parallel to it, and exactly two lines
                            // perpendicular to both; otherwise ProfileType stays Undefined and
                            // TryGetGeometryData reports a profile error.
                            var lineWithMaxLength = curves.FirstOrDefault() as Line;
                            if (lineWithMaxLength != null)
                            {
                                curves.RemoveAt(0);
                                var parallelLineWithMaxLength = curves.FirstOrDefault(l => l is Line line && line.IsParallelTo(lineWithMaxLength)) as Line;
                                if (parallelLineWithMaxLength != null)
                                {
                                    var rectLines = curves.Where(l =>
                                            l is Line line &&
                                            line.IsPerpendicularTo(lineWithMaxLength) &&
                                            line.IsPerpendicularTo(parallelLineWithMaxLength))
                                        .Cast<Line>()
                                        .ToList();
                                    if (rectLines.Count == 2)
                                    {
                                        var parallelLineCenterPoint = parallelLineWithMaxLength.GetCenterPoint();
                                        // The partner's midpoint is projected onto the longest
                                        // line, and the middle line runs from that foot to the
                                        // midpoint across the gap. For example, a line from (0,0)
                                        // along X and a partner midpoint at (2,0.5) give distance
                                        // 2, a foot at (2,0) and a length of 0.5.
                                        var distance = lineWithMaxLength.Direction.DotProduct(parallelLineCenterPoint - lineWithMaxLength.GetEndPoint(0));
                                        var newPointOnLineWithMaxLength = lineWithMaxLength.GetEndPoint(0) + lineWithMaxLength.Direction * distance;
                                        _firstMiddleLine = Line.CreateBound(newPointOnLineWithMaxLength, parallelLineCenterPoint);
                                        RectangularProfileFirstLength = _firstMiddleLine.Length;

                                        // The same projection across the two perpendicular lines
                                        // gives the other side length.
                                        parallelLineCenterPoint = rectLines[1].GetCenterPoint();
                                        distance = rectLines[0].Direction.DotProduct(parallelLineCenterPoint - rectLines[0].GetEndPoint(0));
                                        newPointOnLineWithMaxLength = rectLines[0].GetEndPoint(0) + rectLines[0].Direction * distance;
                                        _secondMiddleLine = Line.CreateBound(newPointOnLineWithMaxLength, parallelLineCenterPoint);
                                        RectangularProfileSecondLength = _secondMiddleLine.Length;
                                        // Square when both middle lines match within 0.01 ft.
                                        ProfileType = Math.Abs(_firstMiddleLine.Length - _secondMiddleLine.Length) < 0.01
                                            ? ColumnProfileType.Square
                                            : ColumnProfileType.Rectangle;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void GetBottomAndTopFace()
        {
            // The tolerance applies to the dot product of the face normal with Z, not to an angle.
            const double tolerance = 0.01;
            foreach (Face face in _modelSolid.Faces)
            {
                if (!(face is PlanarFace planarFace))
                    continue;

                var faceNormal = planarFace.FaceNormal;
                // Every planar face of the model solid is checked: up-facing faces compete for the
                // highest centre and down-facing faces for the lowest, and side faces are ignored.
                if (Math.Abs(faceNormal.DotProduct(XYZ.BasisZ) - 1) < tolerance)
                {
                    // top face
                    if (_topFace == null)
                        _topFace = planarFace;
                    else if (planarFace.GetCenterPoint().Z > _topFace.GetCenterPoint().Z)
                    {
                        _topFace = planarFace;
                    }
                }
                else if (Math.Abs(faceNormal.DotProduct(XYZ.BasisZ) - -1) < tolerance)
                {
                    // bottom face
                    if (_bottomFace == null)
                        _bottomFace = planarFace;
                    else if (planarFace.GetCenterPoint().Z < _bottomFace.GetCenterPoint().Z)
                    {
                        _bottomFace = planarFace;
                    }
                }
            }
        }

        /// <summary>
        /// A lazy sequence; callers materialize it with ToList, and a null geometry yields nothing.
        /// </summary>
        private IEnumerable<Solid> GetAllSolids(bool useSymbolGeometry)
        {
            // Fine detail without references and without invisible objects; the same options are
            // reused for the symbol geometry.
            var opt = new Options
            {
                ComputeReferences = false,
                DetailLevel = ViewDetailLevel.Fine,
                IncludeNonVisibleObjects = false
            };
            var columnGeometryObjects = AdvancedColumn.Column.get_Geometry(opt);
            if (columnGeometryObjects == null)
                yield break;

            // The symbol branch expands each GeometryInstance by fetching the symbol element's own
            // geometry and applying the instance transform; other top-level objects are ignored.
            if (useSymbolGeometry)
            {
                // only symbol geometry
                foreach (var geometryObject in columnGeometryObjects)
                {
                    // symbol geometry Id with model transformation
                    if (!(geometryObject is GeometryInstance instance))
                        continue;

                    var doc = instance.GetDocument();
                    var insSymGeom = doc.GetElement(instance.GetSymbolGeometryId().SymbolId).get_Geometry(opt);
                    foreach (var instObj in insSymGeom.GetTransformed(instance.Transform))
                    {
                        // Solids with zero volume are skipped in both branches.
                        if (instObj is Solid solid && solid.Volume > 0)
                            yield return solid;
                    }
                }
            }
            else
            {
                // only model geometry
                var modelGeometry = columnGeometryObjects.GetTransformed(Transform.Identity);
                if (modelGeometry == null)
                    yield break;
                foreach (var geometryObject in modelGeometry)
                {
                    if (geometryObject is Solid solid && solid.Volume > 0)
                        yield return solid;
                }
            }
        }

        /// <summary>
        /// Picks the solid whose longest straight edge is largest. For example, solids with 3 ft
        /// and 10 ft longest lines give the 10 ft one. A single solid is returned as is, and an
        /// empty list gives null, which the caller reports as an error.
        /// </summary>
        private Solid GetMainSolid(List<Solid> solids)
        {
            Solid mainSolid;
            if (solids.Count > 1)
            {
                // sort by longest edge length, the longest are in the last item
                var solidLongestEdgeData = new List<Tuple<Solid, double>>();
                foreach (var solid in solids)
                {
                    double longestEdgeLength = 0;
                    foreach (Edge edge in solid.Edges)
                    {
                        // Curved edges are not counted, so a solid with no straight edges scores
                        // 0.
                        if (edge.AsCurve() is Line line && line.Length > longestEdgeLength)
                            longestEdgeLength = line.Length;
                    }

                    solidLongestEdgeData.Add(new Tuple<Solid, double>(solid, longestEdgeLength));
                }

                solidLongestEdgeData.Sort((s1, s2) => s1.Item2.CompareTo(s2.Item2));

                mainSolid = solidLongestEdgeData.Last().Item1;
            }
            else
                mainSolid = solids.FirstOrDefault();

            return mainSolid;
        }

        private Solid ConstructWorkSolid(bool useSymbolGeometry)
        {
            if (useSymbolGeometry)
            {
                // The normals are reversed so that each cut keeps the side toward the column. The
                // top plane points down and keeps what lies below the top face; the bottom plane
                // points up and keeps what lies above the bottom face.
                var topScissionPlane =
                    Plane.CreateByNormalAndOrigin(_topFace.FaceNormal.Negate(), _topFace.Origin);
                var bottomScissionPlane =
                    Plane.CreateByNormalAndOrigin(_bottomFace.FaceNormal.Negate(), _bottomFace.Origin);

                // The model and symbol solids are joined, then trimmed between the model solid's
                // top and bottom faces.
                Solid solid = new List<Solid> { _modelSolid, _symbolSolid }.GetUnionSolid(false);
                solid = BooleanOperationsUtils.CutWithHalfSpace(solid, topScissionPlane);
                solid = BooleanOperationsUtils.CutWithHalfSpace(solid, bottomScissionPlane);
                
                return solid;
            }

            // Without symbol geometry the model solid itself is the work solid.
            return _modelSolid;
        }

        /// <summary>
        /// Collects the Z of tessellated points from every edge and every face loop of Solid. The
        /// height is max minus min, converted to millimetres and rounded to an integer with
        /// banker's rounding, so 2999.5 gives 3000 and 3000.5 gives 3000.
        /// </summary>
        private int GetHeight()
        {
            var zCoordinates = new List<double>();
            foreach (Edge edge in Solid.Edges)
            {
                zCoordinates.AddRange(edge.AsCurve().Tessellate().Select(xyz => xyz.Z));
            }

            foreach (var solidFace in Solid.Faces.OfType<Face>())
            {
                zCoordinates.AddRange(solidFace.GetEdgesAsCurveLoops().SelectMany(c => c.SelectMany(x => x.Tessellate())).Select(xyz => xyz.Z));
            }

            return (int)Math.Round((zCoordinates.Max() - zCoordinates.Min()).FtToMm(), MidpointRounding.ToEven);
        }

        private string GetProfileDisplaySizeAndCrossSectionArea()
        {
            switch (ProfileType)
            {
                case ColumnProfileType.Square:
                case ColumnProfileType.Rectangle:
                    List<double> lengths;
                    // When both lengths are NaN, the loop's segment lengths are used, and their
                    // min and max give the two sides.
                    if (double.IsNaN(RectangularProfileFirstLength) && double.IsNaN(RectangularProfileSecondLength))
                    {
                        lengths = ProfileCurveLoop.Cast<Line>().Select(l => l.Length).ToList();
                    }
                    else
                    {
                        lengths = new List<double> { RectangularProfileFirstLength, RectangularProfileSecondLength };
                    }

                    if (lengths.Any())
                    {
                        // Both sides are rounded to whole millimetres before the area is taken.
                        // For example, 299.9 and 600.2 mm give "300x600" and an area of 180000.
                        int widthInt = (int)Math.Round(lengths.Min().FtToMm(), MidpointRounding.ToEven);
                        int heightInt = (int)Math.Round(lengths.Max().FtToMm(), MidpointRounding.ToEven);
                        CrossSectionArea = Math.Round(widthInt * (double)heightInt, 0);
                        // DisplaySize is assigned here as well, and the caller stores the same
                        // returned string again.
                        return DisplaySize = $"{widthInt}x{heightInt}";
                    }

                    break;
                case ColumnProfileType.Circle:
                    // The radius of the first arc sets the diameter; for a 400 mm diameter the
                    // area is π·200² ≈ 125664.
                    var circleRadius = ProfileCurveLoop.Cast<Arc>().Select(a => a.Radius).FirstOrDefault();
                    if (!double.IsNaN(circleRadius))
                    {
                        int diameterInt = (int)Math.Round((circleRadius * 2).FtToMm(), MidpointRounding.ToEven);
                        CrossSectionArea = Math.Round(Math.PI * Math.Pow(diameterInt / 2.0, 2), 0);
                        return $"d{diameterInt}";
                    }

                    break;
            }

            // An Undefined type, or a case that found no data, gives an empty label and leaves
            // CrossSectionArea as NaN.
            return string.Empty;
        }

        /// <summary>
        /// The face centres are computed on first use and reused by the help-line methods.
        /// </summary>
        private XYZ GetTopFaceCenterPoint() => _topFaceCenterPoint ?? (_topFaceCenterPoint = _topFace.GetCenterPoint());

        private XYZ GetBottomFaceCenterPoint() => _bottomFaceCenterPoint ?? (_bottomFaceCenterPoint = _bottomFace.GetCenterPoint());

        /// <summary>
        /// The centre is taken from the points tessellated from every curve of the loop, through
        /// the list GetCenterPoint helper.
        /// </summary>
        private static XYZ GetCenterPoint(CurveLoop curveLoop)
        {
            return curveLoop.SelectMany(c => c.Tessellate()).ToList().GetCenterPoint();
        }
    }
}
