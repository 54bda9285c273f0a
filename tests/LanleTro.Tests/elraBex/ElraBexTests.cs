/*
 * Each test starts from a model built by the constructor: a level, a concrete beam family with its
 * 300 x 500 symbol, one 16 mm bar type, and an active plan view. Beam adds beams to that model and
 * gives each one a solid, and Analysed turns a beam into an AdvancedBeam or fails the test with
 * its error text. The tests then check profile recognition, intersections and their markers on the
 * plan, bar creation with shape cleanup, and the normative bend and lap lengths. Shared singletons
 * and the current language are set back inside each test, so no test leaks state into the next
 * one.
 */
namespace LanleTro.Tests.elraBex
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::elraBex.Application;
    using global::elraBex.Enums;
    using global::elraBex.Models;
    using global::elraBex.Utils;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Models;
    using Reinforcement.Common.Services;
    using Reinforcement.Common.Utils;
    using RenbeRia.Utils;
    using Xunit;

    /// <summary>
    /// elraBex on a model of concrete beams 300 x 500 mm with their top at 3 m. The command stops at its window (WPF);
    /// the steps of the window's view model run on their own: the analysis of each beam, the intersections of beams,
    /// their display on a plan, and the bars made through the common reinforcement library. The reinforcement data of
    /// a group of beams (BeamReinforcementData, which holds WPF values) and the positions of working bars (WorkRebarData,
    /// on System.Windows.Point) can't load here, so the grouping and the bars' layout of a beam are not reached.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ElraBexTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so these fields describe a fresh model
        /// every time; the collection attribute stops them from running in parallel with other
        /// tests that share the static application hook.
        /// </summary>
        private readonly Document _doc;
        private readonly UIApplication _uiApp;
        private readonly UIDocument _uiDoc;
        private readonly FamilySymbol _symbol;
        private readonly Level _level;

        public ElraBexTests()
        {
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Beams" };
            _level = _doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var family = _doc.AddElement(new Family { Name = "Beam", StructuralMaterialType = StructuralMaterialType.Concrete });
            _symbol = _doc.AddElement(new FamilySymbol
            {
                Name = "300x500",
                FamilyId = family.Id,
                Category = _doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralFraming),
            });
            // The lengths are in feet, the model's internal unit (304.8 mm per foot); 16 mm is the
            // only bar type the model starts with.
            _doc.AddElement(new RebarBarType { Name = "16 A400", BarNominalDiameter = 16 / 304.8, BarModelDiameter = 18 / 304.8 });
            _uiDoc = _uiApp.SetActiveDocument(_doc);
            _uiDoc.ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            // This static hook must point at the current application, because each test makes a
            // new one and add-in code reads the application from here.
            RenbeRia.ModPlus.UiApplication = _uiApp;
            // The services are singletons, so their caches are cleared to keep types and shapes
            // from an earlier test's document out of this one.
            RebarTypeService.Instance.ClearCache();
            RebarShapeSearchService.Instance.ClearCache();
        }

        [Fact]
        public void CommandStopsAtItsWindowAndTheBeamsAreAnalysedAsItsViewModelDoes()
        {
            // The line of the beam is its top at 3000 mm, and the section hangs below it.
            var beam = Beam(Mm(0, 0, 3000), Mm(6000, 0, 3000));
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // Execute runs as far as opening its window, which ends in a FileNotFoundException
            // here; ThrowsAny also accepts derived exception types.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            Assert.Equal(new[] { beam.Id }, ElementCollectorUtils.GetAllBeamsInModel().Select(e => e.Id));
            var advancedBeam = Analysed(beam);
            Assert.Equal(BeamProfileType.Rectangle, advancedBeam.Geometry.ProfileType);
            Assert.Equal("300x500", advancedBeam.Geometry.DisplaySize);
            // 300 × 500 = 150000 mm², the area of the section.
            Assert.Equal(150000, advancedBeam.Geometry.CrossSectionArea);
            // The analysed axis sits at the middle of the section: 3000 − 500 / 2 = 2750 mm.
            Assert.True(advancedBeam.LocationLine.GetEndPoint(0).IsAlmostEqualTo(Mm(0, 0, 2750)));
            Assert.True(advancedBeam.LocationLine.GetEndPoint(1).IsAlmostEqualTo(Mm(6000, 0, 2750)));
            // The width is checked in millimetres to six decimal places.
            Assert.Equal(300, advancedBeam.Width.FtToMm(), 6);
            Assert.True(advancedBeam.UpDirection.IsAlmostEqualTo(XYZ.BasisZ));
        }

        [Fact]
        public void TwoBeamsMeetingAtTheirEndsMakeACornerThatIsShownOnThePlanAndHiddenAgain()
        {
            var first = Analysed(Beam(Mm(0, 0, 3000), Mm(5850, 0, 3000)));
            var second = Analysed(Beam(Mm(5850, 0, 3000), Mm(5850, 4000, 3000)));
            var beams = new List<BaseLinearAdvancedElement> { first, second };

            // the intersections as the view model collects them: at the end of the first beam, the start of the second
            Assert.Equal(new[] { second.Id }, IntersectionUtils.GetElementsIntersectedWithCurveByEnd(first, beams, 1).Select(e => e.Id));
            // End 0 is the start of the first beam at the origin, where no other beam meets it.
            Assert.Empty(IntersectionUtils.GetElementsIntersectedWithCurveByEnd(first, beams, 0));
            var point = IntersectionUtils.GetIntersectionPoint(first.LocationLine, second.LocationLine);
            // The point comes back at Z 0 even though both axes lie at 2750 mm.
            Assert.True(point.IsAlmostEqualTo(Mm(5850, 0, 0)));
            var intersection = new BeamsIntersection(new[] { first, second }, point);
            intersection.InitializeIntersectionPolygon();
            intersection.InitializeIntersectionType();
            Assert.Equal(IntersectionType.Corner, intersection.IntersectionType);

            // "show": a red line along each beam and a circle round the point, all removed by "hide" (the transactions
            // take their names from the language file)
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "be-BE.xml"),
                "<ModPlus><elraBex><h142>Show</h142><h143>Hide</h143></elraBex></ModPlus>");
            // The language file just written into the languages directory names the show and hide
            // transactions, and switching to it makes them readable.
            Language.SetCurrentLanguage("be-BE");
            try
            {
                // Four detail curves result: one line along each of the two beams, plus the curves
                // that make the circle.
                Command.ShowIntersections(new List<BeamsIntersection> { intersection });
                var curves = new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElements();
                Assert.Equal(4, curves.Count);
                // Each marker is coloured through an override in the active view; only the red
                // channel, 250, is checked.
                Assert.All(curves, c => Assert.Equal(250, _uiDoc.ActiveView.GetElementOverrides(c.Id).ProjectionLineColor.Red));
                Assert.Equal(new[] { first.Id, second.Id }, _uiDoc.Selection.GetElementIds());
                Command.RemoveModelLines();
                Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElements());
            }
            finally
            {
                // The current language is static, so it is set back even when an assertion fails.
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void BeamWithChamferedEdgesIsAnalysedAsRectangle()
        {
            // 300 x 500 mm with 20 mm chamfers: not a plain rectangle, but two pairs of parallel sides
            var beam = Beam(Mm(0, 0, 3000), Mm(6000, 0, 3000), 20);

            // In the chamfered profile each corner is cut into two points, giving eight sides. The
            // check below shows that it still counts as a 300 x 500 rectangle.
            var advancedBeam = Analysed(beam);

            Assert.Equal(BeamProfileType.Rectangle, advancedBeam.Geometry.ProfileType);
            Assert.Equal("300x500", advancedBeam.Geometry.DisplaySize);
        }

        [Fact]
        public void MarkersUndoneByTheUserAreForgottenAndTheNextOnesAreRemoved()
        {
            var first = Analysed(Beam(Mm(0, 0, 3000), Mm(5850, 0, 3000)));
            var second = Analysed(Beam(Mm(5850, 0, 3000), Mm(5850, 4000, 3000)));
            var intersection = new BeamsIntersection(new[] { first, second }, Mm(5850, 0, 0));
            intersection.InitializeIntersectionPolygon();
            intersection.InitializeIntersectionType();
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "be-BE.xml"),
                "<ModPlus><elraBex><h142>Show</h142><h143>Hide</h143></elraBex></ModPlus>");
            Language.SetCurrentLanguage("be-BE");
            try
            {
                // Showing the markers records their ids for the later remove.
                Command.ShowIntersections(new List<BeamsIntersection> { intersection });

                // the user undoes the markers' transaction: the lines are gone before the add-in removes them
                using (var undo = new Transaction(_doc, "Undo"))
                {
                    undo.Start();
                    _doc.Delete(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds());
                    undo.Commit();
                }

                // At this point every recorded line has already been deleted. The show and remove
                // that follow prove the record was cleared: exactly 4 new lines appear, and all of
                // them go.
                Command.RemoveModelLines();
                Command.ShowIntersections(new List<BeamsIntersection> { intersection });
                Assert.Equal(4, new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds().Count);
                Command.RemoveModelLines();
                Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds());
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void BarsAreMadeOfATypeWithTheNormativeBendAndOnlyTheNewShapesTheyDontUseAreCleanedAway()
        {
            var beam = Beam(Mm(0, 0, 3000), Mm(6000, 0, 3000));
            var results = new ResultService();
            // The group gathers the collection, the creation and the cleanup into one undo entry
            // through Assimilate.
            using var group = new TransactionGroup(_doc, "elraBex");
            group.Start();
            // Collect records the shapes that exist before any bars are made, so Clean can tell
            // new shapes from old ones.
            RebarShapeCleanService.Collect();
            Rebar rebar;
            using (var transaction = new Transaction(_doc, "Create reinforcement"))
            {
                transaction.Start();
                // two bottom bars 12 mm, 200 mm apart (no type of 12 mm yet: one is made)
                var data = new RebarCreationData(new List<Line> { Line.CreateBound(Mm(25, -100, 2540), Mm(5975, -100, 2540)) }, XYZ.BasisY, 2, beam, 200 / 304.8);
                // No type is passed, only a 12 mm diameter, so a matching bar type has to be
                // created.
                rebar = CreateRebarUtils.CreateRebar(RebarNamedShape.Straight, new RebarBarTypeWrapper(null, 12), data, results);
                rebar.SetExtParameter(ExtStorageNames.ExtParameterName, ExtStorageNames.BeamWorkingRebar);
                _doc.AddElement(new RebarShape { Name = "made and not used" });
                transaction.Commit();
            }

            // Clean deletes the shapes made since Collect that no bar uses, so the shape added
            // above goes and the straight shape of the bar stays.
            RebarShapeCleanService.Clean();
            group.Assimilate();

            Assert.Empty(results.Items);
            Assert.Equal(beam.Id, rebar.GetHostId());
            Assert.Equal(2, rebar.NumberOfBarPositions);
            var type = (RebarBarType)_doc.GetElement(rebar.GetTypeId());
            Assert.Equal(12, type.GetNominalDiameterInMm());
            // The 30 mm Sp63 radius for a 12 mm deformed bar (see the theory below) gives a bend
            // diameter of 2 × 30 = 60 mm.
            Assert.Equal(60, type.StandardBendDiameter.FtToMm(), 6);
            // The parameter is read back from the element the document returns, not from the local
            // reference.
            Assert.Equal(ExtStorageNames.BeamWorkingRebar, ((Rebar)_doc.GetElement(rebar.Id)).GetExtParameter(ExtStorageNames.ExtParameterName));
            // Only the bar's own shape is left among all RebarShape elements.
            Assert.Equal(new[] { rebar.GetShapeId() }, new FilteredElementCollector(_doc).OfClass(typeof(RebarShape)).Select(s => s.Id));
        }

        /// <summary>
        /// The radii from these rows work out to 2.5d and 4d for deformed bars under Sp63, 1.25d
        /// for the plain bar, and 2d and 3.5d under En1992.
        /// </summary>
        [Theory]
        [InlineData(RebarBendRuleSourceDocument.Sp63, 12, RebarDeformationType.Deformed, 30)]
        [InlineData(RebarBendRuleSourceDocument.Sp63, 20, RebarDeformationType.Deformed, 80)]
        [InlineData(RebarBendRuleSourceDocument.Sp63, 10, RebarDeformationType.Plain, 12.5)]
        [InlineData(RebarBendRuleSourceDocument.En1992, 16, RebarDeformationType.Deformed, 32)]
        [InlineData(RebarBendRuleSourceDocument.En1992, 20, RebarDeformationType.Plain, 70)]
        public void NormativeBendRadiusFollowsTheChosenCode(RebarBendRuleSourceDocument code, double diameter, RebarDeformationType deformation, double radius)
        {
            var service = RebarBendRuleService.Instance;
            service.SourceDocument = code;
            try
            {
                Assert.Equal(radius, service.GetNormativeBendRadiusInMm(diameter, deformation), 6);
            }
            finally
            {
                // The service is a singleton, so its default source document is put back for the
                // tests that follow.
                service.SourceDocument = RebarBendRuleSourceDocument.Sp63;
            }
        }

        [Fact]
        public void AnchoringAndOverlapLengthsFollowSp63()
        {
            // A500, B25, 16 mm: l0,an = 435·16 / (4·2,5·1,05) = 662,9 mm
            var calculation = new ModPlusAPI.Calculations.ReinforcementOverlapCalculation
            {
                ConcreteClass = "B25",
                RebarClass = ModPlusAPI.Calculations.ReinforcementOverlapCalculation.GetRebarClass("16 А500С"),
                Diameter = 16
            };
            // The class is taken from the bar's description and comes back as A500.
            Assert.Equal("A500", calculation.RebarClass);
            Assert.Equal(662.857, calculation.AnchoringLength, 3);
            // The lap is 1.2 times the anchorage: 662.857 × 1.2 = 795.429 mm.
            Assert.Equal(795.429, calculation.OverlapLength, 3);
            calculation.IsCompressed = true;
            // In compression the anchorage becomes 0.75 times as long: 662.857 × 0.75 = 497.143
            // mm.
            Assert.Equal(497.143, calculation.AnchoringLength, 3);

            // small bars fall back to the minimums: 15d / 200 mm and 20d / 250 mm
            calculation.Diameter = 6;
            calculation.RebarClass = "A240";
            calculation.IsCompressed = false;
            // For a 6 mm bar, 15d = 90 mm and 20d = 120 mm, both below the minimums, so 200 and
            // 250 mm are used.
            Assert.Equal(200, calculation.AnchoringLength);
            Assert.Equal(250, calculation.OverlapLength);
        }

        private FamilyInstance Beam(XYZ start, XYZ end, double chamferMm = 0)
        {
            // the symbol's geometry is a box along X under its axis; the instance shows it through its transform and has
            // its own solid (the same box placed in the model)
            var length = start.DistanceTo(end);
            // The box is 300 mm wide (−150 to 150 in Y) and 500 mm deep (−500 to 0 in Z), and runs
            // the beam's length along X.
            var symbolSolid = Box(new XYZ(0, -150 / 304.8, -500 / 304.8), new XYZ(length, 150 / 304.8, 0), chamferMm / 304.8);
            var beam = _doc.Create.NewFamilyInstance(Line.CreateBound(start, end), _symbol, _level, StructuralType.Beam);
            var transform = beam.GetTransform();
            beam.ModelGeometry.Add(SolidUtils.CreateTransformed(symbolSolid, transform));
            beam.ModelGeometry.Add(new GeometryInstance(_symbol, new GeometryObject[] { symbolSolid }, transform));
            // The symbol's geometry is replaced on every call, so the symbol holds only the box of
            // the last beam made.
            _symbol.ModelGeometry.Clear();
            _symbol.ModelGeometry.Add(symbolSolid);
            return beam;
        }

        /// <summary>
        /// An initialisation that fails gives its error text as the message of the failed
        /// assertion.
        /// </summary>
        private static AdvancedBeam Analysed(FamilyInstance beam)
        {
            var advancedBeam = new AdvancedBeam(beam, null);
            Assert.True(advancedBeam.TryToInitialize(false, out var error), error);
            return advancedBeam;
        }

        /// <summary>
        /// Millimetres are converted to feet, the model's internal length unit.
        /// </summary>
        private static XYZ Mm(double x, double y, double z) => new XYZ(x / 304.8, y / 304.8, z / 304.8);

        /// <summary>
        /// The profile is drawn in the YZ plane at min.X and then extruded along X.
        /// </summary>
        private static Solid Box(XYZ min, XYZ max, double chamfer = 0)
        {
            var corners = new[] { (min.Y, min.Z), (max.Y, min.Z), (max.Y, max.Z), (min.Y, max.Z) };
            var points = new List<XYZ>();
            for (var i = 0; i < 4; i++)
            {
                // a chamfer cuts each corner by the given length along both sides
                var (y, z) = corners[i];
                if (chamfer == 0)
                {
                    points.Add(new XYZ(min.X, y, z));
                    continue;
                }

                // Each corner is replaced by two points, moved by the chamfer towards the previous
                // and the next corner. For example, with 20 mm the corner (−150, −500) becomes
                // (−150, −480) and (−130, −500).
                foreach (var (oy, oz) in new[] { corners[(i + 3) % 4], corners[(i + 1) % 4] })
                    points.Add(new XYZ(min.X, y + (System.Math.Sign(oy - y) * chamfer), z + (System.Math.Sign(oz - z) * chamfer)));
            }

            // Each point is joined to the next, and the modulo joins the last point back to the
            // first to close the loop.
            var loop = CurveLoop.Create(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisX, max.X - min.X);
        }
    }
}
