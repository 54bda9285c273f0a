/*
 * Tests the sheet-copy add-in through four paths: start-up putting its command on the ribbon, the
 * command's availability, the collection a copied sheet is put into, and the new-name field of a
 * listed sheet. For the collection test, a CopyService is made without running its constructor.
 * Its private fields are then filled by reflection and its private method is invoked. The document
 * and the name-to-id dictionary must be set before the first call, and the configuration is
 * swapped between calls.
 */
namespace LanleTro.Tests.mprSheetCopy
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprSheetCopy;
    using global::mprSheetCopy.Enums;
    using global::mprSheetCopy.Models;
    using global::mprSheetCopy.Services;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF) over a view model and a copy service that both hold the window (they report
    /// progress and results into it), so the copying can't be reached here; the start is, and the sheet collection
    /// that the copying gives each copy.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class SheetCopyTests
    {
        /// <summary>
        /// Both reflection helpers need this pair of flags because the fields and the method they
        /// reach are private instance members.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Its Directory is the root under which the test places the add-in's assembly for start-up
        /// to pick up.
        /// </summary>
        private readonly ApiLibraryFixture _fixture;

        public SheetCopyTests(ApiLibraryFixture fixture) => _fixture = fixture;

        [Fact]
        public void StartPutsTheCommandOnTheRibbonAvailableInProjectsOnly()
        {
            // The path nests Functions, Revit and the add-in's name under the fixture's directory.
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "mprSheetCopy");
            Directory.CreateDirectory(folder);
            // Overwrite is on so that a copy left by an earlier run doesn't make File.Copy throw.
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "mprSheetCopy.dll"), true);
            try
            {
                var uiApplication = new UIApplication(new Application());
                // Start-up is run against a fresh UIApplication, so any ribbon panel found
                // afterwards comes from this call.
                new LanleTro.App().OnStartup(new UIControlledApplication(uiApplication));

                var button = uiApplication.GetRibbonPanels(LanleTro.App.TabName).Single().GetItems().OfType<PushButton>()
                    .Single(b => b.Name == "mprSheetCopy");
                Assert.Equal("mprSheetCopy.Command", button.ClassName);
                Assert.Equal("mprSheetCopy.CommandAvailability", button.AvailabilityClassName);
                var availability = new CommandAvailability();
                // With no active document the command is unavailable; a family document also gives
                // false, and only a project document gives true.
                Assert.False(availability.IsCommandAvailable(uiApplication, new CategorySet()));
                uiApplication.SetActiveDocument(new Document(uiApplication.Application) { IsFamilyDocument = true });
                Assert.False(availability.IsCommandAvailable(uiApplication, new CategorySet()));
                uiApplication.SetActiveDocument(new Document(uiApplication.Application));
                Assert.True(availability.IsCommandAvailable(uiApplication, new CategorySet()));
            }
            finally
            {
                // Recursive delete removes the copied assembly even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CopiesGoIntoTheSourcesCollectionOrIntoOneNamedCollection()
        {
            var doc = new Document(new Application());
            var setA = SheetCollection.Create(doc, "Set A");
            var sheet = ViewSheet.Create(doc, ElementId.InvalidElementId);
            sheet.SheetCollectionId = setA.Id;
            var browserSheet = new BrowserSheet(sheet, null, new List<ScheduleSheetInstance>());

            // the service as its constructor makes it (the constructor takes the window, which doesn't load here)
            var service = (CopyService)RuntimeHelpers.GetUninitializedObject(typeof(CopyService));
            // These two fields stand where the skipped constructor would have set them; the empty
            // dictionary means no collection name is known yet.
            Set(service, "_doc", doc);
            Set(service, "_sheetCollectionNamesIds", new Dictionary<string, ElementId>());

            Set(service, "_configuration", new Configuration { ChangeSheetCollection = ChangeSheetCollection.NoChange });
            // NoChange gives the copy its source sheet's collection, here Set A.
            Assert.Equal(setA.Id, CollectionOfCopy(service, browserSheet, 1));

            Set(service, "_configuration", new Configuration
            {
                ChangeSheetCollection = ChangeSheetCollection.PutInOne, SelectedSheetCollectionName = "Set B"
            });
            // PutInOne with "Set B" creates that collection on copy 1 and reuses it for copy 2:
            // both calls return one id, and the document then holds two collections, Set A and Set
            // B.
            var first = CollectionOfCopy(service, browserSheet, 1);
            Assert.Equal(first, CollectionOfCopy(service, browserSheet, 2));
            Assert.Equal("Set B", doc.GetElement(first).Name);
            Assert.Equal(2, new FilteredElementCollector(doc).OfClass(typeof(SheetCollection)).Count());
        }

        [Fact]
        public void AnEmptyNewNameTakesTheSheetNameOnFocusAndAnEditedOneChecksTheSheet()
        {
            var sheet = ViewSheet.Create(new Document(new Application()), ElementId.InvalidElementId);
            sheet.Name = "Plan";
            var browserSheet = new BrowserSheet(sheet, null, new List<ScheduleSheetInstance>());

            // Focus on an empty NewName fills in the sheet name "Plan" but leaves the sheet
            // unchecked.
            browserSheet.NewNameGotFocusCommand.Execute(null);
            Assert.Equal("Plan", browserSheet.NewName);
            Assert.False(browserSheet.IsChecked);

            // Once the name is edited to differ, focus keeps the text and checks the sheet.
            browserSheet.NewName = "Plan 2";
            browserSheet.NewNameGotFocusCommand.Execute(null);
            Assert.Equal("Plan 2", browserSheet.NewName);
            Assert.True(browserSheet.IsChecked);
        }

        /// <summary>
        /// The collection that the copying of a sheet (DuplicateSheet) gives its copy of the given number; the copying
        /// itself goes on to the views, whose copying reports its progress into the window, so it doesn't load here.
        /// </summary>
        private static ElementId CollectionOfCopy(CopyService service, BrowserSheet browserSheet, int copyNumber) =>
            (ElementId)typeof(CopyService).GetMethod("GetNewSheetSheetCollection", Flags)
                .Invoke(service, new object[] { browserSheet, copyNumber });

        /// <summary>
        /// A misspelt field name makes GetField return null, and the SetValue call then throws a
        /// NullReferenceException.
        /// </summary>
        private static void Set(CopyService service, string field, object value) =>
            typeof(CopyService).GetField(field, Flags).SetValue(service, value);
    }
}
