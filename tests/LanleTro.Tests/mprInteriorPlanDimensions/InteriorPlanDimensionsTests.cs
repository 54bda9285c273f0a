namespace LanleTro.Tests.mprInteriorPlanDimensions
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprInteriorPlanDimensions;
    using global::mprInteriorPlanDimensions.Configurations;
    using global::mprInteriorPlanDimensions.Enums;
    using global::mprInteriorPlanDimensions.Models;
    using global::mprInteriorPlanDimensions.Utils;
    using global::mprInteriorPlanDimensions.Models.Wrappers;
    using global::mprInteriorPlanDimensions.Services;
    using LanleTro.Tests.Revit;
    using RenbeRia.Utils;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class InteriorPlanDimensionsTests
    {
        /// <summary>
        /// The command opens its settings window (WPF, which doesn't run here). Its "columns" tab runs the columns
        /// service with the columns and grids picked in its selections: a 600 mm column gets, above it, a dimension
        /// of its two side faces and the nearest grid across, and, right of it, one of its other two faces.
        /// </summary>
        [Fact]
        public void ColumnGetsDimensionsOfItsFacesAndTheNearestGrid()
        {
            var (uiApp, doc, view) = NewPlan();
            var column = Box(doc, BuiltInCategory.OST_Columns, new XYZ(10, 10, 0), 600 / 304.8);
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(15, 0, 0), new XYZ(15, 20, 0)));
            var dimensionType = doc.AddElement(new DimensionType { Name = "Linear", StyleType = DimensionStyleType.Linear });
            var columns = Selector(uiApp, column);
            var grids = Selector(uiApp, grid);
            var configuration = new ColumnsConfiguration(
                new List<DimensionTypeWrapper> { new DimensionTypeWrapper(dimensionType, true) }, columns, grids)
            {
                ColumnsBindToGrids = true,
                ColumnsOutlineDimensions = false,
                ColumnsDimensionSide = DimensionSide.OneSide,
                ColumnsFirstOffset = 10,
                ColumnsHorizontalDimensionsPosition = HorizontalDimensionsPosition.Top,
                ColumnsVerticalDimensionsPosition = VerticalDimensionsPosition.Right,
            };

            new ColumnsService(configuration, uiApp).Process();

            var dimensions = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
            Assert.Equal(2, dimensions.Count);
            var above = dimensions.Single(d => ((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisX) || ((Line)d.Curve).Direction.IsAlmostEqualTo(-XYZ.BasisX));
            Assert.Equal(3, above.References.Size);
            Assert.Contains(above.References.Cast<Reference>(), r => r.ElementId == grid.Id);
            // 300 mm to the face plus 10 mm at 1:100 above the column's middle
            Assert.Equal(10 + ((300 + 1000) / 304.8), above.Curve.GetEndPoint(0).Y, 3);
            var right = dimensions.Single(d => d != above);
            Assert.Equal(2, right.References.Size);
            Assert.Equal(dimensionType.Id, above.GetTypeId());
        }

        /// <summary>
        /// The "piles" tab: piles closer than the distance of the settings make a group (to each pile of the group, or
        /// to any), and a group of piles in a row gets a dimension of their centres above it.
        /// </summary>
        [Theory]
        [InlineData(PileGroupCondition.DistanceToAny, new[] { 3, 1 })]
        [InlineData(PileGroupCondition.DistanceToEach, new[] { 2, 1, 1 })]
        public void PilesCloserThanTheDistanceMakeAGroupDimensionedByTheirCentres(PileGroupCondition condition, int[] groupSizes)
        {
            var (uiApp, doc, view) = NewPlan();
            var piles = new[] { 0, 1000, 2000, 10000 }
                .Select(x => Box(doc, BuiltInCategory.OST_StructuralFoundation, new XYZ(x / 304.8, 0, 0), 300 / 304.8))
                .ToList();
            foreach (var pile in piles)
            {
                pile.AddReference(FamilyInstanceReferenceType.CenterLeftRight);
                pile.AddReference(FamilyInstanceReferenceType.CenterFrontBack);
            }

            var configuration = new PilesConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, piles.ToArray()), Selector(uiApp))
            {
                PileGroupCondition = condition,
                PileGroupConditionDistance = 1500,
                PilesFirstOffset = 10,
            };
            var service = new PilesService(configuration, uiApp);

            var groups = service.GetGroups(piles.Select(p => new PileWrappers(new SelectedElementWrapper(doc, new Reference(p)))), view);
            Assert.Equal(groupSizes, groups.Select(g => g.GetDimensions(new List<LinearGridWrapper>(), 1, 0, true, true)[0].Item2.Size));

            service.Process();

            // the groups of more than one pile in a row: one dimension each, along the row
            var dimensions = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
            Assert.Equal(groupSizes.Count(s => s > 1), dimensions.Count);
            Assert.All(dimensions, d => Assert.True(((Line)d.Curve).Direction.IsAlmostEqualTo(XYZ.BasisX)));
        }

        /// <summary>
        /// The "walls" tab: each outer wall gets a dimension across it at its free end (its two faces and the grid
        /// along it) and one along it outside (its end faces and the grid across it), below a horizontal wall and
        /// right of a vertical one.
        /// </summary>
        [Fact]
        public void OuterWallsGetTransverseDimensionsAtTheirFreeEndsAndLongitudinalOnesOutside()
        {
            var (uiApp, doc, view) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var bottom = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            var right = WallWithSolid(doc, wallType, new XYZ(20, 0, 0), new XYZ(20, 10, 0));
            var alongBottom = Grid.Create(doc, Line.CreateBound(new XYZ(-5, 2, 0), new XYZ(25, 2, 0)));
            var acrossBottom = Grid.Create(doc, Line.CreateBound(new XYZ(5, -5, 0), new XYZ(5, 15, 0)));
            var configuration = new WallsConfiguration(
                new List<DimensionTypeWrapper>(),
                new ViewRangeWrapper(view),
                Selector(uiApp, bottom, right),
                Selector(uiApp, alongBottom, acrossBottom))
            {
                WallsTransverseDimension = true,
                WallsTransverseDimensionType = 0,
                WallsTransverseBindToGrid = true,
                WallsLongitudinalDimension = true,
                WallsLongitudinalDimensionsBindToGrid = true,
                WallsProcessMiddleFaces = false,
                WallsOffset = 10,
                WallsHorizontalDimensionsPosition = HorizontalDimensionsPosition.Bottom,
                WallsVerticalDimensionsPosition = VerticalDimensionsPosition.Right,
            };

            new WallsService(configuration, uiApp).Process();

            var dimensions = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
            Assert.Equal(4, dimensions.Count);
            Assert.All(dimensions, d => Assert.Equal(3, d.References.Size));
            // across the bottom wall at its free start, 1 m (10 mm at 1:100) in from the end
            Assert.Contains(dimensions, d => ((Line)d.Curve).Direction.IsParallelTo(XYZ.BasisY) &&
                                             System.Math.Abs(d.Curve.GetEndPoint(0).X - (1000 / 304.8)) < 1e-6);
            // along the bottom wall below it: half the wall and 1 m out
            Assert.Contains(dimensions, d => ((Line)d.Curve).Direction.IsParallelTo(XYZ.BasisX) &&
                                             System.Math.Abs(d.Curve.GetEndPoint(0).Y + (1100 / 304.8)) < 1e-6);
        }

        /// <summary>
        /// The "walls of a floor" tab (its service shows its progress in a WPF window, so it isn't run here) rests on
        /// the outer walls of the plan and on analytic dimensions: along a wall, inside the room, the line crosses the
        /// walls across it between the outer ones, with the walls beside it on each side.
        /// </summary>
        [Fact]
        public void AnalyticDimensionAlongAWallCrossesTheWallsAcrossItBetweenTheOuterOnes()
        {
            var (uiApp, doc, view) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 12, 0), new XYZ(0, 12, 0) };
            var elements = corners.Select((c, i) => WallWithSolid(doc, wallType, c, corners[(i + 1) % 4])).ToList();
            elements.Add(WallWithSolid(doc, wallType, new XYZ(8, 0, 0), new XYZ(8, 12, 0)));
            var walls = elements.Select(w => new LinearWallWrapper(new SelectedElementWrapper(doc, new Reference(w)))).ToList();

            walls.DefineOuterWalls();

            Assert.Equal(new[] { true, true, true, true, false }, walls.Select(w => w.IsOuterWall));
            var bottom = walls[0];
            var origin = new XYZ(10, 1, 4);
            var dimension = new AnalyticDimension(
                bottom,
                origin,
                walls,
                walls.Where(w => w.IsOuterWall).ToList(),
                walls.Where(w => !w.IsOuterWall).ToList(),
                AnalyticDimPassType.ThroughPlan,
                new OpeningsHolder(walls, new List<FamilyInstance>(), new List<FamilyInstance>()));

            Assert.True(dimension.IsDefined);
            Assert.Equal(new[] { 0d, 8d, 20d }, dimension.AllIntersectionPoints.Select(p => System.Math.Round(p.X, 6)));
            Assert.Equal(20, dimension.IntersectionLine.Length, 6);
            Assert.Same(bottom, dimension.NearestLeftWall);
            Assert.Same(walls[2], dimension.NearestRightWall);
        }

        /// <summary>
        /// The "floors" tab: each outer edge of a floor gets a dimension of its length (between the faces next to it),
        /// outside the floor.
        /// </summary>
        [Fact]
        public void FloorEdgesGetDimensionsOfTheirLength()
        {
            var (uiApp, doc, _) = NewPlan();
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 12, 0), new XYZ(0, 12, 0) };
            var floor = doc.AddElement(new Floor());
            var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
            floor.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 1));
            var configuration = new FloorsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, floor), Selector(uiApp))
            {
                FloorsOuterEdgeDimensions = true,
                FloorsOuterEdgesBindToGrids = false,
                FloorsProcessOpenings = false,
                FloorsOffset = 10,
            };

            new FloorsService(configuration, uiApp).Process();

            var lengths = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>()
                .Select(d => System.Math.Round(d.Value ?? 0, 6))
                .OrderBy(v => v);
            Assert.Equal(new[] { 12d, 12d, 20d, 20d }, lengths);
        }

        private static Wall WallWithSolid(Document doc, WallType wallType, XYZ start, XYZ end)
        {
            var wall = Wall.Create(doc, Line.CreateBound(start, end), wallType.Id, ElementId.InvalidElementId, 10, 0, false, false);
            var across = wall.Orientation * (wallType.Width / 2);
            var corners = new[] { start + across, end + across, end - across, start - across };
            var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
            wall.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 10));
            return wall;
        }

        private static (UIApplication, Document, ViewPlan) NewPlan()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Plan" };
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var view = ViewPlan.Create(doc, ElementId.InvalidElementId, level.Id);
            var range = view.GetViewRange();
            range.SetOffset(PlanViewPlane.CutPlane, 4);
            view.SetViewRange(range);
            uiApp.SetActiveDocument(doc).ActiveView = view;
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (uiApp, doc, view);
        }

        private static FamilyInstance Box(Document doc, BuiltInCategory category, XYZ center, double size)
        {
            var family = doc.AddElement(new Family { Name = category.ToString() });
            var symbol = doc.AddElement(new FamilySymbol
            {
                Name = "Box", FamilyId = family.Id, Category = doc.Settings.Categories.get_Item(category),
            });
            var instance = doc.Create.NewFamilyInstance(center, symbol, StructuralType.NonStructural);
            var h = size / 2;
            var corners = new[]
            {
                center + new XYZ(-h, -h, 0), center + new XYZ(h, -h, 0), center + new XYZ(h, h, 0), center + new XYZ(-h, h, 0),
            };
            var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
            instance.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 10));
            return instance;
        }

        /// <summary>
        /// The selection context as its "select" button leaves it. Its constructor takes the settings window (WPF),
        /// so the context is made without it and gets its list of elements.
        /// </summary>
        private static ElementSelectorContext Selector(UIApplication uiApp, params Element[] elements)
        {
            var context = (ElementSelectorContext)RuntimeHelpers.GetUninitializedObject(typeof(ElementSelectorContext));
            var selected = new ObservableCollection<SelectedElementWrapper>(
                elements.Select(e => new SelectedElementWrapper(e.Document, new Reference(e))));
            typeof(ElementSelectorContext)
                .GetField("<Elements>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!
                .SetValue(context, selected);
            return context;
        }
    }
}
