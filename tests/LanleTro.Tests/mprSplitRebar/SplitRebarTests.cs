namespace LanleTro.Tests.mprSplitRebar
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprSplitRebar;
    using global::mprSplitRebar.Contexts;
    using global::mprSplitRebar.Contexts.ConnectMethod;
    using global::mprSplitRebar.Contexts.SplitMethod;
    using global::mprSplitRebar.Enums;
    using global::mprSplitRebar.Services;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command takes its methods from its window (WPF, which can't open here) and picks the bars after it; the
    /// split service then shows a progress window in the same method, so it can't run here either: the test runs
    /// the command up to the service and then the split of a bar into rod lines, which the service builds the rods
    /// along (a private step, reached by reflection for want of another way in).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class SplitRebarTests
    {
        [Fact]
        public void PickedBarIsCutIntoRodsByTheSplitAndConnectMethods()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            doc.AddElement(new RebarShape { Name = "Bottle", SegmentCount = 3 });
            var couplerFamily = doc.AddElement(new Family { Name = "Coupler" });
            doc.AddElement(new FamilySymbol { Name = "D10", FamilyId = couplerFamily.Id, Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Coupler) });
            RenbeRia.ModPlus.UiApplication = uiApp;
            var shape = doc.AddElement(new RebarShape { Name = "Straight" });
            var bar = Rebar.CreateFromCurvesAndShape(doc, shape, RebarBarType.Create(doc), null, null, null, XYZ.BasisZ,
                new List<Curve> { Line.CreateBound(XYZ.Zero, new XYZ(10000 / 304.8, 0, 0)) }, RebarHookOrientation.Left, RebarHookOrientation.Left);
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new List<ElementId> { bar.Id });

            var context = new MainContext(uiApp);
            var rebar = Assert.Single(Command.GetRebars(uiApp.ActiveUIDocument, RebarSelectionVariant.Pick));
            Assert.Equal(new[] { "Bottle" }, context.ConnectMethod.Methods.OfType<CurvedRodsConnectMethod>().Single().RebarShapeNames);
            Assert.Equal(new[] { "Coupler. D10" }, context.ConnectMethod.Methods.OfType<MechanicalConnect>().Single().Couplers);
            var line = (Line)rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0)[0];

            // exact 4000 mm with butt joints 20 mm apart: the remainder at the end, or moved to the start
            var exact = context.SplitMethod.Methods.OfType<ExactLengthSplitMethod>().Single();
            exact.ExactLength = 4000;
            exact.RemainderBias = RemainderBias.ToEnd;
            context.SplitMethod.SplitMethod = exact;
            var butt = context.ConnectMethod.Methods.OfType<ButtConnectMethod>().Single();
            butt.GapLength = 20;
            context.ConnectMethod.ConnectMethod = butt;
            Assert.Equal(new[] { (0.0, 4000.0), (4020, 8020), (8040, 10000) }, SplitLines(context, line));
            exact.RemainderBias = RemainderBias.ToStart;
            Assert.Equal(new[] { (0.0, 1960.0), (1980, 5980), (6000, 10000) }, SplitLines(context, line));

            // three rods lapped by 400 mm: each longer by half a lap, so the whole bar is covered
            var number = context.SplitMethod.Methods.OfType<NumberSplitMethod>().Single();
            number.Number = 3;
            context.SplitMethod.SplitMethod = number;
            var overlap = context.ConnectMethod.Methods.OfType<OverlapConnectMethod>().Single();
            overlap.OverlapLength = 400;
            context.ConnectMethod.ConnectMethod = overlap;
            Assert.Equal(new[] { (0.0, 3600.0), (3200, 6800), (6400, 10000) }, SplitLines(context, line));
        }

        [Fact]
        public void ModelWithoutCouplersOrBentShapesOpensAndSplitsWithButtJoints()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            doc.AddElement(new RebarShape { Name = "Straight" });
            RenbeRia.ModPlus.UiApplication = uiApp;

            var context = new MainContext(uiApp);
            Assert.Equal(new[] { string.Empty }, context.ConnectMethod.Methods.OfType<MechanicalConnect>().Single().Couplers);
            Assert.Equal(new[] { string.Empty }, context.ConnectMethod.Methods.OfType<CurvedRodsConnectMethod>().Single().RebarShapeNames);

            // at most 4000 mm with butt joints 20 mm apart: three equal rods
            var max = context.SplitMethod.Methods.OfType<MaxLengthSplitMethod>().Single();
            max.MaxLength = 4000;
            context.SplitMethod.SplitMethod = max;
            var butt = context.ConnectMethod.Methods.OfType<ButtConnectMethod>().Single();
            butt.GapLength = 20;
            context.ConnectMethod.ConnectMethod = butt;
            Assert.Equal(new[] { (0.0, 3320.0), (3340, 6660), (6680, 10000) },
                SplitLines(context, Line.CreateBound(XYZ.Zero, new XYZ(10000 / 304.8, 0, 0))));
        }

        private static (double, double)[] SplitLines(MainContext context, Line line)
        {
            var getSplitLines = typeof(SplitRebarService).GetMethod("GetSplitLines", BindingFlags.Instance | BindingFlags.NonPublic);
            var lines = (IEnumerable<Line>)getSplitLines.Invoke(new SplitRebarService(context), new object[] { line, double.NaN });
            return lines.Select(l => (System.Math.Round(l.GetEndPoint(0).X * 304.8, 3), System.Math.Round(l.GetEndPoint(1).X * 304.8, 3))).ToArray();
        }
    }
}
