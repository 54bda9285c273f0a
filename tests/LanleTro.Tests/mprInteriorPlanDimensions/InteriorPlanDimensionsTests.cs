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
        /// outside the floor; bound to the grids without their own dimensions, the edges get, from each of their ends,
        /// a dimension to the nearest grid across them (here the bottom and top edges, to the grid at 5 ft).
        /// </summary>
        [Theory]
        [InlineData(true, false, new[] { 12d, 12d, 20d, 20d })]
        [InlineData(false, true, new[] { 5d, 5d, 15d, 15d })]
        public void FloorEdgesGetDimensionsOfTheirLengthOrFromTheirEndsToTheGrids(bool edgeDimensions, bool bindToGrids, double[] expected)
        {
            var (uiApp, doc, _) = NewPlan();
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 12, 0), new XYZ(0, 12, 0) };
            var floor = doc.AddElement(new Floor());
            var loop = CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
            floor.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 1));
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(5, -5, 0), new XYZ(5, 15, 0)));
            var configuration = new FloorsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, floor), Selector(uiApp, grid))
            {
                FloorsOuterEdgeDimensions = edgeDimensions,
                FloorsOuterEdgesBindToGrids = bindToGrids,
                FloorsProcessOpenings = false,
                FloorsOffset = 10,
            };

            new FloorsService(configuration, uiApp).Process();

            var lengths = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>()
                .Select(d => System.Math.Round(d.Value ?? 0, 6))
                .OrderBy(v => v);
            Assert.Equal(expected, lengths);
        }

        /// <summary>
        /// The "walls" tab's positions, set the other way than in the outer walls' test: the chain along a horizontal
        /// outer wall goes above it and the one along a vertical wall left of it.
        /// </summary>
        [Fact]
        public void OuterWallsGetLongitudinalDimensionsOnTheChosenSides()
        {
            var (uiApp, doc, view) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var bottom = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            var right = WallWithSolid(doc, wallType, new XYZ(20, 0, 0), new XYZ(20, 10, 0));
            var configuration = new WallsConfiguration(
                new List<DimensionTypeWrapper>(), new ViewRangeWrapper(view), Selector(uiApp, bottom, right), Selector(uiApp))
            {
                WallsTransverseDimension = false,
                WallsLongitudinalDimension = true,
                WallsLongitudinalDimensionsBindToGrid = false,
                WallsOffset = 10,
                WallsHorizontalDimensionsPosition = HorizontalDimensionsPosition.Top,
                WallsVerticalDimensionsPosition = VerticalDimensionsPosition.Left,
            };

            new WallsService(configuration, uiApp).Process();

            var lines = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().Select(d => (Line)d.Curve).ToList();
            Assert.Equal(2, lines.Count);
            // half the wall and 1 m out: above the bottom wall, left of the right one
            Assert.Contains(lines, l => l.Direction.IsParallelTo(XYZ.BasisX) && System.Math.Abs(l.Origin.Y - (1100 / 304.8)) < 1e-6);
            Assert.Contains(lines, l => l.Direction.IsParallelTo(XYZ.BasisY) && System.Math.Abs(l.Origin.X - (20 - (1100 / 304.8))) < 1e-6);
        }

        /// <summary>
        /// The "walls" tab's second transverse type: a wall free at both ends gets a dimension across it at each end,
        /// not at the first only.
        /// </summary>
        [Fact]
        public void WallGetsATransverseDimensionAtEachFreeEndWithTheSecondType()
        {
            var (uiApp, doc, view) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var wall = WallWithSolid(doc, wallType, new XYZ(0, 0, 0), new XYZ(20, 0, 0));
            var configuration = new WallsConfiguration(
                new List<DimensionTypeWrapper>(), new ViewRangeWrapper(view), Selector(uiApp, wall), Selector(uiApp))
            {
                WallsTransverseDimension = true,
                WallsTransverseDimensionType = 1,
                WallsTransverseBindToGrid = false,
                WallsProcessMiddleFaces = false,
                WallsLongitudinalDimension = false,
                WallsOffset = 10,
            };

            new WallsService(configuration, uiApp).Process();

            // 1 m in from each end
            var places = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>()
                .Select(d => System.Math.Round(d.Curve.GetEndPoint(0).X * 304.8, 3))
                .OrderBy(x => x);
            Assert.Equal(new[] { 1000d, (20 * 304.8) - 1000 }, places);
        }

        /// <summary>
        /// The "walls of a floor" tab takes the walls no thinner than its minimum width, of no type and of no
        /// structural material whose name holds one of its comma-separated exclusions. Its service shows its progress
        /// in a WPF window, so the service's check of each wall is called here.
        /// </summary>
        [Fact]
        public void FloorWallsSkipThinWallsAndWallsOfExcludedTypesAndMaterials()
        {
            var (uiApp, doc, _) = NewPlan();
            var gypsum = doc.GetElement(Material.Create(doc, "Gypsum board"));
            gypsum.AddParameter(BuiltInParameter.MATERIAL_NAME, StorageType.String, "Gypsum board");
            var partition = doc.AddElement(new WallType { Name = "Partition" });
            var structure = new CompoundStructure();
            structure.SetLayers(new List<CompoundStructureLayer> { new CompoundStructureLayer(100 / 304.8, MaterialFunctionAssignment.Structure, gypsum.Id) });
            partition.SetCompoundStructure(structure);
            var walls = new[]
                {
                    doc.AddElement(new WallType { Name = "Brick 250", Width = 250 / 304.8 }),
                    doc.AddElement(new WallType { Name = "Brick 40", Width = 40 / 304.8 }),
                    doc.AddElement(new WallType { Name = "Glass 100", Width = 100 / 304.8 }),
                    partition,
                }
                .Select((t, i) => WallWithSolid(doc, t, new XYZ(0, i * 5, 0), new XYZ(10, i * 5, 0)))
                .ToList();
            var configuration = new FloorWallsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp), Selector(uiApp))
            {
                FloorWallsMinWallWidth = 50,
                FloorWallsExclusionByTypeName = "curtain, GLASS",
                FloorWallsExclusionByMaterialName = "gypsum",
            };
            var service = new FloorWallsService(configuration, uiApp);
            var isAllowable = typeof(FloorWallsService).GetMethod("IsAllowableWallByWidthAndName", BindingFlags.Instance | BindingFlags.NonPublic)!;

            Assert.Equal(new[] { true, false, false, false }, walls.Select(w => (bool)isAllowable.Invoke(service, new object[] { w })!));
        }

        /// <summary>
        /// The "columns" tab on both sides: the column gets its dimensions above and below it, right and left of it.
        /// </summary>
        [Fact]
        public void ColumnGetsDimensionsOnBothSides()
        {
            var (uiApp, doc, _) = NewPlan();
            var column = Box(doc, BuiltInCategory.OST_Columns, new XYZ(10, 10, 0), 600 / 304.8);
            var configuration = new ColumnsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, column), Selector(uiApp))
            {
                ColumnsBindToGrids = false,
                ColumnsDimensionSide = DimensionSide.BothSides,
                ColumnsFirstOffset = 10,
            };

            new ColumnsService(configuration, uiApp).Process();

            // 300 mm to the face plus 10 mm at 1:100 from the column's middle (3048 mm), on each side
            var lines = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().Select(d => (Line)d.Curve).ToList();
            Assert.Equal(
                new[] { 1748d, 4348d },
                lines.Where(l => l.Direction.IsParallelTo(XYZ.BasisX)).Select(l => System.Math.Round(l.Origin.Y * 304.8, 3)).OrderBy(y => y));
            Assert.Equal(
                new[] { 1748d, 4348d },
                lines.Where(l => l.Direction.IsParallelTo(XYZ.BasisY)).Select(l => System.Math.Round(l.Origin.X * 304.8, 3)).OrderBy(x => x));
        }

        /// <summary>
        /// The "floors" tab's openings: an opening of the floor gets the dimension of its width above it and of its
        /// height right of it (the sides chosen), each with the nearest grid across.
        /// </summary>
        [Fact]
        public void FloorOpeningGetsDimensionsOnTheChosenSidesWithTheNearestGrid()
        {
            var (uiApp, doc, _) = NewPlan();
            var floor = doc.AddElement(new Floor());
            var loops = new List<CurveLoop>
            {
                Loop(new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 12, 0), new XYZ(0, 12, 0)),
                Loop(new XYZ(8, 5, 0), new XYZ(12, 5, 0), new XYZ(12, 7, 0), new XYZ(8, 7, 0)),
            };
            floor.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, 1));
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(5, -5, 0), new XYZ(5, 15, 0)));
            var configuration = new FloorsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, floor), Selector(uiApp, grid))
            {
                FloorsOuterEdgeDimensions = false,
                FloorsOuterEdgesBindToGrids = false,
                FloorsProcessOpenings = true,
                FloorOpeningsBindToGrid = true,
                FloorsOffset = 10,
                FloorOpeningsHorizontalDimensionsPosition = HorizontalDimensionsPosition.Top,
                FloorOpeningsVerticalDimensionsPosition = VerticalDimensionsPosition.Right,
            };

            new FloorsService(configuration, uiApp).Process();

            var dimensions = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
            Assert.Equal(2, dimensions.Count);
            var width = dimensions.Single(d => ((Line)d.Curve).Direction.IsParallelTo(XYZ.BasisX));
            Assert.Equal(7 + (1000 / 304.8), width.Curve.GetEndPoint(0).Y, 6);
            Assert.Contains(width.References.Cast<Reference>(), r => r.ElementId == grid.Id);
            var height = dimensions.Single(d => d != width);
            Assert.Equal(12 + (1000 / 304.8), height.Curve.GetEndPoint(0).X, 6);
        }

        /// <summary>
        /// The "reinforcement" tab's kind of reinforcement: the zones' selection then takes that kind only.
        /// </summary>
        [Fact]
        public void ReinforcementTypeLetsOnlyItsKindBePicked()
        {
            var (uiApp, doc, _) = NewPlan();
            var zones = Selector(uiApp);
            var configuration = new ReinforcementZonesConfiguration(new List<DimensionTypeWrapper>(), zones, Selector(uiApp))
            {
                UsedReinforcementsType = ReinforcementsType.PathReinforcement,
            };
            var filter = (Autodesk.Revit.UI.Selection.ISelectionFilter)typeof(ElementSelectorContext)
                .GetField("_selectionFilter", BindingFlags.Instance | BindingFlags.NonPublic)!
                .GetValue(zones)!;

            Assert.True(filter.AllowElement(doc.AddElement(new PathReinforcement())));
            Assert.False(filter.AllowElement(doc.AddElement(new AreaReinforcement())));
        }

        /// <summary>
        /// The "reinforcement" tab: a zone gets the dimension of its width beside its top side and of its height
        /// beside its left side, the sides chosen.
        /// </summary>
        [Fact]
        public void ReinforcementZoneGetsDimensionsOnTheChosenSides()
        {
            var (uiApp, doc, _) = NewPlan();
            var zone = doc.AddElement(new AreaReinforcement());
            foreach (var curve in Loop(new XYZ(0, 0, 0), new XYZ(6, 0, 0), new XYZ(6, 4, 0), new XYZ(0, 4, 0)))
                zone.ModelGeometry.Add(curve);
            var configuration = new ReinforcementZonesConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, zone), Selector(uiApp))
            {
                ReinforcementZonesBindToGrid = false,
                ReinforcementZonesOffset = 10,
                ReinforcementZonesHorizontalDimensionsPosition = HorizontalDimensionsPosition.Top,
                ReinforcementZonesVerticalDimensionsPosition = VerticalDimensionsPosition.Left,
            };

            new ReinforcementsService(configuration, uiApp).Process();

            // the ends of a side each, 1 m (10 mm at 1:100) out
            var dimensions = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
            Assert.Equal(2, dimensions.Count);
            Assert.All(dimensions, d => Assert.Equal(2, d.References.Size));
            var width = dimensions.Single(d => ((Line)d.Curve).Direction.IsParallelTo(XYZ.BasisX));
            Assert.Equal(4 + (1000 / 304.8), width.Curve.GetEndPoint(0).Y, 6);
            var height = dimensions.Single(d => d != width);
            Assert.Equal(-1000 / 304.8, height.Curve.GetEndPoint(0).X, 6);
        }

        /// <summary>
        /// The "piles" tab's position: the dimension along a row of piles goes above it with "top".
        /// </summary>
        [Fact]
        public void PilesRowGetsItsDimensionOnTheChosenSide()
        {
            var (uiApp, doc, _) = NewPlan();
            var piles = new[] { 0, 1000 }
                .Select(x => Box(doc, BuiltInCategory.OST_StructuralFoundation, new XYZ(x / 304.8, 0, 0), 300 / 304.8))
                .ToArray();
            foreach (var pile in piles)
            {
                pile.AddReference(FamilyInstanceReferenceType.CenterLeftRight);
                pile.AddReference(FamilyInstanceReferenceType.CenterFrontBack);
            }

            var configuration = new PilesConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp, piles), Selector(uiApp))
            {
                PileGroupConditionDistance = 1500,
                PilesFirstOffset = 10,
                PilesHorizontalDimensionsPosition = HorizontalDimensionsPosition.Top,
            };

            new PilesService(configuration, uiApp).Process();

            // half the pile and 1 m above the piles' centres
            var dimension = new FilteredElementCollector(doc).OfClass(typeof(Dimension)).Cast<Dimension>().Single();
            Assert.Equal((150 + 1000) / 304.8, dimension.Curve.GetEndPoint(0).Y, 6);
        }

        /// <summary>
        /// The "walls of a floor" tab's offset: an analytic dimension nearer to a wall along it than the offset (10 mm
        /// at 1:100, 1 m) is dropped, one farther kept.
        /// </summary>
        [Fact]
        public void AnalyticDimensionNearerToAWallThanTheOffsetIsDropped()
        {
            var (uiApp, doc, _) = NewPlan();
            var wallType = doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 12, 0), new XYZ(0, 12, 0) };
            var walls = corners
                .Select((c, i) => new LinearWallWrapper(new SelectedElementWrapper(doc, new Reference(WallWithSolid(doc, wallType, c, corners[(i + 1) % 4])))))
                .ToList();
            walls.DefineOuterWalls();
            var through = new[] { 2, 6 }
                .Select(y => new AnalyticDimension(
                    walls[0], new XYZ(10, y, 4), walls, walls, new List<LinearWallWrapper>(), AnalyticDimPassType.ThroughPlan, new OpeningsHolder(walls, new List<FamilyInstance>(), new List<FamilyInstance>())))
                .ToList();
            var configuration = new FloorWallsConfiguration(new List<DimensionTypeWrapper>(), Selector(uiApp), Selector(uiApp))
            {
                FloorWallsFirstOffset = 10,
                FloorWallsDimOpenings = false,
                FloorWallsDimGrids = false,
            };
            var service = new AnalyticDimensionsService(new List<AnalyticDimension>(), through, walls, new List<LinearGridWrapper>(), configuration, uiApp);

            service.Filter();
            service.GetMapped();

            Assert.Equal(new[] { 6d }, service.ThroughMappedDimensions.Select(m => m.AnalyticDimension.OriginPoint.Y));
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

        private static CurveLoop Loop(params XYZ[] corners) =>
            CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Length])).ToList());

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
