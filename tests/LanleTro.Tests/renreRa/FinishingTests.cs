namespace LanleTro.Tests.renreRa
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using global::renreRa.Enums;
    using global::renreRa.Models;
    using global::renreRa.Services;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class FinishingTests
    {
        private const double MmInFt = 304.8;

        /// <summary>
        /// The command opens its window (WPF, not here); its "create" runs, per condition, the floor and ceiling
        /// services that the finishing service calls: a room gets a finishing floor and a ceiling of the condition's
        /// types at their heights, on the room's outline, noted in the room's storage.
        /// </summary>
        [Fact]
        public void RoomGetsFloorAndCeilingOfTheCondition()
        {
            var (doc, room) = Model();
            var condition = new ConditionItem { FloorGroupBoxVisible = true, CeilingGroupBoxVisible = true };
            condition.FloorTypeItems.Add(new FloorTypeItem { FloorTypeName = new TypeNameItem { DisplayName = "Finish 40" }, LevelOffset = 40 });
            condition.CeilingTypeItems.Add(new CeilingTypeItem { CeilingTypeName = new TypeNameItem { DisplayName = "Ceiling" }, LevelOffset = 2700 });
            var step = Step(condition);
            var rooms = new List<RoomWrapper> { new RoomWrapper(room) };
            var results = new ResultService();
            var progress = new BuildProgressService();
            progress.Start(2, 1);

            new FloorService(results, progress).Create(step, condition.GetFloorTypeItemsUnderWalls(), rooms, rooms, new DataCache(), true);
            new CeilingService(results, new EditeSketchService(doc, results), progress).Create(step, rooms, new DataCache());

            Assert.True(results.Items.All(i => i.Type == ModPlusAPI.Enums.ResultItemType.Success), results.GetText());
            var floor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal("Finish 40", floor.FloorType.Name);
            Assert.Equal(40 / MmInFt, floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 6);
            Assert.Equal(20 * 10, Area(floor.GetProfile().Single()), 6);
            var ceiling = new FilteredElementCollector(doc).OfClass(typeof(Ceiling)).Cast<Ceiling>().Single();
            Assert.Equal(2700 / MmInFt, ceiling.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM).AsDouble(), 6);
            Assert.Equal(new[] { floor.Id }, room.GetElementIdsInExtStorage(BuildingElementType.FloorUnderWalls));
            Assert.Equal(new[] { ceiling.Id }, room.GetElementIdsInExtStorage(BuildingElementType.Ceiling));
        }

        /// <summary>
        /// A room raised above its level gets its floor at the offset plus the room's base offset; building again
        /// finds that floor and keeps it, instead of adding a second one.
        /// </summary>
        [Fact]
        public void FloorOfARaisedRoomIsReusedWhenBuiltAgain()
        {
            var (doc, room) = Model();
            room.BaseOffset = 0.5;
            var condition = new ConditionItem { FloorGroupBoxVisible = true };
            condition.FloorTypeItems.Add(new FloorTypeItem { FloorTypeName = new TypeNameItem { DisplayName = "Finish 40" }, LevelOffset = 40 });
            var step = Step(condition);
            var rooms = new List<RoomWrapper> { new RoomWrapper(room) };
            var results = new ResultService();
            var progress = new BuildProgressService();
            progress.Start(2, 1);

            new FloorService(results, progress).Create(step, condition.GetFloorTypeItemsUnderWalls(), rooms, rooms, new DataCache(), true);
            new FloorService(results, progress).Create(step, condition.GetFloorTypeItemsUnderWalls(), rooms, rooms, new DataCache(), true, true);

            var floor = new FilteredElementCollector(doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal((40 / MmInFt) + 0.5, floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 6);
            Assert.Equal(new[] { floor.Id }, room.GetElementIdsInExtStorage(BuildingElementType.FloorUnderWalls));
        }

        /// <summary>
        /// "Create" of the finishing service builds the floors of a default floor item (under walls) in every room
        /// and keeps them: the floors of the two modes are stored apart, so the stage without above-walls types
        /// removes none of them.
        /// </summary>
        [Fact]
        public void CreateKeepsTheFloorsUnderWalls()
        {
            var (doc, room) = Model();
            var second = doc.AddElement(new Room { Name = "Hall 2", LevelId = room.LevelId, LimitOffset = 10 });
            second.SetBoundary(room.GetBoundarySegments(null).Select(l => l.Select(s => (s.GetCurve(), s.ElementId))));
            var condition = new ConditionItem { FloorGroupBoxVisible = true, CeilingGroupBoxVisible = true };
            condition.FloorTypeItems.Add(new FloorTypeItem { FloorTypeName = new TypeNameItem { DisplayName = "Finish 40" } });
            condition.CeilingTypeItems.Add(new CeilingTypeItem { CeilingTypeName = new TypeNameItem { DisplayName = "Ceiling" }, LevelOffset = 2700 });
            var configuration = new ConfigurationItem { Name = "Flats" };
            configuration.Conditions.Add(condition);

            // the run ends by showing its results in a window (WPF, not here)
            Assert.ThrowsAny<System.IO.FileNotFoundException>(() => new FinishingService(new[] { room, second }.Select(r => new RoomWrapper(r)).ToList()).Create(new DataCache(), configuration));

            var floors = new FilteredElementCollector(doc).OfClass(typeof(Floor)).ToElementIds();
            Assert.Equal(2, floors.Count);
            Assert.Equal(floors, new[] { room, second }.SelectMany(r => r.GetElementIdsInExtStorage(BuildingElementType.FloorUnderWalls)));
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(Ceiling)).ToElementIds().Count);
        }

        /// <summary>
        /// Finishing walls of the layer's type line every wall of the room, inside it, from the room's bottom to its
        /// top, meeting at the corners.
        /// </summary>
        [Fact]
        public void FinishingWallsLineTheRoom()
        {
            var (doc, room) = Model();
            var dataCache = new DataCache();
            var condition = new ConditionItem { WallGroupBoxVisible = true };
            var wallBase = new WallTypeBaseItem();
            var typeNames = dataCache.GetWallAndStackedWallTypeNames(doc);
            wallBase.AddLayer(typeNames);
            wallBase.Layers[0].Parts[0].FinishingTypeNameItem = typeNames.Single(n => n.DisplayName == "Baseboard");
            condition.WallTypeBaseItems.Add(wallBase);
            var roomWrapper = new RoomWrapper(room);
            var results = new ResultService();
            var progress = new BuildProgressService();
            progress.Start(1, 1);

            var walls = new WallsCreateService(results, progress).Create(Step(condition), new[] { roomWrapper }, dataCache);

            Assert.True(!results.Items.Any(i => i.Type == ModPlusAPI.Enums.ResultItemType.Error), string.Join(" | ", results.Items.Select(i => i.Message)));
            Assert.True(walls.Count == 4, string.Join(" | ", results.Items.Select(i => i.Type + ":" + i.Message)));
            Assert.Equal(walls.Select(w => w.Id), room.GetElementIdsInExtStorage(BuildingElementType.Wall));
            Assert.All(walls, w => Assert.Equal(10, w.Height, 6));
            var half = 10 / MmInFt;
            Assert.Equal((2 * (20 + 10)) - (8 * half), walls.Sum(w => w.Curve.Length), 6);
        }

        /// <summary>
        /// Baseboards go along the walls of the room, inside it, with a gap at the door, at the height of the
        /// condition; the finishing service joins them by the segments noted for the room.
        /// </summary>
        [Fact]
        public void BaseboardsRunAlongTheWallsBesideTheDoor()
        {
            var (doc, room) = Model();
            var doorType = doc.AddElement(new FamilySymbol
            {
                Name = "900", FamilyId = doc.AddElement(new Family { Name = "Door" }).Id,
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
            });
            doorType.AddParameter(BuiltInParameter.DOOR_WIDTH, StorageType.Double, 900 / MmInFt, SpecTypeId.Length);
            var southWall = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>().First();
            doc.Create.NewFamilyInstance(new XYZ(10, 0, 0), doorType, southWall, doc.GetElement(room.LevelId) as Level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            var condition = new ConditionItem { BaseboardGroupBoxVisible = true };
            condition.SelectedBaseboard = new BaseboardTypeItem { BaseboardTypeName = new TypeNameItem { DisplayName = "Baseboard" }, Height = 80 };
            var roomWrapper = new RoomWrapper(room);
            var results = new ResultService();
            var progress = new BuildProgressService();
            progress.Start(1, 1);

            new BaseboardCreateService(results, progress).Create(Step(condition), new[] { roomWrapper }, new DataCache());

            Assert.True(results.Items.All(i => i.Type == ModPlusAPI.Enums.ResultItemType.Success), results.GetText());
            var baseboards = room.GetElementIdsInExtStorage(BuildingElementType.Baseboard).Select(doc.GetElement).Cast<Wall>().ToList();
            Assert.Equal(5, baseboards.Count);
            Assert.All(baseboards, b => Assert.Equal(80 / MmInFt, b.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 6));
            var lines = baseboards.Select(b => (Line)((LocationCurve)b.Location).Curve).ToList();
            var half = 10 / MmInFt;
            // the south wall: two pieces beside the 900 mm door; all inside the room by half the baseboard width
            var south = lines.Where(l => System.Math.Abs(l.GetEndPoint(0).Y - half) < 1e-6 && System.Math.Abs(l.GetEndPoint(1).Y - half) < 1e-6).OrderBy(l => l.GetEndPoint(0).X).ToList();
            Assert.Equal(2, south.Count);
            Assert.Equal(10 - (450 / MmInFt), south[0].GetEndPoint(1).X, 6);
            Assert.Equal(10 + (450 / MmInFt), south[1].GetEndPoint(0).X, 6);
            Assert.Equal((2 * (20 + 10)) - (900 / MmInFt) - (8 * half), lines.Sum(l => l.Length), 6);
            Assert.Equal(4, roomWrapper.BoundarySegmentsForJoinsBaseboards.Count);
        }

        /// <summary>
        /// The data transfer writes into each finishing element the values of the rooms it belongs to: in order, or
        /// with runs of numbers folded into ranges.
        /// </summary>
        [Theory]
        [InlineData(false, "1, 2, 3, 5, A")]
        [InlineData(true, "1-3, 5, A")]
        public void FinishingGetsTheNumbersOfItsRooms(bool generateRange, string expected)
        {
            var (doc, room) = Model();
            var floor = Floor.Create(doc, new[] { CurveLoop.Create(room.GetBoundarySegments(null)[0].Select(s => s.GetCurve()).ToList()) },
                new FilteredElementCollector(doc).OfClass(typeof(FloorType)).FirstElementId(), room.LevelId);
            floor.AddParameter("Rooms", StorageType.String, string.Empty);
            var rooms = new[] { "5", "2", "A", "1", "3" }.Select(number =>
            {
                var other = doc.AddElement(new Room { LevelId = room.LevelId });
                other.AddParameter("Apartment", StorageType.String, number);
                return other;
            }).ToList();
            using (var t = new Transaction(doc, "assign"))
            {
                t.Start();
                rooms.ForEach(r => r.AddElementIdInExtStorage(BuildingElementType.FloorManual, floor.Id));
                t.Commit();
            }

            var configuration = new ConfigurationItem { FloorDataTransferGroupBoxVisible = true };
            configuration.FloorDataTransferParameterCopyRules.Add(new ParameterCopyRule { From = "Apartment", To = "Rooms", GenerateRange = generateRange });

            new DataTransferService().TransferData(configuration, rooms);

            Assert.Equal(expected, floor.LookupParameter("Rooms").AsString());
        }

        /// <summary>
        /// What was built is noted in the room as steps with their configurations (JSON in the room's storage), so
        /// that an update can build it again: a step reads back with its condition, types and rules.
        /// </summary>
        [Fact]
        public void BuildHistoryOfTheRoomReadsBack()
        {
            var (doc, room) = Model();
            var condition = new ConditionItem { FloorGroupBoxVisible = true, LeadIntoDoorType = LeadIntoDoorType.Center };
            condition.FloorTypeItems.Add(new FloorTypeItem { FloorTypeName = new TypeNameItem { DisplayName = "Finish 40", FamilyName = "Floor" }, LevelOffset = 40 });
            condition.FloorTypeParameterCopyRules.Add(new ParameterCopyRule { From = "Name", To = "Comments" });
            condition.CeilingTypeItems.Add(new CeilingTypeItem { CeilingTypeName = new TypeNameItem { DisplayName = "Ceiling" } });
            var step = Step(condition);
            step.Configuration.BottomOffsetOrigin = BottomOffsetOrigin.RoomLevel;

            using (var t = new Transaction(doc, "history"))
            {
                t.Start();
                room.SetFinishingBuildHistoryInExtStorage("ModPlus_renreRa_finishingBuildHistory", new[] { step });
                t.Commit();
            }

            var read = room.GetFinishingBuildHistoryFromExtStorage("ModPlus_renreRa_finishingBuildHistory").Single();
            Assert.Equal("step1", read.StepId);
            Assert.True(read.Configuration.IsBottomOffsetRoomLevel);
            var readCondition = read.Configuration.Conditions.Single();
            Assert.Equal(LeadIntoDoorType.Center, readCondition.LeadIntoDoorType);
            var floorType = readCondition.FloorTypeItems.Single();
            Assert.Equal(("Finish 40", "Floor", 40.0), (floorType.FloorTypeName.DisplayName, floorType.FloorTypeName.FamilyName, floorType.LevelOffset));
            Assert.Equal(("Name", "Comments"), (readCondition.FloorTypeParameterCopyRules.Single().From, readCondition.FloorTypeParameterCopyRules.Single().To));
            // a group that is off is not kept
            Assert.Empty(readCondition.CeilingTypeItems);
        }

        /// <summary>
        /// Walls of a linked model are placed by the transform of the link instance that bounds the room: two placements
        /// of the same linked model keep their own transforms.
        /// </summary>
        [Fact]
        public void EachPlacementOfALinkedModelKeepsItsOwnTransform()
        {
            var (doc, _) = Model();
            var link = new Document(doc.Application) { Title = "Flat", PathName = "/models/Flat.rvt" };
            var linkType = RevitLinkType.Create(doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(link.PathName), null);
            var first = RevitLinkInstance.Create(doc, linkType.ElementId);
            var second = RevitLinkInstance.Create(doc, linkType.ElementId);
            second.Transform = Transform.CreateTranslation(new XYZ(30, 0, 0));
            var dataCache = new DataCache();

            Assert.True(dataCache.GetTransformFromLink(first).IsIdentity);
            Assert.True(dataCache.GetTransformFromLink(second).Origin.IsAlmostEqualTo(new XYZ(30, 0, 0)));
        }

        /// <summary>
        /// The summary of a condition names every finishing group turned on, ceilings among them.
        /// </summary>
        [Fact]
        public void SummaryOfAConditionNamesItsCeilings()
        {
            System.IO.File.WriteAllText(System.IO.Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "rr-RR.xml"),
                "<ModPlus><renreRa><t2>Floors</t2><t9>Ceilings</t9><t10>Walls</t10><t54>Baseboards</t54></renreRa></ModPlus>");
            ModPlusAPI.Language.SetCurrentLanguage("rr-RR");
            try
            {
                var condition = new ConditionItem { FloorGroupBoxVisible = true, CeilingGroupBoxVisible = true, WallGroupBoxVisible = true };

                Assert.Equal("Floors | Ceilings | Walls", condition.FinishingGroupsSummary);
            }
            finally
            {
                ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
            }
        }

        private static FinishingBuildStepItem Step(ConditionItem condition)
        {
            var configuration = new ConfigurationItem { Name = "Flats" };
            configuration.Conditions.Add(condition);
            return new FinishingBuildStepItem { StepId = "step1", Configuration = configuration };
        }

        /// <summary>A 20 x 10 ft room in four walls on level L1 with a floor type, a ceiling type and a wall type.</summary>
        private static (Document Doc, Room Room) Model()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            doc.AddElement(new FloorType { Name = "Finish 40" });
            doc.AddElement(new CeilingType { Name = "Ceiling" });
            doc.AddElement(new WallType { Name = "Baseboard", Width = 20 / MmInFt });
            var wallType = doc.AddElement(new WallType { Name = "Wall 200", Width = 200 / MmInFt });
            var corners = new[] { new XYZ(0, 0, 0), new XYZ(20, 0, 0), new XYZ(20, 10, 0), new XYZ(0, 10, 0) };
            var walls = corners.Select((c, i) => Wall.Create(
                    doc, Line.CreateBound(c, corners[(i + 1) % 4]), wallType.Id, level.Id, 10, 0, false, false))
                .ToList();
            var room = doc.AddElement(new Room { Name = "Hall", LevelId = level.Id, LimitOffset = 10 });
            room.SetBoundary(new[] { corners.Select((c, i) => ((Curve)Line.CreateBound(c, corners[(i + 1) % 4]), walls[i].Id)) });
            uiApp.SetActiveDocument(doc);
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (doc, room);
        }

        private static double Area(CurveLoop loop)
        {
            var points = loop.Select(c => c.GetEndPoint(0)).ToList();
            return System.Math.Abs(points.Select((p, i) => (p.X * points[(i + 1) % points.Count].Y) - (points[(i + 1) % points.Count].X * p.Y)).Sum() / 2);
        }
    }
}
