namespace LanleTro.Tests.mprColorizer
{
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using global::mprColorizer.Services;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The command opens its window (WPF, which doesn't run here), and the add-in's conditions keep their colours as
    /// WPF colours, so neither they nor the colouring that reads them can load here: the test reaches the patterns
    /// that the conditions' lists offer.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class ColorizerTests
    {
        [Fact]
        public void ConditionsOfferNoPatternThenTheDraftingFillPatternsAndTheLinePatternsByName()
        {
            var doc = new Document(new Application());
            FillPatternElement.Create(doc, new FillPattern("Hatch", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView, 0.5, 0.01));
            FillPatternElement.Create(doc, new FillPattern("Brick", FillPatternTarget.Model, FillPatternHostOrientation.ToHost, 0, 1));
            FillPatternElement.Create(doc, new FillPattern("Cross", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView, 0.8, 0.02));
            LinePatternElement.Create(doc, new LinePattern("Dash"));
            LinePatternElement.Create(doc, new LinePattern("Center"));

            var patterns = new PatternUtils();
            var fills = patterns.GetFillPatternElementWrappers(doc);
            var lines = patterns.GetLinePatternElementWrappers(doc);

            Assert.True(fills[0].IsEmpty);
            Assert.Equal(new[] { "Cross", "Hatch" }, fills.Skip(1).Select(f => f.Name));
            Assert.True(lines[0].IsEmpty);
            Assert.Equal(new[] { "Center", "Dash" }, lines.Skip(1).Select(l => l.Name));

            // read once a document
            FillPatternElement.Create(doc, new FillPattern("Dots", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView, 0, 0.1));
            Assert.Same(fills, patterns.GetFillPatternElementWrappers(doc));
        }
    }
}
