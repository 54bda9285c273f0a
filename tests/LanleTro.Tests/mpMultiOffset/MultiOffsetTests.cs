/*
 * Tests the multi-offset job as its window runs it. SelectionUtils picks the source curves from
 * the editor's answer, and OffsetDistanceParser turns the typed text into distances. OffsetService
 * then adds offsets of every source curve to the drawing. The parser splits distances into running
 * ones per side and absolute ones, and Distances merges them without repeats.
 */
namespace LanleTro.Tests.mpMultiOffset
{
    using System;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpMultiOffset.Parsing;
    using global::mpMultiOffset.Services;
    using global::mpMultiOffset.Utils;
    using LanleTro.Tests.ApiLibrary;
    using Xunit;

    /// <summary>
    /// The command opens its window first (WPF, which doesn't run here), so the job is run as the window runs
    /// it: the curves the command selects, the text typed into the window through the parser, and Apply
    /// through the offset service.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class MultiOffsetTests
    {
        [Fact]
        public void SelectedCurvesAreOffsetByTheTypedDistancesOnTheirLayerAndColour()
        {
            var doc = Application.DocumentManager.Add("multi-offset.dwg");
            var db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // The line's colour index 3 is checked again on its offsets.
                var line = new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0)) { Color = Color.FromColorIndex(ColorMethod.ByAci, 3) };
                var circle = new Circle(new Point3d(0, 50, 0), Vector3d.ZAxis, 10);
                var text = new DBText { Position = new Point3d(0, 100, 0), TextString = "not a curve" };
                foreach (var e in new Entity[] { line, circle, text })
                {
                    space.AppendEntity(e);
                    tr.AddNewlyCreatedDBObject(e, true);
                }

                tr.Commit();
            }

            // "all" picks the text too; the selection filter keeps the curves only.
            doc.Editor.Answers.Enqueue("all");
            var sources = SelectionUtils.GetSourceEntities(doc);
            Assert.Equal(2, sources.Count);

            // "2 3 =-4" gives the running distances 2 and 2 + 3 = 5 on one side and the absolute 4
            // on the other.
            new OffsetService().AddOffsetsToDrawing(doc, sources, new OffsetDistanceParser().Parse("2 3 =-4"));

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var entities = space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
                // The originals are left out: the line at y = 0 and the circle of radius 10.
                var lines = entities.OfType<Line>().Where(l => l.StartPoint.Y != 0).ToList();
                var circles = entities.OfType<Circle>().Where(c => c.Radius != 10).ToList();

                // 2 and 2 + 3 to one side, 4 to the other.
                var side = Math.Sign(lines.Single(l => Math.Abs(l.StartPoint.Y) == 2).StartPoint.Y);
                Assert.Equal(new[] { -4.0 * side, 2.0 * side, 5.0 * side }.OrderBy(y => y), lines.Select(l => l.StartPoint.Y).OrderBy(y => y));
                Assert.All(lines, l => Assert.Equal(100, l.Length, 6));
                Assert.All(lines, l => Assert.Equal(3, l.ColorIndex));
                Assert.Equal(3, circles.Count);
                // Only how far each radius moved is checked, by 2, 4 and 5, not the direction.
                Assert.Equal(new[] { 2.0, 4.0, 5.0 }, circles.Select(c => Math.Abs(c.Radius - 10)).OrderBy(r => r));
                Assert.Single(entities.OfType<DBText>());
            }
        }

        [Theory]
        [InlineData("5 -3 5 -3", new[] { 5.0, 10.0 }, new[] { -3.0, -6.0 }, new double[0], new double[0])]
        [InlineData("5 =20 5", new[] { 5.0, 10.0 }, new double[0], new[] { 20.0 }, new double[0])]
        [InlineData("- 5 + 2", new[] { 2.0 }, new[] { -5.0 }, new double[0], new double[0])]
        [InlineData("2,5;1.5\t=-0,5", new[] { 2.5, 4.0 }, new double[0], new double[0], new[] { -0.5 })]
        [InlineData("0 x 5 -", new[] { 5.0 }, new double[0], new double[0], new double[0])]
        public void DistancesAddUpPerSideAndAbsoluteOnesStandAlone(
            string text, double[] positive, double[] negative, double[] absolutePositive, double[] absoluteNegative)
        {
            var distances = new OffsetDistanceParser().Parse(text);

            Assert.Equal(positive, distances.Positive);
            Assert.Equal(negative, distances.Negative);
            Assert.Equal(absolutePositive, distances.AbsolutePositive);
            Assert.Equal(absoluteNegative, distances.AbsoluteNegative);
        }

        [Fact]
        public void TheSameDistanceTypedTwiceOffsetsOnce()
        {
            // The running 5 and the absolute 5 are the same distance, as are -5 and =-5, so two
            // distances remain.
            var distances = new OffsetDistanceParser().Parse("5 =5 =5 -5 =-5");

            Assert.Equal(new[] { -5.0, 5.0 }, distances.Distances.OrderBy(d => d));
        }
    }
}
