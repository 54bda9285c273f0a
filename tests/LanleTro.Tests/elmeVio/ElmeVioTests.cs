/*
 * Tests of elmeVio's column code on an in-memory Revit model, one fresh document per test. The
 * constructor builds a level, a concrete column family and two bar types, makes the document
 * active and hands its application to the add-in. The helpers Column, Floor and Coupler add
 * elements from sizes in millimetres converted to feet. Analysed wraps a column in an
 * AdvancedColumn and fails the test if it can't initialise. Each test then calls collectors,
 * relation finding, reinforcement data, the coupler map or the layout code directly and checks the
 * results in millimetres.
 */
namespace LanleTro.Tests.elmeVio
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::elmeVio.Application;
    using global::elmeVio.Enums;
    using global::elmeVio.Models;
    using global::elmeVio.Models.ReinforcementAdvancedData;
    using global::elmeVio.Models.RelativeElements;
    using global::elmeVio.Utils;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Services;
    using Xunit;

    /// <summary>
    /// elmeVio on a model of concrete columns. The command stops at its window (WPF); the steps of the window's view
    /// model run on their own: the columns collected, analysed and related to the columns, floors and plates above and
    /// below them, the columns of the previous run chosen again, and the coupler map. The layout of a group's bars
    /// (WorkRebarData and the transverse shapes' drawing, on System.Windows.Point) can't load here, so the grouping
    /// and the bars made from it are not reached.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ElmeVioTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so these fields and the document they point to
        /// are never shared between tests.
        /// </summary>
        private readonly Document _doc;
        private readonly UIApplication _uiApp;
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Every column symbol made by Column belongs to this family, whose structural material is
        /// concrete.
        /// </summary>
        private readonly Family _concrete;
        private readonly Level _level;

        public ElmeVioTests()
        {
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Columns" };
            _level = _doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            _concrete = _doc.AddElement(new Family { Name = "Column", StructuralMaterialType = StructuralMaterialType.Concrete });
            // Diameters are stored in feet, so 12 mm is 12 / 304.8 ≈ 0.03937 ft. The coupler test
            // finds these bar types by the names "12 A500" and "16 A500".
            _doc.AddElement(new RebarBarType { Name = "12 A500", BarNominalDiameter = 12 / 304.8, BarModelDiameter = 14 / 304.8 });
            _doc.AddElement(new RebarBarType { Name = "16 A500", BarNominalDiameter = 16 / 304.8, BarModelDiameter = 18 / 304.8 });
            _uiDoc = _uiApp.SetActiveDocument(_doc);
            _uiDoc.ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            RenbeRia.ModPlus.UiApplication = _uiApp;
            // The service is reached through a shared Instance, so its cache is emptied before
            // this test reads the bar types of its new document.
            RebarTypeService.Instance.ClearCache();
        }

        [Fact]
        public void CommandStopsAtItsWindowAndTheColumnsAreCollectedAndAnalysedAsItsViewModelDoes()
        {
            // Of these three columns only the first should be collected: the second is in the
            // architectural category and the third is marked slanted.
            var column = Column(0, 0, 400, 600, 0, 3000);
            Column(2000, 0, 400, 400, 0, 3000, BuiltInCategory.OST_Columns);
            Column(4000, 0, 400, 400, 0, 3000).IsSlantedColumn = true;
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // ThrowsAny also accepts exceptions derived from FileNotFoundException. The command's
            // run is expected to end here.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            Assert.Equal(new[] { column.Id }, ElementCollectorUtils.GetAllColumnsInModel().Select(e => e.Id));
            var advancedColumn = Analysed(column);
            Assert.Equal(ColumnProfileType.Rectangle, advancedColumn.Geometry.ProfileType);
            Assert.Equal("400x600", advancedColumn.Geometry.DisplaySize);
            // 400 × 600 gives 240000 mm², compared to 6 decimal places.
            Assert.Equal(240000, advancedColumn.Geometry.CrossSectionArea, 6);
            // The height is top minus bottom: 3000 − 0.
            Assert.Equal(3000, advancedColumn.Geometry.Height);
            // Equal sides (500 × 500) give Square, while the unequal 400 × 600 above gives
            // Rectangle.
            Assert.Equal(ColumnProfileType.Square, Analysed(Column(0, 3000, 500, 500, 0, 3000)).Geometry.ProfileType);
        }

        [Fact]
        public void TheColumnAboveTheFloorAndThePlateBelowAreFoundAndTheStepOfTheSectionsDecidesTheJoint()
        {
            // a plate 500 mm under the lower column, a floor 200 mm between it and the upper one
            var plate = Floor(0, 500);
            // Moving the floor into the structural foundation category is what makes it count as a
            // plate rather than a floor.
            plate.Category = _doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFoundation);
            // The floor's top is at 3000 and it is 200 thick, so it fills the gap between the
            // lower column's top (2800) and the upper column's bottom (3000).
            var floor = Floor(3000, 200);
            var lower = Analysed(Column(0, 0, 600, 600, 0, 2800));
            var upper = Analysed(Column(0, 0, 400, 400, 3000, 6000));
            var columns = new List<AdvancedColumn> { lower, upper };
            var floors = new List<RelativeFloor> { new RelativeFloor(plate), new RelativeFloor(floor) };
            foreach (var column in columns)
            {
                column.ReinforcementData = new ColumnReinforcementData();
                // Both columns search the same lists, so the upper link of the lower column and
                // the lower link of the upper column are both filled.
                column.Relations.FindRelations(floors, columns, new List<RelativeBeam>());
            }

            Assert.Same(upper, lower.Relations.UpperColumn);
            Assert.Same(lower, upper.Relations.LowerColumn);
            Assert.Equal(floor.Id, lower.Relations.UpperFloor.Id);
            Assert.Equal(200, lower.Relations.UpperFloor.Thickness, 6);
            Assert.Equal(plate.Id, lower.Relations.GetLowerFloorOrPlate().Id);
            Assert.Null(upper.Relations.GetLowerFloorOrPlate());

            // 600 under 400: a step of 100 mm on each side is large; none above is the top
            Assert.Equal(ColumnRelationType.MiddleLargeDifference, lower.GetColumnRelationType());
            Assert.Equal(ColumnRelationType.Top, upper.GetColumnRelationType());
        }

        [Fact]
        public void AFloorOfALinkTurnedAndRaisedGivesItsTopPlaneAndSpanInTheHostsCoordinates()
        {
            // the link is turned 90° about the origin and raised 1000 mm: the floor's top at 3000 mm stands at 4000 mm
            var transform = Transform.CreateRotation(XYZ.BasisZ, System.Math.PI / 2);
            // Setting Origin after the rotation adds a 1000 mm lift without changing the rotation.
            transform.Origin = Mm(0, 0, 1000);
            var link = _doc.AddElement(new RevitLinkInstance { Transform = transform });

            // Passing the link instance makes the RelativeFloor report its geometry through the
            // link's transform.
            var floor = new RelativeFloor(Floor(3000, 200), link);

            // The plane's Z is in feet, so it is multiplied by 304.8 to compare with 4000 mm.
            Assert.Equal(4000, floor.GetTopPlane().Origin.Z * 304.8, 6);
            // BasisY is BasisX turned by the 90° rotation about Z.
            Assert.True(floor.LongitudinalDirection.IsAlmostEqualTo(XYZ.BasisY));
        }

        [Theory]
        [InlineData(600, 400, ColumnRelationType.MiddleLargeDifference)]
        [InlineData(598, 400, ColumnRelationType.MiddleSmallDifference)]
        [InlineData(400, 400, ColumnRelationType.MiddleSmallDifference)]
        [InlineData(400, 600, ColumnRelationType.MiddleSmallDifference)]
        public void TheJointWithTheColumnAboveIsLargeFromAStepOf100MmOnASide(double lowerSide, double upperSide, ColumnRelationType relation)
        {
            // The depth is 800 for both columns, so only the width side can step. For 598 under
            // 400 the step is 99 mm, which is small; equal sides give 0; and a wider upper column
            // gives a negative step, which is also small.
            var lower = Analysed(Column(0, 0, lowerSide, 800, 0, 3000));
            var upper = Analysed(Column(0, 0, upperSide, 800, 3000, 6000));
            // Relations are found only for the lower column, with no floors or beams, so the only
            // relation here is the column above.
            lower.Relations.FindRelations(new List<RelativeFloor>(), new List<AdvancedColumn> { lower, upper }, new List<RelativeBeam>());
            Assert.Same(upper, lower.Relations.UpperColumn);
            Assert.Equal(relation, lower.GetColumnRelationType());
        }

        [Fact]
        public void ACircularColumnTakesOnlyLShapedPlateJointsAndTypesAAndCKeepOneLength()
        {
            var data = new ColumnReinforcementData { ColumnProfileType = ColumnProfileType.Circle };
            // On a circular profile TypeC doesn't hold and reads back as TypeE, while TypeF is
            // kept.
            data.PlateJointsType = PlateJointsType.TypeC;
            Assert.Equal(PlateJointsType.TypeE, data.PlateJointsType);
            data.PlateJointsType = PlateJointsType.TypeF;
            Assert.Equal(PlateJointsType.TypeF, data.PlateJointsType);
            Assert.True(data.IsEnabledPlateJointsSecondAnchoring);

            // On a rectangle with TypeC there is only one anchoring length: the second length is
            // disabled and follows the first (640 → 640).
            data = new ColumnReinforcementData { ColumnProfileType = ColumnProfileType.Rectangle, PlateJointsType = PlateJointsType.TypeC };
            Assert.False(data.IsEnabledPlateJointsSecondAnchoring);
            data.PlateJointsFirstAnchoring = 640;
            Assert.Equal(640, data.PlateJointsSecondAnchoring);
            data.PlateJointsType = PlateJointsType.TypeD;
            // Under TypeD the two lengths are independent: setting the second to 1280 leaves the
            // first at 640.
            data.PlateJointsSecondAnchoring = 1280;
            Assert.Equal(640, data.PlateJointsFirstAnchoring);
        }

        [Fact]
        public void TheColumnsOfThePreviousRunAreChosenAgainWhileTheyStandAndAreStructural()
        {
            var first = Column(0, 0, 400, 400, 0, 3000);
            var deleted = Column(2000, 0, 400, 400, 0, 3000);
            var architectural = Column(4000, 0, 400, 400, 0, 3000, BuiltInCategory.OST_Columns);
            // The ids are taken as long values before the deletion, just as the ids from a
            // previous run would be stored.
            var ids = new[] { first.Id.Value, deleted.Id.Value, architectural.Id.Value };
            _doc.Delete(deleted.Id);

            // Of the three ids, the deleted column no longer resolves and the architectural one is
            // filtered out, so only the first remains.
            Assert.Equal(new[] { first.Id }, ElementCollectorUtils.GetColumnsFromSource(ids).Select(e => e.Id));
        }

        [Fact]
        public void TheCouplerMapListsTheCouplersWithBothBarSizesAndKeepsItsFilledEntries()
        {
            var bar12 = _doc.AddElement(new RebarBarType { Name = "12 A240", BarNominalDiameter = 12 / 304.8 });
            Coupler("Coupler", "M16", bar12.Id, bar12.Id);
            Coupler("Coupler", "M12", bar12.Id, bar12.Id);
            // This coupler's main bar size is an invalid id, and it is missing from the list
            // below.
            Coupler("Coupler", "Unsized", ElementId.InvalidElementId, bar12.Id);
            var file = Path.Combine(Constants.UserDataDirectory, "ReinforcementStorage", "Default", "elmeVio", "CouplerMap.xml");

            var map = new CouplerMap();
            // Couplers are listed as "family. name" and in name order: M12 comes before M16.
            Assert.Equal(new[] { "Coupler. M12", "Coupler. M16" }, map.Couplers);
            map.AddNewEntryCommand.Execute(null);
            // Two entries are added but only the first is filled. After reopening, only the filled
            // entry is read back.
            map.AddNewEntryCommand.Execute(null);
            map.Entries[0].FirstRebarBarType = "12";
            // One side is given as a nominal diameter ("12"), the other as a bar name ("16 A500").
            map.Entries[0].SecondRebarBarType = "16 A500";
            map.Entries[0].CouplerType = "Coupler. M12";
            // Closing is what writes the map to the file checked below.
            map.OnClosingCommand.Execute(null);

            Assert.True(File.Exists(file));
            var entry = Assert.Single(new CouplerMap().Entries);
            Assert.Equal("Coupler. M12", entry.CouplerType);

            // a diameter matches a bar of that nominal size, a name a bar whose name holds it, in either order
            Assert.True(entry.IsMatch(new RebarBarTypeWrapper("16 A500", 16), new RebarBarTypeWrapper("12 A240", 12)));
            Assert.True(entry.IsMatch(new RebarBarTypeWrapper("12 A500", 12), new RebarBarTypeWrapper("16 A500", 16)));
            // Two 16 mm bars fail to match because neither side matches the "12" of the entry.
            Assert.False(entry.IsMatch(new RebarBarTypeWrapper("16 A500", 16), new RebarBarTypeWrapper("16 A500", 16)));
        }

        [Fact]
        public void ACouplerEntryWithOneBarSideLeftBlankMatchesWithoutFailing()
        {
            // SecondRebarBarType is left unset, so the match depends on the first side alone.
            var entry = new CouplerMapEntry { FirstRebarBarType = "12", CouplerType = "Coupler. M12" };

            Assert.True(entry.IsMatch(new RebarBarTypeWrapper("12 A500", 12), new RebarBarTypeWrapper("16 A500", 16)));
        }

        [Fact]
        public void BarsAlongPointsWithAShapelessPointBetweenMakeTwoSetsThatLeaveItsPlaceFree()
        {
            // points 1 ft apart; the middle one gets no shape, so no bar may stand there
            var points = Enumerable.Range(0, 5).Select(z => new XYZ(0, 0, z)).ToList();

            // The callback returns no curves for index 2, and returns a 1 ft line along X for
            // every other point.
            var sets = Reinforcement.Common.Utils.RebarSketchUtils.GetSpecifiedShapeRebarSortedDataFromPoints(
                points, XYZ.BasisZ, 0, null,
                (p, i) => i == 2 ? null : new List<Curve> { Line.CreateBound(p, p + XYZ.BasisX) });

            // The gap at z = 2 splits the points into the sets {0, 1} and {3, 4}, each keeping the
            // 1 ft step.
            Assert.Equal(new[] { 2, 2 }, sets.Select(s => s.Count));
            Assert.All(sets, s => Assert.Equal(1, s.Step, 6));
            Assert.Equal(new[] { 0.0, 3.0 }, sets.Select(s => s.Sketch[0].GetEndPoint(0).Z));
        }

        [Fact]
        public void TiesWithNoIndentsOrZonesGoAtTheMainStepAndNoneStandsAtOrAboveTheColumnTop()
        {
            // a 3000 mm column, ties every 250 mm: from 250 mm up to 2750 mm
            var column = Analysed(Column(0, 0, 400, 400, 0, 3000));
            // With bottom thickening and the top indent off, only the main step is left to place
            // the ties.
            column.ReinforcementData = new ColumnReinforcementData
            {
                TransverseLayoutBottomZoneThickening = false,
                TransverseLayoutConsiderIndentFromColumnTop = false,
            };

            var points = global::elmeVio.Services.ReinforcementCalculationService.GetTransverseLayoutPoints(column);

            // Range(1, 11) × 250 gives 250 to 2750 mm, so no tie stands at 0 or at the 3000 mm
            // top. Feet are turned back to mm and rounded to 6 places.
            Assert.Equal(Enumerable.Range(1, 11).Select(i => i * 250.0), points.Select(p => System.Math.Round(p.Z * 304.8, 6)));
        }

        /// <summary>
        /// Sizes are in mm. Each call makes its own symbol, named from the width and depth, such as
        /// "400x600".
        /// </summary>
        private FamilyInstance Column(double x, double y, double width, double depth, double bottom, double top,
            BuiltInCategory category = BuiltInCategory.OST_StructuralColumns)
        {
            // the symbol's geometry is a box centred on the column's point; the instance shows it through its transform
            // and has its own solid (the same box placed in the model)
            var symbol = _doc.AddElement(new FamilySymbol
            {
                Name = $"{width}x{depth}",
                FamilyId = _concrete.Id,
                Category = _doc.Settings.Categories.get_Item(category),
            });
            // In symbol coordinates the box is centred on x and y and runs from 0 to the column's
            // height, so the instance's transform places it at the column's bottom.
            var symbolSolid = Box(Mm(-width / 2, -depth / 2, 0), Mm(width / 2, depth / 2, top - bottom));
            var column = _doc.Create.NewFamilyInstance(Mm(x, y, bottom), symbol, _level, StructuralType.Column);
            var transform = column.GetTransform();
            column.ModelGeometry.Add(SolidUtils.CreateTransformed(symbolSolid, transform));
            column.ModelGeometry.Add(new GeometryInstance(symbol, new GeometryObject[] { symbolSolid }, transform));
            // The symbol also keeps the box untransformed, as its own geometry.
            symbol.ModelGeometry.Add(symbolSolid);
            return column;
        }

        private Floor Floor(double top, double thickness)
        {
            // Each floor gets its own level at its top elevation and a type named by its
            // thickness. The default thickness parameter is stored in feet.
            var level = _doc.AddElement(new Level { Name = $"+{top}", Elevation = top / 304.8 });
            var type = _doc.AddElement(new FloorType { Name = $"{thickness}" });
            type.AddParameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM, StorageType.Double, thickness / 304.8, SpecTypeId.Length);
            // The outline is a 6000 mm square centred on the origin at the top height.
            var outline = Rectangle(Mm(-3000, -3000, top), Mm(3000, 3000, top));
            return Autodesk.Revit.DB.Floor.Create(_doc, new List<CurveLoop> { outline }, type.Id, level.Id);
        }

        private void Coupler(string family, string name, ElementId mainBar, ElementId coupledBar)
        {
            var symbol = _doc.AddElement(new FamilySymbol
            {
                Name = name,
                FamilyName = family,
                Category = _doc.Settings.Categories.get_Item(BuiltInCategory.OST_Coupler),
            });
            // Both bar sizes are stored as ids of bar types. An invalid id marks a coupler without
            // a size.
            symbol.AddParameter(BuiltInParameter.COUPLER_MAIN_BAR_SIZE, StorageType.ElementId, mainBar);
            symbol.AddParameter(BuiltInParameter.COUPLER_COUPLED_BAR_SIZE, StorageType.ElementId, coupledBar);
        }

        private static AdvancedColumn Analysed(FamilyInstance column)
        {
            var advancedColumn = new AdvancedColumn(column);
            // The error text from initialisation becomes the failure message of the assertion.
            Assert.True(advancedColumn.TryToInitialize(false, out var error), error);
            return advancedColumn;
        }

        /// <summary>
        /// Converts millimetres to Revit's internal feet at 304.8 mm per foot, so 3000 mm becomes
        /// about 9.8425 ft.
        /// </summary>
        private static XYZ Mm(double x, double y, double z) => new XYZ(x / 304.8, y / 304.8, z / 304.8);

        /// <summary>
        /// The rectangle lies at min.Z and is extruded up by max.Z − min.Z.
        /// </summary>
        private static Solid Box(XYZ min, XYZ max) =>
            GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Rectangle(min, max) }, XYZ.BasisZ, max.Z - min.Z);

        /// <summary>
        /// Every corner uses min.Z, and the loop runs counterclockwise when seen from above.
        /// </summary>
        private static CurveLoop Rectangle(XYZ min, XYZ max)
        {
            return CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(new XYZ(min.X, min.Y, min.Z), new XYZ(max.X, min.Y, min.Z)),
                Line.CreateBound(new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z)),
                Line.CreateBound(new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z)),
                Line.CreateBound(new XYZ(min.X, max.Y, min.Z), new XYZ(min.X, min.Y, min.Z)),
            });
        }
    }
}
