namespace LanleTro.Tests.ixriDor
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Plumbing;
    using global::ixriDor;
    using global::ixriDor.DataContexts.SplitMethodContexts;
    using global::ixriDor.Models;
    using global::ixriDor.Services;
    using LanleTro.Tests.Mep;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using RenbeRia.Enums;
    using RenbeRia.Models;
    using Xunit;
    using static LanleTro.Tests.Mep.MepModel;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here); the window's buttons give the picked runs, or the
    /// runs of the filter set, to the split and union services with the chosen method's context: the tests do that.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class IxriDorTests
    {
        private const double Mm = 1 / 304.8;

        /// <summary>
        /// A pipe with an elbow at its far end is cut into three equal parts joined by unions; joining takes the
        /// unions out again and gives one pipe, on to the elbow.
        /// </summary>
        [Fact]
        public void PipeCutIntoPartsByCountIsJoinedBackWhole()
        {
            var (model, pipe, elbow) = PipeWithElbow(P(9, 0));
            var settings = new UserConfigFileUtils(ModPlusConnector.Instance);

            new SplitService().Split(new CountContext(settings) { Count = 3 }, new List<MepCurveWrapper> { new(pipe) });

            var parts = Pipes(model);
            Assert.Equal(new[] { 3.0, 3.0, 3.0 }, parts.Select(p => Line(p).Length).OrderBy(l => l).Select(l => System.Math.Round(l, 6)));
            var unions = Collect<FamilyInstance>(model).Where(f => f.Id != elbow.Id).ToList();
            Assert.Equal(2, unions.Count);
            Assert.All(unions, u => Assert.All(u.MEPModel.ConnectorManager.Connectors, c => Assert.True(c.IsConnected)));

            new UnionService().Union(parts.Select(p => new MepCurveWrapper(p)).ToList());

            var whole = Assert.Single(Pipes(model));
            Assert.True(Line(whole).GetEndPoint(0).IsAlmostEqualTo(P(0, 0)) && Line(whole).GetEndPoint(1).IsAlmostEqualTo(P(9, 0)));
            Assert.DoesNotContain(Collect<FamilyInstance>(model), f => f.Id != elbow.Id);
            Assert.Contains(elbow.MEPModel.ConnectorManager.Connectors.OfType<Connector>(), c => c.AllRefs.Any(r => r.Owner.Id == whole.Id));
        }

        /// <summary>
        /// Without a union type the parts of a cut cable tray (cut by a copy: Revit breaks only pipes and ducts) are
        /// joined end to end; joining makes one tray again.
        /// </summary>
        [Fact]
        public void CableTrayCutWithoutUnionTypeIsJoinedBackEndToEnd()
        {
            var model = new MepModel();
            Collect<FamilySymbol>(model).ForEach(s => model.Doc.Delete(s.Id));
            var tray = model.Doc.AddElement(new CableTray { Location = new LocationCurve(Autodesk.Revit.DB.Line.CreateBound(P(0, 0), P(4, 0))) });

            new SplitService().Split(new CountContext(new UserConfigFileUtils(ModPlusConnector.Instance)) { Count = 2 }, new List<MepCurveWrapper> { new(tray) });

            var parts = Collect<CableTray>(model);
            Assert.Equal(new[] { 2.0, 2.0 }, parts.Select(p => System.Math.Round(Line(p).Length, 6)));
            Assert.Contains(parts[0].ConnectorManager.Connectors, c => c.AllRefs.Any(r => r.Owner.Id == parts[1].Id));

            new UnionService().Union(parts.Select(p => new MepCurveWrapper(p)).ToList());

            Assert.Equal(4, Line(Assert.Single(Collect<CableTray>(model))).Length, 6);
        }

        /// <summary>
        /// Levels cut a riser at their elevation plus the offset, only between its ends; an exact length leaves the
        /// remainder to the last part, a maximum length makes equal parts.
        /// </summary>
        [Fact]
        public void CutPointsFollowTheMethod()
        {
            var model = new MepModel();
            model.Doc.AddElement(new Level { Name = "L2", Elevation = 10 });
            model.Doc.AddElement(new Level { Name = "L3", Elevation = 20 });
            var riser = model.Pipe(P(0, 0, 0), P(0, 0, 20), 50);
            var settings = new UserConfigFileUtils(ModPlusConnector.Instance);
            var byLevels = new ByLevelsContext(settings) { Offset = 1000 };
            byLevels.CheckAll.Execute(null);

            new SplitService().Split(byLevels, new List<MepCurveWrapper> { new(riser) });

            Assert.Equal(new[] { 0, 1000 * Mm, 10 + (1000 * Mm) }.Select(z => System.Math.Round(z, 6)), Pipes(model).Select(p => System.Math.Round(Line(p).GetEndPoint(0).Z, 6)).OrderBy(z => z));

            Assert.Equal(new[] { 500.0, 1000, 1000 }, Lengths(new ExactLenghtContext(settings) { ExactLength = 1000 }));
            Assert.Equal(new[] { 833.333, 833.333, 833.333 }, Lengths(new MaximumLenghtContext(settings) { MaximumLength = 1000 }));
        }

        /// <summary>The filter sets are kept in the user's settings file as the window saves them on closing.</summary>
        [Fact]
        public void FilterSetsAreSavedAndReadBack()
        {
            var condition = new Condition();
            condition.ElementApplyFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_PipeCurves));
            var service = new UserSettingsService(ModPlusConnector.Instance.Name);
            service.Set(new List<Configuration> { new() { Name = "Risers", Conditions = { condition } } }, "Configurations");

            var read = Assert.Single(service.Get<List<Configuration>>("Configurations"));
            Assert.Equal("Risers", read.Name);
            Assert.Equal(BuiltInCategory.OST_PipeCurves, Assert.Single(Assert.Single(read.Conditions).ElementApplyFilter.Categories).BuiltInCategory);
            Assert.True(read.Conditions[0].ElementApplyFilter.IsMatch(new MepModel().Pipe(P(0, 0), P(1, 0), 50)));
        }

        private static double[] Lengths(global::ixriDor.DataContexts.SplitMethodContexts.Contracts.ISplitMethodContext context)
        {
            var model = new MepModel();
            new SplitService().Split(context, new List<MepCurveWrapper> { new(model.Pipe(P(0, 0), P(2500 * Mm, 0), 50)) });
            return Pipes(model).Select(p => System.Math.Round(Line(p).Length / Mm, 3)).OrderBy(l => l).ToArray();
        }

        private static (MepModel Model, Pipe Pipe, FamilyInstance Elbow) PipeWithElbow(XYZ end)
        {
            var model = new MepModel();
            var pipe = model.Pipe(P(0, 0), end, 50);
            var branch = model.Pipe(end + P(0.5, 0.5), end + P(0.5, 10), 50);
            var elbow = model.Doc.Create.NewElbowFitting(pipe.ConnectorManager.Connectors.OfType<Connector>().Last(), branch.ConnectorManager.Connectors.OfType<Connector>().First());
            return (model, pipe, elbow);
        }

        /// <summary>The pipes along X or Z (not the branch behind the elbow).</summary>
        private static List<Pipe> Pipes(MepModel model) =>
            Collect<Pipe>(model).Where(p => System.Math.Abs(Line(p).Direction.Y) < 1e-9).ToList();

        private static List<T> Collect<T>(MepModel model) where T : Element =>
            new FilteredElementCollector(model.Doc).OfClass(typeof(T)).OfType<T>().ToList();

        private static Line Line(Element element) => (Line)((LocationCurve)element.Location).Curve;
    }
}
