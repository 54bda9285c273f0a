namespace LanleTro.Tests.mprMEPRotate
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using global::mprMEPRotate.DataContexts;
    using global::mprMEPRotate.Services;
    using LanleTro.Tests.Mep;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;
    using static LanleTro.Tests.Mep.MepModel;

    [Collection(RevitCollection.Name)]
    public class MepRotateTests
    {
        /// <summary>
        /// The rotation command opens its window (WPF, which doesn't run here) on a context whose buttons turn the
        /// selected fitting about the connection by which it hangs on the network: the test presses "clockwise"
        /// through the context, with and without the connected elements.
        /// </summary>
        [Fact]
        public void FittingTurnsAboutItsConnectionWithTheElementsBehindIt()
        {
            // the language file that ships with the API library names the rotation's transaction
            var languageFile = Path.Combine(Constants.LanguagesDirectory, Language.DefaultLanguageName + ".xml");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Languages", Language.DefaultLanguageName + ".xml"), languageFile, true);
            try
            {
                var model = new MepModel();
                var elbow = model.Instance(model.Symbol(BuiltInCategory.OST_PipeFitting, "Elbow", PartType.Undefined), XYZ.Zero, 100,
                    (P(-0.5, 0), XYZ.BasisX.Negate()), (P(0, 0.5), XYZ.BasisY));
                var feed = model.Pipe(P(-10, 0), P(-0.5, 0), 100);
                var branch = model.Pipe(P(0, 0.5), P(0, 10), 100);
                Connect(feed, elbow, 0);
                Connect(branch, elbow, 1);
                model.UiDoc.Selection.SetElementIds(new List<ElementId> { elbow.Id });

                var service = new RotateService();
                Assert.False(service.HaslongitudinalConnection);
                var context = new MepRotateContext(service);
                Assert.Equal(90, context.UserConfig.Angle);
                context.RotateClockwiseElementsCommand.Execute(null);

                // about the feed's axis (-X) by a quarter clockwise: the branch turns from +Y to +Z
                Assert.True(End(branch, 1).IsAlmostEqualTo(P(0, 0, 10)));
                Assert.True(End(feed, 0).IsAlmostEqualTo(P(-10, 0)));
                Assert.True(service.IsActiveAcceptButton);

                // without the connected elements only the fitting turns
                context.UserConfig.IsRotateAllConnectedElements = false;
                context.RotateAntiClockwiseElementsCommand.Execute(null);
                Assert.True(End(branch, 1).IsAlmostEqualTo(P(0, 0, 10)));
                var branchConnector = elbow.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ElementAt(1);
                Assert.True(branchConnector.Origin.IsAlmostEqualTo(P(0, 0.5)));
            }
            finally
            {
                File.Delete(languageFile);
            }
        }

        private static void Connect(MEPCurve curve, FamilyInstance fitting, int index)
        {
            var fittingConnector = fitting.MEPModel.ConnectorManager.Connectors.OfType<Connector>().ElementAt(index);
            curve.ConnectorManager.Connectors.OfType<Connector>()
                .OrderBy(c => c.Origin.DistanceTo(fittingConnector.Origin)).First()
                .ConnectTo(fittingConnector);
        }

        private static XYZ End(MEPCurve curve, int index) => ((LocationCurve)curve.Location).Curve.GetEndPoint(index);
    }
}
