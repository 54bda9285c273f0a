namespace LanleTro.Tests.mprCopyParameterValues
{
    using System.Linq;
    using global::mprCopyParameterValues.Enums;
    using global::mprCopyParameterValues.ViewModels.CopyRules;
    using LanleTro.Tests.Revit;
    using Xunit;

    /// <summary>
    /// The copy itself runs through the rule set of the window (CopyRuleSet), which keeps a WPF column width
    /// (GridLength) and so can't load here; these are the rules it rests on: an arithmetic rule checks its formula
    /// and is saved to a configuration and loaded back.
    /// </summary>
    [Collection(RevitCollection.Name)]
    public class CopyRulesTests
    {
        [Fact]
        public void ArithmeticRuleChecksItsFormulaAndLoadsBackFromItsConfiguration()
        {
            var rule = new ArithmeticParameterCopyRule();
            rule.AddFirstParameter();
            rule.AddFirstParameter();
            rule.SourceParameterNamePatterns[0].ParameterNamePattern.Pattern = "Width";
            rule.SourceParameterNamePatterns[0].ValueBefore = "(";
            rule.SourceParameterNamePatterns[1].ParameterNamePattern.Pattern = "Height";
            rule.SourceParameterNamePatterns[1].ParameterNamePattern.NameMatchType = NameMatchType.Contain;
            rule.SourceParameterNamePatterns[1].ValueBefore = "+";
            rule.SourceParameterNamePatterns[1].ValueAfter = ")*2";
            rule.TargetParameterNamePattern.Pattern = "Perimeter";
            rule.RoundResult = true;
            rule.RoundType = RoundType.Dozens5;
            rule.ResultSuffix = " mm";

            Assert.Equal("(N1+N2)*2", rule.PreviewString);
            Assert.False(rule.FormulaHasErrors);

            var loaded = new ArithmeticParameterCopyRule();
            loaded.SetFromXElement(rule.GetAsXElement());
            Assert.Equal(new[] { "Width", "Height" }, loaded.SourceParameterNamePatterns.Select(p => p.ParameterNamePattern.Pattern));
            Assert.Equal(NameMatchType.Contain, loaded.SourceParameterNamePatterns[1].ParameterNamePattern.NameMatchType);
            Assert.Equal("(N1+N2)*2", loaded.PreviewString);
            Assert.Equal("Perimeter", loaded.TargetParameterNamePattern.Pattern);
            Assert.True(loaded.RoundResult);
            Assert.Equal(RoundType.Dozens5, loaded.RoundType);
            Assert.Equal(" mm", loaded.ResultSuffix);
            Assert.False(loaded.SourceParameterNamePatterns[0].CanRemoved);
            Assert.True(loaded.SourceParameterNamePatterns[1].CanRemoved);

            loaded.SourceParameterNamePatterns[1].ValueAfter = ")*";
            Assert.True(loaded.FormulaHasErrors);
        }
    }
}
