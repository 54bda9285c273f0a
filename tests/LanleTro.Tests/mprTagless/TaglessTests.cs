namespace LanleTro.Tests.mprTagless
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprTagless;
    using global::mprTagless.Models;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// mprTagless on a plan with doors and rooms, some of them tagged. The command stops at its window (WPF); its
    /// context and the configuration it lists the elements by hold WPF colours, so they can't load here: what runs is
    /// the rule the list rests on, which elements the tags of the view mark as tagged (the rest are tagless).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class TaglessTests
    {
        [Fact]
        public void CommandStopsAtItsWindowAndTheTagsOfTheViewLeaveTheUntaggedElementsTagless()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Plan" };
            var level = doc.AddElement(new Level { Name = "L1" });
            var plan = doc.AddElement(new ViewPlan { Name = "L1" });
            uiApp.SetActiveDocument(doc).ActiveView = plan;
            RenbeRia.ModPlus.UiApplication = uiApp;
            var family = doc.AddElement(new Family { Name = "Door" });
            var doorType = doc.AddElement(new FamilySymbol
            {
                Name = "900", FamilyId = family.Id, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
            });
            var doors = Enumerable.Range(0, 4)
                .Select(i => doc.Create.NewFamilyInstance(new XYZ(i * 10, 0, 0), doorType, level, StructuralType.NonStructural))
                .ToList();
            var hall = doc.AddElement(new Room { Name = "Hall", LevelId = level.Id });
            var kitchen = doc.AddElement(new Room { Name = "Kitchen", LevelId = level.Id });

            Assert.True(new CommandAvailability().IsCommandAvailable(uiApp, new CategorySet()));
            var message = string.Empty;
            Assert.ThrowsAny<System.IO.FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));

            // a door tag, a dimension with its tag on two doors (one of them twice), a tag of the hall and one of a
            // room of a linked model
            var tags = new List<Element>
            {
                IndependentTag.Create(doc, plan.Id, new Reference(doors[0]), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, XYZ.Zero),
                MultiReference(doc, plan, doors[1], doors[2], doors[2]),
                doc.AddElement(new RoomTag { TaggedLocalRoomId = hall.Id, OwnerViewId = plan.Id }),
                doc.AddElement(new RoomTag { TaggedLocalRoomId = kitchen.Id, IsTaggingLink = true, OwnerViewId = plan.Id }),
            };
            var wrappers = tags.Select(t => new TagWrapper(t)).ToList();

            Assert.Equal(new[] { doors[0].Id }, wrappers[0].TaggedElements.Select(e => e.Id));
            Assert.Equal(new[] { doors[1].Id, doors[2].Id }, wrappers[1].TaggedElements.Select(e => e.Id).OrderBy(id => id.Value));
            Assert.Equal(new[] { hall.Id }, wrappers[2].TaggedElements.Select(e => e.Id));
            Assert.Empty(wrappers[3].TaggedElements);
            var tagged = wrappers.SelectMany(w => w.TaggedElements).Select(e => e.Id).ToHashSet();
            Assert.Equal(
                new[] { doors[3].Id, kitchen.Id },
                doors.Cast<Element>().Append(hall).Append(kitchen).Select(e => e.Id).Where(id => !tagged.Contains(id)));
        }

        private static Element MultiReference(Document doc, View view, params Element[] elements)
        {
            var options = new MultiReferenceAnnotationOptions(doc.AddElement(new MultiReferenceAnnotationType()));
            options.SetElementsToDimension(elements.Select(e => e.Id).ToList());
            return MultiReferenceAnnotation.Create(doc, view.Id, options);
        }
    }
}
