namespace LanleTro.Tests.dorsaNix
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::dorsaNix;
    using global::dorsaNix.DefinedData;
    using global::dorsaNix.Enums;
    using global::dorsaNix.Models;
    using global::dorsaNix.Services;
    using global::dorsaNix.Utils;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class DorsaNixTests
    {
        private readonly ApiLibraryFixture _fixture;

        public DorsaNixTests(ApiLibraryFixture fixture) => _fixture = fixture;

        /// <summary>
        /// The launcher loads the add-in from its folder: a button for the main command and one for the
        /// auto-calculation, both available with a project open; the add-in's start registers its updaters.
        /// </summary>
        [Fact]
        public void StartPutsBothCommandsOnTheRibbonAndRegistersTheUpdaters()
        {
            var model = new FlatModel();
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "dorsaNix");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "dorsaNix.dll"), true);
            try
            {
                new LanleTro.App().OnStartup(new UIControlledApplication(model.UiApp));

                var buttons = model.UiApp.GetRibbonPanels(LanleTro.App.TabName).Last().GetItems().OfType<PushButton>()
                    .Where(b => b.Name.StartsWith("dorsaNix")).ToList();
                Assert.Equal(new[] { "dorsaNix.Command", "dorsaNix.AutoCalculationCommand" }, buttons.Select(b => b.ClassName));
                Assert.All(buttons, b => Assert.Equal("dorsaNix.CommandAvailability", b.AvailabilityClassName));
                Assert.True(new CommandAvailability().IsCommandAvailable(model.UiApp, new CategorySet()));
                Assert.NotNull(App.FlatComputeUpdater);
                Assert.True(UpdaterRegistry.IsUpdaterRegistered(App.FlatComputeUpdater.GetUpdaterId()));
                Assert.True(UpdaterRegistry.IsUpdaterRegistered(App.FlatCopyUpdater.GetUpdaterId()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The parameters part creates the missing parameters: shared instance parameters of rooms with the defined
        /// GUIDs, which the parameter map then finds.
        /// </summary>
        [Fact]
        public void CreatedParametersAreBoundToRoomsAndFoundByTheMap()
        {
            var model = new FlatModel();
            var room = model.AddRoom("Кухня", 0, 0, 3, 4, 7);

            var shared = new FilteredElementCollector(model.Doc).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>().ToList();
            Assert.Equal(DefinedParameters.ParameterGuids.OrderBy(g => g), shared.Select(p => p.GuidValue).OrderBy(g => g));
            Assert.Equal(7, room.GetParameterDoubleValue(ParameterKeyName.FlatId));
            var map = App.GetOrCreateParametersMap(App.Configuration);
            Assert.Equal(DefinedParameters.Parameters.Count, map.Count);
            Assert.Equal(DefinedParameters.GetParameter(ParameterKeyName.FlatArea).Guid, App.GetParameterGuid(ParameterKeyName.FlatArea));
        }

        /// <summary>
        /// The compute part (its window can't open here) fills the rooms of each flat from the room matrix, computes
        /// the areas and sets the flat type, in one transaction, through the service that it calls.
        /// </summary>
        [Fact]
        public void FlatIsFilledFromTheMatrixAndGetsItsAreasAndType()
        {
            var model = new FlatModel();
            var (living, kitchen, loggia) = AddFlat(model);
            var types = new FlatTypeTable();
            types.Entries.Add(new FlatTypeEntry { FlatType = "1К", LivingRoomCount = 1 });
            types.Entries.Add(new FlatTypeEntry { FlatType = "2К", LivingRoomCount = 2 });

            var flat = Compute(model, living, kitchen, loggia, types);

            Assert.Equal(20, FlatModel.AreaOf(kitchen, ParameterKeyName.LivingArea));
            Assert.Equal(32, FlatModel.AreaOf(living, ParameterKeyName.FlatArea));
            Assert.Equal(33.5, FlatModel.AreaOf(loggia, ParameterKeyName.TotalArea));
            Assert.Equal(35, FlatModel.AreaOf(loggia, ParameterKeyName.TotalAreaWithoutFactor));
            Assert.Equal(1.5, FlatModel.AreaOf(loggia, ParameterKeyName.AreaWithFactor));
            Assert.Equal(1, FlatModel.ValueOf(kitchen, ParameterKeyName.LivingRoomsCount));
            Assert.Equal(1, FlatModel.ValueOf(living, ParameterKeyName.FlatTag));
            Assert.Equal("1К", flat.FlatType);
            Assert.Equal("1К", kitchen.GetParameterValueString(ParameterKeyName.FlatType));
        }

        /// <summary>
        /// With the auto-calculation on (the command's window switches it), renaming a room of a computed flat makes
        /// the updater recompute the flat's areas when the change is committed.
        /// </summary>
        [Fact]
        public void RenamedRoomOfAComputedFlatIsRecomputedByTheUpdater()
        {
            using var language = FlatModel.UseLanguage();
            var model = new FlatModel();
            new App().OnStartup(new UIControlledApplication(model.UiApp));
            App.Configuration = new Configuration { Name = "Test" };
            App.Configuration.Settings.FlatIdentityValue = "Квартира";
            var (living, kitchen, loggia) = AddFlat(model);
            Compute(model, living, kitchen, loggia, new FlatTypeTable());
            App.IsComputeUpdaterOn = true;
            try
            {
                using (var t = new Transaction(model.Doc, "kitchen"))
                {
                    t.Start();
                    kitchen.Name = "Кухня-столовая";
                    var corners = new[] { new XYZ(4, 0, 0), new XYZ(7, 0, 0), new XYZ(7, 5, 0), new XYZ(4, 5, 0) }
                        .Select(p => p * 1000 / FlatModel.MmInFt).ToList();
                    kitchen.SetBoundary(new[] { corners.Select((c, i) => ((Curve)Line.CreateBound(c, corners[(i + 1) % 4]), ElementId.InvalidElementId)) });
                    t.Commit();
                }

                Assert.Equal(15, FlatModel.AreaOf(kitchen, ParameterKeyName.RoundedArea));
                Assert.Equal(35, FlatModel.AreaOf(living, ParameterKeyName.FlatArea));
            }
            finally
            {
                App.IsComputeUpdaterOn = false;
            }
        }

        /// <summary>
        /// A room added with the flat id of an existing flat (a copy of it) gets the next free flat id from the
        /// copy updater when the change is committed.
        /// </summary>
        [Fact]
        public void CopiedFlatGetsTheNextFreeFlatId()
        {
            var model = new FlatModel();
            new App().OnStartup(new UIControlledApplication(model.UiApp));
            App.Configuration = new Configuration { Name = "Test" };
            model.AddRoom("Жилая комната", 0, 0, 4, 5, 1);
            model.AddRoom("Жилая комната", 4, 0, 4, 5, 2);

            var copy = model.AddRoom("Жилая комната", 0, 10, 4, 5, 1, asCopy: true);

            Assert.Equal(3, FlatModel.ValueOf(copy, ParameterKeyName.FlatId));
        }

        /// <summary>
        /// Numbering along a curve: the flats that the curve crosses get numbers from the start number in the order
        /// in which the curve crosses them.
        /// </summary>
        [Fact]
        public void FlatsAreNumberedInTheOrderTheCurveCrossesThem()
        {
            var model = new FlatModel();
            var rooms = new[] { 1, 2, 3 }.Select(i => model.AddRoom("Жилая комната", 4 * (i - 1), 0, 4, 5, 10 + i)).ToList();
            App.NumerateTargetParameter = new UsedParameter(DefinedParameters.GetParameter(ParameterKeyName.FlatNumber));
            var flats = rooms.Select((r, i) =>
            {
                var flat = new Flat { Id = 11 + i };
                flat.AddRange(new[] { new RoomWrapper(r) });
                return flat;
            }).ToList();
            var settings = new NumberingSettings { InitNumber = "7" };
            var curve = Line.CreateBound(new XYZ(13, 2.5, 1) * 1000 / FlatModel.MmInFt, new XYZ(-1, 2.5, 1) * 1000 / FlatModel.MmInFt);

            using (var t = new Transaction(model.Doc, "numbers"))
            {
                t.Start();
                new NumerateService(settings).Numerate(flats, curve);
                t.Commit();
            }

            Assert.Equal(new[] { "9", "8", "7" }, rooms.Select(r => r.GetParameterValueString(ParameterKeyName.FlatNumber)));
        }

        /// <summary>
        /// Areas are rounded half away from zero with the step of the rounding type, after the float noise is cut.
        /// </summary>
        [Theory]
        [InlineData(12.345, RoundType.Hundreds, 12.35)]
        [InlineData(12.34, RoundType.Hundreds5, 12.35)]
        [InlineData(12.324, RoundType.Hundreds5, 12.3)]
        [InlineData(2.4999999999, RoundType.Integer, 3)]
        [InlineData(1.1375, RoundType.Thousands, 1.138)]
        public void AreasAreRoundedHalfAwayFromZeroWithTheStep(double value, RoundType roundType, double expected)
        {
            Assert.Equal(expected, value.GetRounded(roundType), 9);
        }

        private static (Autodesk.Revit.DB.Architecture.Room Living, Autodesk.Revit.DB.Architecture.Room Kitchen, Autodesk.Revit.DB.Architecture.Room Loggia) AddFlat(FlatModel model) =>
            (model.AddRoom("Жилая комната", 0, 0, 4, 5, 1), model.AddRoom("Кухня", 4, 0, 3, 4, 1), model.AddRoom("Лоджия", 0, 5, 3, 1, 1));

        private static Flat Compute(FlatModel model, params object[] roomsAndTypes)
        {
            var rooms = roomsAndTypes.OfType<Autodesk.Revit.DB.Architecture.Room>().ToList();
            var types = roomsAndTypes.OfType<FlatTypeTable>().Single();
            var matrix = FlatModel.Matrix(("Жилая комната", RoomType.Living, 1), ("Кухня*", RoomType.NonLiving, 1), ("Лоджия", RoomType.Unheated, 0.5));
            var service = new FlatComputeService(App.Configuration.Settings);
            var flat = new Flat { Id = 1 };
            flat.AddRange(rooms.Select(r => new RoomWrapper(r)));
            using (var t = new Transaction(model.Doc, "compute"))
            {
                t.Start();
                service.FillByMatrix(flat, matrix.Entries);
                Assert.True(service.ComputeAreas(flat));
                service.SetType(flat, types.Entries);
                t.Commit();
            }

            return flat;
        }
    }
}
