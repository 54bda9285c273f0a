/*
 * Runs syriRix's commands against a fresh MepModel in each test. Each test builds ducts and family
 * instances with connectors, queues references on UiDoc.Selection.Picks in the order the command
 * prompts for them, and executes the command through MepModel.Run. Results are checked on location
 * curves and connector links. Commands that end in a WPF window are expected to throw
 * FileNotFoundException when they reach it. Their remaining work is then driven through the
 * settings context and connect service that the window binds to.
 */
namespace LanleTro.Tests.syriRix
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.UI;
    using global::syriRix.Commands;
    using global::syriRix.Models.Equipment;
    using global::syriRix.Models.Types;
    using global::syriRix.Services;
    using global::syriRix.ViewModels;
    using LanleTro.Tests.Mep;
    using Xunit;
    using static LanleTro.Tests.Mep.MepModel;

    /// <summary>
    /// syriRix's commands on small MEP models: connect with a fitting, connect straight, disconnect, disconnect from
    /// the system; the diffuser connection (one shape, or two picked together) runs up to its settings window and then
    /// through its context and service.
    /// </summary>
    [Collection("Revit")]
    public class SyriRixTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so every test starts from its own
        /// document and selection queue.
        /// </summary>
        private readonly MepModel _model = new MepModel();

        [Fact]
        public void FittingConnectRunsTwoDuctsToTheCrossingOfTheirAxesAndJoinsThemWithAnElbow()
        {
            // One duct runs along X at y = 0 and ends at x = 4; the other runs along Y at x = 5
            // and starts at y = 1. Both are at z = 3, so their axes cross at (5, 0, 3).
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            var second = _model.Duct(P(5, 1, 3), P(5, 4, 3), 200);
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(first));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(second));

            Assert.Equal(Result.Succeeded, _model.Run(new FittingConnectCommand()));

            // End 1 of the first duct moves from x = 4 to 5, and end 0 of the second moves from y
            // = 1 to 0, so both meet at the crossing.
            Assert.True(((LocationCurve)first.Location).Curve.GetEndPoint(1).IsAlmostEqualTo(P(5, 0, 3)));
            Assert.True(((LocationCurve)second.Location).Curve.GetEndPoint(0).IsAlmostEqualTo(P(5, 0, 3)));
            // No other family instance is created in this test, so exactly one instance means
            // exactly one elbow was placed.
            var elbow = new FilteredElementCollector(_model.Doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
            var joined = elbow.MEPModel.ConnectorManager.Connectors.SelectMany(c => c.AllRefs).Select(c => c.Owner.Id);
            // Ordering by id value makes the check independent of the order of the elbow's
            // connectors.
            Assert.Equal(new[] { first.Id, second.Id }, joined.OrderBy(id => id.Value));
        }

        [Fact]
        public void ConnectStraightMakesOneDuctOfTwoOfOneSizeOnOneAxisKeepingTheFarJoin()
        {
            // Two 200 mm ducts on the X axis with a gap from x = 4 to 6.
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            var second = _model.Duct(P(6, 0, 3), P(10, 0, 3), 200);
            // The terminal's connector sits at the far end x = 10 and faces -X, back toward the
            // second duct.
            var terminal = _model.Instance(_model.DuctFitting, P(10, 0, 3), 200, (P(10, 0, 3), XYZ.BasisX.Negate()));
            // Only the second duct's far end is joined here. That join is what the merged duct
            // must keep.
            second.ConnectorManager.Lookup(1).ConnectTo(terminal.MEPModel.ConnectorManager.Lookup(0));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(first));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(second));

            Assert.Equal(Result.Succeeded, _model.Run(new ConnectStraightCommand()));

            // The second duct is deleted. The first now spans x = 0 to 10 and holds the terminal
            // join on its end 1.
            Assert.Null(_model.Doc.GetElement(second.Id));
            var line = ((LocationCurve)first.Location).Curve;
            Assert.True(line.GetEndPoint(0).IsAlmostEqualTo(P(0, 0, 3)) && line.GetEndPoint(1).IsAlmostEqualTo(P(10, 0, 3)));
            Assert.True(first.ConnectorManager.Lookup(1).IsConnectedTo(terminal.MEPModel.ConnectorManager.Lookup(0)));
        }

        [Fact]
        public void ConnectStraightJoinsDuctsOfDifferentSizesWithATransition()
        {
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            // The diameters are 200 and 315 mm, so the ducts cannot be merged into one.
            var second = _model.Duct(P(6, 0, 3), P(10, 0, 3), 315);
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(first));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(second));

            Assert.Equal(Result.Succeeded, _model.Run(new ConnectStraightCommand()));

            Assert.True(first.ConnectorManager.Lookup(1).IsConnected);
            Assert.True(second.ConnectorManager.Lookup(0).IsConnected);
            // Both facing ends are linked to one and the same owner, the transition placed between
            // them.
            Assert.Equal(
                first.ConnectorManager.Lookup(1).AllRefs.Single().Owner.Id,
                second.ConnectorManager.Lookup(0).AllRefs.Single().Owner.Id);
        }

        [Fact]
        public void ConnectStraightJoinsARoundAndARectangularDuctWithATransition()
        {
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            var rectangular = _model.Doc.AddElement(new DuctType { Name = "Rectangular", Shape = ConnectorProfileType.Rectangular });
            var second = Duct.Create(_model.Doc, _model.SystemType.Id, rectangular.Id, _model.Level.Id, P(6, 0, 3), P(10, 0, 3));
            // Millimetres are divided by 304.8 to give feet. The 200 by 200 rectangle matches the
            // round diameter in size but differs in shape.
            second.Width = second.Height = 200 / 304.8;
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(first));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(second));

            Assert.Equal(Result.Succeeded, _model.Run(new ConnectStraightCommand()));

            // Because the shapes differ, the second duct is kept rather than merged into the
            // first.
            Assert.NotNull(_model.Doc.GetElement(second.Id));
            Assert.Equal(
                first.ConnectorManager.Lookup(1).AllRefs.Single().Owner.Id,
                second.ConnectorManager.Lookup(0).AllRefs.Single().Owner.Id);
        }

        [Fact]
        public void DisconnectBreaksTheJoinsOfThePickedElement()
        {
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            var second = _model.Duct(P(4, 0, 3), P(8, 0, 3), 200);
            // The ducts are joined end to end, and only the second is picked below.
            first.ConnectorManager.Lookup(1).ConnectTo(second.ConnectorManager.Lookup(0));
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(second));

            Assert.Equal(Result.Succeeded, _model.Run(new DisconnectConnectorsCommand()));

            // The link is broken on both sides even though only one of the two ducts was picked.
            Assert.False(first.ConnectorManager.Lookup(1).IsConnected);
            Assert.False(second.ConnectorManager.Lookup(0).IsConnected);
        }

        [Fact]
        public void DisconnectFromSystemTakesThePickedRunOutOfItsSystem()
        {
            var first = _model.Duct(P(0, 0, 3), P(4, 0, 3), 200);
            var second = _model.Duct(P(4, 0, 3), P(8, 0, 3), 200);
            first.ConnectorManager.Lookup(1).ConnectTo(second.ConnectorManager.Lookup(0));
            // The pick carries a point on the first duct at x = 1.
            _model.UiDoc.Selection.Picks.Enqueue(_model.Pick(first, P(1, 0, 3)));

            // the command shows its results in a WPF window at the end, which can't open here
            Assert.ThrowsAny<FileNotFoundException>(() => _model.Run(new DisconnectFromSystemCommand()));

            // The exception comes from the final window, so both connected ducts are expected to
            // be out of the system before it is thrown.
            Assert.Null(first.MEPSystem);
            Assert.Null(second.MEPSystem);
        }

        [Fact]
        public void DiffuserToDuctStopsAtItsWindowAndItsSettingsConnectTheDiffuserBelowTheDuct()
        {
            // A 315 mm duct at z = 10 along X, and a diffuser below it at z = 8 and 3 feet off the
            // duct's axis, with its connector facing up.
            var duct = _model.Duct(P(0, 0, 10), P(10, 0, 10), 315);
            var diffuser = _model.Instance(
                _model.Symbol(BuiltInCategory.OST_DuctTerminal, "Diffuser", PartType.Undefined),
                P(5, 3, 8),
                200,
                (P(5, 3, 8), XYZ.BasisZ));
            // A single queued answer holds both references, the way a multi-pick returns them,
            // with the duct first.
            _model.UiDoc.Selection.Picks.Enqueue(new List<Reference> { _model.Pick(duct), _model.Pick(diffuser) });

            // the settings window is WPF, which can't open here
            Assert.ThrowsAny<FileNotFoundException>(() => _model.Run(new DiffuserToDuctConnectCommand()));
            // Only the original duct exists after the throw, so the command created nothing before
            // its window.
            Assert.Single(new FilteredElementCollector(_model.Doc).OfClass(typeof(Duct)).ToElements());

            // what the window binds to: the settings of the diffusers' shape, then the service that connects
            var diffusers = new List<AirTerminalWrapper> { new AirTerminalWrapper(diffuser) };
            var collector = new CollectorService();
            var settings = new DiffuserToDuctConnectSettingsContext(
                collector.GetDuctTypes().ToList(), collector.GetFlexDuctTypes().ToList(), diffusers);
            // The default settings for this single shape are expected to allow Accept.
            Assert.True(settings.IsEnabledAccept);
            var service = new DiffuserToDuctConnectService(new List<ElementId> { duct.Id }, diffusers);
            service.Connect(settings);

            // The service's result text is passed as the failure message, so a failing check shows
            // what the service reported.
            Assert.True(service.ResultService.IsEmpty(), service.ResultService.GetText());
            var terminalConnector = diffuser.MEPModel.ConnectorManager.Lookup(0);
            // The diffuser connector's single link belongs to the new drop duct.
            var drop = (Duct)terminalConnector.AllRefs.Single().Owner;
            // The drop takes the diffuser connector's 200 mm diameter, compared in feet to six
            // digits.
            Assert.Equal(200 / 304.8, drop.Diameter, 6);
            // End 1 of the drop lands on the diffuser connector at (5, 3, 8).
            Assert.True(((LocationCurve)drop.Location).Curve.GetEndPoint(1).IsAlmostEqualTo(P(5, 3, 8)));
        }

        [Fact]
        public void DiffuserToDuctConnectsRoundAndRectangularDiffusersPickedTogetherTheRectangularByAFlexDuct()
        {
            var duct = _model.Duct(P(0, 0, 10), P(10, 0, 10), 315);
            var symbol = _model.Symbol(BuiltInCategory.OST_DuctTerminal, "Diffuser", PartType.Undefined);
            var round = _model.Instance(symbol, P(3, 3, 8), 200, (P(3, 3, 8), XYZ.BasisZ));
            var rectangular = _model.Instance(symbol, P(7, 3, 8), 200, (P(7, 3, 8), XYZ.BasisZ));
            var rectangularConnector = rectangular.MEPModel.ConnectorManager.Lookup(0);
            // Both instances share one symbol. Only the second instance's connector is changed to
            // a 300 mm square, which produces a second shape group in the settings.
            rectangularConnector.Shape = ConnectorProfileType.Rectangular;
            rectangularConnector.Width = rectangularConnector.Height = 300 / 304.8;
            // A rectangular flex duct type is added so a flex connection is possible for the
            // rectangular group.
            _model.Doc.AddElement(new FlexDuctType { Name = "Flex", Shape = ConnectorProfileType.Rectangular });
            _model.UiDoc.Selection.Picks.Enqueue(new List<Reference> { _model.Pick(duct), _model.Pick(round), _model.Pick(rectangular) });

            // the settings window is WPF, which can't open here
            Assert.ThrowsAny<FileNotFoundException>(() => _model.Run(new DiffuserToDuctConnectCommand()));

            var diffusers = new List<AirTerminalWrapper> { new AirTerminalWrapper(round), new AirTerminalWrapper(rectangular) };
            var collector = new CollectorService();
            var settings = new DiffuserToDuctConnectSettingsContext(
                collector.GetDuctTypes().ToList(), collector.GetFlexDuctTypes().ToList(), diffusers);
            // Only the rectangular group is switched to a flex connection; the round group keeps
            // its defaults.
            settings.ByShapeDiffuserSettingsList.Single(s => s.Shape == ConnectorProfileType.Rectangular).CreateFlexConnection = true;
            var service = new DiffuserToDuctConnectService(new List<ElementId> { duct.Id }, diffusers);
            service.Connect(settings);

            Assert.True(service.ResultService.IsEmpty(), service.ResultService.GetText());
            // The round diffuser is expected to get a rigid duct and the rectangular one a flex
            // duct, with every connector of the flex duct linked.
            Assert.IsType<Duct>(round.MEPModel.ConnectorManager.Lookup(0).AllRefs.Single().Owner);
            var flex = Assert.IsType<FlexDuct>(rectangularConnector.AllRefs.Single().Owner);
            Assert.All(flex.ConnectorManager.Connectors, c => Assert.True(c.IsConnected));
        }
    }
}
