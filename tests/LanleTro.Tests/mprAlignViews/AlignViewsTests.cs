/*
 * The single test builds a Revit document with three sheets and puts a viewport on each. It
 * selects the first viewport on its sheet and hands MainContext the viewport that
 * Command.GetSourceViewport finds. It then sets the context's options, calls Align and checks
 * where each viewport ended.
 */
namespace LanleTro.Tests.mprAlignViews
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprAlignViews;
    using global::mprAlignViews.Enum;
    using global::mprAlignViews.UI;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command takes the selected viewport and opens its window (WPF, which can't open here); the test does what
    /// it does up to the window and then aligns through the window's context, as its "Align" button does.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class AlignViewsTests
    {
        [Fact]
        public void CompatibleViewportsOnOtherSheetsAreMovedWhereTheSelectedOneIs()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var sheet1 = doc.AddElement(new ViewSheet { Name = "Plans", SheetNumber = "A1" });
            var sheet2 = doc.AddElement(new ViewSheet { Name = "Plans", SheetNumber = "A2" });
            var sheet3 = doc.AddElement(new ViewSheet { Name = "Sections", SheetNumber = "A3" });
            // The source at (1, 1) and the target at (2, 3) show plans of scale 100. The third
            // shows a plan of scale 50 and is the one the context leaves out.
            var source = Viewport.Create(doc, sheet1.Id, Plan(doc, "L1", 100).Id, new XYZ(1, 1, 0));
            var target = Viewport.Create(doc, sheet2.Id, Plan(doc, "L2", 100).Id, new XYZ(2, 3, 0));
            var otherScale = Viewport.Create(doc, sheet3.Id, Plan(doc, "L3", 50).Id, new XYZ(2, 3, 0));
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = sheet1;
            uiDoc.Selection.SetElementIds(new List<ElementId> { source.Id });
            // The shared static gets the application before the context is built.
            RenbeRia.ModPlus.UiApplication = uiApp;

            var context = new MainContext(Command.GetSourceViewport(uiDoc));
            // Of the two other viewports only the target is listed, and it counts as selected.
            Assert.Equal(new[] { target.Id }, context.SheetGroups.OfType<global::mprAlignViews.Models.BrowserView>().Select(v => v.Viewport.Id));
            Assert.Equal(1, context.SelectedViewsCount);

            context.AlignLabel = true;
            context.HorizontalAlignment = HorizontalAlignmentType.Center;
            context.VerticalAlignment = VerticalAlignmentType.Bottom;
            context.Align();

            // The target's box centre is moved to the source's (1, 1), while the scale-50 viewport
            // stays at (2, 3).
            Assert.True(target.GetBoxCenter().IsAlmostEqualTo(new XYZ(1, 1, 0)));
            Assert.True(otherScale.GetBoxCenter().IsAlmostEqualTo(new XYZ(2, 3, 0)));
            Assert.True(target.LabelOffset.IsAlmostEqualTo(source.LabelOffset));
            // The source's label offset X is half its box width, to six decimal places.
            Assert.Equal(source.GetBoxOutline().MaximumPoint.X - source.GetBoxOutline().MinimumPoint.X, 2 * source.LabelOffset.X, 6);
        }

        private static ViewPlan Plan(Document doc, string name, int scale)
        {
            var plan = doc.AddElement(new ViewPlan { Name = name, Scale = scale });
            // Every plan gets the same 100 by 60 crop box, so the viewports differ only by sheet,
            // place and scale.
            plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(100, 60, 10) };
            return plan;
        }
    }
}
