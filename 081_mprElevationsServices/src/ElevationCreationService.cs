/*
 * Places Revit spot elevations in the active view on elements the user selected, which may sit in
 * linked models. The constructor captures the active view, its up and right directions and two
 * geometry option sets. Process opens a transaction, gives the view a sketch plane, asks the user
 * for a point and calls GetGeometryObjects. That method picks horizontal faces, edges or lines per
 * element kind, keeps the top and/or bottom ones nearest that point, and rewrites linked
 * references through ProcessReference. Process then creates one spot elevation per distinct Z,
 * with a leader ending at the picked point.
 */
namespace mprElevations.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using mprElevations.Models;
    using mprElevations.ViewModels;
    using Application = Autodesk.Revit.ApplicationServices.Application;

    /// <summary>
    /// Сервис для создания высотных отметок
    /// </summary>
    public class ElevationCreationService
    {
        /// <summary>
        /// The view and both directions are read once in the constructor, so every later call works
        /// against the view that was active when the service was built.
        /// </summary>
        private readonly Document _doc;
        private readonly View _activeView;
        private readonly UIDocument _uiDoc;
        private readonly MainContext _context;
        /// <summary>
        /// Faces whose normal is parallel to this direction count as horizontal for the face
        /// filters below.
        /// </summary>
        private readonly XYZ _upDirection;
        /// <summary>
        /// Lines and edges must be parallel to this direction to be used, which keeps only geometry
        /// running across the view.
        /// </summary>
        private readonly XYZ _rightDirection;
        /// <summary>
        /// Geometry read with this set is limited to what the active view shows and carries
        /// references, which NewSpotElevation needs.
        /// </summary>
        private readonly Options _options;
        /// <summary>
        /// Also includes non-visible objects. It is used only where Line geometry is read: MEP
        /// curve axes, detail lines and model lines.
        /// </summary>
        private readonly Options _optionsWithNonVisibleObjects;

        public ElevationCreationService(UIDocument uiDoc, MainContext context)
        {
            _doc = uiDoc.Document;
            _uiDoc = uiDoc;
            _context = context;
            _activeView = _doc.ActiveView;
            _upDirection = _activeView.UpDirection;
            _rightDirection = _activeView.RightDirection;
            _options = new Options { View = _activeView, ComputeReferences = true };
            _optionsWithNonVisibleObjects = new Options
            {
                ComputeReferences = true,
                View = uiDoc.ActiveGraphicalView,
                IncludeNonVisibleObjects = true
            };
        }

        /// <summary>
        /// Выполнение
        /// </summary>
        /// <param name="listElements">Список элементов выбранных пользователем</param>
        public void Process(List<ElementWrapper> listElements)
        {
            // Falls back to a fixed transaction name when no localized plugin name is available.
            string transactionName = Language.GetPluginLocalName(ModPlusConnector.Instance);
            if (string.IsNullOrEmpty(transactionName))
                transactionName = @"CreateElevations";
            using (Transaction transaction = new Transaction(_doc, transactionName))
            {
                transaction.Start();
                // The plane passes through the view origin with the view direction as normal.
                // Setting it as the view's sketch plane gives PickPoint a work plane in the
                // current view.
                var viewPlane = Plane.CreateByNormalAndOrigin(_activeView.ViewDirection, _activeView.Origin);
                _activeView.SketchPlane = SketchPlane.Create(_doc, viewPlane);
                // If the user cancels the pick, the exception leaves the using block before
                // Commit, so nothing from this transaction is kept.
                var sortPoint = _uiDoc.Selection.PickPoint(
                    ObjectSnapTypes.Endpoints | ObjectSnapTypes.Midpoints | ObjectSnapTypes.WorkPlaneGrid |
                    ObjectSnapTypes.Centers | ObjectSnapTypes.Perpendicular | ObjectSnapTypes.Points,
                    Language.GetItem("h3"));

                // Null wrappers are dropped here, so a null returned from the grouping below can
                // never reach NewSpotElevation.
                var geometryObjects = GetGeometryObjects(listElements, sortPoint, viewPlane)
                    .Where(t => t != null).ToList();
                if (!geometryObjects.Any())
                {
                    // Nothing usable was found, so the transaction is rolled back instead of
                    // committing the new sketch plane alone.
                    transaction.RollBack();
                    return;
                }

                var createdViewPoints = new List<double>();
                foreach (var geometryObject in geometryObjects)
                {
                    // Z values are matched exactly, not with a tolerance. Two objects at Z = 3.0,
                    // even from different elements, get only one elevation, while 3.0 and
                    // 3.0000001 get two.
                    if (createdViewPoints.Contains(geometryObject.Z))
                        continue;

                    createdViewPoints.Add(geometryObject.Z);
                    // The point on the object nearest the picked point is used as both origin and
                    // bend. The picked point is both the leader end and the reference point, so
                    // all leaders converge on one spot.
                    var nearestPoint = geometryObject.GetNearestPoint(sortPoint, viewPlane);
                    _doc.Create.NewSpotElevation(
                        _doc.ActiveView,
                        geometryObject.Reference,
                        nearestPoint,
                        nearestPoint,
                        sortPoint,
                        sortPoint,
                        true);
                }

                transaction.Commit();
            }
        }

        private List<GeometryObjectWrapper> GetGeometryObjects(
            List<ElementWrapper> elementWrappers,
            XYZ sortPoint,
            Plane viewPlane)
        {
            // Types are compared with GetType() equality, so only elements whose runtime type is
            // exactly FamilyInstance or Opening take the hosted branch. Derived classes fall
            // through to the later branches.
            var familyTypes = new List<Type> { typeof(FamilyInstance), typeof(Opening) };
            var pointList = new List<GeometryObjectWrapper>();

            // -- Обработка выбранных элементов

            foreach (var elementWrapper in elementWrappers)
            {
                // Any exception thrown for one element, including Min/Max on an empty list further
                // down, is swallowed, so that element simply adds nothing.
                try
                {
                    var geometryObjects = new List<GeometryObjectWrapper>();
                    if (familyTypes.Any(classType => elementWrapper.Element.GetType() == classType))
                    {
                        // A host that is a Level does not count. Such elements take their own
                        // horizontal faces instead.
                        var hostElement = GetHostElement(elementWrapper.Element);
                        if (hostElement != null &&
                            !(hostElement is Level) &&
                            elementWrapper.Element is not Panel)
                        {
                            // ВАРИАНТ - отметка помещается на поверхность основы элемента
                            foreach (var planarFace in GetGeneratedHostPlanarFaces(elementWrapper))
                                geometryObjects.Add(ProcessFace(planarFace, elementWrapper));
                        }
                        else
                        {
                            // ВАРИАНТ - отметка помещается на поверхности экземпляра семейства
                            foreach (var planarFace in GetHorizontalPlanarFaces(elementWrapper))
                            {
                                geometryObjects.Add(ProcessFace(planarFace, elementWrapper));
                            }
                        }
                    }
                    else if (elementWrapper.Element is MEPCurve mepCurve)
                    {
                        if (_context.LinearMepByAxis)
                        {
                            // ВАРИАНТ - отметка помещается по осевой линии MEP элемента (линейного)
                            var elementOptions = _optionsWithNonVisibleObjects;
                            // The link transform is applied only to the copy tested for
                            // parallelism. The reference still comes from the untransformed source
                            // line and is then mapped into the host document.
                            foreach (var geometryObject in mepCurve.get_Geometry(elementOptions))
                                if (geometryObject is Line sourceLine && sourceLine.Reference != null &&
                                    sourceLine.CreateTransformed(elementWrapper.LinkInstance?.GetTotalTransform() ?? Transform.Identity) is Line line &&
                                    line.IsParallelTo(_rightDirection))
                                {
                                    geometryObjects.Add(new GeometryObjectWrapper(line, ProcessReference(sourceLine.Reference, elementWrapper.LinkInstance)));
                                }
                        }
                        else
                        {
                            // ВАРИАНТ - отметка помещается на поверхность MEP элемента (линейного)
                            foreach (var edge in GetHorizontalEdges(elementWrapper))
                            {
                                // An edge that bounds two faces can be yielded once per face. The
                                // Z grouping below absorbs such repeats.
                                geometryObjects.Add(ProcessEdge(edge, elementWrapper));
                            }
                        }
                    }
                    else if (elementWrapper.Element is DetailLine detailLine)
                    {
                        // ВАРИАНТ - детальная линия
                        var elementOptions = _optionsWithNonVisibleObjects;
                        foreach (var geometryObject in detailLine.get_Geometry(elementOptions))
                            if (geometryObject is Line line && line.Reference != null &&
                                line.IsParallelTo(_rightDirection))
                            {
                                geometryObjects.Add(new GeometryObjectWrapper(line, line.Reference));
                            }
                    }
                    else if (elementWrapper.Element is ModelLine modelLine)
                    {
                        // ВАРИАНТ - модельная линия
                        var elementOptions = _optionsWithNonVisibleObjects;
                        foreach (var geometryObject in modelLine.get_Geometry(elementOptions))
                            if (geometryObject is Line line && line.Reference != null &&
                                line.IsParallelTo(_rightDirection))
                            {
                                geometryObjects.Add(new GeometryObjectWrapper(line, line.Reference));
                            }
                    }
                    else if (elementWrapper.Element is Wall wall && wall.CurtainGrid is { } curtainGrid)
                    {
                        // ВАРИАНТ - стена - навесная стена
                        foreach (var wallCurtainGridId in curtainGrid.GetMullionIds())
                        {
                            // Each mullion is wrapped with the wall's link instance so its solids
                            // are transformed like the wall's. The face references are then mapped
                            // through the same link.
                            if (wall.Document.GetElement(wallCurtainGridId) is Mullion curtainElement)
                            {
                                foreach (var planarFace in GetHorizontalPlanarFaces(
                                             new ElementWrapper(curtainElement, elementWrapper.LinkInstance)))
                                {
                                    geometryObjects.Add(ProcessFace(planarFace, elementWrapper));
                                }
                            }
                        }

                        foreach (var wallCurtainGridId in curtainGrid.GetPanelIds())
                        {
                            if (wall.Document.GetElement(wallCurtainGridId) is Panel curtainElement)
                            {
                                foreach (var planarFace in GetHorizontalPlanarFaces(
                                             new ElementWrapper(curtainElement, elementWrapper.LinkInstance)))
                                {
                                    geometryObjects.Add(ProcessFace(planarFace, elementWrapper));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var planarFace in GetHorizontalPlanarFaces(elementWrapper))
                        {
                            geometryObjects.Add(ProcessFace(planarFace, elementWrapper));
                        }
                    }

                    // -- Добавление полученных геометрических объектов в результирующий список
                    if (elementWrapper.Element is Floor or MEPCurve)
                    {
                        var createPosition = elementWrapper.Element is Floor
                            ? _context.FloorsPosition
                            : _context.MepElementsPosition;

                        // Grouping uses exact Z equality. Ordering by key puts the lowest Z first
                        // and the highest last. For example, a floor with top faces at 0.3 and
                        // bottom faces at 0.0 gives the groups [0.0, 0.3].
                        var groupedByZ = geometryObjects
                            .GroupBy(o => o.Z)
                            .OrderBy(g => g.Key)
                            .ToList();

                        if (createPosition == SpotDimensionPosition.Above)
                        {
                            var groupWithMaxZ = groupedByZ.LastOrDefault();
                            if (groupWithMaxZ != null)
                                pointList.Add(groupWithMaxZ
                                    .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                    .FirstOrDefault());
                        }
                        else if (createPosition == SpotDimensionPosition.Below)
                        {
                            var groupWithMinZ = groupedByZ.FirstOrDefault();
                            if (groupWithMinZ != null)
                                pointList.Add(groupWithMinZ
                                    .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                    .FirstOrDefault());
                        }
                        else
                        {
                            var groupWithMaxZ = groupedByZ.LastOrDefault();
                            if (groupWithMaxZ != null)
                                pointList.Add(groupWithMaxZ
                                    .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                    .FirstOrDefault());

                            // отметка помещается в верхней и нижней точке
                            if (groupedByZ.Count > 1)
                            {
                                var groupWithMinZ = groupedByZ.FirstOrDefault();
                                if (groupWithMinZ != null)
                                    pointList.Add(groupWithMinZ
                                        .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                        .FirstOrDefault());
                            }
                        }
                    }
                    else
                    {
                        // Curtain walls, windows and doors always get two marks: the nearest
                        // object at the highest Z and, if there is more than one Z level, the
                        // nearest at the lowest.
                        if (elementWrapper.Element is Wall { CurtainGrid: not null } ||
                            elementWrapper.Element.Is(BuiltInCategory.OST_Windows) ||
                            elementWrapper.Element.Is(BuiltInCategory.OST_Doors))
                        {
                            // отметка помещается в двух точках
                            var groupedByZ = geometryObjects
                                .GroupBy(o => o.Z)
                                .OrderBy(g => g.Key)
                                .ToList();
                            var groupWithMaxZ = groupedByZ.LastOrDefault();
                            if (groupWithMaxZ != null)
                                pointList.Add(groupWithMaxZ
                                    .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                    .FirstOrDefault());
                            if (groupedByZ.Count > 1)
                            {
                                var groupWithMinZ = groupedByZ.FirstOrDefault();
                                if (groupWithMinZ != null)
                                    pointList.Add(groupWithMinZ
                                        .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane))
                                        .FirstOrDefault());
                            }
                        }
                        else
                        {
                            // отметка помещается в точках с min Z и max Z
                            var minZ = geometryObjects.Min(o => o.Z);
                            // With no geometry collected, Min throws and the catch below skips the
                            // element. Unlike the branches above, every object within tolerance of
                            // min or max is added, not only the nearest. Process later drops
                            // repeats by exact Z.
                            var maxZ = geometryObjects.Max(o => o.Z);
                            foreach (var geometryObjectWrapper in geometryObjects
                                         .Where(o => o.Z.IsEqualTo(minZ) || o.Z.IsEqualTo(maxZ))
                                         .OrderBy(o => o.NearestDistanceTo(sortPoint, viewPlane)))
                            {
                                pointList.Add(geometryObjectWrapper);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return pointList;
        }

        /// <summary>
        /// Wraps the face with a reference that is usable in the host document when the element
        /// comes from a link.
        /// </summary>
        private GeometryObjectWrapper ProcessFace(PlanarFace planarFace, ElementWrapper elementWrapper)
        {
            return new GeometryObjectWrapper(planarFace, ProcessReference(planarFace.Reference, elementWrapper.LinkInstance));
        }
        
        private GeometryObjectWrapper ProcessEdge(Edge edge, ElementWrapper elementWrapper)
        {
            // The edge is stored as its curve, while the reference stays the edge's own, mapped
            // for links.
            return new GeometryObjectWrapper(edge.AsCurve(), ProcessReference(edge.Reference, elementWrapper.LinkInstance));
        }

        /// <summary>
        /// References from the current document are returned unchanged. For a linked element, a
        /// link reference is built and round-tripped through its stable string form with a "0"
        /// segment inserted after the first token.
        /// </summary>
        private Reference ProcessReference(Reference reference, RevitLinkInstance revitLinkInstance)
        {
            if (revitLinkInstance == null)
            {
                return reference;
            }

            string stableReference = reference.CreateLinkReference(revitLinkInstance).ConvertToStableRepresentation(_doc);

            string[] splitString = stableReference.Split(':');
            // Worked example: a stable string "A:B:C" splits into ["A","B","C"] and is rebuilt as
            // "A:0:B:C".
            string result = splitString[0] + ":0";

            for (int index = 1; index < splitString.Count(); index++)
            {
                result += ":" + splitString[index];
            }

            // The rebuilt string is parsed back against the host document, so the result belongs
            // to _doc and not to the link.
            return Reference.ParseFromStableRepresentation(_doc, result);
        }


        /// <summary>
        /// Yields nothing when the element has no host. Otherwise the host's solids are read with
        /// the element's link transform.
        /// </summary>
        private IEnumerable<PlanarFace> GetGeneratedHostPlanarFaces(ElementWrapper elementWrapper)
        {
            var hostElement = GetHostElement(elementWrapper.Element);
            if (hostElement == null)
                yield break;
            var planarFaces = GetSolids(new ElementWrapper(hostElement, elementWrapper.LinkInstance))
                .SelectMany(solid => solid.Faces.OfType<PlanarFace>());
            foreach (var planarFace in planarFaces)
            {
                // A face is kept only if it has a reference, its normal is parallel to the view's
                // up direction, and the host reports this element among the face's generating
                // elements.
                if (planarFace.Reference != null &&
                    planarFace.FaceNormal.IsParallelTo(_upDirection) &&
                    hostElement.GetGeneratingElementIds(planarFace).Select(i => i).Contains(elementWrapper.Element.Id))
                    yield return planarFace;
            }
        }

        /// <summary>
        /// Returns true as soon as any id in the list is among the face's generating element ids on
        /// the host. An empty list gives false.
        /// </summary>
        private bool IsContainsInList(
            List<ElementId> listElementId,
            Element hostElement,
            PlanarFace planarFace)
        {
            foreach (var elementId in listElementId)
            {
                if (hostElement.GetGeneratingElementIds(planarFace).Select(i => i).Contains(elementId))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Yields referenced planar faces whose normal is parallel to the view's up direction, from
        /// every solid returned by GetSolids.
        /// </summary>
        private IEnumerable<PlanarFace> GetHorizontalPlanarFaces(ElementWrapper elementWrapper)
        {
            foreach (Solid solid in GetSolids(elementWrapper))
            {
                foreach (PlanarFace planarFace in solid.Faces.OfType<PlanarFace>()
                             .Where(f =>
                                 f.Reference != null &&
                                 f.FaceNormal.IsParallelTo(_upDirection)))
                {
                    yield return planarFace;
                }
            }
        }

        /// <summary>
        /// Walks every edge loop of every face and keeps edges that have a reference and are
        /// straight lines parallel to the view's right direction. Arcs and other curves are
        /// skipped.
        /// </summary>
        private IEnumerable<Edge> GetHorizontalEdges(ElementWrapper elementWrapper)
        {
            foreach (Solid solid in GetSolids(elementWrapper))
            {
                foreach (Face face in solid.Faces.OfType<Face>())
                {
                    foreach (EdgeArray edgeArray in face.EdgeLoops.OfType<EdgeArray>())
                    {
                        foreach (var edge in edgeArray.OfType<Edge>().Where(e => e.Reference != null))
                        {
                            var asCurve = edge.AsCurve();
                            if (!(asCurve is Line line))
                                continue;
                            if (!line.IsParallelTo(_rightDirection))
                                continue;
                            yield return edge;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Geometry is read with the active-view options, so elements not shown in the view can
        /// yield no solids.
        /// </summary>
        private IEnumerable<Solid> GetSolids(ElementWrapper elementWrapper)
        {
            GeometryElement geometryElement = elementWrapper.Element.get_Geometry(_options);
            if (geometryElement == null)
                yield break;
            // Applies the link instance's total transform so linked geometry lands in host
            // coordinates. For non-linked elements the identity transform leaves it unchanged.
            geometryElement = geometryElement
                .GetTransformed(elementWrapper.LinkInstance?.GetTotalTransform() ?? Transform.Identity);
            foreach (GeometryObject geometryObject in geometryElement)
            {
                // Only solids for which HasVolume holds are yielded. Nested geometry instances are
                // expanded one level through GetInstanceGeometry.
                if (geometryObject is Solid solid && solid.HasVolume())
                    yield return solid;
                else if (geometryObject is GeometryInstance geometryInstance)
                    foreach (GeometryObject instanceObject in geometryInstance.GetInstanceGeometry())
                        if (instanceObject is Solid instanceSolid && instanceSolid.HasVolume())
                            yield return instanceSolid;
            }
        }

        /// <summary>
        /// Returns the Host of an Opening or FamilyInstance and null for every other element, which
        /// sends callers to the element's own faces.
        /// </summary>
        private Element GetHostElement(Element element)
        {
            switch (element)
            {
                case Opening opening:
                    return opening.Host;
                case FamilyInstance familyInstance:
                    return familyInstance.Host;
                default:
                    return null;
            }
        }
    }
}
