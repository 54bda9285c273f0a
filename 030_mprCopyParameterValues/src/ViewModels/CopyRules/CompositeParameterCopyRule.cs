/*
 * Defines a copy rule that joins several source parameters into one text value, each wrapped in
 * text placed before and after it. An observable list holds the entries, and the rule listens to
 * each entry's PropertyChanged event so PreviewString updates when an entry changes. The add and
 * remove commands keep those subscriptions and the splitter visibility in step with the list.
 * GetAsXElement and SetFromXElement save and load the entries together with the inherited target
 * pattern, rounding and prefix/suffix settings.
 */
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
    public class CompositeParameterCopyRule : BaseParameterCopyRule
    {
        public string AddParameterHeader { get; } =
            Language.GetItem("h40");
        public CompositeParameterCopyRule() : base(CopyRuleType.Composite)
        {
            SourceParameterNamePatterns = new ObservableCollection<ParameterNamePatternWithSplitter>();
        }

        public ObservableCollection<ParameterNamePatternWithSplitter> SourceParameterNamePatterns { get; }

        /// <summary>
        /// The add button hides once the list reaches 50 entries. The command does not check this
        /// limit itself.
        /// </summary>
        public bool IsVisibleAddParameterButton => SourceParameterNamePatterns.Count < 50;

        public System.Windows.Input.ICommand AddParameterCommand =>
            new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // When the list grows from one entry to two, the first entry's splitter is shown
                // as well, so that every entry shows one. Removing entries does not hide it again.
                if (SourceParameterNamePatterns.Count == 1)
                    SourceParameterNamePatterns[0].IsVisibleSplitter = true;
                var parameterNamePatternWithSplitter = new ParameterNamePatternWithSplitter(this)
                {
                    IsVisibleSplitter = true, // при добавлении нового параметра добавляем сплиттер
                    CanRemoved = true
                };
                // The handler is attached before the entry is added, so its later edits refresh
                // PreviewString.
                parameterNamePatternWithSplitter.PropertyChanged += ParameterNamePatternWithSplitterOnPropertyChanged;
                SourceParameterNamePatterns.Add(parameterNamePatternWithSplitter);
                OnPropertyChanged(nameof(IsVisibleAddParameterButton));
                OnPropertyChanged(nameof(PreviewString));
            }));

        public System.Windows.Input.ICommand RemoveParameterCommand =>
            new RelayCommand<ParameterNamePatternWithSplitter>(parameterNamePatternWithSplitter => SafeExecute.Execute(
                () =>
                {
                    // The handler is detached first so that the removed entry stops raising
                    // PreviewString on this rule.
                    parameterNamePatternWithSplitter.PropertyChanged -=
                        ParameterNamePatternWithSplitterOnPropertyChanged;
                    SourceParameterNamePatterns.Remove(parameterNamePatternWithSplitter);
                    OnPropertyChanged(nameof(IsVisibleAddParameterButton));
                    OnPropertyChanged(nameof(PreviewString));
                }));

        /// <summary>
        /// Joins, for each entry, its before-text, its ParameterNamePattern.Pattern and its
        /// after-text. For example, entries ("", "A", "-") and ("", "B", "") give "A-B". Null parts
        /// are concatenated as empty text, and an empty list gives an empty string.
        /// </summary>
        public string PreviewString =>
            SourceParameterNamePatterns.Aggregate(
                string.Empty,
                (current, p) => current + p.ValueBefore + p.ParameterNamePattern.Pattern + p.ValueAfter);

        /// <summary>
        /// Для случая, когда открыто окно создания настроек
        /// </summary>
        public void AddFirstParameter()
        {
            // The first entry gets neither CanRemoved nor a visible splitter, and PreviewString is
            // not raised here.
            var parameterNamePatternWithSplitter = new ParameterNamePatternWithSplitter(this);
            parameterNamePatternWithSplitter.PropertyChanged += ParameterNamePatternWithSplitterOnPropertyChanged;
            SourceParameterNamePatterns.Add(parameterNamePatternWithSplitter);
            OnPropertyChanged(nameof(IsVisibleAddParameterButton));
        }

        /// <summary>
        /// Produces a CompositeParameterCopyRule root with each entry's element under
        /// SourceParameterNamePatterns in list order. The target pattern, rounding type and flag,
        /// prefix and suffix are written as child elements so SetFromXElement can read them back.
        /// </summary>
        public override XElement GetAsXElement()
        {
            var result = new XElement("CompositeParameterCopyRule");
            var sourceParameterNamePatternsElement = new XElement("SourceParameterNamePatterns");
            foreach (var sourceParameterNamePattern in SourceParameterNamePatterns)
            {
                sourceParameterNamePatternsElement.Add(sourceParameterNamePattern.GetAsXElement());
            }

            result.Add(sourceParameterNamePatternsElement);

            // Для обратной совместимости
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
            // Clearing first makes loading replace the list. Only children named
            // ParameterNamePatternWithSplitter are read. The first entry stays non-removable and
            // later ones become removable, while splitter visibility comes from each entry's own
            // element rather than being recomputed here.
            SourceParameterNamePatterns.Clear();
            var sourceParameterNamePatternsElement = xElement.Element("SourceParameterNamePatterns");
            if (sourceParameterNamePatternsElement != null)
            {
                var i = 0;
                foreach (var arithmeticParameterNamePatternElement in sourceParameterNamePatternsElement.Elements("ParameterNamePatternWithSplitter"))
                {
                    var parameterNamePatternWithSplitter = new ParameterNamePatternWithSplitter(this);
                    parameterNamePatternWithSplitter.PropertyChanged += ParameterNamePatternWithSplitterOnPropertyChanged;
                    parameterNamePatternWithSplitter.SetFromXElement(arithmeticParameterNamePatternElement);
                    if (i > 0)
                        parameterNamePatternWithSplitter.CanRemoved = true;
                    SourceParameterNamePatterns.Add(parameterNamePatternWithSplitter);
                    i++;
                }
            }

            // Для обратной совместимости
            var targetParameterNamePatternElement = xElement.Element("TargetParameterNamePattern");
            if (targetParameterNamePatternElement != null && targetParameterNamePatternElement.HasElements)
                TargetParameterNamePattern.SetFromXElement(targetParameterNamePatternElement.Elements().First());

            var roundResultElement = xElement.Element(nameof(RoundResult));
            // Optional settings are applied only when present and parsable; otherwise the current
            // values stay.
            if (roundResultElement != null && bool.TryParse(roundResultElement.Value, out var roundResult)) RoundResult = roundResult;
            var roundTypeElement = xElement.Element(nameof(RoundType));
            if (roundTypeElement != null && System.Enum.TryParse(roundTypeElement.Value, out RoundType roundType)) RoundType = roundType;
            var resultPrefixElement = xElement.Element(nameof(ResultPrefix));
            if (resultPrefixElement != null) ResultPrefix = resultPrefixElement.Value;
            var resultSuffixElement = xElement.Element(nameof(ResultSuffix));
            if (resultSuffixElement != null) ResultSuffix = resultSuffixElement.Value;
        }

        /// <summary>
        /// Only PreviewString depends on the entries, so it is the only notification re-raised.
        /// </summary>
        private void ParameterNamePatternWithSplitterOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(PreviewString));
        }
    }
}
