/*
 * Tags the walls of a floor plan the way the elveRa command does once its window closes with "all
 * elements". The test builds the dimension, elevation and tag configurations directly, turns on
 * walls in the tag configuration and hands every non-type element of the plan to Command.Annotate.
 * A first run leaves one tag on the wall and records its id in the plan's extensible storage under
 * the tag type. A second run, with its fourth argument true, leaves a single tag with a new id, so
 * the earlier tag was removed rather than kept beside the new one.
 */
namespace LanleTro.Tests.elveRa
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::elveRa;
    using global::elveRa.Enums;
    using global::elveRa.Services;
    using global::elveRa.ViewModels.Configurations;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command's window (WPF, which can't open here) holds the configurations; its context keeps the window
    /// (its base class does), so the test makes the configurations as the window's context does and annotates
    /// the view as the command does after the window closes with "all elements".
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class AnnotateTests
    {
        [Fact]
        public void WallsOfTheViewAreTaggedAndTheTagsOfTheLastRunReplaced()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            var planType = doc.AddElement(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
            // A plan needs a floor-plan view type and a level. The view is set as active so
            // Annotate works in it.
            var plan = ViewPlan.Create(doc, planType.Id, level.Id);
            plan.Scale = 100;
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), level.Id, false);
            // The wall gets a 0.5 ft thick, 10 ft tall body along its 10 ft line, which gives the
            // tagging code geometry to work with.
            wall.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Rectangle(0, -0.25, 10, 0.25) }, XYZ.BasisZ, 10));
            var tagFamily = doc.AddElement(new Family { Name = "Wall Tag" });
            // This is the only wall tag type, so it is the one the walls' tag configuration lists.
            doc.AddElement(new FamilySymbol { Name = "Mark", FamilyId = tagFamily.Id, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_WallTags) });
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = plan;
            RenbeRia.ModPlus.UiApplication = uiApp;

            var tags = new TagConfiguration("Tags", doc) { Proceed = true };
            // Walls are added in the Normal state and selected. Only a selected category is
            // tagged.
            var walls = (TagCategoryConfiguration)tags.AddCategoryConfiguration(BuiltInCategory.OST_Walls, CategorySpecifiedState.Normal);
            walls.IsSelected = true;
            Assert.Equal(new[] { "Mark" }, walls.ElementTypes.Select(t => t.DisplayName));
            var configurations = new List<AnnotateConfiguration> { new DimensionConfiguration("Dimensions", doc), new ElevationConfiguration("Elevations", doc), tags };
            // These are all the instance elements visible in the plan, the set "all elements"
            // stands for.
            var elements = new FilteredElementCollector(doc, plan.Id).WhereElementIsNotElementType().ToList();

            Command.Annotate(uiDoc, configurations, elements, false, false);
            var tag = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>());
            Assert.Equal(new[] { wall.Id }, tag.GetTaggedLocalElementIds());
            // The plan's storage remembers the tag it made, which is what a later run reads to
            // find the old tags.
            Assert.Equal(new[] { tag.Id }, plan.GetElementIdsInExtStorage(AnnotationType.Tag));

            Command.Annotate(uiDoc, configurations, elements, true, false);
            var newTag = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>());
            // A single tag with a different id shows the first run's tag was deleted and replaced.
            Assert.NotEqual(tag.Id, newTag.Id);
        }

        private static CurveLoop Rectangle(double x0, double y0, double x1, double y1) => CurveLoop.Create(new List<Curve>
        {
            Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y0, 0)),
            Line.CreateBound(new XYZ(x1, y0, 0), new XYZ(x1, y1, 0)),
            Line.CreateBound(new XYZ(x1, y1, 0), new XYZ(x0, y1, 0)),
            Line.CreateBound(new XYZ(x0, y1, 0), new XYZ(x0, y0, 0)),
        });
    }
}
