/*
 * Runs the mprQRCode services against a Revit document of doors built here, each door carrying a
 * URL string parameter and an image-reference parameter. The constructor builds the door type, an
 * active plan view and the current language, and Dispose switches the language back. The first two
 * facts build a Configuration by hand and give QrCodeService a RecordingGenerator, so the
 * assertions can see which links were encoded and which image ids reached the parameters. The
 * theory encodes a link, builds its module matrix and decodes it with ZXing through Read.
 */
namespace LanleTro.Tests.mprQRCode
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::mprQRCode;
    using global::mprQRCode.Models;
    using global::mprQRCode.Services;
    using global::mprQRCode.Services.QrCode;
    using LanleTro.Tests.Revit;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Services;
    using RenbeRia.Models;
    using Xunit;
    using ZXing;
    using ZXing.Common;
    using ZXing.QrCode;

    /// <summary>
    /// mprQRCode on doors with a link (URL parameter) and a QR code (image parameter). The command stops at its window
    /// (WPF), whose context takes the window; the job runs through the services the context calls. The add-in draws its
    /// PNG with System.Drawing, which is Windows-only: the image job gets a generator that records what it is asked for,
    /// and the QR symbols of the add-in's own encoder are read back with ZXing.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class QrCodeTests : System.IDisposable
    {
        private readonly UIApplication _uiApp;
        private readonly Document _doc;
        private readonly FamilySymbol _doorType;

        public QrCodeTests()
        {
            _uiApp = new UIApplication(new Application());
            _doc = new Document(_uiApp.Application) { Title = "Doors" };
            _doc.AddElement(new Level { Name = "L1" });
            var family = _doc.AddElement(new Family { Name = "Door" });
            _doorType = _doc.AddElement(new FamilySymbol
            {
                Name = "900", FamilyId = family.Id, Category = _doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors),
            });
            _uiApp.SetActiveDocument(_doc).ActiveView = _doc.AddElement(new ViewPlan { Name = "L1" });
            // This static and the current language are shared by every test; the xUnit collection
            // runs the tests that set them one at a time.
            RenbeRia.ModPlus.UiApplication = _uiApp;

            // the transaction takes its name from the language file
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "be-BE.xml"), "<ModPlus><mprQRCode><m9>QR codes</m9></mprQRCode></ModPlus>");
            Language.SetCurrentLanguage("be-BE");
        }

        /// <summary>
        /// Restores the default language so the tests that follow don't resolve names from the file
        /// written in the constructor.
        /// </summary>
        public void Dispose() => Language.SetCurrentLanguage(Language.DefaultLanguageName);

        [Fact]
        public void CommandStopsAtItsWindowAndTheQrCodesOfTheLinksAreWrittenIntoTheImageParameterOnce()
        {
            // The first two doors differ only in letter case and outer spaces, the third has a
            // blank link, and the fourth already points to an image.
            var first = Door("https://example.com/doors/1");
            var sameLink = Door(" HTTPS://EXAMPLE.COM/doors/1 ");
            var noLink = Door("   ");
            var withImage = Door("https://example.com/doors/4");
            var oldImage = _doc.AddElement(new ImageType { Name = "old" });
            withImage.LookupParameter("QR code").Set(oldImage.Id);
            Assert.True(new CommandAvailability().IsCommandAvailable(_uiApp, new CategorySet()));
            var message = string.Empty;
            // The command is only expected to reach a FileNotFoundException, so the configuration
            // its window would gather is built by hand below.
            Assert.ThrowsAny<FileNotFoundException>(() => new Command().Execute(new ExternalCommandData(_uiApp), ref message, new ElementSet()));

            // the lists of the window, the configuration on doors
            new ParameterService().GetParameters(_doc, out var imageParameters, out var urlParameters);
            // Assert.Single checks that each list holds only the door parameter of its kind, and
            // it also picks that parameter.
            var configuration = new Configuration
            {
                ImageParameter = Assert.Single(imageParameters),
                UrlParameter = Assert.Single(urlParameters),
                PixelsPerModule = 4,
            };
            configuration.ElementApplyFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Doors));
            Assert.True(new ParameterService().IsParameterAvailableInCategories(_doc, configuration.ElementApplyFilter, configuration.UrlParameter));
            var elements = new GetElementService(_uiApp.ActiveUIDocument).GetElements(configuration.ElementApplyFilter);
            Assert.Equal(4, elements.Count);

            var generator = new RecordingGenerator();
            var results = new ResultService();
            // Execute is expected to return 2: the first door and its same-link twin get the one
            // new image, the blank-link door is skipped, and the fourth door keeps its image.
            Assert.Equal(2, new QrCodeService(_doc, generator, results).Execute(elements, configuration));

            // one image of the link for both doors (case and spaces aside), none for the blank link, the old one kept
            Assert.Equal(new[] { "https://example.com/doors/1" }, generator.Contents);
            Assert.Equal(new[] { 4 }, generator.PixelsPerModule);
            var image = (ImageType)_doc.GetElement(first.LookupParameter("QR code").AsElementId());
            Assert.StartsWith("QR_", image.Name);
            Assert.Equal(image.Id, sameLink.LookupParameter("QR code").AsElementId());
            Assert.Equal(ElementId.InvalidElementId, noLink.LookupParameter("QR code").AsElementId());
            Assert.Equal(oldImage.Id, withImage.LookupParameter("QR code").AsElementId());
            // One result item, a warning, is expected; which door raises it is not asserted.
            Assert.Equal(ResultItemType.Warning, Assert.Single(results.Items).Type);
        }

        [Fact]
        public void AnImageOfTheTypeIsWrittenByTheFirstDoorOfEachType()
        {
            // With this type parameter GetParameters returns two image parameters, so the one that
            // is not an instance parameter is picked below.
            _doorType.AddParameter("Type QR code", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Image);
            Door("https://example.com/a");
            Door("https://example.com/b");
            new ParameterService().GetParameters(_doc, out var imageParameters, out var urlParameters);
            var configuration = new Configuration
            {
                ImageParameter = imageParameters.Single(p => !p.IsInstanceParameter),
                UrlParameter = Assert.Single(urlParameters),
            };
            var elements = new GetElementService(_uiApp.ActiveUIDocument).GetElements(configuration.ElementApplyFilter)
                .OfType<FamilyInstance>().Cast<Element>().ToList();
            var generator = new RecordingGenerator();

            // Both doors share one type, so only the first door's link is encoded and its image
            // written to the type; the second link never reaches the generator.
            Assert.Equal(1, new QrCodeService(_doc, generator, new ResultService()).Execute(elements, configuration));
            Assert.Equal(new[] { "https://example.com/a" }, generator.Contents);
            Assert.NotEqual(ElementId.InvalidElementId, _doorType.LookupParameter("Type QR code").AsElementId());
        }

        [Theory]
        [InlineData("https://example.com", 2)]
        [InlineData("https://пример.рф/двери?id=42", 3)]
        [InlineData("https://example.com/a-long-link-that-needs-a-larger-version-of-the-symbol-with-version-information-and-two-groups-of-blocks/0123456789012345678901234567890123456789", 9)]
        public void TheSymbolOfTheEncoderIsReadBackAsTheLink(string content, int version)
        {
            // GetVersion is expected to give 2 for the short link, 3 for the Cyrillic one and 9
            // for the long one; in the QR standard, version 9 also carries version information.
            Assert.Equal(version, QrDataEncoder.GetVersion(content));
            var modules = new QrMatrixBuilder(version).Build(QrDataEncoder.Encode(content, version));
            Assert.Equal(QrVersionTables.GetSize(version), modules.GetLength(0));

            Assert.Equal(content, Read(modules));
        }

        private FamilyInstance Door(string link)
        {
            var door = _doc.Create.NewFamilyInstance(XYZ.Zero, _doorType, StructuralType.NonStructural);
            door.AddParameter("Link", StorageType.String, link, SpecTypeId.String.Url);
            door.AddParameter("QR code", StorageType.ElementId, ElementId.InvalidElementId, SpecTypeId.Reference.Image);
            return door;
        }

        /// <summary>
        /// The symbol as a grey image (4 pixels a module, the quiet zone of 4 modules), read by ZXing
        /// </summary>
        private static string Read(bool[,] modules)
        {
            // Each module becomes a 4x4 block, with 4 blank modules on every side: a 25-module
            // symbol (version 2) gives an image (25 + 8) * 4 = 132 pixels square.
            const int scale = 4;
            var size = (modules.GetLength(0) + 8) * scale;
            // Gray8 holds one byte a pixel, so the buffer starts all white at 255 and dark modules
            // are set to 0.
            var pixels = Enumerable.Repeat((byte)255, size * size).ToArray();
            for (var x = 0; x < modules.GetLength(0); x++)
            {
                for (var y = 0; y < modules.GetLength(1); y++)
                {
                    if (!modules[x, y])
                        continue;
                    // i walks the block's 16 pixels: row (y + 4) * 4 + i / 4 and column (x + 4) *
                    // 4 + i % 4, so modules[x, y] is column x, row y; module (0, 0) with i = 5
                    // lands at row 17, column 17.
                    for (var i = 0; i < scale * scale; i++)
                        pixels[((y + 4) * scale + i / scale) * size + (x + 4) * scale + i % scale] = 0;
                }
            }

            var source = new RGBLuminanceSource(pixels, size, size, RGBLuminanceSource.BitmapFormat.Gray8);
            // decode returns null when it finds no symbol, and the next assertion turns that into
            // a failure.
            var result = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)));
            Assert.NotNull(result);
            return result.Text;
        }

        /// <summary>
        /// Records each content and pixel size asked for and returns the content's UTF-8 bytes as
        /// the image data, so no PNG is drawn.
        /// </summary>
        private sealed class RecordingGenerator : IQrCodeGenerator
        {
            public List<string> Contents { get; } = new List<string>();

            public List<int> PixelsPerModule { get; } = new List<int>();

            public byte[] CreatePngImage(string content, int pixelsPerModule)
            {
                Contents.Add(content);
                PixelsPerModule.Add(pixelsPerModule);
                return Encoding.UTF8.GetBytes(content);
            }
        }
    }
}
