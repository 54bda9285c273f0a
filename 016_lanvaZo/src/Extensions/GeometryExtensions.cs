/*
 * Gathers the solids of a Revit element, optionally moved into host coordinates by a link
 * transform. Ordinary elements yield their fine-detail geometry, hidden parts included, kept only
 * where a solid has edges. Curtain walls instead yield one solid: the union of their mullions. By
 * default, the code first tries to replace that union with a vertical slab along the wall axis,
 * merged with the solids of elements joined at either wall end. If that attempt fails, the mullion
 * union is used. Results are produced lazily, so nothing is computed until the sequence is
 * enumerated.
 */
namespace lanvaZo.Extensions;

using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;

public static class GeometryExtensions
{
    /// <summary>
    /// One shared options instance for every geometry read. References are not computed because
    /// only the solids are used.
    /// </summary>
    private static readonly Options GeometryExtractionOptions = new Options
    {
        DetailLevel = ViewDetailLevel.Fine,
        ComputeReferences = false,    // Не нужны ссылки на грани
        IncludeNonVisibleObjects = true // Геометрия стен есть везде, но для некоторых объектов есть вариантная геометрия
    };

    public static IEnumerable<Solid> GetSolidsFromElement(
        this Element element,
        Transform? linkTransform = null,
        bool tryCalculateWallSolid = true)
    {
        // Curtain walls go through their mullions rather than the wall's own geometry.
        if (element is Wall wall && wall.CurtainGrid is { } curtainGrid)
        {
            foreach (var curtainWallSolid in GetCurtainWallSolids(wall, curtainGrid, linkTransform, tryCalculateWallSolid))
            {
                yield return curtainWallSolid;
            }
        }
        else
        {
            // Without a link, the identity transform keeps a single code path.
            var geometry = element
                .get_Geometry(GeometryExtractionOptions)
                .GetTransformed(linkTransform ?? Transform.Identity);

            foreach (var solid in ExtractSolids(geometry))
                yield return solid;
        }
    }
    
    private static IEnumerable<Solid> GetCurtainWallSolids(Wall wall, CurtainGrid curtainGrid, Transform? linkTransform, bool tryCalculateWallSolid)
    {
        // Mullions are looked up in the wall's own document, so for a linked wall they come from
        // the link and are then transformed.
        var allSolids = curtainGrid
            .GetMullionIds()
            .Select(id => wall.Document.GetElement(id))
            .SelectMany(element => ExtractSolids(element
                .get_Geometry(GeometryExtractionOptions)
                .GetTransformed(linkTransform ?? Transform.Identity)))
            .ToList();

        // No mullions with edges means the sequence is empty.
        if (!allSolids.Any())
        {
            yield break;
        }

        var baseSolid = GeometryUtils.GetUnionSolid(allSolids);

        if (!tryCalculateWallSolid)
        {
            yield return baseSolid;
            yield break;
        }
        
        // A null result from the slab attempt falls back to the plain mullion union.
        var calculatedCurtainWallSolid = TryCalculateCurtainWallSolid(wall, curtainGrid, baseSolid, linkTransform);
        
        if (calculatedCurtainWallSolid is not null)
        {
            yield return calculatedCurtainWallSolid;
        }
        else
        {
            yield return baseSolid;
        }
    }

    private static Solid? TryCalculateCurtainWallSolid(Wall wall, CurtainGrid curtainGrid, Solid baseSolid, Transform? linkTransform)
    {
        var modelLine = ((LocationCurve)wall.Location).Curve;

        // Moving the axis by the link transform keeps the slab in the same coordinates as the
        // mullion solids.
        if (linkTransform is not null)
        {
            modelLine = modelLine.CreateTransformed(linkTransform);
        }

        // Высота основания импоста относительно боттома стены
        var height = GetPointsFromSolid(baseSolid).Max(p => p.Z) - GetPointsFromSolid(baseSolid).Min(p => p.Z);

        // Slab width comes from the thickest mullion type. Types lacking the parameter give null,
        // and Max over nullable doubles skips those. The 50 mm default applies only when no
        // thickness is found. Example: thicknesses of 0.15 and 0.2 ft give 0.2, so the slab
        // extends 0.1 ft to each side of the axis.
        var mullionSizeYZ = curtainGrid
            .GetMullionIds()
            .Select(id => wall.Document.GetElement(wall.Document.GetElement(id)?.GetTypeId() ?? ElementId.InvalidElementId))
            .OfType<ElementType>()
            .Select(t => t.get_Parameter(BuiltInParameter.CURTAIN_WALL_MULLIONS_THICKNESS)?.AsDouble())
            .Max()
            ?? 50.MmToFt();

        var topOffSet = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();

        // Traced through the creator: the extrusion depth is (height + offset) + (-offset) =
        // height. The shift is -Z * (-offset) = +offset upward. With a height of 3 and an offset
        // of 0.5, a 3 ft slab starts 0.5 ft above the axis.
        var blank = CreateExtrusionSolidFromCurve(modelLine, mullionSizeYZ / 2, height + topOffSet, -topOffSet);
        if (blank is null)
            return null;

        // Элементы, присоединённые к основной стене с любого конца
        var touching = ((LocationCurve)wall.Location).get_ElementsAtJoin(0)
            .OfType<Element>()
            .Concat(((LocationCurve)wall.Location).get_ElementsAtJoin(1).OfType<Element>())
            .Where(e => e.Id != wall.Id) // исключаем саму стену
            .DistinctBy(e => e.Id);

        // Joined elements are read with tryCalculateWallSolid false. A joined curtain wall
        // therefore returns only its mullion union and does not recurse into its own neighbours.
        var allSolids = new List<Solid> { blank };

        // Получаем геометрию присоединённых элементов
        allSolids.AddRange(touching.SelectMany(
            e => GetSolidsFromElement(
                element: e,
                linkTransform: linkTransform,
                tryCalculateWallSolid: false)));

        // Объединяем все solids
        return GeometryUtils.GetUnionSolid(allSolids);
    }

    #region Solid creators

    /// <summary>
    /// Извлекает все "валидные" солиды из геометрического элемента,
    /// отфильтровывая те, у которых нет рёбер (например, пустые Solid).
    /// </summary>
    private static IEnumerable<Solid> ExtractSolids(GeometryElement geometry) =>
        geometry
            .OfType<Solid>()
            .Where(solid => solid.Edges.Size > 0); // фильтрация "пустых" солидов

    /// <summary>
    /// Flattens every edge loop of the face into one sequence of curves.
    /// </summary>
    public static IEnumerable<Curve> GetCurvesFromFace(this Face face) =>
        face.GetEdgesAsCurveLoops().SelectMany(curveLoop => curveLoop);

    /// <summary>
    /// A null solid gives an empty list. Otherwise the points come from the tessellated edges,
    /// which is enough to read the solid's Z extent.
    /// </summary>
    public static List<XYZ> GetPointsFromSolid(this Solid solid)
    {
        return solid is null
            ? new List<XYZ>()
            : solid.Edges
                .OfType<Edge>()
                .SelectMany(edge => edge.AsCurve().Tessellate())
                .Distinct()
                .ToList();
    }

    /// <summary>
    /// Builds a closed rectangle around the curve and extrudes it by topOffSet + botOffSet, then
    /// moves it down by botOffSet. Any exception turns into null.
    /// </summary>
    private static Solid? CreateExtrusionSolidFromCurve(Curve modelLine, double offSet, double topOffSet, double botOffSet)
    {
        try
        {
            // Создаю 2 кривые, смещенные относительно оси
            var curveLoop = new CurveLoop();
            curveLoop.Append(modelLine);

            // Two copies of the axis, offset to opposite sides in the horizontal plane.
            var curvesLoopBehind = CurveLoop.CreateViaOffset(curveLoop, offSet, XYZ.BasisZ);
            var curvesLoopForward = CurveLoop.CreateViaOffset(curveLoop, -offSet, XYZ.BasisZ);

            // Reversing one copy lets the four pieces join end to start into a closed loop.
            curvesLoopForward.Flip();

            // Создаю линии для замыкания получившегося в пространстве прямоугольника
            var curveForward = curvesLoopBehind.First();
            var curveCurrent = curvesLoopForward.First();

            // The two short sides close the rectangle between the offset copies.
            var firstLocationCurveForwardBehind = Line.CreateBound(curveForward.GetEndPoint(1), curveCurrent.GetEndPoint(0));
            var firstLocationCurveBehindCurrent = Line.CreateBound(curveCurrent.GetEndPoint(1), curveForward.GetEndPoint(0));

            // Каждая линия будет элементом кривой
            var curveLoopHelp = new CurveLoop();
            curveLoopHelp.Append(curveForward);
            curveLoopHelp.Append(firstLocationCurveForwardBehind);
            curveLoopHelp.Append(curveCurrent);
            curveLoopHelp.Append(firstLocationCurveBehindCurrent);

            // Создаю Solid
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { curveLoopHelp },
                XYZ.BasisZ,
                topOffSet + botOffSet);

            // Смещаю солид по вертикали
            var transform = Transform.CreateTranslation((solid.ComputeCentroid() - XYZ.BasisZ * botOffSet) - solid.ComputeCentroid());
            // The centroid cancels out, so the translation is just -BasisZ * botOffSet.
            return SolidUtils.CreateTransformed(solid, transform);
        }
        catch
        {
            // Any API failure becomes null so that the caller can fall back.
            return null;
        }
    }

    #endregion
}
