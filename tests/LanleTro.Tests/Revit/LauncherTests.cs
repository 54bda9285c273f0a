/*
 * Starts the launcher's App on a UIApplication with one add-in, syriRix, copied into the fixture's
 * Functions folder, and checks the ribbon it builds. It then runs one command the way the host
 * would: load the button's assembly, ask its availability class, create its command class and call
 * Execute with a duct selected.
 */
namespace LanleTro.Tests.Revit
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.UI;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class LauncherTests
    {
        private readonly ApiLibraryFixture _fixture;

        public LauncherTests(ApiLibraryFixture fixture) => _fixture = fixture;

        [Fact]
        public void StartPutsTheAddInsCommandsOnTheRibbonAndRunsOneAsRevitWould()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "syriRix");
            Directory.CreateDirectory(folder);
            // The file is overwritten if already there, because the fixture directory is shared
            // across the collection.
            File.Copy(typeof(global::syriRix.ModPlusConnector).Assembly.Location, Path.Combine(folder, "syriRix.dll"), true);
            var uiApplication = new UIApplication(new Application());

            Assert.Equal(Result.Succeeded, new LanleTro.App().OnStartup(new UIControlledApplication(uiApplication)));
            // Idling is raised once after start-up, before the ribbon and RenbeRia.ModPlus are
            // read.
            uiApplication.RaiseIdling();

            // the document tabs settings, then one button a sub-command, in the connector's order, each with its
            // availability class
            var buttons = uiApplication.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>().ToList();
            Assert.Equal(
                new[] { "TabsSettingsCommand", "mprConnectStraight", "mprDiffuserToDuctConnect", "mprFittingConnect", "mprDisconnect", "mprDisconnectFromSystem" },
                buttons.Select(b => b.Name));
            Assert.Equal("syriRix.Commands.ConnectStraightAvailability", buttons[1].AvailabilityClassName);
            // After start-up, RenbeRia.ModPlus holds the very UIApplication the launcher was
            // given.
            Assert.Same(uiApplication, RenbeRia.ModPlus.UiApplication);

            // the disconnect button on two joined ducts, as the runner does it
            var doc = new Document(uiApplication.Application);
            var level = doc.AddElement(new Level { Name = "L1" });
            var ductType = doc.AddElement(new DuctType());
            // The two ducts meet end to end at x = 10. The first duct's connector beyond x 5 and
            // the second's below x 15 are the two at that point, and they are joined.
            var first = Duct.Create(doc, ElementId.InvalidElementId, ductType.Id, level.Id, new XYZ(0, 0, 10), new XYZ(10, 0, 10));
            var second = Duct.Create(doc, ElementId.InvalidElementId, ductType.Id, level.Id, new XYZ(10, 0, 10), new XYZ(20, 0, 10));
            first.ConnectorManager.Connectors.OfType<Connector>().First(c => c.Origin.X > 5)
                .ConnectTo(second.ConnectorManager.Connectors.OfType<Connector>().First(c => c.Origin.X < 15));
            var uiDocument = uiApplication.SetActiveDocument(doc);
            uiDocument.ActiveView = doc.AddElement(new View3D());
            // The first duct is queued as the element that the command's selection returns.
            uiDocument.Selection.Picks.Enqueue(first.Id);
            var button = buttons.Single(b => b.Name == "mprDisconnect");
            // The button only names the assembly, the availability class and the command class;
            // they are loaded here by reflection.
            var assembly = System.Reflection.Assembly.LoadFrom(button.AssemblyName);
            var availability = (IExternalCommandAvailability)System.Activator.CreateInstance(assembly.GetType(button.AvailabilityClassName, true));
            Assert.True(availability.IsCommandAvailable(uiApplication, new CategorySet()));
            var command = (IExternalCommand)System.Activator.CreateInstance(assembly.GetType(button.ClassName, true));
            var message = string.Empty;

            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet()));
            // After the disconnect, none of the first duct's connectors is connected.
            Assert.DoesNotContain(first.ConnectorManager.Connectors.OfType<Connector>(), c => c.IsConnected);
        }
    }
}
