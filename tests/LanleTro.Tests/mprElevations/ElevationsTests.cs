namespace LanleTro.Tests.mprElevations
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprElevations.Models;
    using global::mprElevations.ViewModels;
    using LanleTro.Tests.Revit;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class ElevationsTests
    {
        /// <summary>
        /// The command opens its settings window (WPF, which doesn't run here), whose button closes it and creates
        /// the marks through the context: the test sets the context as the window's lists do and runs its creation
        /// with the floors selected before the command and a picked point.
        /// </summary>
        [Fact]
        public void FloorsGetMarksOnTheirTopsAndBottomsOnceAHeight()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var section = doc.AddElement(new ViewSection
            {
                Name = "Section", ViewDirection = XYZ.BasisY.Negate(), UpDirection = XYZ.BasisZ, RightDirection = XYZ.BasisX,
            });
            var thin = Floor(doc, 0, 0.7, 1.0);
            var thick = Floor(doc, 20, 0.5, 1.0);
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = section;
            uiDoc.Selection.SetElementIds(new List<ElementId> { thin.Id, thick.Id });
            uiDoc.Selection.Picks.Enqueue(new XYZ(5, 0, 3));
            RenbeRia.ModPlus.UiApplication = uiApp;

            var context = new MainContext { FloorsPosition = SpotDimensionPosition.AboveAndBelow };
            context.CreateElevations();

            var marks = new FilteredElementCollector(doc).OfClass(typeof(SpotDimension)).Cast<SpotDimension>().ToList();
            Assert.Equal(new[] { 0.5, 0.7, 1.0 }, marks.Select(m => m.Origin.Z).OrderBy(z => z));
            Assert.All(marks, m => Assert.Equal(section.Id, m.OwnerViewId));
            // the top is marked on the floor nearest to the picked point, under it
            var top = marks.Single(m => m.Origin.Z == 1.0);
            Assert.True(top.Origin.IsAlmostEqualTo(new XYZ(5, 0, 1.0)));
            Assert.True(top.TextPosition.IsAlmostEqualTo(new XYZ(5, 0, 3)));

            context.FloorsPosition = SpotDimensionPosition.Above;
            Assert.Equal(SpotDimensionPosition.Above, new MainContext().FloorsPosition);
        }

        private static Floor Floor(Document doc, double x, double bottom, double top)
        {
            var floor = doc.AddElement(new Floor());
            var outline = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(new XYZ(x, -5, bottom), new XYZ(x + 10, -5, bottom)),
                Line.CreateBound(new XYZ(x + 10, -5, bottom), new XYZ(x + 10, 5, bottom)),
                Line.CreateBound(new XYZ(x + 10, 5, bottom), new XYZ(x, 5, bottom)),
                Line.CreateBound(new XYZ(x, 5, bottom), new XYZ(x, -5, bottom)),
            });
            floor.ModelGeometry.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { outline }, XYZ.BasisZ, top - bottom));
            return floor;
        }
    }
}
