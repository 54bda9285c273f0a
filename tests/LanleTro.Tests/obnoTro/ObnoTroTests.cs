namespace LanleTro.Tests.obnoTro
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::obnoTro.Model;
    using global::obnoTro.Service;
    using global::obnoTro.Service.Projection;
    using global::obnoTro.Service.Reporting;
    using global::obnoTro.Service.Revit;
    using global::obnoTro.Service.Storage;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using Xunit;

    /// <summary>
    /// Sharing the Revit xUnit collection keeps these tests from running in parallel with the other
    /// Revit tests, which also overwrite the static application and the current language.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ObnoTroTests
    {
        /// <summary>
        /// The command opens its window (WPF, which doesn't run here) on a context whose "open report" button asks
        /// for a file in a dialog: the test does what that button does after the dialog, through the report loader,
        /// the identification service and the projection, then what the clash object's button does.
        /// </summary>
        [Fact]
        public void ClashesOfTheReportAreFoundInTheModelByIdAndPointAndTheirElementsSelected()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model", PathName = "/models/Model.rvt" };
            // Each Box spans two units along x from its start: duct covers 0 to 2, pipe 1 to 3 and
            // far 50 to 52, so only duct and pipe overlap.
            var duct = Box(doc, new Wall(), 0);
            var pipe = Box(doc, new Wall(), 1);
            var far = Box(doc, new Wall(), 50);
            var uiDoc = uiApp.SetActiveDocument(doc);
            uiDoc.ActiveView = doc.AddElement(new View3D { Name = "3D" });
            // The services reach the application through this static, so it is set before any of
            // them is built.
            RenbeRia.ModPlus.UiApplication = uiApp;

            // points in metres; the second clash names an element far away from its point
            var report = Path.Combine(Path.GetTempPath(), "obnoTro-report.xml");
            // Clash2 is written before Clash1 so that the name sort below visibly reverses them.
            File.WriteAllText(report,
                "<exchange units=\"m\"><batchtest><clashtests><clashtest name=\"Ducts vs pipes\"><clashresults>" +
                "<clashgroup name=\"Group 1\" guid=\"g1\"><clashresults>" +
                Clash("Clash2", "c2", 0.5, pipe.Id, far.Id) +
                Clash("Clash1", "c1", 0.5, duct.Id, pipe.Id) +
                "</clashresults></clashgroup>" +
                "</clashresults></clashtest></clashtests></batchtest></exchange>");

            Assert.True(new ClashReportLoader().TryLoad(report, out var session));
            var test = session.Tests.Single();
            Assert.Equal("Ducts vs pipes", test.Name);
            // The service gets the report's units ("m" from the units attribute) so clash points
            // can be converted to Revit's internal feet.
            var identification = new IdentificationService(doc, session.Units);
            foreach (var result in session.AllResults)
            {
                // The point is converted before FindElementsInDocument, which checks found
                // elements against it; 0.5 m is about 1.64 ft on each axis, inside duct (0 to 2)
                // and pipe (1 to 3) but far from the far box (50 to 52).
                result.PointInternalUnits = identification.GetPointInternalUnits(result.ClashPoint.Pos3f);
                identification.FindElementsInDocument(result);
            }

            var clash1 = session.AllResults.Single(r => r.Guid == "c1");
            // Both elements live in the host model, so each LinkElementId's HostElementId is the
            // element's own id.
            Assert.Equal(new[] { duct.Id, pipe.Id }, clash1.ClashObjects.SelectMany(o => o.LinkElementIds).Select(l => l.HostElementId));
            Assert.Equal($"{duct.Id.Value}: Walls: {duct.Name}", clash1.LeftClashObject.DisplayedInfo);
            var clash2 = session.AllResults.Single(r => r.Guid == "c2");
            // Clash2 keeps pipe, whose box holds the point, and drops far, whose box doesn't,
            // though the report names both.
            Assert.Single(clash2.LeftClashObject.LinkElementIds);
            Assert.Empty(clash2.RightClashObject.LinkElementIds);

            // the test's tree, sorted by name
            var projection = new ClashProjectionService(new ClashQueryService());
            var sorting = new SortingService();
            // The ?. skips slot items that carry no sort rule; slot 0 takes the rule whose Id is
            // "01_Name".
            sorting.Slots[0].SelectedItem = sorting.Slots[0].AvailableItems.First(i => i.SortRule?.Id == "01_Name");
            // No ungrouped results and no filters are passed, so the tree holds just the test's
            // one group, sorted inside by name.
            projection.Rebuild(new ClashResult[0], test.ClashResults.OfType<ClashGroup>().ToArray(),
                new List<System.Func<ClashResult, bool>>(), sorting.GetSortRules());
            var group = Assert.IsType<ClashGroup>(projection.HierarchicalClashItems.Single());
            Assert.Equal(new[] { "Clash1", "Clash2" }, group.ClashResults.Select(r => r.Name));

            // Only the right object's elements are selected, so pipe is selected and duct, the
            // clash's other element, is not.
            new RevitViewNavigationService(doc).SelectClashElements(clash1.RightClashObject);
            Assert.Equal(new[] { pipe.Id }, uiDoc.Selection.GetElementIds());
        }

        /// <summary>
        /// A clash marked done (the tree's check box) or commented is saved in the model, and a window opened
        /// later reads the marks back onto the clashes of the same report; unmarking without a comment removes the
        /// record.
        /// </summary>
        [Fact]
        public void MarksOfClashesAreKeptInTheModelForTheNextWindow()
        {
            // The coordinator's texts come from the language file, so one with the obnoTro entries
            // is written and made current; finally restores the default for the other tests.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "ob-OB.xml"),
                "<ModPlus><obnoTro><h8>Clash records</h8><h9>Clash record removed</h9></obnoTro></ModPlus>");
            Language.SetCurrentLanguage("ob-OB");
            try
            {
                // This user name is what WhoMarkedDone records on a marked clash.
                var uiApp = new UIApplication(new Application { Username = "Checker" });
                var doc = new Document(uiApp.Application) { Title = "Model", PathName = "/models/Model.rvt" };
                uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new View3D { Name = "3D" });
                RenbeRia.ModPlus.UiApplication = uiApp;

                var first = new ClashResult { Guid = "c1", Name = "Clash1" };
                var second = new ClashResult { Guid = "c2", Name = "Clash2" };
                // The coordinator reads the current clash results through the delegate; ReadAll
                // applies the saved records to them, and Track follows later changes.
                var coordinator = new ClashRecordCoordinator(doc, () => new[] { first, second });
                coordinator.ReadAll();
                coordinator.Track(first);
                coordinator.Track(second);
                // No Save follows this mark, yet the next coordinator sees it, so the tracked
                // change alone stores the record.
                first.IsMarkedDone = true;
                second.UserComment = "Check the slope";
                coordinator.Save(second);

                // the next window, on the same report
                var again = new[] { new ClashResult { Guid = "c1" }, new ClashResult { Guid = "c2" } };
                // A new coordinator over fresh objects stands for the next window; records reach
                // them by Guid only.
                new ClashRecordCoordinator(doc, () => again).ReadAll();
                Assert.True(again[0].IsMarkedDone);
                Assert.Equal("Checker", again[0].WhoMarkedDone);
                Assert.False(again[1].IsMarkedDone);
                Assert.Equal("Check the slope", again[1].UserComment);

                // Clash c1 is still tracked and has no comment, so clearing its mark removes its
                // record and the third reader finds it not done.
                first.IsMarkedDone = false;
                var third = new[] { new ClashResult { Guid = "c1" } };
                new ClashRecordCoordinator(doc, () => third).ReadAll();
                Assert.False(third[0].IsMarkedDone);
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }
        }

        /// <summary>
        /// A clash element found in a linked model and then deleted there is looked up again, so the clash no longer
        /// points to it.
        /// </summary>
        [Fact]
        public void ClashOfAnElementDeletedInALinkedModelIsLookedUpAgain()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application) { Title = "Model", PathName = "/models/Model.rvt" };
            var linkDoc = new Document(uiApp.Application) { Title = "Link", PathName = "/models/Link.rvt" };
            var wall = Box(linkDoc, new Wall(), 0);
            // The link type is created from the linked document's path, and the instance is then
            // placed from that type.
            var linkType = RevitLinkType.Create(doc, ModelPathUtils.ConvertUserVisiblePathToModelPath(linkDoc.PathName), null);
            var link = RevitLinkInstance.Create(doc, linkType.ElementId);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new View3D { Name = "3D" });
            RenbeRia.ModPlus.UiApplication = uiApp;

            // The attribute value is the wall's id in the linked document; no smart tags are
            // given, so only the id is matched.
            var clash = new ClashResult
            {
                PointInternalUnits = new XYZ(1, 1, 1),
                ClashObjects = new[] { new ClashObject { ObjectAttribute = new ObjectAttribute { Value = wall.Id.Value.ToString() }, SmartTags = new SmartTag[0] } },
            };
            // Units "ft" leave the point (1, 1, 1) as is, inside the wall's box from 0 to 2.
            var identification = new IdentificationService(doc, "ft");
            identification.FindElementsInDocument(clash);
            // The wall isn't in the host, so it is found through the link instance and paired with
            // that instance's id.
            Assert.Equal(new[] { new LinkElementId(link.Id, wall.Id) }, clash.LeftClashObject.LinkElementIds);

            linkDoc.Delete(wall.Id);
            // Only the given changed document and deleted ids are passed; the clash pointing into
            // them is identified again and loses the wall.
            new ClashReidentificationService(new DocumentResolver(doc))
                .ReidentifyAffected(identification, new[] { clash }, linkDoc, new[] { wall.Id });

            Assert.Empty(clash.LeftClashObject.LinkElementIds);
        }

        /// <summary>
        /// Adds the element, names it "Box " plus x, and gives it a 2 × 2 × 2 box whose minimum
        /// corner is (x, 0, 0).
        /// </summary>
        private static Element Box(Document doc, Element element, double x)
        {
            doc.AddElement(element);
            element.Name = "Box " + x;
            element.ModelBoundingBox = new BoundingBoxXYZ { Min = new XYZ(x, 0, 0), Max = new XYZ(x + 2, 2, 2) };
            return element;
        }

        /// <summary>
        /// The clash point takes the same coordinate on all three axes; left is written before
        /// right, which fixes the LeftClashObject and RightClashObject order.
        /// </summary>
        private static string Clash(string name, string guid, double metres, ElementId left, ElementId right) =>
            $"<clashresult name=\"{name}\" guid=\"{guid}\" status=\"active\"><clashpoint><pos3f x=\"{metres}\" y=\"{metres}\" z=\"{metres}\"/></clashpoint>" +
            "<clashobjects>" + ClashObject(left) + ClashObject(right) + "</clashobjects></clashresult>";

        /// <summary>
        /// The "Element ID" attribute carries the id's numeric value, which the identification
        /// service matches to an element.
        /// </summary>
        private static string ClashObject(ElementId id) =>
            $"<clashobject><objectattribute><name>Element ID</name><value>{id.Value}</value></objectattribute><smarttags/></clashobject>";
    }
}
