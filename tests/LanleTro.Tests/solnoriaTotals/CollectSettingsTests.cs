/*
 * Checks that CollectSettings, built on the plugin's user config file, offers the current
 * drawing's named blocks, its sheets and the other open drawings, and that a block choice saved
 * through SaveToConfigFile comes back in a second instance built on the same UserConfigFileUtils.
 * The drawings are added and the blocks committed before any settings object is built, so the
 * lists the settings read already hold them.
 */
namespace LanleTro.Tests.solnoriaTotals
{
    using System.Linq;
    using global::solnoriaTotals.Contexts;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using Teigha.DatabaseServices;
    using Xunit;

    /// <summary>
    /// The search settings of solnoriaTotals offer the drawing's named blocks, its sheets and the other open
    /// drawings, and keep the chosen blocks for the next time.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class CollectSettingsTests
    {
        [Fact]
        public void SettingsListTheDrawingsBlocksSheetsAndOtherDrawingsAndKeepTheChosenBlocks()
        {
            var other = Application.DocumentManager.Add("other.dwg");
            // The OpenedDocs assertions below expect this drawing, added last, to count as the
            // current one and be left out, while the other drawing stays in.
            var doc = Application.DocumentManager.Add("current.dwg");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForWrite);
                // The name starting with an asterisk is a DWG anonymous-style block name, and the
                // expected list of only A3 and A4 shows that such names are left out of
                // FormatBlocks.
                foreach (var name in new[] { "A3", "A4", "*U1" })
                {
                    var block = new BlockTableRecord { Name = name };
                    blocks.Add(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                }

                // Without the commit, the new block records would be rolled back when the
                // transaction is disposed, and FormatBlocks would be empty.
                tr.Commit();
            }

            var utils = new UserConfigFileUtils(new TestPlugin("solnoriaTotals", SupportedProduct.nanoCAD));
            var settings = new CollectSettings(utils);
            Assert.Equal(new[] { "A3", "A4" }, settings.FormatBlocks.Select(b => b.Name));
            // The single expected sheet is the new drawing's Layout1.
            Assert.Equal(new[] { "Layout1" }, settings.Layouts.Select(l => l.Layout.LayoutName));
            Assert.Contains(settings.OpenedDocs, d => d.Document == other);
            Assert.DoesNotContain(settings.OpenedDocs, d => d.Document == doc);
            // On a first load, with nothing saved yet, both options are expected to be on.
            Assert.True(settings.CollectSheets && settings.SearchInCurrentDrawing);

            settings.FormatBlocks.Single(b => b.Name == "A4").Selected = true;
            settings.UseBlocksAsFormats = true;
            // Both the chosen A4 and the UseBlocksAsFormats flag go through utils, and the second
            // instance below reads them back from the same place.
            settings.SaveToConfigFile();

            var again = new CollectSettings(utils);
            Assert.Equal(new[] { "A4" }, again.FormatBlocks.Where(b => b.Selected).Select(b => b.Name));
            Assert.True(again.UseBlocksAsFormats);
        }
    }
}
