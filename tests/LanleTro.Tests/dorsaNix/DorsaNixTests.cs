namespace LanleTro.Tests.dorsaNix
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::dorsaNix;
    using global::dorsaNix.Contexts;
    using global::dorsaNix.Contexts.Parts;
    using global::dorsaNix.DefinedData;
    using global::dorsaNix.Enums;
    using global::dorsaNix.Models;
    using global::dorsaNix.Services;
    using global::dorsaNix.Utils;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Models.Excel;
    using ModPlusAPI.Services;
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
        /// A two-level flat whose only living room is on the upper level: its living area goes to the by-level
        /// parameter of level 2, and level 1's stays empty.
        /// </summary>
        [Fact]
        public void ByLevelValuesGoToTheLevelTheyAreOn()
        {
            var model = new FlatModel();
            var upper = model.Doc.AddElement(new Level { Name = "L2", Elevation = 3000 / FlatModel.MmInFt });
            var (living, kitchen, loggia) = AddFlat(model);
            living.LevelId = upper.Id;
            foreach (var room in new[] { living, kitchen, loggia })
            {
                room.AddParameter("Living 1", StorageType.Double, 0d);
                room.AddParameter("Living 2", StorageType.Double, 0d);
            }

            App.Configuration.Settings.FlatByLevelParametersSettings.SaveData = "1$LivingArea@Living 1|2$LivingArea@Living 2";
            var types = new FlatTypeTable();
            types.Entries.Add(new FlatTypeEntry { FlatType = "1К", LivingRoomCount = 1 });
            Compute(model, living, kitchen, loggia, types);

            Assert.Equal((0d, 20d), (kitchen.LookupParameter("Living 1").AsDouble(), kitchen.LookupParameter("Living 2").AsDouble()));
        }

        /// <summary>
        /// The area settings' area to determine the flat type (bound in the compute part's area settings): the flat
        /// (flat area 32, living area 20) is of the type whose limits hold its flat area by default, and of the other
        /// type by its living area.
        /// </summary>
        [Fact]
        public void FlatTypeIsDeterminedByTheAreaTheSettingsName()
        {
            var model = new FlatModel();
            var (living, kitchen, loggia) = AddFlat(model);
            var types = new FlatTypeTable();
            types.Entries.Add(new FlatTypeEntry { FlatType = "1К", LivingRoomCount = 1, MaxTotalArea = 25 });
            types.Entries.Add(new FlatTypeEntry { FlatType = "1К+", LivingRoomCount = 1, MinTotalArea = 25 });

            Assert.Equal("1К+", Compute(model, living, kitchen, loggia, types).FlatType);

            App.Configuration.Settings.FlatAreaTypeToDeterminateType = FlatAreaType.LivingArea;

            Assert.Equal("1К", Compute(model, living, kitchen, loggia, types).FlatType);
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
            var settings = new NumberingSettings { InitNumber = "7" };
            var curve = Line.CreateBound(new XYZ(13, 2.5, 1) * 1000 / FlatModel.MmInFt, new XYZ(-1, 2.5, 1) * 1000 / FlatModel.MmInFt);

            var numbers = Number(model, rooms, flats => new NumerateService(settings).Numerate(flats, curve));

            Assert.Equal(new[] { "9", "8", "7" }, numbers);
        }

        /// <summary>
        /// Numbering by housing from picked start rooms: each housing's point of the picker window (its context needs
        /// WPF, its points don't) gets the picked room's location, OK hands the points to the service, and each
        /// housing is numbered from the flat of its picked room, again from the start number, with the housing before
        /// the number.
        /// </summary>
        [Fact]
        public void EachHousingIsNumberedFromItsPickedStartRoom()
        {
            var model = new FlatModel();
            var rooms = new[] { "1", "1", "2" }.Select((housing, i) => AddFlatWithDoor(model, 4 * i, 11 + i, housing)).ToList();
            var settings = new NumberingSettings { NumberingStart = NumberingStart.Point, HousingParameterName = "Корпус", HousingToNumber = true };
            settings.HousingGroup.IsEnabled = true;

            // the points as StartNumerateRoomPickerContext makes them, with the rooms picked as its PickRoomCommand sets them
            var points = new[] { new PickedRoomPoint("1", string.Empty, settings.NumberingDirection), new PickedRoomPoint("2", string.Empty, settings.NumberingDirection) };
            points[0].LocationPoint = ((LocationPoint)rooms[1].Location).Point;
            points[1].LocationPoint = ((LocationPoint)rooms[2].Location).Point;
            var startRooms = points.ToDictionary(
                p => p.Housing + ":" + p.Section, p => System.Tuple.Create(p.LocationPoint, p.NumberingDirection));

            var numbers = Number(model, rooms, flats => new NumerateService(settings).Numerate(flats, startRooms));

            Assert.Equal(new[] { "1-2", "1-1", "2-1" }, numbers);
        }

        /// <summary>
        /// The settings' flat tag condition and room index order: the tag goes to the largest room of the chosen type
        /// (not the largest room), and rooms of one name are indexed from the smallest.
        /// </summary>
        [Fact]
        public void FlatTagAndRoomIndexFollowTheSettings()
        {
            var model = new FlatModel();
            var settings = App.Configuration.Settings;
            settings.FlatTagSetCondition = FlatTagSetCondition.LargesAreaOfRoomType;
            settings.FlatTagSetConditionRoomType = RoomType.NonLiving;
            settings.RoomIndexSetOrder = RoomIndexSetOrder.ComputedAreaAsc;
            var (large, kitchen, _) = AddFlat(model);
            var small = model.AddRoom("Жилая комната", 0, 6, 4, 4, 1);

            Compute(model, large, kitchen, small, new FlatTypeTable());

            Assert.Equal(new[] { 0d, 1d, 0d }, new[] { large, kitchen, small }.Select(r => FlatModel.ValueOf(r, ParameterKeyName.FlatTag)));
            Assert.Equal(new[] { "2", "1" }, new[] { large, small }.Select(r => r.GetParameterValueString(ParameterKeyName.RoomIndex)));
        }

        /// <summary>
        /// The settings' functional purposes: a room is a flat's room by any of the ';'-separated identity values, and
        /// an allowable value is kept apart from the flats (its parameters aren't cleared), both ignoring case.
        /// </summary>
        [Fact]
        public void FunctionalPurposesAreMatchedByTheSettingsValues()
        {
            var model = new FlatModel();
            var settings = App.Configuration.Settings;
            settings.FlatIdentityValue = "Квартира;Апартаменты";
            settings.FunctionalPurposeAllowableValues.Add(new AllowableFunctionalPurpose("МОП"));
            var flatRoom = model.AddRoom("Жилая комната", 0, 0, 4, 5, 1);
            var commonRoom = model.AddRoom("Коридор", 4, 0, 4, 5, 2);
            using (var t = new Transaction(model.Doc, "purpose"))
            {
                t.Start();
                flatRoom.SetParameterValueOf(ParameterKeyName.FunctionalPurpose, "апартаменты");
                commonRoom.SetParameterValueOf(ParameterKeyName.FunctionalPurpose, "моп");
                t.Commit();
            }

            var rooms = new[] { new RoomWrapperLight(flatRoom), new RoomWrapperLight(commonRoom) };

            Assert.Equal(new[] { true, false }, rooms.Select(r => r.IsFlatFunctionalPurpose(settings)));
            Assert.Equal(new[] { false, true }, rooms.Select(r => r.IsAllowableFunctionalPurpose(settings)));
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

        /// <summary>
        /// Numbers one-room flats (ids from 11) in a transaction into the flat number parameter, and reads the numbers.
        /// </summary>
        private static List<string> Number(FlatModel model, List<Autodesk.Revit.DB.Architecture.Room> rooms, System.Action<List<Flat>> numerate)
        {
            App.NumerateTargetParameter = new UsedParameter(DefinedParameters.GetParameter(ParameterKeyName.FlatNumber));
            var flats = rooms.Select((r, i) =>
            {
                var flat = new Flat { Id = 11 + i };
                flat.AddRange(new[] { new RoomWrapper(r) });
                return flat;
            }).ToList();
            using (var t = new Transaction(model.Doc, "numbers"))
            {
                t.Start();
                numerate(flats);
                t.Commit();
            }

            return rooms.Select(r => r.GetParameterValueString(ParameterKeyName.FlatNumber)).ToList();
        }

        /// <summary>
        /// A one-room flat of the given housing with its entrance door in the middle of its front wall.
        /// </summary>
        private static Autodesk.Revit.DB.Architecture.Room AddFlatWithDoor(FlatModel model, double xM, int flatId, string housing)
        {
            var room = model.AddRoom("Жилая комната", xM, 0, 4, 5, flatId);
            var frontWall = model.Doc.GetElement(room.GetBoundarySegments(new SpatialElementBoundaryOptions())[0][0].ElementId);
            using (var t = new Transaction(model.Doc, "door"))
            {
                t.Start();
                room.AddParameter("Корпус", StorageType.String, housing);
                var family = model.Doc.AddElement(new Family { Name = "Door" });
                var doorType = model.Doc.AddElement(new FamilySymbol
                {
                    Name = "900", FamilyId = family.Id, Category = model.Doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
                });
                model.Doc.Create.NewFamilyInstance(new XYZ(xM + 2, 0, 0) * 1000 / FlatModel.MmInFt, doorType, frontWall, model.Level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                t.Commit();
            }

            return room;
        }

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

        /// <summary>
        /// The room matrix import of the sources reads the workbook through the API library's Excel service, whose
        /// file and sheet pickers (WPF) can't open here: the test names the file and the sheet as the user picks
        /// them in a workbook of two sheets, and hands the sheet to the import as its command does after the cell
        /// address dialog (the sources read only the configuration of the window's context, which takes the window).
        /// The matrix gets the chosen sheet's rows and, as the settings ask, its name.
        /// </summary>
        [Fact]
        public void RoomMatrixIsImportedFromTheChosenSheetOfTheWorkbook()
        {
            _ = new FlatModel();
            var file = Path.Combine(_fixture.Directory, "Sources.xlsx");
            ExcelService.SaveData(file, new[] { Sheet("Section 1", "Кухня"), Sheet("Section 2", "Ванная", "Спальня") }, false);
            var sources = new SourcesContext((MainContext)RuntimeHelpers.GetUninitializedObject(typeof(MainContext)));

            var data = ExcelService.GetData(file, "Section 2");
            typeof(SourcesContext).GetMethod("ImportCurrentRoomMatrix", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sources, new object[] { data, true });

            Assert.Equal(new[] { "Ванная", "Спальня" }, App.Configuration.CurrentRoomMatrix.Entries.Select(e => e.Name));
            Assert.Equal("Section 2", App.Configuration.CurrentRoomMatrix.Name);
        }

        /// <summary>
        /// A sheet as the sources export it: a header row, a row of column numbers, then a room name a row.
        /// </summary>
        private static ExcelSheetData Sheet(string name, params string[] rooms)
        {
            var sheet = new ExcelSheetData(name) { new List<string> { "Name" }, new List<string> { "1" } };
            foreach (var room in rooms)
                sheet.Add(new List<string> { room });
            return sheet;
        }
    }
}
