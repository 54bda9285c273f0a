/*
 * Defines a copy rule that maps a single source parameter pattern to the inherited target pattern.
 * Both patterns are serialized, each inside its own wrapper element, along with the rounding flag,
 * rounding type, prefix and suffix. Loading updates the existing patterns in place and leaves any
 * value whose element is missing or unparsable unchanged.
 */
using System.Linq;
using System.Xml.Linq;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.ViewModels.Patterns;

namespace mprCopyParameterValues.ViewModels.CopyRules
{
    public class ParameterCopyRule : BaseParameterCopyRule
    {
        public ParameterCopyRule() : base(CopyRuleType.Single)
        {
            // The source pattern is created once and exposed as get-only, so SetFromXElement loads
            // into this same instance.
            SourceParameterNamePattern = new ParameterNamePattern();
        }

        public ParameterNamePattern SourceParameterNamePattern { get; }

        public override XElement GetAsXElement()
        {
            // Builds a ParameterCopyRule root with wrapper elements for the source and target
            // patterns, followed by the four settings written under their property names.
            var result = new XElement("ParameterCopyRule");
            var sourceParameterNamePatternElement = new XElement("SourceParameterNamePattern");
            sourceParameterNamePatternElement.Add(SourceParameterNamePattern.GetAsXElement());
            result.Add(sourceParameterNamePatternElement);
            var targetParameterNamePatternElement = new XElement("TargetParameterNamePattern");
            targetParameterNamePatternElement.Add(TargetParameterNamePattern.GetAsXElement());
            result.Add(targetParameterNamePatternElement);
            result.SetElementValue(nameof(RoundResult), RoundResult.ToString());
            result.SetElementValue(nameof(RoundType), RoundType.ToString());
            result.SetElementValue(nameof(ResultPrefix), ResultPrefix);
            result.SetElementValue(nameof(ResultSuffix), ResultSuffix);
            return result;
        }

        /// <summary>
        /// Nothing is reset first. Each wrapper element must have at least one child, and its first
        /// child is passed to the matching pattern's loader, so an absent or empty wrapper keeps
        /// the current pattern.
        /// </summary>
        public override void SetFromXElement(XElement xElement)
        {
            var sourceParameterNamePatternElement = xElement.Element("SourceParameterNamePattern");
            if (sourceParameterNamePatternElement != null && sourceParameterNamePatternElement.HasElements)
                SourceParameterNamePattern.SetFromXElement(sourceParameterNamePatternElement.Elements().First());
            var targetParameterNamePatternElement = xElement.Element("TargetParameterNamePattern");
            if (targetParameterNamePatternElement != null && targetParameterNamePatternElement.HasElements)
                TargetParameterNamePattern.SetFromXElement(targetParameterNamePatternElement.Elements().First());
            // RoundResult and RoundType change only when their text parses; ResultPrefix and
            // ResultSuffix are taken as written when present.
            var roundResultElement = xElement.Element(nameof(RoundResult));
            if (roundResultElement != null && bool.TryParse(roundResultElement.Value, out var roundResult)) RoundResult = roundResult;
            var roundTypeElement = xElement.Element(nameof(RoundType));
            if (roundTypeElement != null && System.Enum.TryParse(roundTypeElement.Value, out RoundType roundType)) RoundType = roundType;
            var resultPrefixElement = xElement.Element(nameof(ResultPrefix));
            if (resultPrefixElement != null) ResultPrefix = resultPrefixElement.Value;
            var resultSuffixElement = xElement.Element(nameof(ResultSuffix));
            if (resultSuffixElement != null) ResultSuffix = resultSuffixElement.Value;
        }
    }
}
