namespace LanleTro.Tests.mpSlope
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using global::mpSlope;
    using global::mpSlope.Enum;
    using global::mpSlope.Model;
    using global::mpSlope.Settings;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using ModPlusAPI.Contexts;
    using Xunit;

    /// <summary>
    /// The command opens its settings window first (WPF, which doesn't run here); the settings it would choose
    /// are set as the window sets them, and the drawing is run by the pattern creator as the command runs it.
    /// Keywords come from the language file, so a small one is written.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class SlopeTests
    {
        [Fact]
        public void StandardPatternDrawsLongAndShortStrokesBetweenTheCurvesAsOneGroup()
        {
            var strokes = Draw(PatternType.Standard, out var doc, out var group);

            // The top line is parted into 100 / 10 points, evenly, the first one the start that only anchors the
            // rest: strokes at 100 / 9 apart, perpendicular to the line; 20 - 5 long and 50 % of 20 short, in turn.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => Math.Round(i * 100.0 / 9, 6)), strokes.Select(s => Math.Round(s.StartPoint.X, 6)));
            Assert.All(strokes, s => Assert.Equal(s.StartPoint.X, s.EndPoint.X, 6));
            Assert.All(strokes, s => Assert.Equal(0, s.StartPoint.Y, 6));
            Assert.Equal(strokes.Select((s, i) => i % 2 == 0 ? 15.0 : 10.0), strokes.Select(s => Math.Round(s.Length, 6)));
            Assert.Equal(strokes.Select(s => s.ObjectId).OrderBy(id => id), group.OrderBy(id => id));
        }

        [Theory]
        [InlineData(PatternType.Cliff, "LLLLLLLLL")]
        [InlineData(PatternType.Mining, "LSSLSSLSS")]
        public void PatternTypeChoosesWhichStrokesAreShort(PatternType type, string expected)
        {
            var strokes = Draw(type, out _, out _);

            Assert.Equal(expected, string.Concat(strokes.Select(s => Math.Round(s.Length, 6) == 15 ? 'L' : 'S')));
        }

        [Fact]
        public void ReinforcedPatternPutsACircleOnEachShortStroke()
        {
            var strokes = Draw(PatternType.Reinforced, out var doc, out _);

            using var tr = doc.Database.TransactionManager.StartTransaction();
            var circles = Space(doc, tr).OfType<Circle>().ToList();
            var shortStrokes = strokes.Where(s => Math.Round(s.Length, 6) == 10).ToList();
            Assert.Equal(4, shortStrokes.Count);

            // One step past the short stroke's end, no further than the long stroke's: 10 + 10 > 15, so at 15.
            Assert.Equal(shortStrokes.Select(s => new Point3d(s.StartPoint.X, -15, 0)), circles.Select(c => c.Center).OrderBy(p => p.X));
            Assert.All(circles, c => Assert.Equal(10.0 / 30, c.Radius, 6));
        }

        [Fact]
        public void RetainingPatternDrawsTaperedPolylines()
        {
            Draw(PatternType.Retaining, out var doc, out _);

            using var tr = doc.Database.TransactionManager.StartTransaction();
            var polylines = Space(doc, tr).OfType<Polyline>().ToList();
            Assert.Equal(9, polylines.Count);
            Assert.All(polylines, p =>
            {
                Assert.Equal(3, p.NumberOfVertices);
                Assert.Equal(2.5, p.GetStartWidthAt(0), 6);
                Assert.Equal(2.45, p.GetEndWidthAt(0), 6);
                Assert.Equal(0, p.GetEndWidthAt(1), 6);
            });
        }

        [Fact]
        public void MovingAMiddleLineSpreadsTheLinesOnEachSideEvenlyAlongTheBottom()
        {
            // Lines 1 and 5 picked, line 3 the middle one, its bottom moved to x = 200 / 9 (under line 2).
            var strokes = Draw(PatternType.Cliff, out _, out _, "11.111111,-10", "55.555556,-10", "33.333333,-10", "22.222222,-20");

            var x = Enumerable.Range(1, 9).Select(i => i * 100.0 / 9).ToArray();
            var bottoms = new[] { x[0], (x[0] + x[1]) / 2, x[1], (x[1] + x[4]) / 2, x[4], x[5], x[6], x[7], x[8] };
            Assert.All(strokes.Select((s, i) => (Stroke: s, Bottom: bottoms[i])), t =>
                Assert.Equal((t.Bottom - t.Stroke.StartPoint.X) / 20, (t.Stroke.EndPoint.X - t.Stroke.StartPoint.X) / -t.Stroke.EndPoint.Y, 6));
        }

        [Fact]
        public void TurningToDotModeAfterPickingTheFirstLineTakesTheLinesInsideToThePoint()
        {
            // Line 1 picked in middle line mode, then the dot mode keyword and line 3: lines 2 and 3 go to x = 25.
            var strokes = Draw(PatternType.Cliff, out _, out _, "11.111111,-10", "D", "33.333333,-10", "25,-20");

            var x = Enumerable.Range(1, 9).Select(i => i * 100.0 / 9).ToArray();
            var bottoms = new[] { x[0], 25, 25, x[3], x[4], x[5], x[6], x[7], x[8] };
            Assert.Equal(bottoms.Select(b => Math.Round(b, 6)), strokes.Select(s => Math.Round(s.StartPoint.X + ((s.EndPoint.X - s.StartPoint.X) * 20 / -s.EndPoint.Y), 6)));
        }

        /// <summary>
        /// The colours that the settings window picks (stored as new colour data, which makes its view model
        /// refresh the swatches' brushes) colour the strokes: the long ones in the main lines' colour, the short ones
        /// in the secondary lines'. The view model's constructor needs the window (WPF): the handler by which it
        /// follows the configuration is attached as the constructor attaches it.
        /// </summary>
        [Fact]
        public void StrokesAreDrawnInTheColoursOfTheSettings()
        {
            var settings = Settings(PatternType.Standard);
            var viewModel = (SettingsViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SettingsViewModel));
            viewModel.OnConfigurationPropertyChanged += (EventHandler<PropertyChangedEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<PropertyChangedEventArgs>), viewModel, "SettingsViewModel_OnConfigurationPropertyChanged");
            typeof(ConfigurationsContextCore<PatternSettings>).GetField("_suppressSelectionSaving", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(viewModel, true);
            viewModel.Configuration = settings;
            var refreshed = new List<string>();
            viewModel.PropertyChanged += (_, e) => refreshed.Add(e.PropertyName);
            var main = Color.FromRgb(200, 30, 30);
            var secondary = Color.FromColorIndex(ColorMethod.ByAci, 3);

            settings.MainLineColor = new ColorData(main);
            settings.SecondaryLineColor = new ColorData(secondary);
            var strokes = Draw(settings, out _, out _);

            Assert.Equal(new[] { "MainLineBrush", "SecondaryLineBrush" }, refreshed);
            Assert.Equal(strokes.Select((s, i) => i % 2 == 0 ? main : secondary), strokes.Select(s => s.Color));
        }

        private static List<Line> Draw(PatternType type, out Document doc, out ObjectId[] group, params string[] edit) =>
            Draw(Settings(type), out doc, out group, edit);

        /// <summary>
        /// Draws a pattern between a top line (0,0)-(100,0) and a bottom line (0,-20)-(100,-20) with a step of 10,
        /// the long strokes 5 short of the bottom, the short ones half as long as the distance, taking the first
        /// preview with the given edits and the strokes' direction as drawn; gives the strokes along the top line.
        /// </summary>
        private static List<Line> Draw(PatternSettings settings, out Document doc, out ObjectId[] group, params string[] edit)
        {
            doc = Application.DocumentManager.Add("slope.dwg");
            var db = doc.Database;
            ObjectId top, bottom;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                top = space.AppendEntity(new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0)));
                tr.AddNewlyCreatedDBObject(top.GetObject(OpenMode.ForRead), true);
                bottom = space.AppendEntity(new Line(new Point3d(0, -20, 0), new Point3d(100, -20, 0)));
                tr.AddNewlyCreatedDBObject(bottom.GetObject(OpenMode.ForRead), true);
                tr.Commit();
            }

            CurrentSettings.PatternSettings = settings;
            CurrentSettings.NonConfigurationSettings.IsCurveSelectPartMode = true;
            CurrentSettings.NonConfigurationSettings.IsDotPreviewEditMode = false;

            // top curve, bottom curve, the edits, no more editing (Enter), keep the direction (Enter), then Esc at the next top curve
            foreach (var answer in new[] { top.Handle.ToString(), bottom.Handle.ToString() }.Concat(edit).Concat(new[] { string.Empty, string.Empty }))
                doc.Editor.Answers.Enqueue(answer);

            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "sl-SL.xml"),
                "<ModPlus><mpSlope><msg7>Part</msg7><msg8>Whole</msg8><msg9>Settings</msg9><msg10>Dot</msg10><msg11>Middle</msg11></mpSlope>" +
                "<Common><yes>Yes</yes><no>No</no></Common></ModPlus>");
            try
            {
                Language.SetCurrentLanguage("sl-SL");
                Assert.False(new PatternCreator().CreateSlopePattern());
            }
            finally
            {
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var groups = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                group = groups.Count == 0 ? Array.Empty<ObjectId>() : ((Group)tr.GetObject(groups.GetAt("*A0"), OpenMode.ForRead)).GetAllEntityIds();
                var sources = new[] { top, bottom };
                return Space(doc, tr).OfType<Line>().Where(l => !sources.Contains(l.ObjectId)).OrderBy(l => l.StartPoint.X).ToList();
            }
        }

        private static PatternSettings Settings(PatternType type) => new PatternSettings
        {
            PatternType = type,
            PatternGroupingType = PatternGroupingType.Group,
            PatternStep = 10,
            BottomOffset = 5,
            BottomOffsetAbsolute = true,
            ShortMarkLength = 50,
            ShortMarkLengthAbsolute = false,
        };

        private static IEnumerable<Entity> Space(Document doc, Transaction tr) =>
            ((BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
    }
}
