/*
 * Runs zenneTec's pipe commands on small models. The constructor adds a TapAdjustable fitting to
 * the pipe type's junction routing rules, and each test gets this setup anew. One test replaces a
 * tee with a tap through ReplaceJunctionCommand. The other expects TapSizeCheckCommand to stop at
 * its WPF window, then builds the mismatch rows, the context and a fix callback itself, and runs
 * the context's FixCommand.
 */
namespace LanleTro.Tests.zenneTec
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;
    using global::zenneTec.Commands;
    using global::zenneTec.Contexts;
    using global::zenneTec.Models;
    using global::zenneTec.Services;
    using LanleTro.Tests.Mep;
    using ModPlusAPI.Abstractions;
    using Xunit;
    using static LanleTro.Tests.Mep.MepModel;

    /// <summary>
    /// zenneTec's commands on small pipe models: a tee replaced with a tap; the tap size check up to its window,
    /// then its window's context fixing the size of a tap through the fix service.
    /// </summary>
    [Collection("Revit")]
    public class ZenneTecTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the routing rule and the model are fresh
        /// every time.
        /// </summary>
        private readonly MepModel _model = new MepModel();

        public ZenneTecTests()
        {
            // the pipe type's routing preferences list a tap
            var tap = _model.Symbol(BuiltInCategory.OST_PipeFitting, "Tap", PartType.TapAdjustable);
            // This rule is the only junction part of tap type, and the replace test expects its
            // new fitting to be a TapAdjustable.
            _model.PipeType.RoutingPreferenceManager.AddRule(
                RoutingPreferenceRuleGroupType.Junctions, new RoutingPreferenceRule { MEPPartId = tap.Id });
        }

        [Fact]
        public void ReplaceJunctionMakesOneMainPipeOfATeesTwoAndPutsATapOnItForTheBranch()
        {
            // The two main pipes leave a gap from x=4.8 to x=5.2, and the branch starts 0.2 above
            // the axis, so the tee fills the gap at (5,0).
            var first = _model.Pipe(P(0, 0), P(4.8, 0), 50);
            var second = _model.Pipe(P(5.2, 0), P(10, 0), 50);
            var branch = _model.Pipe(P(5, 0.2), P(5, 5), 50);
            var tee = _model.Doc.Create.NewTeeFitting(
                first.ConnectorManager.Lookup(1), second.ConnectorManager.Lookup(0), branch.ConnectorManager.Lookup(0));
            _model.UiDoc.Selection.SetElementIds(new List<ElementId> { tee.Id });

            Assert.Equal(Result.Succeeded, _model.Run(new ReplaceJunctionCommand()));

            Assert.Null(_model.Doc.GetElement(tee.Id));
            Assert.Equal(2, new FilteredElementCollector(_model.Doc).OfClass(typeof(Pipe)).ToElements().Count);
            // One of the two main pipes is removed, and ?? picks whichever one is left.
            var main = (Pipe)(_model.Doc.GetElement(first.Id) ?? _model.Doc.GetElement(second.Id));
            var line = ((LocationCurve)main.Location).Curve;
            // The remaining main pipe spans the full 0 to 10, covering both old pipes and the gap.
            Assert.Equal(10, line.Length, 6);
            var branchEnd = branch.ConnectorManager.Lookup(0);
            // The branch start has moved from (5,0.2) down onto the main axis at (5,0).
            Assert.True(branchEnd.Origin.IsAlmostEqualTo(P(5, 0)));
            var tap = (FamilyInstance)branchEnd.AllRefs.Single().Owner;
            Assert.Equal(PartType.TapAdjustable, ((MechanicalFitting)tap.MEPModel).PartType);
            Assert.Contains(tap.MEPModel.ConnectorManager.Connectors.SelectMany(c => c.AllRefs), c => c.Owner.Id == main.Id);
        }

        [Fact]
        public void TapSizeCheckStopsAtItsWindowAndItsContextFixesTheTapToThePipeSize()
        {
            var main = _model.Pipe(P(0, 0), P(10, 0), 100);
            var branch = _model.Pipe(P(5, 0), P(5, 5), 50);
            var tap = _model.Doc.Create.NewTakeoffFitting(branch.ConnectorManager.Lookup(0), main);
            var tapConnector = tap.MEPModel.ConnectorManager.Connectors.Single(c => c.IsConnectedTo(branch.ConnectorManager.Lookup(0)));
            // The tap's branch connector is set to a 40 mm diameter (radius 40 / 304.8 / 2 ft)
            // while the branch pipe is 50, which creates the one mismatch.
            tapConnector.Radius = 40 / 304.8 / 2;

            // the list of mismatches is a WPF window, which can't open here
            Assert.ThrowsAny<FileNotFoundException>(() => _model.Run(new TapSizeCheckCommand()));

            // what the window binds to: a row for each mismatch, fixed through the fix service
            var analyzeService = new TapSizeAnalyzeService();
            // Each tap can give several mismatches, and SelectMany makes one row for each.
            var rows = analyzeService.CollectTaps()
                .SelectMany(t => analyzeService.Analyze(t).Select(m => new TapSizeMismatchRow(m, "Tap")))
                .ToList();
            var row = Assert.Single(rows);
            // The sizes appear as millimetre strings, so the 40 set above shows as 40 and the pipe
            // as 50.
            Assert.Equal("40", row.TapSize);
            Assert.Equal("50", row.PipeSize);
            var window = new Window();
            // The callback runs the fixes inside its own transaction, because changes to the
            // document need an open transaction.
            var context = new TapSizeCheckContext(rows, window, _model.Doc, mismatches =>
            {
                using var t = new Transaction(_model.Doc, "Fix tap size");
                t.Start();
                Assert.All(mismatches, m => Assert.True(new TapSizeFixService().Fix(m)));
                t.Commit();
            });
            // FixCommand passes the mismatches to the callback and closes the window, as the next
            // assert expects.
            context.FixCommand.Execute(null);

            Assert.True(window.Closed);
            // The radius is back to half of 50 mm in feet, compared to 9 decimals.
            Assert.Equal(50 / 304.8 / 2, tapConnector.Radius, 9);
            // A fresh analysis of the same tap now finds no mismatch.
            Assert.Empty(analyzeService.Analyze(tap));
        }

        /// <summary>
        /// Records that Close was called, so the test can see that the context closed its window.
        /// </summary>
        private sealed class Window : IClosable
        {
            public bool Closed { get; private set; }

            public void Close() => Closed = true;
        }
    }
}
