namespace LanleTro.Tests.jalviTec
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::jalviTec;
    using global::jalviTec.Application;
    using global::jalviTec.Enums;
    using global::jalviTec.Models;
    using global::jalviTec.Models.ReinforcementAdvancedData;
    using global::jalviTec.Utils;
    using global::jalviTec.ViewModels;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using Reinforcement.Common.Enums;
    using Reinforcement.Common.Services;
    using RenbeRia.Utils;
    using Xunit;

    /// <summary>
    /// jalviTec on a model of concrete walls 200 mm thick and 3 m high. The command stops at its window (WPF), and so
    /// does the view model's constructor (its commands and window): the view model is taken uninitialized, its lists
    /// set as the window's analysis leaves them, and its own steps (intersections, plates, creation of bars) run on
    /// the walls as the window's buttons run them.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class JalviTecTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly ApiLibraryFixture _fixture;
        private readonly Document _doc;
        private readonly UIApplication _uiApp;
        private readonly Level _level;
        private readonly MainViewModel _viewModel;
        private readonly ResultService _results = new ResultService();

        public JalviTecTests(ApiLibraryFixture fixture)
        {
            _fixture = fixture;
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Walls" };
            _level = _doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            _doc.AddElement(new WallType { Name = "200", Width = 200 / 304.8 });
            _doc.AddElement(new RebarBarType { Name = "12 A400", BarNominalDiameter = 12 / 304.8, BarModelDiameter = 13.5 / 304.8 });
            _uiApp.SetActiveDocument(_doc).ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            RenbeRia.ModPlus.UiApplication = _uiApp;
            RebarTypeService.Instance.ClearCache();
            RebarShapeSearchService.Instance.ClearCache();
            _viewModel = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            Set("_resultService", _results);
        }

        [Fact]
        public void StartPutsTheCommandOnTheRibbonAndTheCommandStopsAtItsWindow()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "jalviTec");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "jalviTec.dll"), true);
            try
            {
                new LanleTro.App().OnStartup(new UIControlledApplication(_uiApp));
                var button = _uiApp.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Single(b => b.Name == "jalviTec");
                Assert.Equal("jalviTec.Application.Command", button.ClassName);
                Assert.Equal("jalviTec.Application.CommandAvailability", button.AvailabilityClassName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));
        }

        [Fact]
        public void BackgroundBarsOfAWallFollowTheStepsAndCoversAndAreMadeInTheWall()
        {
            var wall = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)));

            // vertical pairs 50 mm from the ends, 200 mm apart, the last step shortened at the end; each bar 45 mm from
            // its face (55 mm from the axis), 20 mm under the top
            var pairs = wall.LinesOfBackgroundVerticalRebars;
            Assert.Equal(16, pairs.Count);
            Assert.Equal(new[] { 50.0, 250, 2850, 2950 }, new[] { 0, 1, 14, 15 }.Select(i => Round(pairs[i].MiddlePoint.X)));
            Assert.Equal(new[] { -55.0, 55 }, new[] { pairs[0].FirstLine, pairs[0].SecondLine }.Select(l => Round(l.Origin.Y)).OrderBy(y => y));
            var vertical = ReinforcementCalculationService.CalculateDataForBackgroundVerticalRebars(wall, VerticalLinePairType.Background, out var bottles);
            Assert.Empty(bottles);
            Assert.Equal(new[] { 15, 1, 15, 1 }, vertical.Select(d => d.Count));
            Assert.Equal(2980, Round(vertical[0].Sketch[0].GetEndPoint(1).Z));

            // horizontal bars outside the vertical ones (55 + 6.75 + 6.75 mm from the axis), from 50 mm up, 200 mm apart
            var horizontal = ReinforcementCalculationService.CalculateDataForBackgroundHorizontalRebars(wall);
            Assert.Equal(new[] { 15, 1, 15, 1 }, horizontal.Select(d => d.Count));
            Assert.Equal(68.5, Round(System.Math.Abs(horizontal[0].Sketch[0].GetEndPoint(0).Y)));
            Assert.Equal(50, Round(horizontal[0].Sketch[0].GetEndPoint(0).Z));
            Assert.Equal(200, Round(horizontal[0].Step));

            // the window's creation step for the vertical grid: four sets hosted by the wall, tagged for the clean-up
            Run("CreateWallBackgroundVerticalReinforcement", wall);
            var rebars = Rebars(wall.Wall);
            Assert.Equal(new[] { 15, 1, 15, 1 }, rebars.Select(r => r.NumberOfBarPositions));
            Assert.All(rebars, r => Assert.Equal("BackgroundVertical", r.GetExtParameter("ModPlus_ReinforcementType")));
            Assert.Empty(_results.Items);
        }

        /// <summary>
        /// The bar parameters under the vertical bar type of the wall's settings are written to the bars made with it.
        /// </summary>
        [Fact]
        public void ParametersOfTheVerticalBarsAreWrittenToTheCreatedBars()
        {
            var categories = new CategorySet();
            categories.Insert(_doc.Settings.Categories.get_Item(BuiltInCategory.OST_Rebar));
            _doc.ParameterBindings.Insert(new InternalDefinition("Bar mark", SpecTypeId.String.Text), new InstanceBinding(categories));
            var wall = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)));
            wall.ReinforcementData.VerticalParameters.Values.Add(
                new Reinforcement.Common.Models.RebarParameterValue { Name = "Bar mark", Value = "V1" });

            Run("CreateWallBackgroundVerticalReinforcement", wall);
            Assert.All(Rebars(wall.Wall), r => Assert.Equal("V1", r.LookupParameter("Bar mark").AsString()));
            Assert.Empty(_results.Items);
        }

        [Fact]
        public void TiedStirrupsAtTheFreeEndsWrapTheCoveredEndPairsAtEachHorizontalLevel()
        {
            var wall = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)));
            var data = wall.ReinforcementData;
            Assert.Equal(3, data.HorizontalTiedStirrupsNumberOfCoveredRodPairs);

            var stirrups = ReinforcementCalculationService.CalculateDataForHorizontalTiedStirrups(wall);

            // one set a level group at each end; a loop of four legs round the pairs at 50..450 and 2650..2950 mm
            Assert.Equal(new[] { 15, 1, 15, 1 }, stirrups.Select(d => d.Count));
            Assert.All(stirrups, d => Assert.Equal(4, d.Sketch.Count));
            var xs = stirrups.Select(d => d.Sketch.SelectMany(c => new[] { Round(c.GetEndPoint(0).X), Round(c.GetEndPoint(1).X) }).ToList()).ToList();
            Assert.True(xs[0].Min() < 50 && xs[0].Max() > 450 && xs[0].Max() < 650);
            Assert.True(xs[2].Max() > 2950 && xs[2].Min() < 2650 && xs[2].Min() > 2450);
            // the legs across the wall pass outside both layers of vertical bars (±55 mm)
            Assert.All(stirrups[0].Sketch.Take(1), c => Assert.True(System.Math.Abs(Round(c.GetEndPoint(1).Y)) > 55 + 6.75));
            Assert.Equal(50, Round(stirrups[0].Sketch[0].GetEndPoint(0).Z));
        }

        [Fact]
        public void TwoWallsMeetingAtACornerGetLShapedDetailsAtTheHorizontalLevels()
        {
            var first = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0), endJoinMm: 100));
            var second = Analysed(Wall(Mm(3000, 0, 0), Mm(3000, 2000, 0), startJoinMm: 100));
            Set("<SelectedAdvancedWalls>k__BackingField", new ObservableCollection<AdvancedWall> { first, second });
            Set("_unprocessedAdvancedWalls", new List<AdvancedWall>());

            // the view model's search: one corner, at the end of the first wall and the start of the second
            var intersection = Assert.Single(_viewModel.WallsIntersections.Value);
            Assert.Equal(IntersectionType.Corner, intersection.IntersectionType);
            Assert.Same(intersection, first.AdvancedEnd1Intersection);
            Assert.Same(intersection, second.AdvancedEnd0Intersection);
            new IntersectionsGroup(new WallsIntersectionReinforcementData()).Add(intersection);

            // as the creation does: the corner's polygon is taken first, the background bars then keep out of it
            first.ClearBackgroundHelpLines();
            second.ClearBackgroundHelpLines();
            intersection.CalculatePolygonByVerticalRebarsLocationLines();
            Assert.True(first.LinesOfBackgroundVerticalRebars.Max(p => p.MiddlePoint.X) < Mm(2900, 0, 0).X);
            Assert.True(second.LinesOfBackgroundVerticalRebars.Min(p => p.MiddlePoint.Y) > Mm(0, 100, 0).Y);

            Run("CreateIntersectionReinforcement", intersection);
            var details = Rebars(first.Wall).Concat(Rebars(second.Wall)).ToList();
            Assert.Equal(new[] { 15, 1 }, details.Select(r => r.NumberOfBarPositions));
            Assert.All(details, r => Assert.Equal("IntersectionDetail", r.GetExtParameter("ModPlus_ReinforcementType")));
            Assert.Empty(_results.Items);
        }

        [Fact]
        public void AWindowInAWallIsFoundAndFramedByItsBars()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(4000, 0, 0)), Box(Mm(1500, -100, 900), Mm(2500, 100, 2100)));
            var advancedWall = Analysed(wall);

            var opening = Assert.Single(advancedWall.WallOpenings.Value);
            Assert.Equal(1000, opening.LengthInMm);
            Assert.Equal(1200, Round(opening.Height));
            opening.ReinforcementData = new WallOpeningReinforcementData();

            // vertical bars beside the sides and horizontal bars over the top, both running past the opening
            var vertical = ReinforcementCalculationService.CalculationDataForOpeningVerticalRebars(opening);
            Assert.Equal(4, vertical.Count);
            Assert.All(vertical, d => Assert.True(d.Sketch[0].Length > Mm(0, 0, 1200).Z));
            // 50 mm off the sides; on the left that is where a background bar stands (1450 mm): the bars move clear of it
            var xs = vertical.Select(d => Round(d.Sketch[0].GetEndPoint(0).X)).Distinct().OrderBy(x => x).ToList();
            Assert.Equal(2550, xs[1]);
            Assert.True(xs[0] <= 1450 - 13.5);
            var top = ReinforcementCalculationService.CalculationDataForOpeningHorizontalRebars(opening, true);
            Assert.Equal(2, top.Count);
            Assert.All(top, d => Assert.True(Round(d.Sketch[0].GetEndPoint(0).Z) > 2100));

            var args = new object[] { opening, null };
            Run("CreateOpeningReinforcement", args);
            var kinds = Rebars(wall).Select(r => r.GetExtParameter("ModPlus_ReinforcementType")).ToList();
            Assert.Equal(4, kinds.Count(k => k == "OpeningVertical"));
            Assert.Equal(2, kinds.Count(k => k == "OpeningTopHorizontal"));
            Assert.Equal(2, kinds.Count(k => k == "OpeningBottomHorizontal"));
            Assert.Equal(8, ((System.Collections.ICollection)args[1]).Count);
            Assert.Empty(_results.Items);
        }

        /// <summary>
        /// A low window: the anchoring of the bars at its sides reaches under the wall, so they are cut at the wall's
        /// bottom and keep their part in the wall, up to the anchoring over the window.
        /// </summary>
        [Fact]
        public void TheBarsBesideALowWindowAreCutAtTheBottomOfTheWall()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(4000, 0, 0)), Box(Mm(1500, -100, 300), Mm(2500, 100, 1500)));
            var opening = Assert.Single(Analysed(wall).WallOpenings.Value);
            opening.ReinforcementData = new WallOpeningReinforcementData();

            var vertical = ReinforcementCalculationService.CalculationDataForOpeningVerticalRebars(opening);
            Assert.Equal(4, vertical.Count);
            var zs = vertical.Select(d => d.Sketch[0]).SelectMany(c => new[] { Round(c.GetEndPoint(0).Z), Round(c.GetEndPoint(1).Z) }).ToList();
            Assert.All(zs, z => Assert.True(z >= 0));
            Assert.Equal(1500 + 600, zs.Max());
        }

        /// <summary>
        /// Two small holes side by side: the horizontal bars at their height are not cut by them, so each layer there is
        /// one bar along the whole wall, not overlapping pieces.
        /// </summary>
        [Fact]
        public void HorizontalBarsRunOnceAcrossSmallHolesSideBySide()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(4000, 0, 0)), new[] { 1000, 2000 }.Select(x => Box(Mm(x, -100, 1000), Mm(x + 200, 100, 1200))).ToArray());
            var advancedWall = Analysed(wall, new WallReinforcementData { HorizontalNotCutBySmallOpenings = true });

            var atHoles = advancedWall.LinesOfBackgroundHorizontalRebars.Where(l => Round(l.Origin.Z) == 1050).ToList();
            Assert.Equal(2, atHoles.Count);
            Assert.All(atHoles, l => Assert.True(Round(l.Length) > 3900));
        }

        /// <summary>
        /// Two small holes one over the other: the vertical bars through them are not cut, so each face there has one bar
        /// over the whole height, not overlapping pieces.
        /// </summary>
        [Fact]
        public void VerticalBarsRunOnceThroughSmallHolesOneOverTheOther()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)), new[] { 1000, 1400 }.Select(z => Box(Mm(1000, -100, z), Mm(1200, 100, z + 200))).ToArray());
            var advancedWall = Analysed(wall, new WallReinforcementData { VerticalNotCutBySmallOpenings = true });

            var atHoles = advancedWall.LinesOfBackgroundVerticalRebars.Where(p => Round(p.MiddlePoint.X) == 1050)
                .SelectMany(p => new[] { p.FirstLine, p.SecondLine }).Where(l => l != null).ToList();
            Assert.Equal(2, atHoles.Count);
            Assert.All(atHoles, l => Assert.True(Round(l.Length) > 2900));
        }

        private WallsIntersection JointOfTwoWallsWithMarkerTexts()
        {
            var first = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0), endJoinMm: 100));
            var second = Analysed(Wall(Mm(3000, 0, 0), Mm(3000, 2000, 0), startJoinMm: 100));
            Set("<SelectedAdvancedWalls>k__BackingField", new ObservableCollection<AdvancedWall> { first, second });
            Set("_unprocessedAdvancedWalls", new List<AdvancedWall>());
            var intersection = Assert.Single(_viewModel.WallsIntersections.Value);
            File.WriteAllText(Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "ja-JA.xml"),
                "<ModPlus><jalviTec><h142>Show</h142><h143>Hide</h143></jalviTec></ModPlus>");
            ModPlusAPI.Language.SetCurrentLanguage("ja-JA");
            return intersection;
        }

        [Fact]
        public void MarkersUndoneByTheUserAreForgottenAndTheNextOnesAreRemoved()
        {
            var intersection = JointOfTwoWallsWithMarkerTexts();
            try
            {
                Command.ShowIntersections(new List<WallsIntersection> { intersection });

                // the user undoes the markers' transaction: the lines are gone before the add-in removes them
                using (var undo = new Transaction(_doc, "Undo"))
                {
                    undo.Start();
                    _doc.Delete(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds());
                    undo.Commit();
                }

                Command.RemoveModelLines();
                Command.ShowIntersections(new List<WallsIntersection> { intersection });
                Assert.Equal(4, new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds().Count);
                Command.RemoveModelLines();
                Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds());
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// The window is modeless: with another document active, the markers' clean-up removes them from the document they
        /// were drawn in and leaves the active one's elements alone, even those that have the markers' ids there.
        /// </summary>
        [Fact]
        public void TheMarkersCleanUpLeavesAnotherActiveDocumentAlone()
        {
            var intersection = JointOfTwoWallsWithMarkerTexts();
            try
            {
                Command.ShowIntersections(new List<WallsIntersection> { intersection });
                var markers = new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds();
                Assert.NotEmpty(markers);

                // another document, whose levels take the markers' ids, is made active
                var other = new Document(_uiApp.Application) { Title = "Other" };
                var levels = new List<Level>();
                while (levels.Count == 0 || levels.Last().Id.Value < markers.Max(id => id.Value))
                    levels.Add(other.AddElement(new Level { Name = "L" + levels.Count }));
                _uiApp.SetActiveDocument(other);
                Command.RemoveModelLines();
                Assert.All(levels, l => Assert.Same(l, other.GetElement(l.Id)));
                Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(DetailCurve)).ToElementIds());
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }
        }

        [Fact]
        public void OnlyStructuralSlabsUnderTheWallsTakeJointBars()
        {
            var wall = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)));
            var structural = Slab(true);
            Slab(false);
            Set("<SelectedAdvancedWalls>k__BackingField", new ObservableCollection<AdvancedWall> { wall });
            Set("<SelectedAdvancedPlates>k__BackingField", new ObservableCollection<AdvancedPlate>());

            Run("FillPlates");

            // the structural slab hosts the joint bars; the wall stands inside it (slab on both sides)
            var plate = Assert.Single(_viewModel.SelectedAdvancedPlates);
            Assert.Equal(structural.Id, plate.Floor.Id);
            Assert.Same(wall, Assert.Single(plate.MiddleJointAdvancedWalls));
            Assert.True(_viewModel.IsEnablePlateJointsSetup);

            // U-shaped joints (type C) going down into the slab to 50 mm over its bottom, one per vertical pair
            Assert.Equal(PlateJointsType.TypeC, plate.ReinforcementData.ByMiddleWallsJointsType);
            var rebarBarType = (RebarBarType)new FilteredElementCollector(_doc).OfClass(typeof(RebarBarType)).FirstElement();
            var joints = ReinforcementCalculationService.CalculateDataForPlateJoints(true, plate, wall, rebarBarType);
            Assert.Equal(wall.LinesOfBackgroundVerticalRebars.Count, joints.FirstDetailRebarData.Sum(d => d.Count));
            Assert.All(joints.FirstDetailRebarData, d => Assert.Equal(-300 + 50 + 6.75, Round(d.Sketch.Min(c => c.GetEndPoint(1).Z))));
        }

        [Fact]
        public void ThePreviousSelectionTakesBackTheWallsSavedOnTheViewWhenTheWindowClosed()
        {
            var wall = Wall(Mm(0, 0, 0), Mm(3000, 0, 0));
            Set("<SelectedAdvancedWalls>k__BackingField", new ObservableCollection<AdvancedWall> { new AdvancedWall(wall, true, _viewModel, new WallReinforcementData()) });

            // closing: the ids are kept on the active view (the transaction takes its name from the language file)
            File.WriteAllText(Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "ja-JA.xml"), "<ModPlus><jalviTec><srd>Selection</srd></jalviTec></ModPlus>");
            ModPlusAPI.Language.SetCurrentLanguage("ja-JA");
            try
            {
                _viewModel.OnClosedCommand.Execute(null);
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }

            Assert.Equal(wall.Id.ToString(), _doc.ActiveView.GetExtParameter("PreviousSelectedWalls"));

            // the next window reads the ids from the view and its "previous selection" takes those walls again
            Set("_previousSelectedWallIds", ((IEnumerable<long>)typeof(MainViewModel).GetMethod("GetPreviousSelectedWallIds", Private).Invoke(_viewModel, null)).ToList());
            Set("<SelectedAdvancedWalls>k__BackingField", new ObservableCollection<AdvancedWall>());
            Set("<SelectedAdvancedPlates>k__BackingField", new ObservableCollection<AdvancedPlate>());
            Set("<GroupsOfAdvancedWalls>k__BackingField", new ObservableCollection<GroupOfAdvancedWalls>());
            Set("<IntersectionGroups>k__BackingField", new ObservableCollection<IntersectionsGroup>());
            Set("<GroupsOfWallOpenings>k__BackingField", new ObservableCollection<GroupOfWallOpenings>());
            Assert.True(_viewModel.IsEnabledReselectWalls);
            _viewModel.ReSelectWallsCommand.Execute(null);

            Assert.Equal(wall.Id, Assert.Single(_viewModel.SelectedAdvancedWalls).Wall.Id);
            Assert.True(_viewModel.IsEnableAnalysis);
        }

        /// <summary>
        /// U-shaped bars at the wall ends are made under their own option; a new run removes the old ones under that
        /// option, also when the horizontal grid is not made again.
        /// </summary>
        [Fact]
        public void ANewRunReplacesTheUShapedBarsAtTheWallEnds()
        {
            var wall = Analysed(Wall(Mm(0, 0, 0), Mm(3000, 0, 0)));
            var group = new GroupOfAdvancedWalls(new WallReinforcementData());
            group.AddAdvancedWall(wall);
            group.ReinforcementData.UshapedVerticalCreate = true;
            group.ReinforcementData.HorizontalCreate = false;
            wall.ReinforcementData.UshapedVerticalCreate = true;
            // the horizontal levels at the free ends, as a first run that made the horizontal grid left them
            ReinforcementCalculationService.CalculateDataForBackgroundHorizontalRebars(wall);
            Run("CreateWallUShapedDetailsOnEnds", wall);
            var made = Rebars(wall.Wall).Count;
            Assert.True(made > 0);
            Assert.All(Rebars(wall.Wall), r => Assert.Equal("BackgroundUshapedOnEnds", r.GetExtParameter("ModPlus_ReinforcementType")));

            var settings = global::jalviTec.Application.Settings.Instance;
            var createBackground = settings.CreateBackgroundReinforcement;
            settings.CreateBackgroundReinforcement = true;
            try
            {
                Run("RemoveOldReinforcement", new[] { group }, new IntersectionsGroup[0], new GroupOfWallOpenings[0], new AdvancedPlate[0]);
                Run("CreateWallUShapedDetailsOnEnds", wall);
            }
            finally
            {
                settings.CreateBackgroundReinforcement = createBackground;
            }

            Assert.Equal(made, Rebars(wall.Wall).Count);
            Assert.Empty(_results.Items);
        }

        /// <summary>
        /// Joint bars at points along the wall where the first point gives no bar (the probe misses the slab): the set
        /// starts at the first point that has one.
        /// </summary>
        [Fact]
        public void JointBarsStartTheirSetAtTheFirstPointThatHasABar()
        {
            var points = Enumerable.Range(0, 4).Select(i => new ReinforcementCalculationService.AdvancedPointForJoints(Mm(i * 200, 0, 0), null)).ToList();
            System.Func<ReinforcementCalculationService.AdvancedPointForJoints, System.Tuple<XYZ, List<Curve>>> curves = p =>
                System.Tuple.Create(p.Point, p.Point.X < 0.001 ? null : new List<Curve> { Line.CreateBound(p.Point, p.Point + XYZ.BasisZ) });

            var sets = (IEnumerable<Reinforcement.Common.Models.RebarCreationData>)typeof(ReinforcementCalculationService).GetMethod("ProcessCurvesInPoint", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { points, Plane.CreateByNormalAndOrigin(XYZ.BasisX, XYZ.Zero), null, XYZ.BasisX, curves });

            var set = Assert.Single(sets.ToList());
            Assert.Equal(3, set.Count);
            Assert.Equal(200, Round(set.Step));
        }

        /// <summary>
        /// The bottom tied stirrups of a window on the background step move past the bottom U-shaped bars by the bottom
        /// U-bars' own option; the top U-bars' option does not move them.
        /// </summary>
        [Fact]
        public void BottomTiedStirrupsOnTheBackgroundStepKeepClearOfTheBottomUShapedBarsByTheirOwnOption()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(4000, 0, 0)), Box(Mm(1500, -100, 900), Mm(2500, 100, 2100)));
            var opening = Assert.Single(Analysed(wall).WallOpenings.Value);
            var data = opening.ReinforcementData = new WallOpeningReinforcementData();
            data.BottomTiedStirrupsUseStepOfBackgroundReinforcement = true;
            data.BottomUShapedUseStepOfBackgroundReinforcement = true;
            List<double> StirrupXs(bool topUShapedOnBackgroundStep)
            {
                data.TopUShapedUseStepOfBackgroundReinforcement = topUShapedOnBackgroundStep;
                var stirrups = (List<Reinforcement.Common.Models.RebarCreationData>)typeof(ReinforcementCalculationService).GetMethod("CalculateDataForOpeningHorizontalTiedStirrups", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { opening, OpeningTiedStirrupPosition.Bottom });
                return stirrups.Select(d => Round(d.Sketch.Min(c => System.Math.Min(c.GetEndPoint(0).X, c.GetEndPoint(1).X)))).ToList();
            }

            var clear = StirrupXs(true);
            Assert.NotEmpty(clear);
            Assert.Equal(clear, StirrupXs(false));
        }

        /// <summary>
        /// The diagonal bars over a window without opening vertical bars, the background horizontals inside: from each
        /// face 45 mm binding, half a vertical, a background horizontal, a top horizontal and half a diagonal
        /// (45 + 6.75 + 13.5 + 16 + 5 = 86.25 mm), 13.75 mm from the axis.
        /// </summary>
        [Fact]
        public void DiagonalBarsWithoutOpeningVerticalsClearTheBackgroundHorizontalsInside()
        {
            var wall = Cut(Wall(Mm(0, 0, 0), Mm(4000, 0, 0)), Box(Mm(1500, -100, 900), Mm(2500, 100, 2100)));
            var opening = Assert.Single(Analysed(wall, new WallReinforcementData { HorizontalLocation = BackgroundHorizontalRebarsLocation.Inside }).WallOpenings.Value);
            opening.ReinforcementData = new WallOpeningReinforcementData { NeedVerticalRebars = false };

            var diagonals = ReinforcementCalculationService.CalculateDataForOpeningDiagonalRebars(opening, true);

            Assert.NotEmpty(diagonals);
            Assert.All(diagonals, d => Assert.Equal(13.75, System.Math.Abs(Round(d.Sketch[0].GetEndPoint(0).Y))));
        }

        private AdvancedWall Analysed(Wall wall, WallReinforcementData data = null)
        {
            var advancedWall = new AdvancedWall(wall, true, _viewModel, data ?? new WallReinforcementData());
            advancedWall.InitializationAdvancedWall();
            return advancedWall;
        }

        /// <summary>A straight structural wall with its box; a joined end reaches half a wall further.</summary>
        private Wall Wall(XYZ start, XYZ end, double startJoinMm = 0, double endJoinMm = 0)
        {
            var typeId = new FilteredElementCollector(_doc).OfClass(typeof(WallType)).FirstElementId();
            var wall = Autodesk.Revit.DB.Wall.Create(_doc, Line.CreateBound(start, end), typeId, _level.Id, 3000 / 304.8, 0, false, true);
            wall.AddParameter(BuiltInParameter.STRUCTURAL_DEFINITION_TYPE, StorageType.Integer, 1);
            var direction = (end - start).Normalize();
            var side = XYZ.BasisZ.CrossProduct(direction) * (wall.Width / 2);
            start -= direction * (startJoinMm / 304.8);
            end += direction * (endJoinMm / 304.8);
            wall.ModelGeometry.Add(Extrusion(new[] { start - side, end - side, end + side, start + side }, 0, 3000));
            return wall;
        }

        /// <summary>The wall with the holes cut out of its body.</summary>
        private static Wall Cut(Wall wall, params Solid[] holes)
        {
            var solid = (Solid)wall.ModelGeometry[0];
            foreach (var hole in holes)
                solid = BooleanOperationsUtils.ExecuteBooleanOperation(solid, hole, BooleanOperationsType.Difference);
            wall.ModelGeometry.Clear();
            wall.ModelGeometry.Add(solid);
            return wall;
        }

        /// <summary>A slab 300 mm thick under the walls, 1 m wider than them on each side.</summary>
        private Floor Slab(bool structural)
        {
            var corners = new[] { Mm(-1000, -1000, 0), Mm(5000, -1000, 0), Mm(5000, 1000, 0), Mm(-1000, 1000, 0) };
            var floorType = _doc.AddElement(new FloorType { Name = "300" });
            var floor = Floor.Create(_doc, new List<CurveLoop> { Loop(corners) }, floorType.Id, _level.Id, structural, null, 0);
            floor.ModelGeometry.Add(Extrusion(corners, -300, 0));
            return floor;
        }

        private void Set(string field, object value) => typeof(MainViewModel).GetField(field, Private).SetValue(_viewModel, value);

        /// <summary>A step of the view model (private: it runs behind the window's buttons) in a transaction.</summary>
        private void Run(string method, params object[] args)
        {
            using var transaction = new Transaction(_doc, method);
            transaction.Start();
            typeof(MainViewModel).GetMethod(method, Private).Invoke(_viewModel, args);
            transaction.Commit();
        }

        private List<Rebar> Rebars(Wall host) =>
            new FilteredElementCollector(_doc).OfClass(typeof(Rebar)).Cast<Rebar>().Where(r => r.GetHostId() == host.Id).ToList();

        private static Solid Box(XYZ min, XYZ max) =>
            Extrusion(new[] { min, new XYZ(max.X, min.Y, 0), new XYZ(max.X, max.Y, 0), new XYZ(min.X, max.Y, 0) }, min.Z * 304.8, max.Z * 304.8);

        private static Solid Extrusion(IList<XYZ> corners, double bottomMm, double topMm)
        {
            var atBottom = corners.Select(c => new XYZ(c.X, c.Y, bottomMm / 304.8)).ToList();
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Loop(atBottom) }, XYZ.BasisZ, (topMm - bottomMm) / 304.8);
        }

        private static CurveLoop Loop(IList<XYZ> corners) =>
            CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Count])).ToList());

        private static double Round(double feet) => System.Math.Round(feet * 304.8, 2);

        private static XYZ Mm(double x, double y, double z) => new XYZ(x / 304.8, y / 304.8, z / 304.8);
    }
}
