namespace LanleTro.Tests.mprSheetCopy
{
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprSheetCopy;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF) over a view model and a copy service that both hold the window (they report
    /// progress and results into it), so the copying can't be reached here; the start is.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class SheetCopyTests
    {
        private readonly ApiLibraryFixture _fixture;

        public SheetCopyTests(ApiLibraryFixture fixture) => _fixture = fixture;

        [Fact]
        public void StartPutsTheCommandOnTheRibbonAvailableInProjectsOnly()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "mprSheetCopy");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "mprSheetCopy.dll"), true);
            try
            {
                var uiApplication = new UIApplication(new Application());
                new LanleTro.App().OnStartup(new UIControlledApplication(uiApplication));

                var button = uiApplication.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Single(b => b.Name == "mprSheetCopy");
                Assert.Equal("mprSheetCopy.Command", button.ClassName);
                Assert.Equal("mprSheetCopy.CommandAvailability", button.AvailabilityClassName);
                var availability = new CommandAvailability();
                Assert.False(availability.IsCommandAvailable(uiApplication, new CategorySet()));
                uiApplication.SetActiveDocument(new Document(uiApplication.Application) { IsFamilyDocument = true });
                Assert.False(availability.IsCommandAvailable(uiApplication, new CategorySet()));
                uiApplication.SetActiveDocument(new Document(uiApplication.Application));
                Assert.True(availability.IsCommandAvailable(uiApplication, new CategorySet()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
