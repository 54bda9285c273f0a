namespace mprInteriorPlanDimensions.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Configurations;
    using Enums;
    using Models.Wrappers;
    using ModPlusAPI;
    using RenbeRia.Utils;
    using Utils;

    /// <summary>
    /// Размеры наружных стен: поперечные (по граням стены поперек нее, с привязкой к оси) у свободных торцов и
    /// продольные (по торцам стены и граням ее проемов, с осями) снаружи стены
    /// </summary>
    public class WallsService : BaseService
    {
        private readonly WallsConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="WallsService"/> class.
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        public WallsService(WallsConfiguration configuration, UIApplication uiApplication)
            : base(uiApplication, configuration)
        {
            _configuration = configuration;
        }

        /// <inheritdoc />
        public override void Process()
        {
            SafeExecute.Execute(() => RenbeRia.RenbeRiaEvent.Run(ProcessWalls));
        }

        private void ProcessWalls()
        {
            var walls = _configuration.WallsSelectorContext.Elements
                .Where(e => e.Element is Wall)
                .Select(e => new LinearWallWrapper(e))
                .Where(w => w.IsDefined)
                .ToList();
            if (!walls.Any() || !_configuration.HasAnyWallsDimension)
                return;

            var grids = GetGrids(_configuration.GridSelectorContext.Elements);
            var doc = UiApplication.ActiveUIDocument.Document;
            var view = UiApplication.ActiveUIDocument.ActiveGraphicalView;
            var offset = _configuration.WallsOffset.MmToFt() * view.Scale;
            var elevation = ((ViewPlan)view).GetViewPlanCutPlaneElevation();
            using (var transaction = new Transaction(doc, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h26")}"))
            {
                transaction.Start();
                foreach (var wall in walls)
                {
                    if (_configuration.WallsTransverseDimension)
                        CreateTransverseDimensions(wall, grids, offset, elevation);
                    if (_configuration.WallsLongitudinalDimension)
                        CreateLongitudinalDimension(wall, grids, offset, elevation, view);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Across the wall at its free ends (not joined to other walls), inset by the offset: the first free end, or
        /// every free end with the second type; at the middle when no end is free and that is chosen.
        /// </summary>
        private void CreateTransverseDimensions(LinearWallWrapper wall, List<LinearGridWrapper> grids, double offset, double elevation)
        {
            var references = GetSideFaces(wall);
            if (references.Count < 2)
                return;
            if (_configuration.WallsTransverseBindToGrid)
            {
                var grid = GetNearestGrid(grids, wall.MidPoint, wall.LocationLine.Direction);
                if (grid != null)
                    references.Add(grid.Reference);
            }

            var direction = wall.LocationLine.Direction;
            var places = new List<XYZ>();
            var location = (LocationCurve)wall.Wall.Location;
            for (var end = 0; end < 2; end++)
            {
                // the wall's own end is among the elements at its join
                var joined = location.get_ElementsAtJoin(end)?.Cast<Element>().Where(e => e.Id != wall.Wall.Id);
                if (joined?.Any() != true)
                    places.Add(end == 0 ? wall.StartPoint + (direction * offset) : wall.EndPoint - (direction * offset));
            }

            if (places.Count == 0 && _configuration.PlaceDimensionAtCenterWhenNoFreeEnd)
                places.Add(wall.MidPoint);
            if (_configuration.WallsTransverseDimensionType == 0)
                places = places.Take(1).ToList();

            foreach (var place in places)
            {
                var point = wall.SelectedElement.TransformXyz(place).GetWithZ(elevation);
                var across = wall.Wall.Orientation;
                CreateDimension(Line.CreateBound(point - across, point + across), ToArray(references));
            }
        }

        /// <summary>
        /// Along the wall outside it (on the side of the view chosen for horizontal or vertical walls): its end faces, the
        /// faces of its openings and the grids that cross it.
        /// </summary>
        private void CreateLongitudinalDimension(
            LinearWallWrapper wall, List<LinearGridWrapper> grids, double offset, double elevation, Autodesk.Revit.DB.View view)
        {
            var direction = wall.LocationLine.Direction;
            var references = new List<Reference>();
            var endFaces = wall.Faces.OfType<PlanarFaceWrapper>().Where(f => f.Normal.IsParallelTo(direction)).ToList();
            if (endFaces.Count > 1)
            {
                endFaces.SortAcross();
                references.Add(endFaces.First().Face.Reference);
                references.Add(endFaces.Last().Face.Reference);
            }

            references.AddRange(GetOpeningFaces(wall, direction));
            references = references.Select(r => wall.SelectedElement.TransformReference(r)).Where(r => r != null).ToList();
            if (_configuration.WallsLongitudinalDimensionsBindToGrid)
            {
                foreach (var grid in grids.Where(g => g.IsParallelTo(wall.Wall.Orientation) &&
                                                      wall.SelectedElement.TransformLine(wall.LocationLine)
                                                          .IntersectToByMovingZ(g.SelectedElement.TransformLine((Line)g.Curve))))
                    references.Add(grid.Reference);
            }

            if (references.Count < 2)
                return;

            var side = GetOutsideDirection(wall, view);
            var point = wall.SelectedElement.TransformXyz(wall.MidPoint + (side * ((wall.Wall.Width / 2) + offset))).GetWithZ(elevation);
            var along = wall.SelectedElement.TransformXyz(direction) - wall.SelectedElement.TransformXyz(XYZ.Zero);
            CreateDimension(Line.CreateBound(point - along, point + along), ToArray(references));
        }

        /// <summary>
        /// A horizontal wall of the view gets its dimension above or below it, a vertical one right or left of it.
        /// </summary>
        private XYZ GetOutsideDirection(LinearWallWrapper wall, Autodesk.Revit.DB.View view)
        {
            var orientation = wall.Wall.Orientation;
            var isHorizontal = Math.Abs(orientation.DotProduct(view.UpDirection)) >= Math.Abs(orientation.DotProduct(view.RightDirection));
            var wanted = isHorizontal
                ? _configuration.WallsHorizontalDimensionsPosition == HorizontalDimensionsPosition.Top ? view.UpDirection : view.UpDirection.Negate()
                : _configuration.WallsVerticalDimensionsPosition == VerticalDimensionsPosition.Right ? view.RightDirection : view.RightDirection.Negate();
            return orientation.DotProduct(wanted) >= 0 ? orientation : orientation.Negate();
        }

        /// <summary>
        /// The outer faces along the wall and, if chosen, the faces inside it (steps of its layers).
        /// </summary>
        private List<Reference> GetSideFaces(LinearWallWrapper wall)
        {
            var faces = wall.Faces.OfType<PlanarFaceWrapper>().Where(f => f.Normal.IsParallelTo(wall.Wall.Orientation)).ToList();
            if (faces.Count < 2)
                return new List<Reference>();
            faces.SortAcross();
            var result = new List<PlanarFaceWrapper> { faces.First(), faces.Last() };
            if (_configuration.WallsProcessMiddleFaces)
                result.AddRange(faces.Skip(1).Take(faces.Count - 2).Where(wall.IsMiddleFace));
            return result.Select(f => wall.SelectedElement.TransformReference(f.Face.Reference)).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Faces of the wall cut by its doors, windows and openings, across the wall direction.
        /// </summary>
        private static IEnumerable<Reference> GetOpeningFaces(LinearWallWrapper wall, XYZ direction)
        {
            var geometry = wall.Wall.get_Geometry(new Options { ComputeReferences = true });
            if (geometry == null)
                yield break;
            foreach (var face in geometry.OfType<Solid>().SelectMany(s => s.Faces.OfType<PlanarFace>()).Where(f => f.FaceNormal.IsParallelTo(direction)))
            {
                var generatedByOpening = wall.Wall.GetGeneratingElementIds(face)
                    .Where(id => id != wall.Wall.Id)
                    .Select(id => wall.Wall.Document.GetElement(id))
                    .Any(e => e is FamilyInstance || e is Opening);
                if (generatedByOpening)
                    yield return face.Reference;
            }
        }

        private static ReferenceArray ToArray(IEnumerable<Reference> references)
        {
            var array = new ReferenceArray();
            foreach (var reference in references)
                array.Append(reference);
            return array;
        }
    }
}
