/*
 * Holds one entry of a composite copy rule: a ParameterNamePattern plus text placed before and
 * after it, a splitter visibility flag and a removability flag. Every setter raises
 * PropertyChanged only when the value actually changes. A change inside the inner pattern is
 * forwarded as a change of ParameterNamePattern, which lets the parent rule refresh its preview.
 * XML loading also turns older splitter settings into the after-text.
 */
using System.Xml.Linq;
using mprCopyParameterValues.Abstractions;
using ModPlusAPI.Mvvm;

namespace mprCopyParameterValues.ViewModels.Patterns
{
    public class ParameterNamePatternWithSplitter : ObservableObject, IXmlSaveable
    {
        private string _valueBefore;
        private string _valueAfter;
        private bool _isVisibleSplitter;
        private bool _canRemoved;

        public ParameterNamePatternWithSplitter(CopyRules.CompositeParameterCopyRule parentCopyRule)
        {
            ParentCopyRule = parentCopyRule;
            ParameterNamePattern = new ParameterNamePattern();
            // Forwards any change of the inner pattern as a change of this entry, so one
            // subscription on the entry is enough for the parent rule.
            ParameterNamePattern.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ParameterNamePattern));
        }

        public CopyRules.CompositeParameterCopyRule ParentCopyRule { get; }

        public ParameterNamePattern ParameterNamePattern { get; }

        public string ValueBefore
        {
            get => _valueBefore;
            set
            {
                // The equality check avoids raising PropertyChanged, and with it the parent's
                // preview refresh, when a value is assigned unchanged.
                if (_valueBefore == value) return;
                _valueBefore = value;
                OnPropertyChanged();
            }
        }

        public string ValueAfter
        {
            get => _valueAfter;
            set
            {
                if (_valueAfter == value) return;
                _valueAfter = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisibleSplitter
        {
            get => _isVisibleSplitter;
            set
            {
                if (_isVisibleSplitter == value) return;
                _isVisibleSplitter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CanRemoved is not written by GetAsXElement. The parent rule sets it by position when
        /// loading.
        /// </summary>
        public bool CanRemoved
        {
            get => _canRemoved;
            set
            {
                if (_canRemoved == value) return;
                _canRemoved = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes the inner pattern's element first, then ValueBefore, ValueAfter and
        /// IsVisibleSplitter as child elements named after their properties.
        /// </summary>
        public XElement GetAsXElement()
        {
            var element = new XElement("ParameterNamePatternWithSplitter");
            element.Add(ParameterNamePattern.GetAsXElement());
            element.SetElementValue(nameof(ValueBefore), ValueBefore);
            element.SetElementValue(nameof(ValueAfter), ValueAfter);
            element.SetElementValue(nameof(IsVisibleSplitter), IsVisibleSplitter.ToString());
            return element;
        }

        public void SetFromXElement(XElement xElement)
        {
            // If no ParameterNamePattern child exists, the inner pattern keeps its values.
            var patternElement = xElement.Element("ParameterNamePattern");
            if (patternElement != null)
            {
                ParameterNamePattern.SetFromXElement(patternElement);
            }

            var valueBeforeElement = xElement.Element("ValueBefore");
            if (valueBeforeElement != null) ValueBefore = valueBeforeElement.Value;

            // ValueAfter is first set from the older splitter elements and then overwritten when a
            // ValueAfter element exists, so newer data wins. If neither is present, ValueAfter
            // becomes an empty string.
            ValueAfter = GetOldSplitter(xElement);

            var valueAfterElement = xElement.Element("ValueAfter");
            if (valueAfterElement != null) ValueAfter = valueAfterElement.Value;

            var isVisibleSplitterElement = xElement.Element(nameof(IsVisibleSplitter));
            if (isVisibleSplitterElement != null &&
                bool.TryParse(isVisibleSplitterElement.Value, out var isVisibleSplitter))
                IsVisibleSplitter = isVisibleSplitter;
        }

        /// <summary>
        /// Builds text from up to three optional elements: a leading space if
        /// AddSpacesBeforeSplitter parses as true, a symbol chosen by the Splitter name, and a
        /// trailing space if AddSpaceAfterSplitter parses as true. For example, "true", "Dash",
        /// "true" gives " - ". Splitter names are compared case-sensitively, and unknown names add
        /// nothing.
        /// </summary>
        private string GetOldSplitter(XElement xElement)
        {
            var result = string.Empty;
            
            var addSpacesBeforeSplitterElement = xElement.Element("AddSpacesBeforeSplitter");
            if (addSpacesBeforeSplitterElement != null && bool.TryParse(addSpacesBeforeSplitterElement.Value, out var addSpacesBeforeSplitter) &&
                addSpacesBeforeSplitter)
                result += " ";
            var splitterElement = xElement.Element("Splitter");
            if (splitterElement != null)
            {
                if (splitterElement.Value == "Space") result += " ";
                else if (splitterElement.Value == "Equal") result += "=";
                else if (splitterElement.Value == "Dot") result += ".";
                else if (splitterElement.Value == "Comma") result += ",";
                else if (splitterElement.Value == "Colon") result += ":";
                else if (splitterElement.Value == "Semicolon") result += ";";
                else if (splitterElement.Value == "Dash") result += "-";
                else if (splitterElement.Value == "VerticalBar") result += "|";
                else if (splitterElement.Value == "Star") result += "*";
                else if (splitterElement.Value == "Sharp") result += "#";
                else if (splitterElement.Value == "OpenBracket") result += "(";
                else if (splitterElement.Value == "CloseBracket") result += ")";
                else if (splitterElement.Value == "X") result += "x";
                else if (splitterElement.Value == "DashOpenBracket") result += "-(";
                else if (splitterElement.Value == "CloseBracketDash") result += ")-";
            }

            var addSpaceAfterSplitterElement = xElement.Element("AddSpaceAfterSplitter");
            if (addSpaceAfterSplitterElement != null && bool.TryParse(addSpaceAfterSplitterElement.Value, out var addSpaceAfterSplitter) && addSpaceAfterSplitter)
                result += " ";

            return result;
        }
    }
}
