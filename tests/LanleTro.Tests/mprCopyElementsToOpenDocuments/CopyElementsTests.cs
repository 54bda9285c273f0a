namespace LanleTro.Tests.mprCopyElementsToOpenDocuments
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprCopyElementsToOpenDocuments;
    using global::mprCopyElementsToOpenDocuments.Copying.Services;
    using global::mprCopyElementsToOpenDocuments.Enums;
    using global::mprCopyElementsToOpenDocuments.Helpers;
    using global::mprCopyElementsToOpenDocuments.Models;
    using global::mprCopyElementsToOpenDocuments.ViewModels;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// mprCopyElementsToOpenDocuments with two open projects, "Source" (a wall type and a wall, a line pattern, a
    /// user workset) and "Target". The command stops at its window (WPF), whose view model takes the window; the
    /// jobs run through what its tabs hold: the read service fills the tab's tree from the chosen source, the tab
    /// gives the checked items and the target documents, the copy service copies them. The strategies that may ask
    /// about a duplicate (types, materials, filters, views, families) call the WPF message box, so they can't load
    /// here; the tests copy through the others (worksets, patterns, model and view elements).
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class CopyElementsTests : IDisposable
    {
        private readonly UIApplication _uiApp;
        private readonly Document _source;
        private readonly Wall _wall;
        private readonly ViewPlan _plan;
        private CopyResult _result;

        public CopyElementsTests()
        {
            // the transactions are named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "ce-CE.xml"),
                "<ModPlus><mprCopyElementsToOpenDocuments><m27>Copy</m27></mprCopyElementsToOpenDocuments></ModPlus>");
            Language.SetCurrentLanguage("ce-CE");
            Logger.Instance.Clear();

            _uiApp = new UIApplication(new Application());
            _source = new Document(_uiApp.Application) { Title = "Source", IsWorkshared = true };
            var wallType = _source.AddElement(new WallType { Name = "Generic 200" });
            var level = _source.AddElement(new Level { Name = "L1" });
            using (var t = new Transaction(_source, "Model"))
            {
                t.Start();
                _wall = Wall.Create(_source, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), wallType.Id, level.Id, 10, 0, false, false);
                t.Commit();
            }

            LinePatternElement.Create(_source, new LinePattern("Dash"));
            Workset.Create(_source, "Zone A");
            _plan = _source.AddElement(new ViewPlan { Name = "L1" });
            _uiApp.SetActiveDocument(_source).ActiveView = _plan;
            RenbeRia.ModPlus.UiApplication = _uiApp;
        }

        public void Dispose() => Language.SetCurrentLanguage(Language.DefaultLanguageName);

        [Fact]
        public void CommandStopsAtItsWindowAndTheCheckedElementsAreCopiedToTheCheckedDocument()
        {
            var target = new Document(_uiApp.Application) { Title = "Target", IsWorkshared = true };
            var other = new Document(_uiApp.Application) { Title = "Other", IsWorkshared = true };
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            // the general tab: the source chosen, its tree read, searched and checked, one target checked
            var readService = new ReadService(_uiApp);
            var tab = new ElementsTabContext(false) { SelectedSource = readService.GetElementSources().Single(s => s.DisplayName == "Source") };
            tab.AddGroup(readService.GetAllRevitElementTypes(tab.FromDocument));
            tab.AddGroup(readService.GetAllRevitElements(tab.FromDocument));
            tab.RefillTargetDocuments(readService.GetAllDocuments(), new List<string> { "Target" });
            Assert.Equal(new[] { "Other", "Target" }, tab.TargetDocuments.Select(d => d.Title));
            foreach (var search in new[] { "dash", "zone" })
            {
                tab.SearchString = search;
                tab.Search();
                tab.CheckAllCommand.Execute(null);
            }

            tab.SearchString = null;
            tab.Search();
            Assert.Equal(new[] { "Dash", "Zone A" }, tab.GetCheckedItems().Select(i => i.Name));
            Copy(tab.FromDocument, tab.TargetDocuments.Where(d => d.Selected), tab.GetCheckedItems(), new TabSettings());

            Assert.Equal((2, 0, 0), (_result.Passed, _result.Skipped, _result.Errors));
            Assert.NotNull(LinePatternElement.GetLinePatternElementByName(target, "Dash"));
            Assert.Contains(new FilteredWorksetCollector(target).OfKind(WorksetKind.UserWorkset), w => w.Name == "Zone A");
            Assert.Empty(new FilteredWorksetCollector(other).OfKind(WorksetKind.UserWorkset));
        }

        [Fact]
        public void ElementsSelectedInTheModelAreCopiedFromBasePointToBasePoint()
        {
            var target = new Document(_uiApp.Application) { Title = "Target" };
            BasePoint.GetProjectBasePoint(_source).Position = new XYZ(5, 0, 0);
            BasePoint.GetProjectBasePoint(target).Position = new XYZ(0, 20, 0);
            _uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { _wall.Id });

            // the model elements tab: the tree of the source, checked by the selection in the model
            var readService = new ReadService(_uiApp);
            var tab = new ElementsTabContext(true) { SelectedSource = readService.GetElementSources().Single(s => s.DisplayName == "Source") };
            foreach (var group in readService.GetAllRevitModelElements(tab.FromDocument))
                tab.AddGroup(group);
            tab.CheckItemsByIds(readService.GetSelectedElementIds(tab.FromDocument));
            Copy(tab.FromDocument, readService.GetAllDocuments().Where(d => d.Title == "Target"), tab.GetCheckedItems(),
                new TabSettings { InsertionReference = InsertionReference.ProjectBasePoint }, true);

            Assert.Equal((1, 0, 0), (_result.Passed, _result.Skipped, _result.Errors));
            var copy = new FilteredElementCollector(target).OfClass(typeof(Wall)).Cast<Wall>().Single();
            var curve = ((LocationCurve)copy.Location).Curve;
            Assert.True(curve.GetEndPoint(0).IsAlmostEqualTo(new XYZ(-5, 20, 0)));
            Assert.True(curve.GetEndPoint(1).IsAlmostEqualTo(new XYZ(5, 20, 0)));
            Assert.Equal("Generic 200", target.GetElement(copy.GetTypeId()).Name);
        }

        [Fact]
        public void ViewElementsGoToTheViewOfTheSameNameAndWhatCannotGoIsCountedSkipped()
        {
            // a target without worksharing and with a plan "L1" only
            var target = new Document(_uiApp.Application) { Title = "Target" };
            var targetPlan = target.AddElement(new ViewPlan { Name = "L1" });
            var noteType = _source.AddElement(new TextNoteType { Name = "2.5" });
            TextNote note, lost;
            using (var t = new Transaction(_source, "Notes"))
            {
                t.Start();
                note = TextNote.Create(_source, _plan.Id, XYZ.Zero, "Note", noteType.Id);
                lost = TextNote.Create(_source, _source.AddElement(new ViewPlan { Name = "L2" }).Id, XYZ.Zero, "Lost", noteType.Id);
                t.Commit();
            }

            var group = new GeneralItemsGroup("Elements");
            var items = new List<BrowserItem>
            {
                new BrowserItem(new FilteredWorksetCollector(_source).OfKind(WorksetKind.UserWorkset).Single(), group),
                new BrowserItem(note, group),
                new BrowserItem(lost, group),
            };
            var documents = new ReadService(_uiApp).GetAllDocuments().ToList();
            Copy(documents.Single(d => d.Title == "Source"), documents.Where(d => d.Title == "Target"), items, new TabSettings());

            // the note in its plan; the workset (no worksharing) and the note of "L2" (no such plan) skipped
            Assert.Equal((1, 2, 0), (_result.Passed, _result.Skipped, _result.Errors));
            var copy = new FilteredElementCollector(target).OfClass(typeof(TextNote)).Cast<TextNote>().Single();
            Assert.Equal(("Note", targetPlan.Id), (copy.Text, copy.OwnerViewId));
        }

        private void Copy(RevitDocument from, IEnumerable<RevitDocument> to, IEnumerable<BrowserItem> items, TabSettings settings, bool isModelElements = false)
        {
            var copyService = new CopyService();
            copyService.CopyingFinished += r => _result = r;
            copyService.CopyElements(from, to, items.ToList(), settings, isModelElements);
        }
    }
}
