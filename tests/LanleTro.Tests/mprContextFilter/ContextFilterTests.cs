namespace LanleTro.Tests.mprContextFilter
{
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprContextFilter.Enums;
    using global::mprContextFilter.Utils;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The filter's panel and window, its view model and the tree of categories, parameters and values are WPF (the
    /// tree items keep their visibility and font weight as WPF values), so they can't load here: the tests reach what
    /// the tree is filled from, the categories and classes of the elements, their parameters and the values shown.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ContextFilterTests
    {
        [Fact]
        public void TheTreeListsEachCategoryAndClassOnceWithTheParametersOfItsElementsAndTheirTypes()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            var type = doc.AddElement(new WallType { Name = "Brick" });
            type.AddParameter("Fire rating", StorageType.String, "EI 60");
            var wall1 = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type.Id, level.Id, 10, 0, false, false);
            var wall2 = Wall.Create(doc, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(10, 5, 0)), type.Id, level.Id, 10, 0, false, false);
            wall1.AddParameter("Mark", StorageType.String, "W1");
            wall2.AddParameter("Mark", StorageType.String, "W2");
            wall2.AddParameter("Comments", StorageType.String, string.Empty);
            doc.AddElement(new Autodesk.Revit.DB.Architecture.Room { Name = "Hall" });
            uiApp.SetActiveDocument(doc);
            RevitInterop.Init(uiApp);

            var pairs = CollectorUtils.GetCategories().ToList();
            Assert.Equal(new[] { ("Levels", "Level"), ("Rooms", "Room"), ("Walls", "Wall") }, pairs.Select(p => (p.Category.Name, p.SystemTypeName)));
            var walls = CollectorUtils.GetElements(pairs[2].Category, pairs[2].SystemTypeName).ToList();
            Assert.Equal(new[] { wall1.Id, wall2.Id }, walls.Select(w => w.Id));

            // an instance parameter and a type parameter each once, by name
            var parameters = CollectorUtils.GetParametersForCategory(walls).ToList();
            Assert.Equal(
                new[] { ("Comments", false), ("Fire rating", true), ("Mark", false) },
                parameters.Select(p => (p.Parameter.Definition.Name, p.FromType)).Where(p => p.Name is "Comments" or "Fire rating" or "Mark"));

            // the values shown: a value, an empty value and no value
            Assert.Equal("W2", wall2.LookupParameter("Mark").GetDisplayValue(out var kind));
            Assert.Equal(ParameterValueKind.Value, kind);
            wall2.LookupParameter("Comments").GetDisplayValue(out kind);
            Assert.Equal(ParameterValueKind.NoValue, kind);
            wall1.AddParameter("Finish", StorageType.ElementId).GetDisplayValue(out kind);
            Assert.Equal(ParameterValueKind.NotSet, kind);
        }
    }
}
