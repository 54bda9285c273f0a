/*
 * Holds a parameter-name pattern and its match type with change notification, and converts both to
 * and from an XML element named ParameterNamePattern. IsId reports the two pseudo names ID and
 * TypeID, compared ignoring case, so "typeid" also counts; these are the entries that
 * RevitElementWrapper puts at the head of its name lists.
 */
using System;
using System.Xml.Linq;
using ModPlusAPI.Mvvm;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;

namespace mprCopyParameterValues.ViewModels.Patterns
{
    /// <summary>
    /// Фильтр для подбора имен параметров
    /// </summary>
    public class ParameterNamePattern : ObservableObject, IXmlSaveable
    {
        private string _pattern;
        private NameMatchType _nameMatchType;

        /// <summary>
        /// Шаблон
        /// </summary>
        public string Pattern
        {
            get => _pattern;
            set
            {
                if (_pattern == value) return;
                _pattern = value;
                OnPropertyChanged(nameof(Pattern));
            }
        }

        /// <summary>
        /// Метод сравнения
        /// </summary>
        public NameMatchType NameMatchType
        {
            get => _nameMatchType;
            set
            {
                if (_nameMatchType == value) return;
                _nameMatchType = value;
                OnPropertyChanged(nameof(NameMatchType));
            }
        }

        /// <summary>
        /// Is special value
        /// </summary>
        /// <returns></returns>
        public bool IsId() => Pattern.Equals("ID", StringComparison.InvariantCultureIgnoreCase) ||
                              Pattern.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        public XElement GetAsXElement()
        {
            var xElement = new XElement("ParameterNamePattern");
            xElement.SetElementValue(nameof(Pattern), Pattern);
            // The match type is stored as its enum member name, which Enum.TryParse reads back on
            // loading.
            xElement.SetElementValue(nameof(NameMatchType), NameMatchType.ToString());

            return xElement;
        }

        /// <inheritdoc />
        public void SetFromXElement(XElement xElement)
        {
            if (xElement.Element(nameof(Pattern)) is { } patternXml)
                Pattern = patternXml.Value;

            if (xElement.Element(nameof(NameMatchType)) is { } nameMatchTypeXml)
            {
                // Text that does not parse leaves the current match type unchanged instead of
                // throwing.
                if (Enum.TryParse(nameMatchTypeXml.Value, out NameMatchType value))
                    NameMatchType = value;
            }
        }
    }
}
