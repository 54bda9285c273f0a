/*
 * Defines a copy rule that builds an arithmetic formula from several source parameters, each
 * wrapped in text placed before and after it. The rule keeps an observable list of patterns and
 * subscribes to each one's PropertyChanged event, so the preview and the formula check are raised
 * again whenever any entry changes. The add and remove commands keep those subscriptions in step
 * with the list and notify the bound view. GetAsXElement and SetFromXElement save and load the
 * list together with the inherited target pattern, rounding and prefix/suffix settings. Loading
 * rebuilds the list from scratch.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprCopyParameterValues.ViewModels.Patterns;

namespace mprCopyParameterValues.ViewModels.CopyRules
{
    public class ArithmeticParameterCopyRule : BaseParameterCopyRule
    {
        /// <summary>
        /// Header text read from localized resources by its key.
        /// </summary>
        public string AddParameterHeader { get; } =
            Language.GetItem("h40");

        public ArithmeticParameterCopyRule() : base(CopyRuleType.CompositeArithmetic)
        {
            SourceParameterNamePatterns = new ObservableCollection<ArithmeticParameterNamePattern>();
        }

        public ObservableCollection<ArithmeticParameterNamePattern> SourceParameterNamePatterns { get; }

        /// <summary>
        /// The add button stays visible while there are fewer than 50 patterns and hides once the
        /// 50th is added. The command itself does not check the count.
        /// </summary>
        public bool IsVisibleAddParameterButton => SourceParameterNamePatterns.Count < 50;

        /// <summary>
        /// Every read of this property creates a new RelayCommand, and the body runs inside
        /// SafeExecute.Execute. Patterns added here are marked removable, unlike the one added by
        /// AddFirstParameter.
        /// </summary>
        public System.Windows.Input.ICommand AddParameterCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                var arithmeticParameterNamePattern = new ArithmeticParameterNamePattern(this)
                {
                    CanRemoved = true
                };
                // The subscription is made before the pattern is added, so any later edit to it
                // refreshes PreviewString and FormulaHasErrors.
                arithmeticParameterNamePattern.PropertyChanged += ArithmeticParameterNamePatternOnPropertyChanged;
                SourceParameterNamePatterns.Add(arithmeticParameterNamePattern);
                OnPropertyChanged(nameof(IsVisibleAddParameterButton));
                OnPropertyChanged(nameof(PreviewString));
                OnPropertyChanged(nameof(FormulaHasErrors));
            }));

        public System.Windows.Input.ICommand RemoveParameterCommand =>
            new RelayCommand<ArithmeticParameterNamePattern>(arithmeticParameterNamePattern => SafeExecute.Execute(() =>
            {
                // The handler is detached before removal so that a removed pattern no longer
                // raises notifications on this rule.
                arithmeticParameterNamePattern.PropertyChanged -= ArithmeticParameterNamePatternOnPropertyChanged;
                SourceParameterNamePatterns.Remove(arithmeticParameterNamePattern);
                OnPropertyChanged(nameof(IsVisibleAddParameterButton));
                OnPropertyChanged(nameof(PreviewString));
                OnPropertyChanged(nameof(FormulaHasErrors));
            }));

        /// <summary>
        /// Each pattern is rendered as its before-text, the placeholder N with a 1-based index, and
        /// its after-text, all joined with no separator. For example, patterns ("(", "*2") and
        /// ("+", ")") give "(N1*2+N2)". An empty list gives an empty string.
        /// </summary>
        public string PreviewString
        {
            get
            {
                var result = string.Empty;
                for (int i = 0; i < SourceParameterNamePatterns.Count; i++)
                {
                    result += $"{SourceParameterNamePatterns[i].ValueBefore}N{i + 1}{SourceParameterNamePatterns[i].ValueAfter}";
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the same formula as PreviewString but puts the literal 10 in place of every
        /// parameter, then asks NCalc whether the text parses. With the example above, the formula
        /// is "(10*2+10)", which parses, so the result is false. Null before- or after-texts are
        /// concatenated as empty text.
        /// </summary>
        public bool FormulaHasErrors
        {
            get
            {
                var formula = SourceParameterNamePatterns.Aggregate(
                    string.Empty,
                    (current, p) => current + p.ValueBefore + "10" + p.ValueAfter);
                var expression = new NCalc.Expression(formula);
                return expression.HasErrors();
            }
        }

        /// <summary>
        /// Adds the initial pattern without setting CanRemoved, so it is not made removable. It
        /// does not raise PreviewString or FormulaHasErrors.
        /// </summary>
        public void AddFirstParameter()
        {
            var arithmeticParameterNamePattern = new ArithmeticParameterNamePattern(this);
            arithmeticParameterNamePattern.PropertyChanged += ArithmeticParameterNamePatternOnPropertyChanged;
            SourceParameterNamePatterns.Add(arithmeticParameterNamePattern);
            OnPropertyChanged(nameof(IsVisibleAddParameterButton));
        }

        /// <summary>
        /// The root element is ArithmeticParameterCopyRule. Each pattern's own element is nested,
        /// in list order, under SourceParameterNamePatterns. The target pattern is wrapped in
        /// TargetParameterNamePattern. The four settings are written as child elements named after
        /// their properties, with the bool and enum written via ToString so SetFromXElement can
        /// parse them back.
        /// </summary>
        public override XElement GetAsXElement()
        {
            var result = new XElement("ArithmeticParameterCopyRule");
            var sourceParameterNamePatternsElement = new XElement("SourceParameterNamePatterns");
            foreach (var sourceParameterNamePattern in SourceParameterNamePatterns)
            {
                sourceParameterNamePatternsElement.Add(sourceParameterNamePattern.GetAsXElement());
            }
            result.Add(sourceParameterNamePatternsElement);

            var targetParameterNamePatternElement = new XElement("TargetParameterNamePattern");
            targetParameterNamePatternElement.Add(TargetParameterNamePattern.GetAsXElement());
            result.Add(targetParameterNamePatternElement);

            result.SetElementValue(nameof(RoundResult), RoundResult.ToString());
            result.SetElementValue(nameof(RoundType), RoundType.ToString());
            result.SetElementValue(nameof(ResultPrefix), ResultPrefix);
            result.SetElementValue(nameof(ResultSuffix), ResultSuffix);
            return result;
        }

        public override void SetFromXElement(XElement xElement)
        {
            // The list is cleared first, so loading replaces the current patterns instead of
            // appending to them.
            SourceParameterNamePatterns.Clear();
            var sourceParameterNamePatternsElement = xElement.Element("SourceParameterNamePatterns");
            if (sourceParameterNamePatternsElement != null)
            {
                var i = 0;
                // Only children named ArithmeticParameterNamePattern are read. The handler is
                // attached before the values are loaded, and the counter i leaves the first
                // pattern non-removable while marking every later one removable, which matches the
                // state AddFirstParameter and AddParameterCommand produce.
                foreach (var arithmeticParameterNamePatternElement in sourceParameterNamePatternsElement.Elements("ArithmeticParameterNamePattern"))
                {
                    var parameterNamePattern = new ArithmeticParameterNamePattern(this);
                    parameterNamePattern.PropertyChanged += ArithmeticParameterNamePatternOnPropertyChanged;
                    parameterNamePattern.SetFromXElement(arithmeticParameterNamePatternElement);
                    if (i > 0)
                        parameterNamePattern.CanRemoved = true;
                    SourceParameterNamePatterns.Add(parameterNamePattern);
                    i++;
                }
            }

            // Для обратной совместимости
            var targetParameterNamePatternElement = xElement.Element("TargetParameterNamePattern");
            // The wrapper element must have at least one child, and its first child is passed to
            // the target's loader. Otherwise the target keeps its current values.
            if (targetParameterNamePatternElement != null && targetParameterNamePatternElement.HasElements)
                TargetParameterNamePattern.SetFromXElement(targetParameterNamePatternElement.Elements().First());

            // Each setting element is optional. A missing or unparsable value, such as "yes" for
            // RoundResult, leaves the current value unchanged.
            var roundResultElement = xElement.Element(nameof(RoundResult));
            if (roundResultElement != null && bool.TryParse(roundResultElement.Value, out var roundResult)) RoundResult = roundResult;
            var roundTypeElement = xElement.Element(nameof(RoundType));
            if (roundTypeElement != null && Enum.TryParse(roundTypeElement.Value, out RoundType roundType)) RoundType = roundType;
            var resultPrefixElement = xElement.Element(nameof(ResultPrefix));
            if (resultPrefixElement != null) ResultPrefix = resultPrefixElement.Value;
            var resultSuffixElement = xElement.Element(nameof(ResultSuffix));
            if (resultSuffixElement != null) ResultSuffix = resultSuffixElement.Value;
        }

        /// <summary>
        /// Both derived properties are recomputed on every read, so any change in any source
        /// pattern simply re-raises both of them.
        /// </summary>
        private void ArithmeticParameterNamePatternOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(PreviewString));
            OnPropertyChanged(nameof(FormulaHasErrors));
        }
    }
}
