/*
 * Computes an oriented bounding box that encloses a set of selected Revit elements, possibly from
 * linked documents, with its axes taken from one chosen orienting element. GetBoundingBox derives
 * the orientation transform, fills the shared extraction context, gathers points per element
 * through a strategy picked by the selector, converts link points to host coordinates and fits min
 * and max in the box's local frame. The strategies differ in cost: Fast uses only bounding-box
 * corners, Balanced walks element geometry to a shallow instance depth, and HighDetail also walks
 * dependent family instances. SetContextParameter must run before point gathering, because the
 * selector reads the counts it stores.
 */
namespace mprViewIn3D.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using Model;

public class GeometryBoundsService
{
    /// <summary>
    /// Shared geometry options for every get_Geometry call here: no references and no hidden
    /// objects, so only visible geometry at medium detail contributes points.
    /// </summary>
    private static readonly Options GeometryOptions = new()
    {
        ComputeReferences = false,
        IncludeNonVisibleObjects = false,
        DetailLevel = ViewDetailLevel.Medium
    };

    /// <summary>
    /// Boundary options used to read room, area and space contours, so the longest segment is
    /// measured on the boundary centre line.
    /// </summary>
    private static readonly SpatialElementBoundaryOptions BoundaryOptions = new()
    {
        SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center
    };

    /// <summary>
    /// Geometry whose graphics style category is in this set is dropped by IsValidGeometryObject.
    /// The categories are given as raw BuiltInCategory integer values.
    /// </summary>
    private static readonly HashSet<BuiltInCategory> InvalidGraphicStyleCategories =
    [
        (BuiltInCategory)(-2000925),
        (BuiltInCategory)(-2001121)
    ];

    private readonly ElementPointExtractorProvider _extractorProvider = new();
    /// <summary>
    /// Per-instance context, overwritten by each GetBoundingBox call and read during that call's
    /// point extraction to choose a strategy per element.
    /// </summary>
    private readonly ExtractionStrategyContext _strategyContext = new();

    /// <summary>
    /// Returns null when the input is empty, no orientation transform can be built, or no points
    /// come out of any element; otherwise the box grows by 1 on every side in its local axes.
    /// </summary>
    public BoundingBoxXYZ GetBoundingBox(List<SelectedElementWrapper> elements, SelectedElementWrapper orientElement)
    {
        if (elements == null ||
            elements.Count == 0 ||
            orientElement == null)
            return null;

        // The orientation transform is built in the orienting element's own document coordinates.
        Transform transform = GetTransformFromElement(orientElement.Element);
        if (transform == null)
            return null;

        if (orientElement.ElementLinkInstance != null)
        {
            Transform linkTransform = orientElement.ElementLinkInstance.GetTotalTransform();
            // Multiplying link by local applies the element transform first and then the link
            // placement, so the box axes end up in host coordinates, the same frame as the
            // collected points.
            transform = linkTransform.Multiply(transform);
        }

        // Must run before GetElementHostPoints, because the family-instance count and the
        // identity-like flag set here decide each element's strategy.
        _strategyContext.SetContextParameter(elements, transform);

        List<XYZ> points = GetElementHostPoints(elements);
        return points.Count == 0
            ? null
            : CreateBoundingBox(points, transform, 1);
    }

    /// <summary>
    /// Собирает 3D-точки геометрии всех выбранных элементов.
    /// Если у <see cref="SelectedElementWrapper">обёртки</see> задан экземпляр связи,
    /// точки переводятся в <b>хост-координаты</b> через полный трансформ этого экземпляра связи.
    /// </summary>
    /// <param name="elementsWrappers">Обёртки выбранных элементов (могут быть в связанных документах).</param>
    /// <returns>Список точек в хост-координатах; пустой, если не удалось извлечь геометрию ни из одного элемента.</returns>
    private List<XYZ> GetElementHostPoints(List<SelectedElementWrapper> elementsWrappers)
    {
        var allPoints = new List<XYZ>();
        if (elementsWrappers == null ||
            elementsWrappers.Count == 0)
            return allPoints;

        foreach (SelectedElementWrapper elementWrapper in elementsWrappers) 
        {
            // A new strategy object is created for every element, so no state carries over between
            // elements.
            IExtractorStrategy strategy = _extractorProvider.GetExtractor(
                elementWrapper,
                _strategyContext);

            // Strategies return points in the coordinates of the element's own document; link
            // conversion happens once, just below.
            IList<XYZ> elementPoints = strategy.GetElementPoints(elementWrapper);
            
            if (elementPoints == null || elementPoints.Count == 0)
                continue;

            // Если элемент из связанного файла - трансформируем точки из локальных координат связанного файла в координаты хоста
            if (elementWrapper.ElementLinkInstance != null)
            {
                // For a link at (100,0,0) with no rotation, a link-local point (1,2,3) becomes
                // (101,2,3) in the host.
                Transform linkTransform = elementWrapper.ElementLinkInstance.GetTotalTransform();
                allPoints.AddRange(elementPoints.Select(point => linkTransform.OfPoint(point)));
            }
            else
            {
                allPoints.AddRange(elementPoints);
            }
        }

        return allPoints;
    }

    /// <summary>
    /// Recursive walker shared by the Balanced and HighDetail strategies; instanceTransform is the
    /// accumulated symbol-to-element transform applied to every point that is produced.
    /// </summary>
    private static List<XYZ> GetGeometryObjectPoints(
        GeometryObject geometryObject,
        Document elementDocument,
        int recursionDepth = 0,
        int recursionMaxDepth = 10,
        Transform instanceTransform = null)
    {
        var result = new List<XYZ>();

        // Filtered and too-deep objects yield an empty list rather than null, so callers can
        // always AddRange.
        if (!IsValidGeometryObject(geometryObject, elementDocument)
            || recursionDepth > recursionMaxDepth)
            return result;

        // Types not listed here, such as points or polylines, add nothing.
        switch (geometryObject)
        {
            case Solid solid:
                result.AddRange(GetPointsFromSolid(solid, instanceTransform));
                break;

            case Curve curve:
                result.AddRange(GetPointsFromCurve(curve, instanceTransform));
                break;

            case Mesh mesh:
                result.AddRange(GetPointsFromMesh(mesh, instanceTransform));
                break;

            case GeometryInstance geometryInstance:
                result.AddRange(GetPointsFromGeometryInstance(
                    geometryInstance, 
                    elementDocument, 
                    recursionDepth, 
                    recursionMaxDepth, 
                    instanceTransform));
                break;
        }

        return result;
    }

    /// <summary>
    /// Only a style whose category is in InvalidGraphicStyleCategories rejects the object; a
    /// missing style id, an id not found in the document, or a style without a category all keep
    /// it. The document must be the element's own, because the style id is resolved there.
    /// </summary>
    private static bool IsValidGeometryObject(GeometryObject geometryObject, Document elementDoc)
    {
        if (geometryObject == null ||
            elementDoc == null)
            return false;

        ElementId graphicsStyleId = geometryObject.GraphicsStyleId;
        if (graphicsStyleId == ElementId.InvalidElementId)
            return true;

        if (elementDoc.GetElement(graphicsStyleId) is not GraphicsStyle graphicsStyle)
            return true;

        Category graphicsStyleCategory = graphicsStyle.GraphicsStyleCategory;
        if (graphicsStyleCategory == null)
            return true;

        // ToBuiltInCategory maps the style category id to a BuiltInCategory so it can be looked up
        // in the set.
        BuiltInCategory bic = graphicsStyleCategory.Id.ToBuiltInCategory();
        return !InvalidGraphicStyleCategories.Contains(bic);
    }

    /// <summary>
    /// Produces two end points per edge, so a curved edge contributes only its ends and shared
    /// vertices appear more than once; duplicates do not affect the min/max fit.
    /// </summary>
    private static List<XYZ> GetPointsFromSolid(Solid solid, Transform instanceTransform = null)
    {
        var points = new List<XYZ>();
        if (solid == null)
            return points;

        Solid solidVolume = solid;
        // A solid with no edges is replaced by the first volume from SplitVolumes; if that fails,
        // the solid gives no points.
        if (solid.Edges.IsEmpty)
        {
            try
            {
                // Only the first split volume is used, so any further volumes contribute nothing.
                IList<Solid> solidsVolumes = SolidUtils.SplitVolumes(solid);
                if (solidsVolumes != null &&
                    solidsVolumes.Any())
                    solidVolume = solidsVolumes.First();
            }
            catch
            {
                return points;
            }
        }

        foreach (Edge edge in solidVolume.Edges)
        {
            points.Add(edge.AsCurve().GetEndPoint(0));
            points.Add(edge.AsCurve().GetEndPoint(1));
        }

        // Skipping the identity case avoids a needless copy of the list.
        if (instanceTransform != null &&
            !instanceTransform.IsIdentity)
            points = points
                .Select(instanceTransform.OfPoint)
                .ToList();

        return points;
    }

    /// <summary>
    /// Tessellate gives points along the whole curve, so the bulge of an arc is captured, not only
    /// its end points.
    /// </summary>
    private static List<XYZ> GetPointsFromCurve(Curve curve, Transform instanceTransform = null)
    {
        var points = new List<XYZ>();
        if (curve == null)
            return points;

        points = curve.Tessellate().ToList();

        if (instanceTransform != null && !instanceTransform.IsIdentity)
            points = points
                .Select(instanceTransform.OfPoint)
                .ToList();

        return points;
    }

    /// <summary>
    /// Mesh vertices are used as-is; triangles add no extra points.
    /// </summary>
    private static List<XYZ> GetPointsFromMesh(Mesh mesh, Transform instanceTransform = null)
    {
        var points = new List<XYZ>();
        if (mesh == null)
            return points;

        points = mesh.Vertices.ToList();

        if (instanceTransform != null && !instanceTransform.IsIdentity)
            points = points
                .Select(instanceTransform.OfPoint)
                .ToList();

        return points;
    }

    /// <summary>
    /// Chooses between symbol geometry, which is in the family's local coordinates, and instance
    /// geometry, which the API already returns placed by the instance transform.
    /// </summary>
    private static List<XYZ> GetPointsFromGeometryInstance(
        GeometryInstance geometryInstance,
        Document elementDocument,
        int recursionDepth = 0,
        int recursionMaxDepth = 10,
        Transform incomingTransform = null)
    {
        var points = new List<XYZ>();
        if (geometryInstance == null ||
            recursionDepth > recursionMaxDepth)
            return points;

        GeometryElement instanceGeometry;
        var hasSymbolGeometry = false;

        // If reading SymbolGeometry throws, hasSymbolGeometry stays false and the instance
        // geometry is tried instead; if that also throws, the instance gives no points.
        try
        {
            instanceGeometry = geometryInstance.SymbolGeometry;
            hasSymbolGeometry = instanceGeometry != null;

            if (instanceGeometry == null)
                instanceGeometry = geometryInstance.GetInstanceGeometry();
        }
        catch
        {
            try
            {
                instanceGeometry = geometryInstance.GetInstanceGeometry();
            }
            catch
            {
                return points;
            }
        }

        if (instanceGeometry == null)
            return points;

        // Only symbol geometry needs this instance's transform added. Outer times instance applies
        // the inner placement first, so a nested symbol point goes symbol, then instance, then
        // outer. Instance geometry is already placed, so only the incoming transform applies.
        Transform currentTransform = hasSymbolGeometry
            ? incomingTransform == null
                ? geometryInstance.Transform
                : incomingTransform.Multiply(geometryInstance.Transform)
            : incomingTransform;

        foreach (GeometryObject geometryObject in instanceGeometry)
        {
            // Children are walked at depth plus one. With the Balanced limit of 2, geometry inside
            // up to two nested instance levels is kept, and a third level is dropped.
            points.AddRange(GetGeometryObjectPoints(
                geometryObject, 
                elementDocument, 
                recursionDepth + 1, 
                recursionMaxDepth, 
                currentTransform));
        }

        return points;
    }

    /// <summary>
    /// Returns the eight corners of the element's model bounding box (view argument null), mapped
    /// through the box's own transform. It is the fallback for every strategy and returns an empty
    /// list when the element has no box.
    /// </summary>
    private static List<XYZ> GetBoundingBoxVertices(Element element)
    {
        if (element == null)
            return new List<XYZ>();

        BoundingBoxXYZ? box = element.get_BoundingBox(null);
        if (box == null)
            return new List<XYZ>();

        XYZ min = box.Min;
        XYZ max = box.Max;

        XYZ[] vertices =
        [
            new XYZ(min.X, min.Y, min.Z),
            new XYZ(min.X, min.Y, max.Z),
            new XYZ(min.X, max.Y, min.Z),
            new XYZ(min.X, max.Y, max.Z),
            new XYZ(max.X, min.Y, min.Z),
            new XYZ(max.X, min.Y, max.Z),
            new XYZ(max.X, max.Y, min.Z),
            new XYZ(max.X, max.Y, max.Z)
        ];

        // A bounding box may carry a non-identity transform, so the corners are mapped out of its
        // local frame rather than used raw.
        Transform bboxTransform = box.Transform ?? Transform.Identity;

        return vertices
            .Select(p => bboxTransform.OfPoint(p))
            .ToList();
    }

    /// <summary>
    /// Создаёт <see cref="BoundingBoxXYZ"/> с базисом (transform), согласованным с переданным трансформом.
    /// Точки переводятся в локальные координаты этого базиса, по ним находятся минимум и максимум.
    /// Отступ от крайних точек можно указать через параметр offset.
    /// <para/>
    /// Если предложенный трансформ вырожден/не конформен — используется только перенос в его начало.
    /// </summary>
    private static BoundingBoxXYZ CreateBoundingBox(
        List<XYZ> points,
        Transform transform,
        int offset = 0)
    {
        // Works in the box's local frame: every point is pulled back by the inverse transform, so
        // min and max are measured along the box axes rather than the world axes.
        if (points == null ||
            points.Count == 0 ||
            transform == null)
            return null;

        // A transform that fails the rigid-rotation checks keeps only its origin, which gives a
        // world-aligned box.
        Transform boxTransform = IsValidForBoundingBox(transform)
            ? transform
            : Transform.CreateTranslation(transform.Origin);

        Transform inverseTransform = boxTransform.Inverse;

        XYZ minPoint = null;
        XYZ maxPoint = null;

        // Example with identity axes: points (0,0,0) and (2,3,1) give min (0,0,0) and max (2,3,1);
        // with offset 1 the box becomes (-1,-1,-1) to (3,4,2).
        foreach (XYZ localPoint in points.Select(inverseTransform.OfPoint))
        {
            if (minPoint == null)
            {
                minPoint = localPoint; 
                maxPoint = localPoint;
            }
            else
            {
                minPoint = new XYZ(
                    Math.Min(minPoint.X, localPoint.X), 
                    Math.Min(minPoint.Y, localPoint.Y), 
                    Math.Min(minPoint.Z, localPoint.Z));

                maxPoint = new XYZ(
                    Math.Max(maxPoint.X, localPoint.X), 
                    Math.Max(maxPoint.Y, localPoint.Y), 
                    Math.Max(maxPoint.Z, localPoint.Z));
            }
        }

        // Cannot be reached with a non-empty list, but it keeps the method from building a box
        // with null corners.
        if (maxPoint == null ||
            minPoint == null)
            return null;

        // Min and Max are local coordinates; Transform places them in the model. Moving the origin
        // alone does not move the box in the model.
        var box = new BoundingBoxXYZ
        {
            Min = minPoint - new XYZ(offset, offset, offset), 
            Max = maxPoint + new XYZ(offset, offset, offset),
            Transform = boxTransform
        };

        return box;
    }

    /// <summary>
    /// The tolerance 1e-6 accepts lengths from about 0.999999 to 1.000001.
    /// </summary>
    private static bool IsUnitVector(XYZ vector)
    {
        return vector != null &&
               Math.Abs(vector.GetLength() - 1.0) < 1e-6;
    }

    /// <summary>
    /// Expects non-null vectors; callers pass basis vectors only.
    /// </summary>
    private static bool AreOrthogonal(XYZ a, XYZ b)
    {
        return Math.Abs(a.DotProduct(b)) < 1e-6;
    }

    /// <summary>
    /// Самый длинный сегмент контура. Длинная линия
    /// дает устойчивую ось.
    /// </summary>
    private static BoundarySegment GetLongestBoundarySegment(IList<BoundarySegment> segments)
    {
        if (segments == null ||
            segments.Count == 0)
            return null;

        // Starting at negative infinity lets the first segment with a curve win; on equal lengths
        // the earlier segment is kept.
        BoundarySegment best = null;
        double bestLength = double.NegativeInfinity;

        foreach (BoundarySegment boundarySegment in segments)
        {
            Curve boundarySegmentCurve = boundarySegment?.GetCurve();
            if (boundarySegmentCurve == null)
                continue;

            double length = boundarySegmentCurve.Length;
            if (length > bestLength)
            {
                bestLength = length;
                best = boundarySegment;
            }
        }

        return best;
    }
    
    /// <summary>
    /// Получает трансформ (ориентацию рабочей плоскости) для произвольного элемента Revit,
    /// пригодный для построения <see cref="BoundingBoxXYZ"/>.
    /// </summary>
    private static Transform GetTransformFromElement(Element element)
    {
        // Elements without usable orientation take their bounding-box frame. The rest are oriented
        // by family placement, spatial boundary, or location, each flattened to a horizontal X
        // axis by BuildTransform. A null element falls through to the identity transform.
        return IsOrientationlessElement(element)
            ? GetPlacementTransform(element)
            : element switch
            {
                FamilyInstance familyInstance => GetFamilyInstanceTransform(familyInstance),
                SpatialElement spatialElement => GetSpatialElementTransform(spatialElement),
                _ => GetTransformByLocation(element)
            };
    }

    /// <summary>
    /// Элемент без собственной ориентации: у него нет <c>LocationCurve</c>,
    /// а <c>LocationPoint.Rotation</c> отсутствует либо при обращении к нему
    /// возникает <see cref="Autodesk.Revit.Exceptions.InvalidOperationException"/>.
    /// <para/>
    /// Вызывается <b>первой</b> в цепочке <see cref="GetTransformFromElement"/>.
    /// </summary>
    private static bool IsOrientationlessElement(Element element)
    {
        switch (element?.Location)
        {
            // LocationCurve → есть направление (стены, линии и т.п.)
            case LocationCurve:
                return false;
            case LocationPoint locationPoint:
            {
                try
                {
                    // The read is done only to see whether it throws; its value is not used.
                    _ = locationPoint.Rotation;
                    return false;
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    return true;
                }
            }
            default:
                return true;
        }
    }

    /// <summary>
    /// Трансформ ограничивающего бокса элемента, а если его нет — единичный трансформ.
    /// </summary>
    private static Transform GetPlacementTransform(Element element)
    {
        // A box without its own transform, or a missing box, yields the identity, that is, world
        // axes at the world origin.
        BoundingBoxXYZ? box = element?.get_BoundingBox(null);
        return box?.Transform ?? Transform.Identity;
    }

    /// <summary>
    /// <b>Transform</b> (базис), соответствующий геометрии <see cref="FamilyInstance"/>.<br/>
    /// Базис собирается из <c>Transform.BasisX</c> и origin размещения.
    /// </summary>
    private static Transform GetFamilyInstanceTransform(FamilyInstance familyInstance)
    {
        if (familyInstance == null)
            return null;

        // Only the placement BasisX is used, so any tilt of the family is dropped and the box
        // stays upright around Z.
        Transform placement = familyInstance.GetTransform();
        return placement == null
            ? null
            : BuildTransform(placement.Origin, placement.BasisX);
    }

    /// <summary>
    /// Для пространственных элементов (Area, Room, Space) ориентация берётся
    /// по самому длинному сегменту внешнего контура границ элемента.
    /// </summary>
    private static Transform GetSpatialElementTransform(SpatialElement spatialElement)
    {
        if (spatialElement == null)
            return null;

        // The first contour is treated as the outer boundary; later loops are ignored.
        IList<IList<BoundarySegment>> contours = spatialElement.GetBoundarySegments(BoundaryOptions);
        if (contours == null || contours.Count == 0)
            return null;

        IList<BoundarySegment> outer = contours.FirstOrDefault();
        if (outer == null || outer.Count == 0)
            return null;

        BoundarySegment segment = GetLongestBoundarySegment(outer);
        if (segment == null)
            return null;

        // Only the longest segment sets the direction, so a room with one long wall is oriented
        // along that wall.
        Curve curve = segment.GetCurve();

        XYZ direction;
        XYZ origin;
        // For a line the exact direction is used. For another curve the chord is used: an arc from
        // (0,0,0) to (4,0,0) gives direction (4,0,0) and origin (2,0,0).
        if (curve is Line line)
        {
            direction = line.Direction;
            origin = line.Origin;
        }
        else
        {
            XYZ start = curve.GetEndPoint(0);
            XYZ end = curve.GetEndPoint(1);
            direction = end - start;
            origin = (start + end).Multiply(0.5);
        }

        return BuildTransform(origin, direction);
    }

    /// <summary>
    /// Fallback для остальных типов элементов — по их <c>Location</c>.
    /// </summary>
    private static Transform GetTransformByLocation(Element element)
    {
        if (element == null)
            return null;

        XYZ direction;
        XYZ origin;

        // Curves give their own direction, and points give a horizontal direction from their
        // rotation angle; any other location type gives null, which makes GetBoundingBox return
        // null.
        switch (element.Location)
        {
            // A straight location curve is matched first so its Direction can be used directly.
            case LocationCurve locationCurve
                when locationCurve.Curve is Line hostLine:
                direction = hostLine.Direction;
                origin = hostLine.Origin;
                break;
            // For a non-line curve the chord from the start point to the end point and its
            // midpoint stand in for the direction and origin.
            case LocationCurve locationCurve:
                direction = locationCurve.Curve.GetEndPoint(1) - locationCurve.Curve.GetEndPoint(0);
                origin = (locationCurve.Curve.GetEndPoint(1) + locationCurve.Curve.GetEndPoint(0)).Multiply(0.5);
                break;

            case LocationPoint locPoint:
                try
                {
                    // Rotation is an angle in radians about Z: π/2 gives direction (0,1,0).
                    var rotation = locPoint.Rotation;
                    direction = new XYZ(Math.Cos(rotation), Math.Sin(rotation), 0).Normalize();
                    origin = locPoint.Point;
                }
                catch
                {
                    return null;
                }
                break;

            default:
                return null;
        }

        return BuildTransform(origin, direction);
    }

    /// <summary>
    /// Строит базис из направления: <c>BasisZ = Z</c>,
    /// <c>BasisX</c> — единичный горизонтальный вектор по направлению элемента. 
    /// </summary>
    private static Transform BuildTransform(XYZ origin, XYZ direction)
    {
        // Zero-length directions have no orientation, so they yield null and not a degenerate
        // basis.
        if (direction == null ||
            direction.GetLength() < 1e-6 ||
            origin == null)
            return null;

        var t = Transform.Identity;
        // Only the horizontal part of the direction is kept below: (1,0,1) is treated like
        // (1,0,0).
        XYZ d = direction.Normalize();

        // Горизонтальная составляющая направления
        var horizontalComponent = new XYZ(d.X, d.Y, 0);

        // Элемент вертикальный — используем базовый BasisZ
        if (Math.Abs(Math.Abs(d.DotProduct(XYZ.BasisZ)) - 1.0) < 1e-6 || 
            horizontalComponent.GetLength() < 1e-6)
        {
            // A vertical direction has no horizontal heading, so the result keeps world axes and
            // only moves to the origin.
            t.Origin = origin;
            return t;
        }

        // In the result, BasisX is the horizontal heading, BasisY is Z crossed with the heading
        // and BasisZ is world Z. For direction (1,1,0) this gives BasisX (0.707,0.707,0) and
        // BasisY (-0.707,0.707,0), a right-handed frame.
        XYZ xAxis = XYZ.BasisZ;
        XYZ yAxis = horizontalComponent.Normalize();
        XYZ zAxis = xAxis.CrossProduct(yAxis).Normalize();

        t.Origin = origin;
        // The local variable names do not match the basis slots they fill: yAxis goes to BasisX,
        // zAxis to BasisY and xAxis to BasisZ.
        t.BasisX = yAxis;
        t.BasisY = zAxis;
        t.BasisZ = xAxis;
        return IsValidForBoundingBox(t)
            ? t
            : null;
    }

    /// <summary>
    /// Проверяет, что
    ///       <c>transform.IsConformal</c>,
    ///       <c>!transform.HasReflection</c>,
    ///       <c>transform.Determinant ≈ 1.0</c>,
    ///       <c>transform.BasisX, BasisY, BasisZ</c> <c>— единичные и взаимно ортогональны</c>.
    /// </summary>
    private static bool IsValidForBoundingBox(Transform transform)
    {
        if (transform == null)
            return false;

        if (!transform.IsConformal)
            return false;

        if (transform.HasReflection)
            return false;

        // A determinant near 1 also rules out scaled transforms, which would stretch the box
        // extents.
        double det = transform.Determinant;
        if (Math.Abs(det - 1.0) >1e-6)
            return false;

        if (!IsUnitVector(transform.BasisX))
            return false;

        if (!IsUnitVector(transform.BasisY))
            return false;

        if (!IsUnitVector(transform.BasisZ))
            return false;

        if (!AreOrthogonal(transform.BasisX, transform.BasisY))
            return false;

        if (!AreOrthogonal(transform.BasisY, transform.BasisZ))
            return false;

        if (!AreOrthogonal(transform.BasisZ, transform.BasisX))
            return false;

        return true;
    }

    /// <summary>
    /// Сборка точек геометрии для одного выбранного пользователем элемента.
    /// </summary>
    public interface IExtractorStrategy
    {
        /// <summary>
        /// Implementations return points in the element's own document coordinates and fall back to
        /// bounding-box corners when geometry gives nothing.
        /// </summary>
        IList<XYZ> GetElementPoints(SelectedElementWrapper rootElementWrapper);
    }

    /// <summary>
    /// Возможные стратегии построения точек 3D-геометрии элемента модели.
    /// <para/>
    /// - Быстрая стратегия (<see cref="Fast"/>) — для больших моделей;
    /// - Сбалансированная стратегия (<see cref="Balanced"/>) — баланс между точностью и быстродействием; 
    /// - Высокая детализация (<see cref="HighDetail"/>) — максимум точек из геометрии элемента.
    /// </summary>
    public enum StrategyType
    {
        Fast,
        Balanced,
        HighDetail
    }

    /// <summary>
    /// Selection-wide facts that SelectStrategy reads to pick a strategy for each element.
    /// </summary>
    public class ExtractionStrategyContext
    {
        /// <summary>
        /// Set by SetContextParameter but not read elsewhere in this file.
        /// </summary>
        public int TotalCount { get; set; }

        public int FamilyInstanceCount { get; set; }

        /// <summary>
        /// True when the box axes are world Z plus horizontal axes aligned with world X or Y.
        /// </summary>
        public bool OrientTransformIsIdentityLike { get; set; }

        /// <summary>
        /// These two thresholds split family-instance counts into three bands: up to 10 gives
        /// HighDetail, 11 to 20 gives Balanced, and above 20 gives Fast.
        /// </summary>
        public int ManyFamilyInstancesBalancedThreshold { get; set; } = 10;
        public int ManyFamilyInstancesFastThreshold { get; set; } = 20;
        
        public bool IsValid { get; set; }

        public void SetContextParameter(IList<SelectedElementWrapper> elementWrappers, Transform orientTransform)
        {
            // An invalid context makes SelectStrategy return Balanced for every element.
            if (elementWrappers == null ||
                orientTransform == null)
            {
                IsValid = false;
                return;
            }

            TotalCount = elementWrappers?.Count ?? 0;

            // Counts over the whole selection, so every family instance in one call gets the same
            // strategy.
            FamilyInstanceCount = elementWrappers?.Count(wrappers => wrappers.Element is FamilyInstance) ?? 0;

            OrientTransformIsIdentityLike = IsIdentityLikeTransform(orientTransform);

            IsValid = true;
        }

        // Защищает от неверных или некорректных трансформов
        private static bool IsIdentityLikeTransform(Transform t, double eps = 1e-6)
        {
            // Accepts axis swaps and quarter turns about Z: BasisX (0,1,0) with BasisY (-1,0,0)
            // passes, while a 45° turn fails.
            if (t == null)
                return false;

            // BasisZ must match world Z within eps on all three components.
            if (!IsAlmostEqual(t.BasisZ, XYZ.BasisZ, eps))
                return false;

            if (Math.Abs(t.BasisX.Z) > eps)
                return false;

            if (Math.Abs(t.BasisY.Z) > eps)
                return false;

            if (!IsAxisAligned(t.BasisX, eps))
                return false;

            if (!IsAxisAligned(t.BasisY, eps))
                return false;

            if (Math.Abs(t.BasisX.DotProduct(t.BasisY)) > eps)
                return false;

            return true;
        }

        private static bool IsAxisAligned(XYZ v, double eps)
        {
            if (v == null)
                return false;

            double ax = Math.Abs(v.X);
            double ay = Math.Abs(v.Y);

            // True when the vector lies along ±X or ±Y within eps; it does not check Z, which the
            // caller tests separately.
            return (Math.Abs(ax - 1.0) < eps && ay < eps) ||
                   (Math.Abs(ay - 1.0) < eps && ax < eps);
        }

        private static bool IsAlmostEqual(XYZ a, XYZ b, double eps)
        {
            return Math.Abs(a.X - b.X) < eps && Math.Abs(a.Y - b.Y) < eps && Math.Abs(a.Z - b.Z) < eps;
        }
    }

    /// <summary>
    /// Предоставляет стратегию извлечения точек элемента модели в зависимости
    /// от его типа и контекста обработки.
    /// </summary>
    internal class ElementPointExtractorProvider
    {
        /// <summary>
        /// Picks the strategy type for the element and returns a new instance of it.
        /// </summary>
        public IExtractorStrategy GetExtractor(
            SelectedElementWrapper elementWrapper, 
            ExtractionStrategyContext strategyContext)
        {
            StrategyType strategyType = ExtractionStrategySelector.SelectStrategy(
                elementWrapper, 
                strategyContext);

            return CreateExtractor(strategyType); 
        }

        private static IExtractorStrategy CreateExtractor(StrategyType strategyType)
        {
            return strategyType switch
            {
                StrategyType.Fast => new FastExtractorStrategy(),
                StrategyType.Balanced => new BalancedExtractorStrategy(),
                StrategyType.HighDetail => new HighDetailExtractorStrategy(),
                _ => throw new ArgumentOutOfRangeException(nameof(strategyType), strategyType, null)
            };
        }
    }
    
    /// <summary>
    /// Выбирает подходящую стратегию сбора точек геометрии для конкретного элемента
    /// с учётом производительности и ориентации трансформации.
    /// </summary>
    internal class ExtractionStrategySelector
    {
        public static StrategyType SelectStrategy(SelectedElementWrapper elementWrapper, ExtractionStrategyContext strategyContext)
        {
            // Missing inputs default to the middle strategy.
            if (elementWrapper == null ||
                strategyContext == null ||
                !strategyContext.IsValid)
                return StrategyType.Balanced;

            Element element = elementWrapper.Element;
            switch (element)
            {
                // Чем больше выбрано экземпляров семейств, тем проще стратегия сбора точек
                case FamilyInstance fi:
                {
                    // With the default thresholds, 15 selected family instances give Balanced for
                    // each of them, and 25 give Fast.
                    if (strategyContext.FamilyInstanceCount <= strategyContext.ManyFamilyInstancesBalancedThreshold)
                        return StrategyType.HighDetail;

                    if (strategyContext.FamilyInstanceCount > strategyContext.ManyFamilyInstancesBalancedThreshold &&
                        strategyContext.FamilyInstanceCount <= strategyContext.ManyFamilyInstancesFastThreshold)
                    {
                        return StrategyType.Balanced;
                    }

                    if (strategyContext.FamilyInstanceCount > strategyContext.ManyFamilyInstancesFastThreshold)
                        return StrategyType.Fast;
                }
                    break;
            }

            // Non-family elements get Fast only when the box axes line up with the world axes.
            return strategyContext.OrientTransformIsIdentityLike
                ? StrategyType.Fast
                : StrategyType.Balanced;
        }
    }

    /// <summary>
    /// Cheapest option: eight bounding-box corners per element, with no geometry walk.
    /// </summary>
    internal class FastExtractorStrategy : IExtractorStrategy
    {
        public IList<XYZ> GetElementPoints(SelectedElementWrapper rootElementWrapper)
        {
            return GetBoundingBoxVertices(rootElementWrapper.Element);
        }
    }
    
    internal class BalancedExtractorStrategy : IExtractorStrategy
    {
        public IList<XYZ> GetElementPoints(SelectedElementWrapper rootElementWrapper)
        {
            var points = new List<XYZ>();
            if (rootElementWrapper == null)
                return points;

            GeometryElement geometry;
            try
            {
                // The first pass gives no transform, so top-level geometry is taken in element
                // coordinates; nested instances add their own transforms as the walk descends.
                geometry = rootElementWrapper.Element.get_Geometry(GeometryOptions);
                if (geometry == null || 
                    !geometry.Any())
                {
                    // Elements without geometry, or whose geometry cannot be read, fall back to
                    // their bounding-box corners.
                    return GetBoundingBoxVertices(rootElementWrapper.Element);
                }
            }
            catch (Exception)
            {
                return GetBoundingBoxVertices(rootElementWrapper.Element);
            }

            foreach (GeometryObject geometryObject in geometry)
            {
                // The depth limit of 2 keeps the walk shallow compared with the default of 10 used
                // by HighDetail.
                points.AddRange(GetGeometryObjectPoints(
                    geometryObject, 
                    rootElementWrapper.ElementDocument, 
                    0, 
                    2));
            }

            return points.Count != 0
                ? points
                : GetBoundingBoxVertices(rootElementWrapper.Element);
        }
    }
    
    /// <summary>
    /// Collects geometry from the root element and from the family instances that depend on it, so
    /// attached family instances widen the box.
    /// </summary>
    internal class HighDetailExtractorStrategy : IExtractorStrategy
    {
        public IList<XYZ> GetElementPoints(SelectedElementWrapper rootElementWrapper)
        {
            var allPoints = new List<XYZ>();
            if (rootElementWrapper == null)
                return allPoints;

            // The lazy traversal is materialized before any geometry is read.
            List<Element> dependentFamilyInstances = CollectDependentFamilyInstances(rootElementWrapper).ToList();
            foreach (Element dependentElement in dependentFamilyInstances)
            {
                // Dependents are resolved in the root's document, so for a linked root all points
                // stay in link coordinates until GetElementHostPoints converts them.
                allPoints.AddRange(GetGeometryElementPoints(dependentElement, rootElementWrapper.ElementDocument));
            }

            // Each element already falls back to its own box corners, so reaching the root
            // fallback needs elements that give neither geometry points nor a box.
            return allPoints.Count != 0
                ? allPoints
                : GetBoundingBoxVertices(rootElementWrapper.Element);
        }
        
        /// <summary>
        /// Breadth-first walk over dependent family instances. The root is yielded first at depth
        /// 0, and children are expanded only up to maxDepth.
        /// </summary>
        private static IEnumerable<Element> CollectDependentFamilyInstances(SelectedElementWrapper rootElementWrapper, int maxDepth = 10)
        {
            if (rootElementWrapper == null)
                yield break;

            Document doc = rootElementWrapper.ElementDocument;

            var filter = new ElementClassFilter(typeof(FamilyInstance));
            // Ids are marked visited when queued, so an instance reachable through several parents
            // is yielded once and cycles end.
            var visited = new HashSet<ElementId>();
            var queue = new Queue<(Element, int)>();
            
            visited.Add(rootElementWrapper.Element.Id);
            queue.Enqueue((rootElementWrapper.Element, 0));

            while (queue.Count > 0)
            {
                (Element current, int depth) = queue.Dequeue();
                // The current element is yielded before its children are looked up, so elements at
                // maxDepth are still returned.
                yield return current;

                if (depth >= maxDepth)
                    continue;

                ICollection<ElementId> dependentIds;
                try
                {
                    // An element whose dependents cannot be read is still returned; only its
                    // children are skipped.
                    dependentIds = current.GetDependentElements(filter);
                }
                catch
                {
                    continue;
                }
                
                foreach (ElementId dependentId in dependentIds)
                {
                    if (!visited.Add(dependentId))
                        continue;

                    // Ids that do not resolve in the document are skipped but stay marked as
                    // visited.
                    Element dependentElement = doc.GetElement(dependentId);
                    if (dependentElement != null)
                        queue.Enqueue((dependentElement, depth + 1));
                }
            }
        }

        private static List<XYZ> GetGeometryElementPoints(Element element, Document elementDocument)
        {
            var points = new List<XYZ>();
            if (element == null)
                return points;

            GeometryElement geometry;
            try
            {
                // Read failures and empty geometry fall back to bounding-box corners for this
                // element only.
                geometry = element.get_Geometry(GeometryOptions);
                if (geometry == null || 
                    !geometry.Any())
                    return GetBoundingBoxVertices(element);
            }
            catch
            {
                return GetBoundingBoxVertices(element);
            }

            foreach (GeometryObject geometryObject in geometry)
            {
                // Uses the default depth limit of 10 and no starting transform.
                points.AddRange(GetGeometryObjectPoints(
                    geometryObject, 
                    elementDocument));
            }

            return points;
        }
    }
}
