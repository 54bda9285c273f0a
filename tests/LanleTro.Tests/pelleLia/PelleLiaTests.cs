/*
 * Tests slab reinforcement on a Revit document built in memory by the constructor: one level, a
 * 200 mm floor type, a 12 mm bar type and an active plan view. Each test makes its slabs through
 * Slab, which adds the computed volume and perimeter, and turns them into analysed floors through
 * Analysed, which loads the default reinforcement data. Private steps of MainViewModel are run by
 * reflection through Step on an instance whose constructor never ran, inside transactions each
 * test opens itself. Tests that change the shared Settings singleton reset those settings in
 * finally blocks, so the next test starts from the same values.
 */
namespace LanleTro.Tests.pelleLia
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::pelleLia.Application;
    using global::pelleLia.Enums;
    using global::pelleLia.Models;
    using global::pelleLia.Models.ReinforcementAdvancedData;
    using global::pelleLia.Utils;
    using global::pelleLia.Utils.ReinforcementCalculation;
    using global::pelleLia.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using Reinforcement.Common.Services;
    using RenbeRia.Utils;
    using Xunit;

    /// <summary>
    /// pelleLia on a structural slab 6000 x 4000 x 200 mm. The command stops at its window (WPF); the window's view
    /// model takes the window in its constructor and runs the reinforcement from its own private steps, so these run
    /// here on an uninitialized view model that holds only the document (the progress and messages of the window are
    /// left out); the selection, the analysis and the calculations run through their own classes.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class PelleLiaTests
    {
        private readonly Document _doc;
        private readonly UIApplication _uiApp;
        private readonly Level _level;
        private readonly FloorType _floorType;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own document; the two
        /// search services are singletons, and clearing their caches keeps results found in an
        /// earlier test's document from being reused here.
        /// </summary>
        public PelleLiaTests()
        {
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Slabs" };
            _level = _doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            _floorType = _doc.AddElement(new FloorType { Name = "200" });
            // Lengths are stored in feet, Revit's internal unit, so every millimetre value is
            // divided by 304.8.
            _floorType.AddParameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM, StorageType.Double, 200 / 304.8, SpecTypeId.Length);
            // The model diameter of 13.5 mm, not the nominal 12 mm, is the one the cover and
            // offset checks below work with.
            _doc.AddElement(new RebarBarType { Name = "12 A400", BarNominalDiameter = 12 / 304.8, BarModelDiameter = 13.5 / 304.8 });
            var uiDoc = _uiApp.SetActiveDocument(_doc);
            uiDoc.ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            // Points the RenbeRia helpers at the same application and document that the tests use.
            RenbeRia.ModPlus.UiApplication = _uiApp;
            RebarTypeService.Instance.ClearCache();
            RebarShapeSearchService.Instance.ClearCache();
        }

        [Fact]
        public void CommandStopsAtItsWindowAndTheStructuralSlabsAreSelectedAndAnalysedAsItsViewModelDoes()
        {
            // The first loop is the 6000 x 4000 outline; the second cuts a 1000 x 1000 mm hole
            // from (2000, 1500) to (3000, 2500).
            var slab = Slab(true, Rect(0, 0, 6000, 4000), Rect(2000, 1500, 3000, 2500));
            // A non-structural slab beside the first one, which the selection must leave out.
            Slab(false, Rect(7000, 0, 9000, 2000));
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // The command gets as far as its window and fails there with a FileNotFoundException;
            // the test checks only that failure and then runs the selection and analysis directly.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            // "all slabs in the model": the structural floor with a volume only
            Assert.Equal(new[] { slab.Id }, ElementCollectorUtils.GetAllSlabsInModel().Select(e => e.Id));
            var floor = Analysed(slab);
            // The thickness comes out in millimetres and matches the floor type's 200 mm.
            Assert.Equal(200, floor.Thickness, 6);
            // The longitudinal direction is X, the direction of the 6000 mm side.
            Assert.True(floor.LongitudinalDirection.IsAlmostEqualTo(XYZ.BasisX));
            Assert.True(floor.Geometry.UpDirection.IsAlmostEqualTo(XYZ.BasisZ));
            // Only the outer rectangle counts as the top outer boundary; the hole is reported
            // separately, as an opening.
            Assert.Equal(4, Assert.Single(floor.Geometry.TopOuterBoundaries).Curves.Count);
            var opening = Assert.Single(floor.Openings);
            // With unchecking by size off, the 1000 x 1000 hole is valid and selected.
            Assert.True(opening.IsValidForCreateReinforcement);
            Assert.True(opening.Selected);
        }

        [Fact]
        public void BackgroundMeshesAreTwoAreaReinforcementsByDirectionsWithTheCoverOfTheLargerEndBars()
        {
            // A second bar type with an 18 mm model diameter, used only for the U-shaped end bars.
            _doc.AddElement(new RebarBarType { Name = "16 A400", BarNominalDiameter = 16 / 304.8, BarModelDiameter = 18 / 304.8 });
            var floor = Analysed(Slab(true, Rect(0, 0, 6000, 4000)));
            var rd = floor.ReinforcementData;
            rd.LongitudinalUShapedOnEndsRebarBarType = new Reinforcement.Common.Models.RebarBarTypeWrapper("16 A400", 16);
            // The end bars are switched on so that the mesh covers make room for them; the finally
            // block switches them off again because Settings.Instance is shared by all tests.
            Settings.Instance.CreateEndsReinforcement = true;
            try
            {
                rd.ChangeReinforcementDataByMeshCount();
                using var t = new Transaction(_doc, "Create background reinforcement");
                t.Start();
                // The step creates elements, so it must run inside the open transaction.
                Step("CreateBackgroundReinforcement", floor);
                t.Commit();
            }
            finally
            {
                Settings.Instance.CreateEndsReinforcement = false;
            }

            // one area reinforcement a direction, both meshes in it, along the span; the covers grow by the difference of the
            // 16 mm end bars (18 mm) over the 12 mm mesh bars (13,5 mm), the transverse layer lies under the longitudinal
            var areas = new FilteredElementCollector(_doc).OfClass(typeof(AreaReinforcement)).Cast<AreaReinforcement>().ToList();
            Assert.Equal(2, areas.Count);
            Assert.All(areas, a => Assert.Equal(floor.Id, a.GetHostId()));
            Assert.All(areas, a => Assert.True(a.Direction.IsAlmostEqualTo(XYZ.BasisX)));
            Assert.All(areas, a => Assert.Equal("BackgroundMesh", a.GetExtParameter("ModPlus_ReinforcementType")));
            // Layers reads the flags top dir 1, top dir 2, bottom dir 1, bottom dir 2: the first
            // area uses direction 1 in both meshes and the second uses direction 2 in both.
            Assert.Equal(new[] { 1, 0, 1, 0 }, Layers(areas[0]));
            Assert.Equal(new[] { 0, 1, 0, 1 }, Layers(areas[1]));
            // 24.5 mm is 20 mm plus the 4.5 mm difference between the 18 mm and 13.5 mm model
            // diameters.
            Assert.Equal(24.5, Mm(areas[0], BuiltInParameter.REBAR_SYSTEM_ADDL_TOP_OFFSET), 6);
            Assert.Equal(24.5, Mm(areas[0], BuiltInParameter.REBAR_SYSTEM_ADDL_BOTTOM_OFFSET), 6);
            // The transverse area sits one 13.5 mm mesh bar deeper than the longitudinal one: 24.5
            // + 13.5 = 38 mm.
            Assert.Equal(38, Mm(areas[1], BuiltInParameter.REBAR_SYSTEM_ADDL_TOP_OFFSET), 6);
            Assert.Equal(200, Mm(areas[1], BuiltInParameter.REBAR_SYSTEM_SPACING_TOP_DIR_2), 6);
            Assert.Equal("12 A400", _doc.GetElement(areas[1].get_Parameter(BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2).AsElementId()).Name);
        }

        [Fact]
        public void EndsOfTheLongitudinalBarsAreClosedByUShapedBarsAtTheChosenMultiplicity()
        {
            var floor = Analysed(Slab(true, Rect(0, 0, 6000, 4000)));
            floor.ReinforcementData.ChangeReinforcementDataByMeshCount();
            // The help lines are calculated and committed in a transaction of their own before the
            // end bars are created from them.
            using (var t = new Transaction(_doc, "Calculate help lines"))
            {
                t.Start();
                ReinforcementCalculationService.CalculateBackgroundHelpLines(floor);
                t.Commit();
            }
            using (var t = new Transaction(_doc, "Create ends reinforcement"))
            {
                t.Start();
                Step("CreateUShapedReinforcementOnSlabEnds", floor, true);
                t.Commit();
            }

            // the top mesh has 21 longitudinal bars (50 to 1850 and 1950 to 3950 mm, the shorter step in the middle): a
            // U-shaped bar at each of their ends, in sets of equal spacing
            var rebars = new FilteredElementCollector(_doc).OfClass(typeof(Rebar)).Cast<Rebar>().ToList();
            // 21 longitudinal bars with two ends each give 42 bar positions, summed over all the
            // sets.
            Assert.Equal(42, rebars.Sum(r => r.NumberOfBarPositions));
            Assert.All(rebars, r => Assert.Equal(floor.Id, r.GetHostId()));
            Assert.All(rebars, r => Assert.Equal("UShapedOnSlabEnds", r.GetExtParameter("ModPlus_ReinforcementType")));

            // at every second bar: 11 an end
            floor.ReinforcementData.LongitudinalUShapedOnEndsStepMultiplicity = UShapedOnEndsStepMultiplicity.x2;
            // Only the 12 mm bar type exists in this test, so First returns it.
            var barType = new FilteredElementCollector(_doc).OfClass(typeof(RebarBarType)).Cast<RebarBarType>().First();
            Assert.Equal(22, ReinforcementCalculationService.CalculateDataForLongitudinalUShapedRebarsOnSlabEnds(floor, barType).Sum(d => d.Count));
        }

        [Fact]
        public void OpeningIsFramedByStraightAndUShapedBarsAndHolesSmallerThanTheSizeAreUnchecked()
        {
            // The hole runs from (2000, 1500) to (3000, 3000): 1000 mm wide along X and 1500 mm
            // tall along Y.
            var slab = Slab(true, Rect(0, 0, 6000, 4000), Rect(2000, 1500, 3000, 3000));
            var floor = Analysed(slab);
            using (var t = new Transaction(_doc, "Hole framing"))
            {
                t.Start();
                Step("CreateOpeningReinforcement", floor.Openings.Single(), null);
                t.Commit();
            }
            // two straight bars a side in each mesh, and U-shaped bars along the sides at 200 mm (1500 and 1000 mm long)
            var rebars = new FilteredElementCollector(_doc).OfClass(typeof(Rebar)).Cast<Rebar>().ToList();
            Assert.Equal(8, rebars.Count(r => r.GetExtParameter("ModPlus_ReinforcementType") == "FloorOpeningStraight"));
            // The counts are sorted so that the order of creation doesn't matter: two sets of 5 on
            // the 1000 mm sides and two of 8 on the 1500 mm sides.
            Assert.Equal(
                new[] { 5, 5, 8, 8 },
                rebars.Where(r => r.GetExtParameter("ModPlus_ReinforcementType") == "FloorOpeningUShaped").Select(r => r.NumberOfBarPositions).OrderBy(n => n));
            Assert.All(rebars, r => Assert.Equal(slab.Id, r.GetHostId()));

            // a 1000 x 1500 mm hole with the size 1200 mm: unchecked when any side is smaller, checked unless both are
            Settings.Instance.UncheckHolesBySize = true;
            Settings.Instance.UncheckHolesSideSize = 1200;
            try
            {
                // AnySide: the 1000 mm side is smaller than 1200, so the hole is unchecked.
                Assert.False(Analysed(slab).Openings.Single().Selected);
                Settings.Instance.UncheckHolesCondition = UncheckHolesCondition.BothSides;
                // BothSides: the 1500 mm side is not smaller than 1200, so the hole stays checked.
                Assert.True(Analysed(slab).Openings.Single().Selected);
            }
            finally
            {
                Settings.Instance.UncheckHolesBySize = false;
                Settings.Instance.UncheckHolesCondition = UncheckHolesCondition.AnySide;
            }
        }

        [Fact]
        public void TransverseUShapedBarsOfAnOpeningFollowTheBackgroundStepByTheirOwnOption()
        {
            var opening = Analysed(Slab(true, Rect(0, 0, 6000, 4000), Rect(2000, 1500, 3000, 3000))).Openings.Single();
            // Switches off the background step for the transverse bars, so they take their own 200
            // mm step.
            opening.ReinforcementData.TransUShapedUseStepOfBackgroundReinforcement = false;
            var barType = new FilteredElementCollector(_doc).OfClass(typeof(RebarBarType)).Cast<RebarBarType>().First();
            Settings.Instance.CreateBackgroundReinforcement = true;
            try
            {
                // the longitudinal ones follow the background (no help lines here: no crossings, no bars); the
                // transverse ones take their own step of 200 mm: 5 bars on each 1000 mm side
                Assert.Empty(ReinforcementCalculationService.CalculateDataForOpeningUShapedLongitudinalRebars(opening, barType));
                Assert.Equal(new[] { 5, 5 }, ReinforcementCalculationService.CalculateDataForOpeningUShapedTransverseRebars(opening, barType).Select(d => d.Count));
            }
            finally
            {
                Settings.Instance.CreateBackgroundReinforcement = false;
            }
        }

        [Fact]
        public void UShapedBarsOnEndsStartTheirSetAtTheFirstPointThatHasAShape()
        {
            // four crossings 200 mm apart; the first gives no bar (e.g. shorter than the minimum length)
            var points = Enumerable.Range(0, 4).Select(i => new BoundaryRebarIntersection(Mm(i * 200, 0), XYZ.BasisY)
                { BasePointForUShapedRebarOnSlabEnds = Mm(i * 200, 0) }).ToList();
            // The shape callback returns null for index 0, so the first point has no shape and the
            // set has to start at the second.
            var data = ReinforcementUtils.GetSpecifiedShapeRebarSortedDataFromPoints(points, 1, XYZ.BasisX, 0, null,
                (p, i) => i == 0 ? null : new List<Curve> { Line.CreateBound(p, p + XYZ.BasisY) });

            var set = Assert.Single(data);
            Assert.Equal(3, set.Count);
            // The step comes back in feet; multiplying by 304.8 gives the 200 mm spacing of the
            // points.
            Assert.Equal(200, set.Step * 304.8, 6);
        }

        [Fact]
        public void BackgroundBarsRunningPastTheSlabEdgesAreProjectedOntoTheTopPlane()
        {
            var floor = Analysed(Slab(true, Rect(0, 0, 6000, 4000)));
            // The Z of the slab's top face, in feet.
            var top = floor.Geometry.TopFace.Origin.Z;
            floor.HelpLines.BackgroundTopMeshLongitudinalLines.Add(HelpLine.CreateBound(Mm(-500, 1000, -100), Mm(6500, 1000, -100)));

            var projected = Assert.Single(floor.HelpLines.GetTopLongitudinalLinesProjectedOnTopPlane());

            // X and Y are kept and Z is lifted to the top plane; the ends outside the slab are not
            // clipped.
            Assert.True(projected.End0.IsAlmostEqualTo(new XYZ(-500 / 304.8, 1000 / 304.8, top)));
            Assert.True(projected.End1.IsAlmostEqualTo(new XYZ(6500 / 304.8, 1000 / 304.8, top)));
        }

        [Fact]
        public void MirroredBottomMeshOfItsOwnHasTheLongitudinalLayerOutermost()
        {
            _doc.AddElement(new RebarBarType { Name = "16 A400", BarNominalDiameter = 16 / 304.8, BarModelDiameter = 18 / 304.8 });
            var floor = Analysed(Slab(true, Rect(0, 0, 6000, 4000)));
            var rd = floor.ReinforcementData;
            // Two meshes, with the bottom mesh having its own bar types and the mirrored
            // orientation.
            rd.BackgroundMeshCount = 2;
            rd.BackgroundBottomMeshSameReinforcementAsTop = false;
            rd.BottomMeshOrientation = BottomMeshOrientation.Mirrored;
            rd.BackgroundBottomMeshTransverseWorkingRebarBarType = new Reinforcement.Common.Models.RebarBarTypeWrapper("16 A400", 16);

            ReinforcementCalculationService.CalculateBackgroundHelpLines(floor);

            // 12 mm longitudinal bars (13,5 mm) at the bottom cover, the 16 mm transverse bars (18 mm) above them
            var bottom = floor.Geometry.TopFace.Origin.Z * 304.8 - 200 + rd.GetBottomCoverForBackgroundReinforcementFt() * 304.8;
            // The longitudinal bar centre sits half its 13.5 mm model diameter above that level:
            // +6.75.
            Assert.Equal(bottom + 6.75, floor.HelpLines.BackgroundBottomMeshLongitudinalLines.First().Origin.Z * 304.8, 6);
            // The transverse centre sits above the whole longitudinal bar (13.5 mm) plus half of
            // its own 18 mm (9 mm).
            Assert.Equal(bottom + 13.5 + 9, floor.HelpLines.BackgroundBottomMeshTransverseLines.First().Origin.Z * 304.8, 6);
        }

        /// <summary>
        /// Returns the four active-layer flags as 0 or 1, in the order top dir 1, top dir 2, bottom
        /// dir 1, bottom dir 2.
        /// </summary>
        private static int[] Layers(AreaReinforcement area) => new[]
        {
            BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_1, BuiltInParameter.REBAR_SYSTEM_ACTIVE_TOP_DIR_2,
            BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, BuiltInParameter.REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2,
        }.Select(p => area.get_Parameter(p).AsInteger()).ToArray();

        /// <summary>
        /// Reads a length parameter stored in feet and returns it in millimetres.
        /// </summary>
        private static double Mm(Element element, BuiltInParameter parameter) => element.get_Parameter(parameter).AsDouble() * 304.8;

        /// <summary>
        /// A private step of the window's view model, run on one that holds only the document and a result service
        /// </summary>
        private object Step(string name, params object[] arguments)
        {
            // GetUninitializedObject skips the constructor, which needs the window, so every field
            // starts at its default; a step that reads any field other than the two set below gets
            // null.
            var viewModel = RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(MainViewModel).GetField("_doc", flags)!.SetValue(viewModel, _doc);
            typeof(MainViewModel).GetField("_resultService", flags)!.SetValue(viewModel, new ResultService());
            // Invoke wraps any exception thrown by the step in a TargetInvocationException, and it
            // returns null for a void step.
            return typeof(MainViewModel).GetMethod(name, flags)!.Invoke(viewModel, arguments);
        }

        private static AdvancedFloor Analysed(Floor slab)
        {
            var floor = new AdvancedFloor(slab);
            // The error text from a failed initialization becomes the assert message.
            Assert.True(floor.TryToInitialize(ReinforcementDataStorageService.LoadDefault<SlabReinforcementData>(), out var error), error);
            return floor;
        }

        private Floor Slab(bool structural, params CurveLoop[] loops)
        {
            using var t = new Transaction(_doc, "slab");
            t.Start();
            var floor = Floor.Create(_doc, loops, _floorType.Id, _level.Id, structural, null, 0);
            // what Revit computes
            floor.AddParameter(BuiltInParameter.HOST_VOLUME_COMPUTED, StorageType.Double, floor.get_Geometry(new Options()).OfType<Solid>().Sum(s => s.Volume), SpecTypeId.Volume);
            floor.AddParameter(BuiltInParameter.HOST_PERIMETER_COMPUTED, StorageType.Double, loops.Sum(l => l.GetExactLength()), SpecTypeId.Length);
            t.Commit();
            return floor;
        }

        /// <summary>
        /// Builds a closed loop through the corners (x0, y0), (x1, y0), (x1, y1), (x0, y1), given
        /// in millimetres and converted to feet.
        /// </summary>
        private static CurveLoop Rect(double x0, double y0, double x1, double y1) =>
            CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(Mm(x0, y0), Mm(x1, y0)),
                Line.CreateBound(Mm(x1, y0), Mm(x1, y1)),
                Line.CreateBound(Mm(x1, y1), Mm(x0, y1)),
                Line.CreateBound(Mm(x0, y1), Mm(x0, y0)),
            });

        /// <summary>
        /// Converts a point in millimetres to feet; Z defaults to 0.
        /// </summary>
        private static XYZ Mm(double x, double y, double z = 0) => new XYZ(x / 304.8, y / 304.8, z / 304.8);
    }
}
