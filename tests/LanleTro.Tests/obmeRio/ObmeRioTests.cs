namespace LanleTro.Tests.obmeRio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::obmeRio;
    using global::obmeRio.Enums;
    using global::obmeRio.Handlers;
    using global::obmeRio.Helpers;
    using global::obmeRio.Models;
    using global::obmeRio.RevitServer;
    using global::obmeRio.Services;
    using global::obmeRio.Strategies;
    using global::obmeRio.ViewModels;
    using LanleTro.Tests.ApiLibrary;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Xunit;
    using LinkType = global::obmeRio.Enums.LinkType;

    /// <summary>
    /// The command opens the links manager's window (WPF, which doesn't run here); its buttons call the links
    /// service, the Excel service, the Revit Server tree and the path strategies behind it: the tests call them as
    /// the window's context does.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ObmeRioTests : IDisposable
    {
        private readonly ApiLibraryFixture _fixture;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obmeRio." + Guid.NewGuid().ToString("N"));
        private readonly Application _app = new Application();
        private readonly Dictionary<string, Document> _files = new Dictionary<string, Document>();

        public ObmeRioTests(ApiLibraryFixture fixture)
        {
            _fixture = fixture;
            Directory.CreateDirectory(_folder);
            _app.DocumentLoader = (_, path) => _files.TryGetValue(path, out var doc) ? doc : null;

            // the transactions and the Excel sheet are named from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "lk-LK.xml"),
                "<ModPlus><obmeRio><addLinksTransaction>Add links</addLinksTransaction>" +
                "<deleteLinksTransaction>Delete links</deleteLinksTransaction><excelListName>Links</excelListName>" +
                "</obmeRio></ModPlus>");
            Language.SetCurrentLanguage("lk-LK");
        }

        public void Dispose()
        {
            Language.SetCurrentLanguage(Language.DefaultLanguageName);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartPutsTheLinksManagerOnTheRibbonAvailableInAProject()
        {
            var folder = Path.Combine(_fixture.Directory, "Functions", "Revit", "obmeRio");
            Directory.CreateDirectory(folder);
            File.Copy(typeof(ModPlusConnector).Assembly.Location, Path.Combine(folder, "obmeRio.dll"), true);
            try
            {
                var uiApp = new UIApplication(_app);
                new LanleTro.App().OnStartup(new UIControlledApplication(uiApp));

                var button = uiApp.GetRibbonPanels(LanleTro.App.TabName).SelectMany(p => p.GetItems()).OfType<PushButton>()
                    .Single(b => b.ClassName.StartsWith("obmeRio."));
                Assert.Equal(("obmeRio.Command", "obmeRio.CommandAvailability"), (button.ClassName, button.AvailabilityClassName));
                Assert.False(new CommandAvailability().IsCommandAvailable(uiApp, new CategorySet()));
                uiApp.SetActiveDocument(new Document(_app));
                Assert.True(new CommandAvailability().IsCommandAvailable(uiApp, new CategorySet()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Add (each link in a workset named after its file), unload, load, repoint and delete, as the window's
        /// buttons do through the links service.
        /// </summary>
        [Fact]
        public void LinksAreAddedInWorksetsOfTheirNamesUnloadedLoadedRepointedAndDeleted()
        {
            var doc = new Document(_app) { IsWorkshared = true, PathName = Path.Combine(_folder, "Host.rvt") };
            var common = Workset.Create(doc, "Common");
            var tower = LinkedModel("Tower.rvt");
            var plan = Path.Combine(_folder, "Plan.dwg");
            File.WriteAllText(plan, string.Empty);
            var service = new LinkOperationsService(doc, new LinkHandlerFactory());
            var options = new LinkOptions
            {
                Positioning = LinkPositioningType.OriginToOrigin,
                OnAddBehavior = OnAddBehaviorType.LoadImmediately,
                WorksetId = common.Id,
                PlaceInSameNameWorkset = true,
                WorksetNamePrefix = " Links|",
            };

            var added = service.AddLinks(new[] { tower, plan }, options);

            Assert.Equal(2, added.SuccessCount);
            var links = service.CollectLinks().ToList();
            Assert.Equal(
                new[] { ("Tower.rvt", LinkType.Revit, LinkStatusType.Loaded, tower, "Links_Tower", "Links_Tower") },
                links.Where(l => l.Type == LinkType.Revit).Select(l => (l.Name, l.Type, l.Status, l.Path, l.WorksetName, l.InstanceWorksetName)));
            Assert.Equal(
                new[] { ("Plan.dwg", LinkStatusType.Loaded, plan, "Links_Plan") },
                links.Where(l => l.Type == LinkType.Cad).Select(l => (l.Name, l.Status, l.Path, l.WorksetName)));

            Assert.Equal(1, service.UnloadLinks(links.Where(l => l.Type == LinkType.Revit)).SuccessCount);
            var unloaded = service.CollectLinks().Single(l => l.Type == LinkType.Revit);
            Assert.Equal(LinkStatusType.Unloaded, unloaded.Status);
            Assert.Equal(1, service.LoadLinks(new[] { unloaded }).SuccessCount);
            Assert.Equal(LinkStatusType.Loaded, service.CollectLinks().Single(l => l.Type == LinkType.Revit).Status);

            var moved = LinkedModel(Path.Combine("Moved", "Tower.rvt"));
            var repointed = service.UpdatePaths(new[] { (service.CollectLinks().Single(l => l.Type == LinkType.Revit), moved) });
            Assert.Equal(1, repointed.SuccessCount);
            Assert.Equal(moved, service.CollectLinks().Single(l => l.Type == LinkType.Revit).Path);

            Assert.Equal(2, service.DeleteLinks(service.CollectLinks()).SuccessCount);
            Assert.Empty(service.CollectLinks());
        }

        /// <summary>
        /// A Revit link added "unloaded" is placed like any other, then unloaded once its transaction is committed.
        /// </summary>
        [Fact]
        public void ALinkAddedUnloadedIsPlacedThenUnloaded()
        {
            var doc = new Document(_app);
            var service = new LinkOperationsService(doc, new LinkHandlerFactory());

            var result = service.AddLinks(new[] { LinkedModel("Annex.rvt") }, new LinkOptions { OnAddBehavior = OnAddBehaviorType.AddUnloaded });

            Assert.Equal((1, 0), (result.SuccessCount, result.FailedCount));
            Assert.Equal(LinkStatusType.Unloaded, service.CollectLinks().Single().Status);
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)));
        }

        /// <summary>A file picked twice that can't be linked is reported once, and the add goes on to the next file.</summary>
        [Fact]
        public void AFilePickedTwiceThatFailsIsReportedAndTheOthersAreAdded()
        {
            var doc = new Document(_app);
            var service = new LinkOperationsService(doc, new LinkHandlerFactory());
            var missing = Path.Combine(_folder, "Missing.rvt");

            var result = service.AddLinks(new[] { missing, missing, LinkedModel("Annex.rvt") }, new LinkOptions());

            Assert.Equal((1, 2), (result.SuccessCount, result.FailedCount));
            Assert.Equal(new[] { missing }, result.Errors.Keys);
        }

        /// <summary>
        /// The worksets dialog lists the linked model's worksets; the ones left open there are the ones the link
        /// opens after it is reloaded.
        /// </summary>
        [Fact]
        public void TheLinkOpensTheWorksetsLeftOpenInTheDialog()
        {
            var doc = new Document(_app);
            var path = LinkedModel("Arch.rvt", "Facade", "Interior");
            var service = new LinkOperationsService(doc, new LinkHandlerFactory());
            service.AddLinks(new[] { path }, new LinkOptions());
            var link = service.CollectLinks().Single();

            var context = new LinkWorksetsDialogContext(link, service.GetLinkWorksets(link));
            Assert.Equal(new[] { ("Facade", true), ("Interior", true) }, context.Worksets.Select(w => (w.Name, w.IsOpen)));
            Assert.True(context.IsStateKnown);
            context.Worksets[1].IsOpen = false;
            Assert.True(context.HasChanges);

            Assert.True(service.ApplyLinkWorksets(link, context.GetOpenWorksetIds()).IsSuccess);
            Assert.Equal(new[] { ("Facade", true), ("Interior", false) },
                service.GetLinkWorksets(link).Select(w => (w.Name, w.IsOpen)));
            context.Worksets[1].IsOpen = true;
            Assert.False(context.HasChanges);
        }

        /// <summary>
        /// Links exported to Excel are read back for import: the header row is skipped, and rows of links already
        /// in the model, repeated rows and files that aren't RVT or DWG are reported instead of imported.
        /// </summary>
        [Fact]
        public void ExportedLinksAreReadBackForImportWithoutLinkedRepeatedOrUnsupportedFiles()
        {
            var file = Path.Combine(_folder, "Links.xlsx");
            var excel = new LinkExcelService();
            excel.Export(new[]
            {
                new LinkItem { Path = "/p/A.rvt", WorksetName = "Type A", FirstInstanceWorksetName = "Inst A" },
                new LinkItem { Path = "/p/B.dwg" },
                new LinkItem { Path = "/p/C.nwc" },
                new LinkItem { Path = "/p/a.RVT" },
                new LinkItem { Path = "/p/D.dwg", WorksetName = "Type D" },
            }, file);

            var errors = new List<string>();
            var rows = excel.ReadForImport(
                ExcelService.GetData(file),
                new HashSet<string>(new[] { LinkPathNormalizer.Normalize("/p/B.dwg") }, StringComparer.OrdinalIgnoreCase),
                errors);

            Assert.Equal(
                new[] { ("/p/A.rvt", "Type A", "Inst A"), ("/p/D.dwg", "Type D", string.Empty) },
                rows.Select(r => (r.Path, r.TypeWorksetName, r.InstanceWorksetName)));
            Assert.Equal(3, errors.Count);
        }

        /// <summary>
        /// In the Revit Server tree, expanding loads folders from the server; the checked models become the rsn
        /// paths that are linked, and a server path counts as found when the server knows the model.
        /// </summary>
        [Fact]
        public void CheckedServerModelsBecomeServerPathsThatTheServerKnows()
        {
            using var server = new RevitServerStandIn("Proj|Tower.rvt", "Proj|Sub|Annex.rvt", "Root.rvt");
            var context = new RevitServerExplorerContext(new[] { server.ServerName }, "2024") { ServerName = server.ServerName };

            Assert.Equal(new[] { "Proj", "Root.rvt" }, context.ServerViewModel.Root.Select(n => n.ToString()));
            context.ExpandAllCommand.Execute(null);
            context.CheckAllCommand.Execute(null);
            Assert.True(context.HasCheckedItems);
            Assert.Equal(new[] { "Proj|Sub|Annex.rvt", "Proj|Tower.rvt", "Root.rvt" }, context.ServerViewModel.GetCheckedModelPaths());
            context.UncheckAllCommand.Execute(null);
            Assert.False(context.HasCheckedItems);

            var proj = context.ServerViewModel.Root[0];
            proj.Children.Single(n => n.Name == "Tower.rvt").IsChecked = true;
            Assert.True(context.HasCheckedItems);
            var path = RevitServerPathHelper.CreateServerPath(server.ServerName, context.ServerViewModel.GetCheckedModelPaths().Single().Replace('|', '/'));
            Assert.Equal($"rsn://{server.ServerName}/Proj/Tower.rvt", path);
            Assert.True(LinkHelper.IsFileAccessible(path));
            Assert.False(LinkHelper.IsFileAccessible($"rsn://{server.ServerName}/Proj/Missing.rvt"));
        }

        /// <summary>
        /// Rewriting paths: a folder picked for the selected links keeps their file names; plain replacement and
        /// masks work on the part of a server path after its prefix, and a server path rewritten to a drive
        /// becomes a local path.
        /// </summary>
        [Fact]
        public void RewrittenPathsKeepFileNamesAndServerPrefixes()
        {
            var mask = PathReplacementStrategyFactory.GetStrategy(RewriteMode.Mask);
            var normal = PathReplacementStrategyFactory.GetStrategy(RewriteMode.Normal);

            Assert.Equal("/new/Tower.rvt", mask.GetPreviewPath("/old/dir/Tower.rvt", "*", "/new", true));
            Assert.Equal("rsn://srv/Proj/R2/Tower.rvt", normal.GetPreviewPath("rsn://srv/Proj/R1/Tower.rvt", "R1", "R2", false));
            Assert.Equal("rsn://srv/Proj/Tower_v2.rvt", mask.GetPreviewPath("rsn://srv/Proj/Tower_v1.rvt", "*_v#.rvt", "*_v2.rvt", false));
            Assert.Equal(@"Z:\Proj\Tower.rvt", normal.GetPreviewPath("rsn://srv/Proj/Tower.rvt", "srv", "Z:", false));
            Assert.Equal("rsn://srv/Proj/Tower.rvt", mask.GetPreviewPath("rsn://srv/Proj/Tower.rvt", "*_v?.rvt", "*.rvt", false));
            Assert.True(mask.IsMatch("/p/Tower_v3.rvt", "*_v#.rvt"));
            Assert.False(mask.IsMatch("/p/Tower_vX.rvt", "*_v#.rvt"));
        }

        /// <summary>A model file on disk that the application reads as a document with the given user worksets.</summary>
        private string LinkedModel(string relativePath, params string[] worksets)
        {
            var path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Empty);
            var doc = new Document(_app) { PathName = path, IsWorkshared = worksets.Length > 0 };
            foreach (var name in worksets)
                Workset.Create(doc, name);
            _files[path] = doc;
            return path;
        }
    }
}
