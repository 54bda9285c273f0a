namespace LanleTro.Tests.dorsaNix
{
    using System.Linq;
    using Autodesk.Revit.DB;
    using global::dorsaNix;
    using global::dorsaNix.Enums;
    using global::dorsaNix.Models;
    using global::dorsaNix.Services;
    using global::dorsaNix.Utils;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class DorsaNixTests
    {
        /// <summary>
        /// The compute part (its window can't open here) fills the rooms of each flat from the room matrix, computes
        /// the areas and sets the flat type, in one transaction, through the service that it calls.
        /// </summary>
        [Fact]
        public void FlatIsFilledFromTheMatrixAndGetsItsAreasAndType()
        {
            var model = new FlatModel();
            var living = model.AddRoom("Жилая комната", 0, 0, 4, 5, 1);
            var kitchen = model.AddRoom("Кухня", 4, 0, 3, 4, 1);
            var loggia = model.AddRoom("Лоджия", 0, 5, 3, 1, 1);
            var matrix = FlatModel.Matrix(("Жилая комната", RoomType.Living, 1), ("Кухня", RoomType.NonLiving, 1), ("Лоджия", RoomType.Unheated, 0.5));
            var types = new FlatTypeTable();
            types.Entries.Add(new FlatTypeEntry { FlatType = "1К", LivingRoomCount = 1 });
            types.Entries.Add(new FlatTypeEntry { FlatType = "2К", LivingRoomCount = 2 });
            var service = new FlatComputeService(App.Configuration.Settings);

            var flat = new Flat { Id = 1 };
            flat.AddRange(new[] { living, kitchen, loggia }.Select(r => new RoomWrapper(r)));
            using (var t = new Transaction(model.Doc, "compute"))
            {
                t.Start();
                service.FillByMatrix(flat, matrix.Entries);
                Assert.True(service.ComputeAreas(flat));
                service.SetType(flat, types.Entries);
                t.Commit();
            }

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
    }
}
