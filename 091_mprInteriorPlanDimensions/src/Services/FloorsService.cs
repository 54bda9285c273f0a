/*
 * Creates Revit dimensions in the active plan view for the selected floors: along each straight
 * outer boundary face and, optionally, across the straight sides of floor openings, with optional
 * extension to the nearest parallel grid. Process runs ProcessFloors, which filters the selection
 * into floor and grid wrappers and opens one transaction. Inside it, for each floor,
 * ProcessOpenings runs first and the outer-loop dimensions follow. Opening references go through
 * GetReferenceGeometry, which may swap a face reference for a line of the generating family
 * instance or a face of a sketch-based opening. All dimension lines are flattened to the plan's
 * cut plane elevation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprInteriorPlanDimensions.Configurations;
using mprInteriorPlanDimensions.Models;
using mprInteriorPlanDimensions.Models.Wrappers;
using mprInteriorPlanDimensions.Utils;

namespace mprInteriorPlanDimensions.Services
{
    /// <summary>
    /// Выставление размера для перекрытий
    /// </summary>
    public class FloorsService : BaseService
    {
        private readonly UIApplication _uiApplication;
        private readonly FloorsConfiguration _configuration;
        /// <summary>
        /// Geometry options tied to the active view, with references computed, so family instance
        /// lines come back as dimensionable references; the view is captured once, at construction.
        /// </summary>
        private readonly Options _geometryOptionsFromFamilyInstance;
        /// <summary>
        /// Options with no view but with non-visible objects included, used to read the solids of
        /// sketch-based openings.
        /// </summary>
        private readonly Options _geometryOptionsFromOpening;
        /// <summary>
        /// Origins of lines already returned by GetReferenceFromFamilyInstance. The list is never
        /// cleared for the life of this instance, so a later lookup on the same family instance
        /// takes the next unused parallel line. For example, the two neighbours of one opening side
        /// get two different lines.
        /// </summary>
        private readonly List<XYZ> _processedOpeningLines = new List<XYZ>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FloorsService"/> class.
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="uiApplication">UI application</param>
        public FloorsService(FloorsConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
            _uiApplication = uiApplication;
            _geometryOptionsFromFamilyInstance = new Options
            {
                ComputeReferences = true,
                View = uiApplication.ActiveUIDocument.ActiveGraphicalView
            };
            _geometryOptionsFromOpening = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = true
            };
        }

        /// <inheritdoc/>
        public override void Process()
        {
            SafeExecute.Execute(() =>
            {
                RenbeRia.RenbeRiaEvent.Run(() =>
                    {
                        // Both selector contexts are read when Process runs, so the current
                        // selection is used rather than the one present at construction.
                        ProcessFloors(_configuration.FloorsSelectorContext.Elements, _configuration.GridSelectorContext.Elements);
                    });
            });
        }

        /// <summary>
        /// Обработка перекрытий
        /// </summary>
        /// <param name="selectedElements">Выбраные перекрытия</param>
        /// <param name="selectedGrids">Выбранные оси</param>
        private void ProcessFloors(IEnumerable<SelectedElementWrapper> selectedElements, IEnumerable<SelectedElementWrapper> selectedGrids)
        {
            var floors = new List<FloorWrapper>();
            var grids = new List<LinearGridWrapper>();
            foreach (var selectedElement in selectedElements)
            {
                // Elements that are not floors are skipped silently.
                if (!(selectedElement.Element is Floor))
                {
                    continue;
                }

                var floor = new FloorWrapper(selectedElement);
                // Wrappers that report IsDefined as false are dropped, so they never reach the
                // transaction.
                if (floor.IsDefined)
                    floors.Add(floor);
            }

            foreach (var selectedGrid in selectedGrids)
            {
                // Only Grid elements are kept; the grid list may end up empty, in which case grid
                // binding adds nothing.
                if (!(selectedGrid.Element is Grid))
                {
                    continue;
                }

                var grid = new LinearGridWrapper(selectedGrid);
                if (grid.IsDefined)
                    grids.Add(grid);
            }

            // With no usable floor the user gets an alert and no transaction is opened; an empty
            // grid list does not stop processing.
            if (!floors.Any())
            {
                MessageBox.Show(Language.GetItem("err10"), MessageBoxIcon.Alert);
                return;
            }

            var view = _uiApplication.ActiveUIDocument.ActiveGraphicalView;
            var doc = _uiApplication.ActiveUIDocument.Document;

            // Вычисление отступа. offsetMm * viewScale
            var offset = _configuration.FloorsOffset.MmToFt() * view.Scale;
            // The cast requires the active view to be a ViewPlan; any other view type throws here.
            // The offset above is in model feet: for example, 5 mm at scale 100 is about 0.0164 ft
            // times 100, roughly 1.64 ft.
            var elevation = ((ViewPlan)view).GetViewPlanCutPlaneElevation();

            // One transaction covers every floor; if anything throws before Commit, disposing the
            // started transaction rolls all changes back.
            using (var transaction =
                new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h22")}"))
            {
                transaction.Start();

                foreach (var floorWrapper in floors)
                {
                    // Проверка вырезов и выставление размеров если есть

                    if (_configuration.FloorsProcessOpenings)
                    {
                        // Opening dimensions for a floor are created before that floor's
                        // outer-edge dimensions.
                        ProcessOpenings(floorWrapper, grids, view, offset, elevation);
                    }

                    // The outer loop is processed when either option is on; with only grid
                    // binding, each edge still yields dimensions from the edge ends to grids.
                    if (_configuration.FloorsOuterEdgeDimensions || _configuration.FloorsOuterEdgesBindToGrids)
                    {
                        // Внешний контур
                        foreach (var loop in floorWrapper.OuterPlanarFaceLoops)
                        {
                            foreach (var face in loop.Faces.OfType<PlanarFaceWrapper>())
                            {
                                // The dimension line runs through the face centre, pushed outward
                                // along the face normal by the scaled offset.
                                var point = face.CenterPoint + face.Normal * offset;
                                var plane = Plane.CreateByNormalAndOrigin(face.Normal, point);

                                // The two most distant tessellated edge points give the full
                                // extent of the face.
                                var furthestPoints = face.Edges.SelectMany(e => e.Tessellate()).ToList().GetFurthestPoints();
                                XYZ pt1;
                                XYZ pt2;
                                // Orders the endpoints so pt1 is the one closer to the first
                                // neighbour face. This way createDimInfo1, which holds neighbour
                                // 0, searches for a grid from its own end, and createDimInfo2 does
                                // the same from the other end.
                                if (face.Neighbours[0].CenterPoint.DistanceTo(furthestPoints.Item1)
                                    <
                                    face.Neighbours[0].CenterPoint.DistanceTo(furthestPoints.Item2))
                                {
                                    pt1 = plane.ProjectOnto(furthestPoints.Item1);
                                    pt2 = plane.ProjectOnto(furthestPoints.Item2);
                                }
                                else
                                {
                                    pt1 = plane.ProjectOnto(furthestPoints.Item2);
                                    pt2 = plane.ProjectOnto(furthestPoints.Item1);
                                }

                                // Таким образом линия измерения всегда будет быть на одной выстоте - на ближайшей плоскости вида.
                                var dimPoint1 = new XYZ(pt1.X, pt1.Y, elevation);
                                var dimPoint2 = new XYZ(pt2.X, pt2.Y, elevation);
                                // Both infos start on the same line; the first collects references
                                // for neighbour 0 and the second for neighbour 1.
                                var createDimInfo1 = new CreateDimInfo(Autodesk.Revit.DB.Line.CreateBound(dimPoint1, dimPoint2));
                                var createDimInfo2 = new CreateDimInfo(Autodesk.Revit.DB.Line.CreateBound(dimPoint1, dimPoint2));

                                // Neighbours[0] is read unchecked, so each outer face must have at
                                // least one neighbour. The flag is true when the neighbour is
                                // perpendicular to this face, that is when the absolute dot
                                // product of their normals is at most 0.0001.
                                createDimInfo1.References.Add(
                                    new ReferenceWrapper(
                                        floorWrapper.SelectedElement.TransformReference(face.Neighbours[0].Face.Reference),
                                        Math.Abs(face.Normal.DotProduct(face.Neighbours[0].Normal)) <= 0.0001));
                                // A face with a single neighbour leaves createDimInfo2 without a
                                // face reference.
                                if (face.Neighbours.Count > 1)
                                {
                                    createDimInfo2.References.Add(
                                        new ReferenceWrapper(
                                            floorWrapper.SelectedElement.TransformReference(face.Neighbours[1].Face.Reference),
                                            Math.Abs(face.Normal.DotProduct(face.Neighbours[1].Normal)) <= 0.0001));
                                }

                                // Passing false means a grid lying on the end point, at 0.0001 mm
                                // or less, is not added.
                                if (_configuration.FloorsOuterEdgesBindToGrids)
                                {
                                    AddNearestGrid(
                                        createDimInfo1,
                                        pt1,
                                        grids,
                                        face.Normal,
                                        false,
                                        floorWrapper.SelectedElement);
                                    AddNearestGrid(
                                        createDimInfo2,
                                        pt2,
                                        grids,
                                        face.Normal,
                                        false,
                                        floorWrapper.SelectedElement);
                                }

                                // With edge dimensions on, the two halves are combined into one
                                // chain (grid, edge, edge, grid). createDimInfo2 is then cleared
                                // so it is not created a second time.
                                if (_configuration.FloorsOuterEdgeDimensions)
                                {
                                    createDimInfo1.TryAdd(createDimInfo2);
                                    createDimInfo2 = null;
                                }

                                CreateDimensionWithRemovingZeroes(createDimInfo1, floorWrapper.SelectedElement);
                                if (createDimInfo2 != null)
                                {
                                    CreateDimensionWithRemovingZeroes(createDimInfo2, floorWrapper.SelectedElement);
                                }
                            }
                        }
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Dimensions each straight, non-cylindrical opening loop along two directions derived from
        /// the view and the configured side, then merges dimensions that lie close together.
        /// </summary>
        private void ProcessOpenings(
            FloorWrapper floor,
            List<LinearGridWrapper> grids,
            Autodesk.Revit.DB.View view,
            double offset,
            double elevation)
        {
            var viewUpDirection = view.UpDirection;
            var viewRightDirection = view.RightDirection;
            foreach (var loop in floor.Openings.Where(l => !l.IsCylindrical))
            {
                var createDimInfosUpDim = new List<CreateDimInfo>();
                var createDimInfosRightDim = new List<CreateDimInfo>();

                // The configured position flips the view up or right vector before the loop turns
                // it into its own direction.
                XYZ topDirection = loop.GetUpDirection(_configuration.FloorOpeningsHorizontalDimensionsPosition == Enums.HorizontalDimensionsPosition.Top ? viewUpDirection : viewUpDirection.Negate());
                XYZ rightDirection = loop.GetRightDirection(_configuration.FloorOpeningsVerticalDimensionsPosition == Enums.VerticalDimensionsPosition.Right ? viewRightDirection : viewRightDirection.Negate());

                foreach (var face in loop.Faces.OfType<PlanarFaceWrapper>())
                {
                    XYZ pointForPlane = null;
                    // Only faces whose normal points opposite topDirection (dot product about -1)
                    // or opposite rightDirection are dimensioned. For topDirection (0,1,0), a face
                    // with normal (0,-1,0) qualifies, but its opposite face does not, so each side
                    // pair is measured once.
                    if (Math.Abs(face.Normal.DotProduct(topDirection) - -1) < 0.0001)
                    {
                        // The dimension line is placed beyond the face by the offset, on the side
                        // given by topDirection.
                        pointForPlane = face.CenterPoint + topDirection * offset;
                    }
                    else if (Math.Abs(face.Normal.DotProduct(rightDirection) - -1) < 0.0001)
                    {
                        pointForPlane = face.CenterPoint + rightDirection * offset;
                    }

                    if (pointForPlane != null)
                    {
                        var plane = Plane.CreateByNormalAndOrigin(face.Normal, pointForPlane);
                        // The face's furthest tessellated points give its length, which is
                        // measured between its two neighbouring faces.
                        var furthest = face.Edges.SelectMany(e => e.Tessellate()).ToList().GetFurthestPoints();
                        var dimPoint1 = plane.ProjectOnto(furthest.Item1);
                        var dimPoint2 = plane.ProjectOnto(furthest.Item2);
                        var createDimInfo = new CreateDimInfo(Autodesk.Revit.DB.Line.CreateBound(
                            new XYZ(dimPoint1.X, dimPoint1.Y, elevation),
                            new XYZ(dimPoint2.X, dimPoint2.Y, elevation)));

                        // Neighbours[0] and Neighbours[1] are both read unchecked, so every
                        // measured opening face needs two neighbours.
                        createDimInfo.References.Add(
                            new ReferenceWrapper(
                                floor.SelectedElement.TransformReference(GetReferenceGeometry(floor.SelectedElement, face.Neighbours[0].Face)),
                                Math.Abs(face.Normal.DotProduct(face.Neighbours[0].Normal)) <= 0.0001));
                        createDimInfo.References.Add(
                            new ReferenceWrapper(
                                floor.SelectedElement.TransformReference(GetReferenceGeometry(floor.SelectedElement, face.Neighbours[1].Face)),
                                Math.Abs(face.Normal.DotProduct(face.Neighbours[1].Normal)) <= 0.0001));

                        if (_configuration.FloorOpeningsBindToGrid)
                        {
                            // Here a grid is searched from the face centre and is added even when
                            // it lies exactly on that point.
                            AddNearestGrid(createDimInfo, face.CenterPoint, grids, face.Normal, true, floor.SelectedElement);
                        }

                        // This split decides which direction each dimension is merged along below.
                        if (face.Normal.IsParallelTo(topDirection, 1e-9))
                            createDimInfosUpDim.Add(createDimInfo);
                        else
                            createDimInfosRightDim.Add(createDimInfo);
                    }
                }

                // Dimensions closer than twice the offset are merged. With an offset of 1.64 ft,
                // lines up to 3.28 ft apart are joined into one.
                MergeOpeningCreateDimInfos(createDimInfosUpDim, topDirection, offset * 2d);
                MergeOpeningCreateDimInfos(createDimInfosRightDim, rightDirection, offset * 2d);

                foreach (var createDimInfo in createDimInfosUpDim)
                {
                    CreateDimensionWithRemovingZeroes(createDimInfo, floor.SelectedElement);
                }

                foreach (var createDimInfo in createDimInfosRightDim)
                {
                    CreateDimensionWithRemovingZeroes(createDimInfo, floor.SelectedElement);
                }
            }
        }

        /// <summary>
        /// Returns the reference to dimension to for an opening face. For a host element, when the
        /// first generating element is a family instance, a matching line of that instance is used.
        /// When it is a sketch, the face of the opening that depends on the sketch is used. Linked
        /// elements and every other case keep the face's own reference.
        /// </summary>
        private Reference GetReferenceGeometry(SelectedElementWrapper selectedElement, Face face)
        {
            if (selectedElement.IsLinkedElement)
                return face.Reference;

            var doc = selectedElement.Document;
            var element = selectedElement.Element;
            // Only the first generating element is considered; when there is none, the face
            // reference is used as is.
            var generatingElements = element.GetGeneratingElementIds(face);
            if (!generatingElements.Any())
            {
                return face.Reference;
            }

            switch (doc.GetElement(generatingElements.First()))
            {
                case FamilyInstance familyInstance:
                    if (!selectedElement.IsLinkedElement)
                        return GetReferenceFromFamilyInstance(familyInstance, face as PlanarFace);
                    break;
                case Sketch sketch:
                    if (!selectedElement.IsLinkedElement)
                    {
                        // A sketch with no dependent Opening falls back to the face reference.
                        var foundOpening = FindOpeningBySketch(doc, sketch);
                        if (foundOpening == null)
                            return face.Reference;
                        return GetReferenceFromOpening(foundOpening, face as PlanarFace);
                    }

                    break;
            }

            return face.Reference;
        }

        /// <summary>
        /// Returns the first element of class Opening that depends on the sketch, or null when
        /// there is none or the sketch is null.
        /// </summary>
        private Opening FindOpeningBySketch(Document doc, Sketch sketch)
        {
            if (sketch == null)
                return null;

            var filter = new ElementClassFilter(typeof(Opening));
            // The class filter limits dependents to openings, and the type check below guards the
            // cast.
            var dependentElements = sketch.GetDependentElements(filter);
            foreach (var dependentElementId in dependentElements)
            {
                var dependentElement = doc.GetElement(dependentElementId);
                if (dependentElement is Opening opening)
                    return opening;
            }

            return null;
        }

        /// <summary>
        /// Walks the view-dependent geometry of the family instance, transformed by the instance
        /// transform. It returns the first line that is parallel to the face's X or Y vector within
        /// 1e-9, has not been used yet, and has a reference. Otherwise it falls back to the face
        /// reference.
        /// </summary>
        private Reference GetReferenceFromFamilyInstance(FamilyInstance opening, PlanarFace face)
        {
            foreach (var geometryObject in opening
                         .get_Geometry(_geometryOptionsFromFamilyInstance)
                         .GetTransformed(opening.GetTransform()))
            {
                if (geometryObject is Line line
                    && (line.Direction.IsParallelTo(face.YVector, 1e-9)
                        || line.Direction.IsParallelTo(face.XVector, 1e-9))
                    && !_processedOpeningLines.Any(p => p.IsAlmostEqualTo(line.Origin))
                    && line.Reference != null)
                {
                    // Recording the origin before returning makes the next call for the same
                    // instance skip this line.
                    _processedOpeningLines.Add(line.Origin);
                    return line.Reference;
                }
            }

            return face.Reference;
        }

        /// <summary>
        /// Searches the opening's solids for a planar face whose origin matches the given face's
        /// origin in X and Y. Both coordinates are rounded to six decimals and must differ by less
        /// than 0.001. The face's normal must also have a Z component of almost zero, so it is a
        /// vertical side.
        /// </summary>
        private Reference GetReferenceFromOpening(Opening opening, PlanarFace face)
        {
            foreach (var geometryObject in opening.get_Geometry(_geometryOptionsFromOpening))
            {
                if (geometryObject is Solid solid)
                {
                    var origin = face?.Origin;
                    // The origin is null only when no face was passed, and then null is returned.
                    if (origin == null)
                        return face?.Reference;

                    foreach (var solidFace in solid.Faces)
                    {
                        if (solidFace is PlanarFace planarFace &&
                            Math.Abs(Math.Round(planarFace.Origin.X, 6) - Math.Round(origin.X, 6)) < 0.001 &&
                            Math.Abs(Math.Round(planarFace.Origin.Y, 6) - Math.Round(origin.Y, 6)) < 0.001 &&
                            Math.Abs(Math.Round(planarFace.FaceNormal.Z, 6)) < 0.001)
                        {
                            return planarFace.Reference;
                        }
                    }
                }
            }

            // Reached when no solid face matches; the original face reference is used.
            return face.Reference;
        }

        /// <summary>
        /// Поиск и добавление ближайшей оси, параллельной указанному направлению
        /// </summary>
        /// <param name="createDimInfo">Объект, описывающий создание размера</param>
        /// <param name="pt">Точка, к которой нужно искать ближайшую ось</param>
        /// <param name="grids">Оси</param>
        /// <param name="gridDirection">Направление для фильтрации осей</param>
        /// <param name="addIfZeroDistance">Добавлять ли, если расстояние равно 0</param>
        /// <param name="element">Элемент, к которому выставляется размер</param>
        private void AddNearestGrid(CreateDimInfo createDimInfo, XYZ pt, List<LinearGridWrapper> grids, XYZ gridDirection, bool addIfZeroDistance, SelectedElementWrapper element)
        {
            // Stays null with NaN distance when no grid is parallel to the direction; then nothing
            // is added.
            LinearGridWrapper nearestGrid = null;
            double distance = double.NaN;
            // Grids from the element's own document are checked first. Because GetDistance
            // replaces the nearest grid only on a strictly smaller distance, a tie keeps the
            // same-document grid.
            foreach (var grid in grids.FindAll(g => g.SelectedElement.Document.Equals(element.Document)))
            {
                GetDistance(grid, gridDirection, pt, element, ref nearestGrid, ref distance);
            }

            foreach (var grid in grids.FindAll(g => !g.SelectedElement.Document.Equals(element.Document)))
            {
                GetDistance(grid, gridDirection, pt, element, ref nearestGrid, ref distance);
            }

            // The distance is in millimetres. A NaN distance compares false here, so the method
            // goes on to the null check.
            if (!addIfZeroDistance && distance <= 0.0001)
                return;

            if (nearestGrid != null)
            {
                createDimInfo.References.Add(new ReferenceWrapper(nearestGrid.SelectedElement.Reference, true));
                // Stretches the dimension line so it reaches the point where its start meets the
                // grid's plane.
                createDimInfo.EnlargeToPoint(nearestGrid.Plane.ProjectOnto(createDimInfo.DimLine.GetEndPoint(0)));
            }
        }

        /// <summary>
        /// Keeps the running nearest grid through the two ref arguments; grids not parallel to
        /// gridDirection are ignored.
        /// </summary>
        private void GetDistance(
            LinearGridWrapper grid,
            XYZ gridDirection,
            XYZ pt,
            SelectedElementWrapper element,
            ref LinearGridWrapper nearestGrid,
            ref double distance)
        {
            if (grid.IsParallelTo(gridDirection))
            {
                // The point is transformed through the element wrapper before the distance is
                // taken, then converted to millimetres and rounded to six decimals. For example, 1
                // ft gives 304.8.
                var d = Math.Round(grid.GetNearestDistanceTo(element.TransformXyz(pt)).FtToMm(), 6);
                if (nearestGrid == null || double.IsNaN(distance) || d < distance)
                {
                    nearestGrid = grid;
                    distance = d;
                }
            }
        }

        /// <summary>
        /// Sorts the dimensions along the given direction, then repeatedly joins each one into its
        /// predecessor when their lines are at most maxDistance apart. An empty list is left
        /// unchanged.
        /// </summary>
        private void MergeOpeningCreateDimInfos(List<CreateDimInfo> createDimInfos, XYZ direction, double maxDistance)
        {
            if (createDimInfos.Count == 0)
                return;

            // Сортируем по ближайшести к плоскости
            var plane = Plane.CreateByNormalAndOrigin(direction, createDimInfos.First().DimLine.GetEndPoint(0) + direction * 1000);
            // The reference plane sits 1000 ft ahead along the direction from the first start
            // point, so the dimensions are ordered by their distance to that far plane.
            createDimInfos.Sort((i1, i2) => plane.DistanceTo(i1.DimLine.GetEndPoint(0))
                .CompareTo(plane.DistanceTo(i2.DimLine.GetEndPoint(0))));

            bool continueMerge;
            int loopCount = 0;

            do
            {
                loopCount++;
                // Every successful merge removes one item and restarts the scan. The counter stops
                // a scan that never settles after 1000 passes by throwing OverflowException.
                if (loopCount > 1000)
                    throw new OverflowException("Overflow in MergeOpeningCreateDimInfos");

                continueMerge = false;
                for (int i = 1; i < createDimInfos.Count; i++)
                {
                    var previous = createDimInfos[i - 1];
                    var current = createDimInfos[i];

                    double distance = previous.Plane.DistanceTo(current.DimLine.GetEndPoint(0));

                    if (distance <= maxDistance)
                    {
                        // The current dimension is moved onto the previous one's plane before the
                        // merge is attempted.
                        current.Move(direction * distance);
                        if (previous.TryAdd(current))
                        {
                            // After a removal the indices are stale, so the for loop is left and
                            // the scan starts again from the beginning.
                            createDimInfos.Remove(current);
                            continueMerge = true;
                            break;
                        }
                    }
                }
            }
            while (continueMerge);
        }
    }
}
