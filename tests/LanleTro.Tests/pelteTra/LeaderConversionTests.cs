/*
 * Tests the conversion of texts, shelf lines, leader lines and arrowheads in an AutoCAD drawing
 * into multileaders. The first two tests call PluginStarter's private ConvertSelection by
 * reflection with the ids of the objects, then read the current space back to see what was
 * replaced and what was built. The others call LeaderRecognizer directly through Recognize and
 * inspect the recognized leaders and the texts left unrecognized. Add commits each entity in its
 * own transaction, so the drawing is complete before conversion or recognition opens another one.
 * The five-segment test changes the stored user settings and writes the saved ones back in a
 * finally block.
 */
namespace LanleTro.Tests.pelteTra
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::pelteTra;
    using global::pelteTra.Enums;
    using global::pelteTra.Model;
    using global::pelteTra.Utils;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI.Services;
    using Xunit;

    /// <summary>
    /// The command opens its settings window before it asks for objects, so its job is run here
    /// from there on: the conversion of the chosen objects, the recognizer and the builder it calls.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class LeaderConversionTests
    {
        [Fact]
        public void TextOnAShelfWithALeaderLineAndAFilledArrowBecomesAMultileader()
        {
            var doc = Application.DocumentManager.Add("pelteTra.dwg");
            var db = doc.Database;
            // The text stands 1 unit above the shelf and 5 units right of the shelf's left end,
            // where the leader line lands.
            var text = Add(db, new DBText { Position = new Point3d(10, 1, 0), Height = 2.5, TextString = "A-1" });
            var shelf = Add(db, new Line(new Point3d(5, 0, 0), new Point3d(20, 0, 0)));
            var line = Add(db, new Line(new Point3d(0, -10, 0), new Point3d(5, 0, 0)));
            // A filled triangle with its point at the leader's tip, 2.5 long along the leader
            // line's direction.
            var arrow = Add(db, Arrowhead(new Point3d(0, -10, 0), new Vector3d(5, 10, 0), 2.5));
            // An unrelated line that must survive the conversion.
            var other = Add(db, new Line(new Point3d(100, 100, 0), new Point3d(110, 100, 0)));

            var starter = new PluginStarter();
            // ConvertSelection is private, so it is called by reflection with every id, including
            // the unrelated line.
            typeof(PluginStarter).GetMethod("ConvertSelection", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(starter, new object[] { new[] { text, shelf, line, arrow, other } });

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var entities = space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
                var mLeader = Assert.Single(entities.OfType<MLeader>());

                // the sources are replaced; the line far away stays
                Assert.Equal(new[] { other }, entities.OfType<Line>().Select(l => l.ObjectId));
                Assert.Empty(entities.OfType<DBText>());
                Assert.Empty(entities.OfType<Solid>());

                Assert.Equal("A-1", mLeader.MText.Contents);
                Assert.Equal(2.5, mLeader.TextHeight);
                Assert.Equal(1, mLeader.LeaderLineCount);
                // The first vertex is the tip at the arrow and the last is the landing on the
                // shelf.
                Assert.Equal(new Point3d(0, -10, 0), mLeader.GetFirstVertex(0));
                Assert.Equal(new Point3d(5, 0, 0), mLeader.GetLastVertex(0));
                // the shelf runs from the landing to the text, less the landing gap
                Assert.True(mLeader.EnableDogleg);
                // The text's X of 10 minus the landing's X of 5 gives 5; the landing gap is taken
                // off that.
                Assert.Equal(10 - 5 - mLeader.LandingGap, mLeader.GetDoglegLength(0), 9);
                // a filled triangle pointing at the tip is the default arrow, sized by its length
                Assert.True(mLeader.ArrowSymbolId.IsNull);
                // The size comes from the triangle's 2.5 length.
                Assert.Equal(2.5, mLeader.ArrowSize, 9);
                Assert.Equal(TextAttachmentType.AttachmentBottomLine, mLeader.TextAttachmentType);
            }

            // The editor reports the number of leaders converted, here ": 1".
            Assert.Contains(doc.Editor.Messages, m => m.EndsWith(": 1"));
        }

        [Fact]
        public void LeaderLineOfFiveSegmentsIsConvertedWhenTheSettingsAllowFive()
        {
            var doc = Application.DocumentManager.Add("pelteTra-five.dwg");
            var db = doc.Database;
            var ids = new List<ObjectId>
            {
                Add(db, new DBText { Position = new Point3d(10, 1, 0), Height = 2.5, TextString = "Z" }),
                Add(db, new Line(new Point3d(5, 0, 0), new Point3d(20, 0, 0)))
            };
            var polyline = new Polyline();
            // Six vertices make five segments in a zigzag that ends at the landing (5, 0).
            var vertices = new[] { new Point2d(-40, -10), new Point2d(-30, -20), new Point2d(-20, -10), new Point2d(-10, -20), new Point2d(0, -10), new Point2d(5, 0) };
            for (var i = 0; i < vertices.Length; i++)
                polyline.AddVertexAt(i, vertices[i], 0, 0, 0);
            ids.Add(Add(db, polyline));
            var convert = typeof(PluginStarter).GetMethod("ConvertSelection", BindingFlags.NonPublic | BindingFlags.Instance);
            var service = new UserSettingsService(ModPlusConnector.Instance.Name);
            // The saved settings are kept so that the finally block can write them back.
            var saved = service.Get<UserSettings>();

            // at most 4 segments by default: the leader stays as it is
            convert.Invoke(new PluginStarter(), new object[] { ids.ToArray() });
            Assert.EndsWith(": 0", doc.Editor.Messages[0]);

            // the settings window's count, saved on Continue as ShowSettings does
            var context = new SettingsContext(saved.Clone());
            context.Settings.MaxSegmentsPerLine = 5;
            service.Set(context.Settings);
            try
            {
                // Cleared so that Messages[0] is the report of the second run.
                doc.Editor.Messages.Clear();
                convert.Invoke(new PluginStarter(), new object[] { ids.ToArray() });
            }
            finally
            {
                // Written back whether or not the conversion throws, so later tests see the saved
                // settings.
                service.Set(saved);
            }

            Assert.EndsWith(": 1", doc.Editor.Messages[0]);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var mLeader = Assert.Single(space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<MLeader>());
                // All six vertices of the polyline are kept in the leader line.
                Assert.Equal(6, mLeader.VerticesCount(0));
            }
        }

        [Fact]
        public void TextUnderTheShelfJoinsTheLeaderOnlyWhenSearched()
        {
            var doc = Application.DocumentManager.Add("pelteTra-under.dwg");
            var db = doc.Database;
            Add(db, new DBText { Position = new Point3d(10, 1, 0), Height = 2.5, TextString = "TOP" });
            // The second text sits 3.5 below the shelf: its 2.5 height plus 1 of gap.
            Add(db, new DBText { Position = new Point3d(10, -3.5, 0), Height = 2.5, TextString = "BOTTOM" });
            Add(db, new Line(new Point3d(5, 0, 0), new Point3d(20, 0, 0)));
            Add(db, new Line(new Point3d(0, -10, 0), new Point3d(5, 0, 0)));

            var leaders = Recognize(db, new UserSettings { IsTextUnderShelfSearched = true }, out var unrecognized);
            var leader = Assert.Single(leaders);
            Assert.Empty(unrecognized);
            // The two texts are joined with \P, the MText paragraph break, top text first.
            Assert.Equal("TOP\\PBOTTOM", leader.Contents);
            Assert.Equal(TextAttachmentType.AttachmentBottomOfTopLine, leader.Attachment);
            // Both texts, the shelf and the leader line are replaced.
            Assert.Equal(4, leader.ReplacedEntities.Count);

            leader = Assert.Single(Recognize(db, new UserSettings { IsTextUnderShelfSearched = false }, out unrecognized));
            Assert.Equal("TOP", leader.Contents);
            // With the search off, the lower text belongs to no leader and is reported as
            // unrecognized.
            Assert.Equal(UnrecognizedTextReason.NoLeader, Assert.Single(unrecognized).Reason);
        }

        [Fact]
        public void LeaderWithoutShelfLandsOnTheNearestSideOfTheText()
        {
            var doc = Application.DocumentManager.Add("pelteTra-noshelf.dwg");
            var db = doc.Database;
            Add(db, new DBText { Position = new Point3d(10, 0, 0), Height = 2.5, TextString = "LEFT" });
            // a broken line of two segments ending just left of the text
            var polyline = new Polyline();
            polyline.AddVertexAt(0, new Point2d(-10, -10), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(0, -10), 0, 0, 0);
            // The polyline ends at (8, 1), 2 units left of the text's insertion point at X 10.
            polyline.AddVertexAt(2, new Point2d(8, 1), 0, 0, 0);
            Add(db, polyline);

            var leader = Assert.Single(Recognize(db, new UserSettings(), out _));
            Assert.Equal(TextAttachmentType.AttachmentBottomOfTop, leader.Attachment);
            var line = Assert.Single(leader.Lines);
            // The text lies on the right of the line's end.
            Assert.True(line.IsTextOnRight);
            Assert.Equal(new[] { new Point3d(-10, -10, 0), new Point3d(0, -10, 0), new Point3d(8, 1, 0) }, line.Vertices);
            // nothing marks the tip, so the leader gets no arrow
            Assert.Equal("_NONE", line.ArrowBlockName);

            // with broken lines off, a line of two segments is not a leader
            Assert.Empty(Recognize(db, new UserSettings { IsBrokenLinesSearched = false }, out var unrecognized));
            Assert.Equal(UnrecognizedTextReason.NoLeader, Assert.Single(unrecognized).Reason);
        }

        [Fact]
        public void ArrowIsToldByTheBarbsAtTheTip()
        {
            var doc = Application.DocumentManager.Add("pelteTra-barbs.dwg");
            var db = doc.Database;
            Add(db, new DBText { Position = new Point3d(10, 1, 0), Height = 2.5, TextString = "B" });
            Add(db, new Line(new Point3d(5, 0, 0), new Point3d(20, 0, 0)));
            Add(db, new Line(new Point3d(5, -10, 0), new Point3d(5, 0, 0)));
            // two strokes of length 2 at 45 degrees to the leader, from its tip
            var s = 2 / Math.Sqrt(2);
            var barbs = new[]
            {
                Add(db, new Line(new Point3d(5, -10, 0), new Point3d(5 - s, -10 + s, 0))),
                Add(db, new Line(new Point3d(5, -10, 0), new Point3d(5 + s, -10 + s, 0)))
            };

            var leader = Assert.Single(Recognize(db, new UserSettings(), out _));
            var line = Assert.Single(leader.Lines);
            Assert.Equal("_OPEN90", line.ArrowBlockName);
            // The size is the distance between the free ends of the two strokes, 2s, about 2.83.
            Assert.Equal(2 * s, line.ArrowSize.Value, 9);
            // Both strokes are counted as part of the leader and are replaced with it.
            Assert.True(barbs.All(b => leader.ReplacedEntities.Any(e => e.ObjectId == b)));

            // without the arrowhead search the strokes are leader lines of their own, with no arrow
            var plain = Assert.Single(Recognize(db, new UserSettings { IsArrowheadSearched = false }, out _));
            Assert.Equal(2, plain.Lines.Count);
            Assert.All(plain.Lines, l => Assert.Null(l.ArrowBlockName));
            Assert.All(plain.Lines, l => Assert.Equal(new Point3d(5, 0, 0), l.Vertices.Last()));
        }

        /// <summary>
        /// Reads every entity of the current space in one transaction and passes them to a new
        /// recognizer built with the given settings; the transaction is disposed without a commit.
        /// </summary>
        private static List<RecognizedLeader> Recognize(
            Database db, UserSettings settings, out List<(Entity Entity, UnrecognizedTextReason Reason)> unrecognized)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var entities = space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
                return new LeaderRecognizer(settings).Recognize(entities, out unrecognized);
            }
        }

        /// <summary>
        /// A triangle with its point at the tip and its base `length` away along the direction; the
        /// base is length / 3 wide, length / 6 on each side.
        /// </summary>
        private static Solid Arrowhead(Point3d tip, Vector3d direction, double length)
        {
            var along = direction.GetNormal() * length;
            var across = direction.GetNormal().RotateBy(Math.PI / 2, Vector3d.ZAxis) * (length / 6);
            return new Solid(tip, tip + along + across, tip + along - across);
        }

        /// <summary>
        /// Appends the entity to the current space, commits, and returns its id.
        /// </summary>
        private static ObjectId Add(Database db, Entity entity)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                var id = space.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }
    }
}
