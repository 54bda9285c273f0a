namespace LanleTro.Tests.calsaNex
{
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::calsaNex.Enums;
    using global::calsaNex.Model;
    using LanleTro.Tests.Revit;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), whose view model takes the window: the tests go
    /// through the sheet groups the view model fills, with the numbers its preview gives them, as its apply button
    /// and its drop of a moved sheet do.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class SheetRenumberingTests
    {
        [Fact]
        public void NewNumbersNamesAndTheGroupsCountGoToTheSheetsEvenWhereTheyTradeNumbers()
        {
            var doc = new Document(new Application());
            var sheets = new[] { ("1", "Plan"), ("2", "Section"), ("3", "Details") }.Select(s => Sheet(doc, s.Item1, s.Item2)).ToList();
            var group = Group(sheets);

            // the preview in a row from 2: "1" takes "2", which the second sheet has until it takes "3"
            var items = group.SubItems.OfType<BrowserSheet>().ToList();
            for (var i = 0; i < items.Count; i++)
            {
                items[i].SheetNumber = $"A-{i + 2}";
                items[i].SetSheetsCountParameterName = "Sheets";
            }

            items[2].SheetName = "Details 1:5";
            var result = new ResultService();
            group.ApplyRenumbering(doc, false, true, CountToParameterVariant.ToLastSheet, result);

            Assert.Equal(new[] { "A-2", "A-3", "A-4" }, sheets.Select(s => s.SheetNumber));
            Assert.Equal("Details 1:5", sheets[2].Name);
            Assert.Equal(new[] { string.Empty, string.Empty, "3" }, sheets.Select(s => s.LookupParameter("Sheets").AsString()));
            Assert.Equal(3, result.Items.Count);
            Assert.All(items, s => Assert.False(s.IsChanged));
        }

        [Fact]
        public void ASheetMovedInSwapModeTakesTheNumberOfItsNewPlace()
        {
            var doc = new Document(new Application());
            var sheets = new[] { "1", "2", "3" }.Select(n => Sheet(doc, n, "Sheet " + n)).ToList();
            var group = Group(sheets);
            group.SaveSheetNumbersToCachedList();

            // the third sheet dropped before the first
            group.SubItems.Move(2, 0);
            Assert.True(group.SwapRenumber(doc));

            Assert.Equal(new[] { "2", "3", "1" }, sheets.Select(s => s.SheetNumber));
            Assert.Equal(new[] { "1", "2", "3" }, group.SubItems.OfType<BrowserSheet>().Select(s => s.InitSheetNumber));
        }

        private static ViewSheet Sheet(Document doc, string number, string name)
        {
            var sheet = doc.AddElement(new ViewSheet { Name = name, SheetNumber = number });
            sheet.AddParameter("Sheets", StorageType.String, string.Empty);
            return sheet;
        }

        private static BrowserSheetGroup Group(System.Collections.Generic.IEnumerable<ViewSheet> sheets)
        {
            var group = new BrowserSheetGroup("All", null, 0);
            foreach (var sheet in sheets)
                group.SubItems.Add(new BrowserSheet(sheet, group));
            return group;
        }
    }
}
