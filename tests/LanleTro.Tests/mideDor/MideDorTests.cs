namespace LanleTro.Tests.mideDor
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using global::mideDor.Commands;
    using global::mideDor.Model;
    using global::mideDor.Services;
    using global::mideDor.Services.PdfActions;
    using global::mideDor.Services.PdfActions.Utils;
    using iTextSharp.text.pdf;
    using LanleTro.Tests.Revit;
    using Xunit;
    using PdfDocument = iTextSharp.text.Document;

    [Collection(RevitCollection.Name)]
    public class MideDorTests
    {
        /// <summary>
        /// The command that shows the origin of the active sheet: a cross of two 20 mm detail lines through it.
        /// </summary>
        [Fact]
        public void SheetOriginIsShownAsACrossOfDetailLines()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            var sheet = doc.AddElement(new ViewSheet { Name = "Plan", Origin = new XYZ(1, 2, 0) });
            uiApp.SetActiveDocument(doc).ActiveView = sheet;

            var message = string.Empty;
            var result = new ShowSheetOriginCommand().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());

            Assert.Equal(Result.Succeeded, result);
            var lines = new FilteredElementCollector(doc, sheet.Id).OfClass(typeof(DetailLine)).Cast<DetailLine>()
                .Select(l => (Line)l.GeometryCurve).ToList();
            Assert.Equal(2, lines.Count);
            Assert.All(lines, l => Assert.Equal(20.0 / 304.8, l.Length, 9));
            Assert.All(lines, l => Assert.True(l.Evaluate(0.5, true).IsAlmostEqualTo(sheet.Origin)));
            Assert.True(lines[0].Direction.IsAlmostEqualTo(XYZ.BasisX));
            Assert.True(lines[1].Direction.IsAlmostEqualTo(XYZ.BasisY));
        }

        /// <summary>
        /// The values that the file name masks take: a sheet parameter by its name or, for a built-in one, by the
        /// name of its built-in parameter; a parameter of the project information likewise; nothing where none is.
        /// </summary>
        [Fact]
        public void MaskParametersAreFoundByNameOrByBuiltInName()
        {
            var doc = new Document(new Application()) { Title = "Project" };
            var sheet = doc.AddElement(new ViewSheet { Name = "Plan", SheetNumber = "A-101" });
            sheet.AddParameter("Stage", StorageType.String, "P");
            var info = doc.AddElement(new ProjectInfo());
            info.AddParameter("Code", StorageType.String, "LT-7");

            Assert.Equal("A-101", RevitReadService.GetSheetParameterValue(sheet, "SHEET_NUMBER"));
            Assert.Equal("P", RevitReadService.GetSheetParameterValue(sheet, "Stage"));
            Assert.Equal(string.Empty, RevitReadService.GetSheetParameterValue(sheet, "Missing"));
            Assert.Equal("LT-7", RevitReadService.GetProjectParameterValue(sheet, "Code"));
            Assert.Equal(string.Empty, RevitReadService.GetProjectParameterValue(doc, "Stage"));
        }

        /// <summary>
        /// Merging the sheets' files into one: a page per file, in order, with a bookmark per sheet.
        /// </summary>
        [Fact]
        public void MergedFileHasAPageAndABookmarkPerFile()
        {
            var first = WritePdf("0 0 10 10 re f");
            var second = WritePdf("0 0 20 20 re f");
            File.Move(second, second = Path.Combine(Path.GetDirectoryName(first), "second.pdf"));

            new MergePdfService().Merge(new List<PdfFile> { new PdfFile(first), new PdfFile(second) }, "Merged");

            using var reader = new PdfReader(Path.Combine(Path.GetDirectoryName(first), "Merged.pdf"));
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Contains("0 0 20 20 re", Encoding.ASCII.GetString(reader.GetPageContent(2)));
            var outlines = reader.Catalog.GetAsDict(PdfName.Outlines);
            Assert.Equal(2, outlines.GetAsNumber(PdfName.Count).IntValue);
        }

        /// <summary>
        /// The window's button that opens the export folder is enabled only while that folder exists.
        /// </summary>
        [Fact]
        public void ExportFolderCanBeOpenedOnlyWhileItExists()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mideDor." + Path.GetRandomFileName())).FullName;
            var configuration = new SettingsConfiguration { Path = folder };
            Assert.True(configuration.OpenExportPathCommand.CanExecute(null));

            configuration.Path = Path.Combine(folder, "missing");
            Assert.False(configuration.OpenExportPathCommand.CanExecute(null));
        }

        /// <summary>
        /// The excluded colours window's commands on the configuration: Add puts a new row in the list that
        /// the PDF decolourization keeps in colour, and a row's Remove takes out that row alone.
        /// </summary>
        [Fact]
        public void ExcludedColoursAreAddedAndRemovedByRow()
        {
            var configuration = new SettingsConfiguration();
            configuration.AddColor.Execute(null);
            configuration.AddColor.Execute(null);
            configuration.ExcludeColors[0].Red = 255;
            configuration.ExcludeColors[0].Blue = 0;

            configuration.RemoveColor.Execute(configuration.ExcludeColors[1]);

            var kept = Assert.Single(configuration.ExcludeColors);
            Assert.Equal((255, 0, 0), (kept.Red, kept.Green, kept.Blue));
        }

        /// <summary>
        /// The settings' Clone command makes a configuration of its own: the copy's folder order and sheet filter
        /// change without the original's.
        /// </summary>
        [Fact]
        public void AClonedConfigurationIsEditedWithoutItsOriginal()
        {
            var original = new SettingsConfiguration { Name = "Main" };
            var settings = new GeneralSettings();
            settings.Configurations.Add(original);
            settings.CurrentConfiguration = original;
            var order = original.FolderOrder;

            settings.CloneCurrentConfiguration.Execute(null);
            var copy = settings.CurrentConfiguration;
            copy.FolderOrderItems.Move(0, 3);
            copy.CheckSheetsFilter.Categories.Add(new RenbeRia.Models.RevitBuiltInCategory(BuiltInCategory.OST_Sheets));

            Assert.NotSame(original, copy);
            Assert.NotEqual(order, copy.FolderOrder);
            Assert.Equal(order, original.FolderOrder);
            Assert.Empty(original.CheckSheetsFilter.Categories);
        }

        /// <summary>
        /// Monochrome decolourization of page content that sets its fill through a colour space: the colour space name
        /// stays before cs, and the colour given to sc becomes black. (The sheet row that the action's Execute takes
        /// needs WPF, so the action's content modifier is run on the content.)
        /// </summary>
        [Fact]
        public void DecolourizationKeepsTheColourSpaceNameOfCs()
        {
            var action = new DecolourizationWithExcludes(false);
            var modifier = (PdfContentModifier)typeof(DecolourizationWithExcludes)
                .GetField("_modifier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(action);

            var content = Encoding.ASCII.GetString(
                modifier.Modify(Encoding.ASCII.GetBytes("/DeviceRGB cs 1 0 0 sc 0 0 10 10 re f"), new PdfDictionary()));

            Assert.Contains("/DeviceRGB cs", content);
            Assert.Contains("0 0 0 sc", content);
        }

        /// <summary>
        /// A one-page PDF of the given page content, as a printer leaves it in a folder of its own
        /// </summary>
        private static string WritePdf(string pageContent)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mideDor." + Path.GetRandomFileName())).FullName;
            var file = Path.Combine(folder, "sheet.pdf");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                var document = new PdfDocument(new iTextSharp.text.Rectangle(100, 100));
                var writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                writer.DirectContent.SetLiteral(pageContent + "\n");
                document.Close();
            }

            return file;
        }
    }
}
