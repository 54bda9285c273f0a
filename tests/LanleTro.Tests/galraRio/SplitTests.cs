/*
 * These tests drive the split through its context directly, with no window. Model builds the
 * application, a document with an active plan view, and sets the static hook; each test adds
 * levels and one wall or column. The element ids are queued so that the selection returns them
 * when Split picks. Results are then read back from the document, either as the wall's base and
 * top constraints or as the sorted end heights of the columns.
 */
namespace LanleTro.Tests.galraRio
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using global::galraRio.Context;
    using global::galraRio.Enums;
    using global::galraRio.Wrappers;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The collection keeps these tests from running in parallel with others that set the same
    /// static application hook.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class SplitTests
    {
        /// <summary>
        /// The command's window (WPF, which can't open here) only sets up the split; after it closes with "Split" the
        /// command picks the walls and columns and splits them through the window's context, as here.
        /// </summary>
        [Fact]
        public void WallIsSplitByTheCheckedLevel()
        {
            var (uiApp, doc) = Model();
            var l1 = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var l2 = doc.AddElement(new Level { Name = "L2", Elevation = 10 });
            var l3 = doc.AddElement(new Level { Name = "L3", Elevation = 20 });
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), l1.Id, false);
            // The wall rises from L1 to L3, so L2 falls inside it.
            wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(l3.Id);

            var context = new MainContext(uiApp);
            context.Levels.Single(l => l.Name == "L2").IsChecked = true;
            // The queued ids are what the selection returns when Split picks elements.
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new List<ElementId> { wall.Id });
            context.Split();

            var walls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>().ToList();
            Assert.Equal(2, walls.Count);
            // The original wall keeps the lower part, now ending at L2; the new wall takes L2 to
            // L3.
            Assert.Equal(l2.Id, wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
            var upper = walls.Single(w => w.Id != wall.Id);
            Assert.Equal(l2.Id, upper.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId());
            Assert.Equal(l3.Id, upper.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId());
        }

        /// <summary>
        /// A wall with both ends on one level is as high as its top offset above its base offset: 4 - 1 = 3 ft, so
        /// the offsets of a split may take away less than 3 ft of it, not more.
        /// </summary>
        [Fact]
        public void OffsetsMayNotCollapseAWallBetweenOffsetsOfOneLevel()
        {
            var (_, doc) = Model();
            var l1 = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), l1.Id, false);
            wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(l1.Id);
            wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(1.0);
            wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(4.0);

            var wrapper = new WallWrapper(wall);

            // The wall is 3 ft high: taking 2 ft leaves 1 ft and is allowed, 4 ft is too much, and
            // taking all 3 ft is refused as well.
            Assert.True(wrapper.CanIncreaseOffsets(-2, 0));
            Assert.False(wrapper.CanIncreaseOffsets(-4, 0));
            Assert.False(wrapper.CanIncreaseOffsets(0, 3));
        }

        /// <summary>
        /// Exact height 3 ft of a 10 ft column, remainder at the bottom: the cuts 3, 6, 9 go down by the shortfall 2.
        /// </summary>
        [Theory]
        [InlineData(RemainderOffset.ToTop, new[] { 0.0, 3, 6, 9, 10 })]
        [InlineData(RemainderOffset.ToBottom, new[] { 0.0, 1, 4, 7, 10 })]
        [InlineData(RemainderOffset.ToMiddle, new[] { 0.0, 3, 4, 7, 10 })]
        public void ColumnIsCutIntoPartsOfExactHeightWithTheRemainderWhereChosen(RemainderOffset remainder, double[] expectedZ)
        {
            // 914.4 mm is 3 ft, and 10 = 3 × 3 + 1. ToTop leaves the 1 ft part at the top.
            // ToBottom shifts every cut down by 2 ft. ToMiddle cuts at 3 and 4, which puts the 1
            // ft part second from the bottom.
            SplitColumn(new ExactHeightContext { ExactHeight = 914.4, RemainderOffset = remainder }, out var doc);
            Assert.Equal(expectedZ, ColumnLevels(doc));
        }

        [Fact]
        public void ColumnIsCutIntoEvenPartsNoHigherThanTheMaximumOrIntoTheCount()
        {
            SplitColumn(new MaximumHeightContext { MaximumHeight = 914.4 }, out var doc);
            // A 3 ft maximum needs four parts for 10 ft, so each part is 2.5 ft. A count of 2
            // gives two parts of 5 ft.
            Assert.Equal(new[] { 0, 2.5, 5, 7.5, 10 }, ColumnLevels(doc));
            SplitColumn(new CountContext { Count = 2 }, out doc);
            Assert.Equal(new[] { 0.0, 5, 10 }, ColumnLevels(doc));
        }

        private static void SplitColumn(IPartContext partContext, out Document doc)
        {
            var (uiApp, document) = Model();
            doc = document;
            var level = doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            var symbol = doc.AddElement(new FamilySymbol { Name = "Column", Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralColumns) });
            var column = doc.Create.NewFamilyInstance(Line.CreateBound(XYZ.Zero, new XYZ(0, 0, 10)), symbol, level, StructuralType.Column);
            // The column is made splittable and given zero base and top level offsets as length
            // parameters.
            column.CanSplit = true;
            column.AddParameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, StorageType.Double, 0.0, SpecTypeId.Length);
            column.AddParameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, StorageType.Double, 0.0, SpecTypeId.Length);

            // Wall splitting is turned off, and the part context chosen decides where the column
            // is cut.
            var context = new MainContext(uiApp) { SplitWalls = false };
            context.CurrentContext = partContext;
            uiApp.ActiveUIDocument.Selection.Picks.Enqueue(new List<ElementId> { column.Id });
            context.Split();
        }

        /// <summary>
        /// The end heights are rounded to six decimals so that float noise doesn't split equal
        /// values; Distinct then lists each cut shared by two parts only once.
        /// </summary>
        private static double[] ColumnLevels(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Select(c => ((LocationCurve)c.Location).Curve)
                .SelectMany(c => new[] { c.GetEndPoint(0).Z, c.GetEndPoint(1).Z })
                .Select(z => System.Math.Round(z, 6))
                .Distinct().OrderBy(z => z).ToArray();

        private static (UIApplication UiApp, Document Doc) Model()
        {
            var uiApp = new UIApplication(new Application());
            var doc = new Document(uiApp.Application);
            uiApp.SetActiveDocument(doc).ActiveView = doc.AddElement(new ViewPlan { Name = "Plan" });
            RenbeRia.ModPlus.UiApplication = uiApp;
            return (uiApp, doc);
        }
    }
}
