namespace LanleTro.Tests.mprWorksets
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mprWorksets;
    using global::mprWorksets.Model;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    [Collection(RevitCollection.Name)]
    public class WorksetsTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) on a context that reads the user worksets; the
        /// window's buttons run the context's commands on the selected worksets: the test runs them as the buttons do.
        /// </summary>
        [Fact]
        public void ElementsOfTheSelectedWorksetsAreHiddenShownPinnedAndSelected()
        {
            // the transactions are named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "ws-WS.xml"),
                "<ModPlus><mprWorksets><h57>Hide</h57><h58>Show</h58><h59>Isolate</h59><h75>Remove</h75></mprWorksets></ModPlus>");
            Language.SetCurrentLanguage("ws-WS");
            try
            {
                Run();
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        private static void Run()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { IsWorkshared = true };
            var shared = Workset.Create(doc, "Shared Levels");
            shared.IsDefaultWorkset = true;
            var walls = Workset.Create(doc, "Walls");
            Workset.Create(doc, "Empty");
            var wall = doc.AddElement(new Wall { WorksetId = walls.Id });
            doc.AddElement(new Wall { WorksetId = walls.Id });
            doc.AddElement(new Level { Name = "L1", WorksetId = shared.Id });
            var plan = doc.AddElement(new ViewPlan { Name = "Plan" });
            uiApp.SetActiveDocument(doc).ActiveView = plan;
            RenbeRia.ModPlus.UiApplication = uiApp;
            Assert.True(new CommandAvailability().IsCommandAvailable(uiApp, null));

            var context = new ProcessingContext();
            context.ReadWorksets();

            Assert.Equal(new[] { "Empty", "Shared Levels", "Walls" }, context.Worksets.Select(w => w.Name));
            Assert.Equal(new[] { 0, 1, 2 }, context.Worksets.Select(w => w.Count));
            var selected = new List<object> { context.Worksets.Single(w => w.Name == "Walls") };

            context.HideCommand.Execute(selected);
            Assert.Equal(WorksetVisibility.Hidden, plan.GetWorksetVisibility(walls.Id));
            context.PinCommand.Execute(selected);
            Assert.True(wall.Pinned);
            context.SelectCommand.Execute(selected);
            Assert.Empty(uiApp.ActiveUIDocument.Selection.GetElementIds());
            context.ShowCommand.Execute(selected);
            context.SelectCommand.Execute(selected);
            Assert.Equal(2, uiApp.ActiveUIDocument.Selection.GetElementIds().Count);

            // the default workset can't be removed (the removal itself, in a method that also holds the dialog for
            // worksets with elements, needs WPF)
            Assert.False(context.RemoveCommand.CanExecute(new List<object> { context.Worksets.Single(w => w.IsDefaultWorkset) }));
            Assert.True(context.RemoveCommand.CanExecute(new List<object> { context.Worksets.Single(w => w.Name == "Empty") }));

            // moving elements between worksets by drag and drop is for the full version, which isn't bought here
            Assert.True(context.IsVisibleMessageAboutFullVersion);
        }
    }
}
