namespace LanleTro.Tests.mprMEPAlign
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.UI;
    using global::mprMEPAlign.Commands;
    using global::mprMEPAlign.DataContexts;
    using global::mprMEPAlign.Models;
    using global::mprMEPAlign.Services;
    using LanleTro.Tests.Mep;
    using LanleTro.Tests.Revit;
    using Xunit;
    using static LanleTro.Tests.Mep.MepModel;

    /// <summary>
    /// Aligning by axis, by elevation and plumb run as Revit runs the commands; the distance and the multiple
    /// alignment commands open their settings windows (WPF) first, so their jobs run through the services (and the
    /// cycle of the distance command) with the settings the windows give.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class MepAlignTests
    {
        [Fact]
        public void PickedDuctIsTurnedAndMovedOntoTheAxisOfTheSupport()
        {
            var model = new MepModel();
            var support = model.Duct(P(0, 0), P(10, 0), 200);
            var duct = model.Duct(P(2, 3), P(2, 8), 200);
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(support));
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(duct));

            Assert.Equal(Result.Succeeded, model.Run(new AlignMepCurvesCommand()));

            // turned a quarter about its middle, then moved across onto the support's axis
            Assert.True(End(duct, 0).IsAlmostEqualTo(P(4.5, 0)));
            Assert.True(End(duct, 1).IsAlmostEqualTo(P(-0.5, 0)));
        }

        [Fact]
        public void PickedRiserIsMovedInPlanOntoTheAxisOfASlopedSupport()
        {
            var model = new MepModel();
            var support = model.Duct(P(0, 0, 0), P(10, 0, 10), 200);
            var riser = model.Duct(P(3, 4, 0), P(3, 4, 5), 200);
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(support));
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(riser));

            Assert.Equal(Result.Succeeded, model.Run(new AlignMepCurvesCommand()));

            // straight across onto the support's axis in plan, the height kept
            Assert.True(End(riser, 0).IsAlmostEqualTo(P(3, 0, 0)));
            Assert.True(End(riser, 1).IsAlmostEqualTo(P(3, 0, 5)));
        }

        [Fact]
        public void DuctsAreAlignedByElevationAndSetPlumb()
        {
            var model = new MepModel();
            var support = model.Duct(P(0, 0, 3), P(10, 0, 3), 200);
            var crossing = model.Duct(P(5, -5, 1), P(5, 5, 1), 200);
            var riser = model.Duct(P(20, 0, 0), P(21, 1, 10), 200);
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(support));
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(crossing));

            Assert.Equal(Result.Succeeded, model.Run(new AlignByElevationCommand()));
            Assert.True(End(crossing, 0).IsAlmostEqualTo(P(5, -5, 3)));

            model.UiDoc.Selection.SetElementIds(new List<ElementId> { riser.Id });
            Assert.Equal(Result.Succeeded, model.Run(new AlignVerticalMepCurveCommand()));
            Assert.True(End(riser, 1).IsAlmostEqualTo(P(20, 0, 10)));
        }

        [Theory]
        [InlineData(0.0, 1, 5)]
        [InlineData(-2.0, 1, 3)] // on both sides of the origin, the ducts keep their order
        public void ParallelDuctsAreSetAtTheDistanceFromTheSupportOnBothSides(double y1, double y2, double y3)
        {
            var model = new MepModel();
            var ducts = new[] { y1, y2, y3 }.Select(y => model.Duct(P(0, y), P(10, y), 200)).ToList();
            model.UiDoc.Selection.SetElementIds(ducts.Select(d => d.Id).ToList());
            model.UiDoc.Selection.Picks.Enqueue(model.Pick(ducts[1]));
            var context = new DistanceBetweenMepCurvesContext();
            context.UserConfig.IsRelativeHorisont = true;
            context.UserConfig.Distance = 600;

            Assert.Equal(Result.Succeeded, DistanceBetweenMepCurvesCommand.SetDistance(model.UiDoc, context));

            var distance = 600 / 304.8;
            Assert.Equal(new[] { 1 - distance, 1, 1 + distance }, ducts.Select(d => End(d, 0).Y), new Tolerance());
        }

        [Fact]
        public void RunsAreLedToPickedPointsTurningWithElbowsAndAPointBehindCancelsTheTurn()
        {
            var model = new MepModel();
            model.UiDoc.ActiveView = model.Doc.AddElement(new ViewPlan { Name = "Plan" });
            var first = model.Duct(P(0, 0), P(10, 0), 200);
            var second = model.Duct(P(0, 2), P(8, 2), 200);
            var runs = new List<MepCurveElWrapper> { new MepCurveElWrapper(first), new MepCurveElWrapper(second) };
            var support = runs[0];
            var service = new MultiAlignMepCurvecesService();

            // the ends are not aligned: they are, across the runs, to the point
            Assert.False(service.IsAlignEnds(runs, P(12, 5)));
            service.EndAlign(runs, P(12, 5));
            Assert.True(End(second, 1).IsAlmostEqualTo(P(12, 2)));

            // a turn to the left limited to 45 or 90 degrees: the inner run turns earlier, both reach the point's line
            Assert.Equal((null, null), service.CheckAngleAndCheckCancellation(runs, P(14, 10)));
            Assert.True(service.IsAlignEnds(runs, P(14, 10)));
            var turned = service.CreateMepCurves(runs, ref support, P(14, 10), new List<double> { 45, 90 });
            Assert.Same(turned[0], support);
            Assert.True(turned[0].Line.GetEndPoint(0).IsAlmostEqualTo(P(12, 0)) && turned[0].Line.GetEndPoint(1).IsAlmostEqualTo(P(12, 10)));
            Assert.True(turned[1].Line.GetEndPoint(0).IsAlmostEqualTo(P(10, 2)) && turned[1].Line.GetEndPoint(1).IsAlmostEqualTo(P(10, 10)));
            Assert.True(End(second, 1).IsAlmostEqualTo(P(10, 2)));
            Assert.True(turned[1].ConnectorFirst.IsConnected);

            // a point behind the ends takes the turn back
            var (back, backSupport) = service.CheckAngleAndCheckCancellation(turned, P(0, 5));
            Assert.Same(runs, back);
            Assert.Same(runs[0], backSupport);
            Assert.Equal(2, new FilteredElementCollector(model.Doc).OfClass(typeof(Duct)).Count());
            Assert.Empty(new FilteredElementCollector(model.Doc).OfClass(typeof(FamilyInstance)));
            Assert.True(End(second, 1).IsAlmostEqualTo(P(12, 2)));
        }

        private static XYZ End(MEPCurve curve, int index) => ((LocationCurve)curve.Location).Curve.GetEndPoint(index);

        private sealed class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => System.Math.Abs(x - y) < 1e-9;

            public int GetHashCode(double obj) => 0;
        }
    }
}
