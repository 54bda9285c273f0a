namespace LanleTro.Tests.solnoriaSlope
{
    using System;
    using System.IO;
    using System.Linq;
    using global::solnoriaSlope;
    using global::solnoriaSlope.Enum;
    using global::solnoriaSlope.Model;
    using global::solnoriaSlope.Settings;
    using HostMgd.ApplicationServices;
    using LanleTro.Tests.ApiLibrary;
    using ModPlusAPI;
    using Teigha.Colors;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Xunit;

    /// <summary>
    /// The command opens its settings window first (WPF, which doesn't run here); the settings are set as the
    /// window sets them (the strokes' colours as its colour buttons store them), and the drawing is run by the pattern
    /// creator as the command runs it.
    /// </summary>
    [Collection(ApiLibraryCollection.Name)]
    public class SlopeTests
    {
        [Fact]
        public void StandardPatternDrawsLongAndShortStrokesBetweenTheCurves()
        {
            var doc = Application.DocumentManager.Add("slope.dwg");
            var db = doc.Database;
            var top = new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0));
            var bottom = new Line(new Point3d(0, -20, 0), new Point3d(100, -20, 0));
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(top);
                tr.AddNewlyCreatedDBObject(top, true);
                space.AppendEntity(bottom);
                tr.AddNewlyCreatedDBObject(bottom, true);
                tr.Commit();
            }

            // The expected lengths follow from these values: long strokes are 20 minus the
            // absolute bottom offset 5, which is 15; short strokes are 10, which is 50 percent of
            // the 20 between the curves.
            CurrentSettings.PatternSettings = new PatternSettings
            {
                PatternType = PatternType.Standard,
                PatternStep = 10,
                BottomOffset = 5,
                BottomOffsetAbsolute = true,
                ShortMarkLength = 50,
                ShortMarkLengthAbsolute = false,
                MainLineColor = new ColorData(Color.FromRgb(200, 30, 30)),
                SecondaryLineColor = new ColorData(Color.FromColorIndex(ColorMethod.ByAci, 3)),
            };
            CurrentSettings.NonConfigurationSettings.IsCurveSelectPartMode = true;
            CurrentSettings.NonConfigurationSettings.IsDotPreviewEditMode = false;
            // The handles of the top and bottom lines answer the two curve selections, and two
            // empty answers follow for the remaining prompts.
            foreach (var answer in new[] { top.Handle.ToString(), bottom.Handle.ToString(), string.Empty, string.Empty })
                doc.Editor.Answers.Enqueue(answer);

            // Writes a language file with entries under the module's section and under Common,
            // then makes it the current language while the pattern is created.
            File.WriteAllText(Path.Combine(Constants.LanguagesDirectory, "sn-SN.xml"),
                "<ModPlus><solnoriaSlope><msg7>Part</msg7><msg8>Whole</msg8><msg9>Settings</msg9><msg10>Dot</msg10><msg11>Middle</msg11></solnoriaSlope>" +
                "<Common><yes>Yes</yes><no>No</no></Common></ModPlus>");
            try
            {
                Language.SetCurrentLanguage("sn-SN");
                new PatternCreator().CreateSlopePattern();
            }
            finally
            {
                // The default language is restored in finally, so later tests in the collection
                // get it back even if creation throws.
                Language.SetCurrentLanguage(Language.DefaultLanguageName);
            }

            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Every entity except the two curves counts as a stroke, sorted along X.
                var strokes = ((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)).Cast<ObjectId>()
                    .Where(id => id != top.ObjectId && id != bottom.ObjectId)
                    .Select(id => (Line)tr.GetObject(id, OpenMode.ForRead)).OrderBy(l => l.StartPoint.X).ToList();

                Assert.Equal(9, strokes.Count);
                // Each stroke is vertical: its start and end have the same X.
                Assert.All(strokes, s => Assert.Equal(s.StartPoint.X, s.EndPoint.X, 6));
                // Lengths alternate, starting with a long stroke: 15, 10, 15 and so on.
                Assert.Equal(strokes.Select((s, i) => i % 2 == 0 ? 15.0 : 10.0), strokes.Select(s => Math.Round(s.Length, 6)));
                // Long strokes take the main colour and short strokes the secondary one.
                Assert.Equal(
                    strokes.Select((s, i) => i % 2 == 0 ? Color.FromRgb(200, 30, 30) : Color.FromColorIndex(ColorMethod.ByAci, 3)),
                    strokes.Select(s => s.Color));
            }
        }
    }
}
