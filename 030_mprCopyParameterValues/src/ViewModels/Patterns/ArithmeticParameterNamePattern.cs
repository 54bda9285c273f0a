/*
 * Holds one name pattern of an arithmetic copy rule, together with text placed before and after
 * the parameter name, and saves or restores all three as XML. The inner ParameterNamePattern is
 * created here, and its changes are raised again as a change of this object's ParameterNamePattern
 * property, so anything bound to this object sees edits made inside the pattern. The parent rule
 * is kept only for reference. CanRemoved is a plain flag that this class neither sets nor writes
 * to XML.
 */
using System.Xml.Linq;
using ModPlusAPI.Mvvm;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.ViewModels.CopyRules;

namespace mprCopyParameterValues.ViewModels.Patterns
{
    /// <summary>
    /// Шаблон имени параметра для команды "Арифметические действия с параметрами"
    /// </summary>
    public class ArithmeticParameterNamePattern : ObservableObject, IXmlSaveable
    {
        private string _valueBefore;
        private string _valueAfter;
        private bool _canRemoved;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArithmeticParameterNamePattern"/> class.
        /// </summary>
        /// <param name="parentCopyRule">Parent copy rule</param>
        public ArithmeticParameterNamePattern(ArithmeticParameterCopyRule parentCopyRule)
        {
            ParentCopyRule = parentCopyRule;
            ParameterNamePattern = new ParameterNamePattern();
            // Every change inside the pattern, whatever property changed, becomes one notification
            // for ParameterNamePattern.
            ParameterNamePattern.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ParameterNamePattern));
        }

        /// <summary>
        /// Родительское правило копирования
        /// </summary>
        public ArithmeticParameterCopyRule ParentCopyRule { get; }

        /// <summary>
        /// Шаблон
        /// </summary>
        public ParameterNamePattern ParameterNamePattern { get; }

        /// <summary>
        /// Значение перед именем параметра
        /// </summary>
        public string ValueBefore
        {
            get => _valueBefore;
            set
            {
                if (_valueBefore == value) return;
                _valueBefore = value;
                OnPropertyChanged(nameof(ValueBefore));
            }
        }

        /// <summary>
        /// Значение после имени параметра
        /// </summary>
        public string ValueAfter
        {
            get => _valueAfter;
            set
            {
                if (_valueAfter == value) return;
                _valueAfter = value;
                OnPropertyChanged(nameof(ValueAfter));
            }
        }

        /// <summary>
        /// Can removed element
        /// </summary>
        public bool CanRemoved
        {
            get => _canRemoved;
            set
            {
                if (_canRemoved == value) return;
                _canRemoved = value;
                OnPropertyChanged(nameof(CanRemoved));
            }
        }

        /// <inheritdoc />
        public XElement GetAsXElement()
        {
            var xElement = new XElement("ArithmeticParameterNamePattern");
            xElement.Add(ParameterNamePattern.GetAsXElement());

            // SetElementValue with a null value adds no element, so an unset ValueBefore or
            // ValueAfter is simply absent from the XML.
            xElement.SetElementValue("ValueBefore", ValueBefore);
            xElement.SetElementValue("ValueAfter", ValueAfter);

            return xElement;
        }

        /// <inheritdoc />
        public void SetFromXElement(XElement xElement)
        {
            // Each child is optional: a missing one leaves the current value as it is, so loading
            // into an existing object merges rather than resets.
            if (xElement.Element("ParameterNamePattern") is { } parameterNamePatternXml)
            {
                ParameterNamePattern.SetFromXElement(parameterNamePatternXml);
            }

            if (xElement.Element("ValueBefore") is { } valueBeforeXml)
                ValueBefore = valueBeforeXml.Value;

            if (xElement.Element("ValueAfter") is { } valueAfterXml)
                ValueAfter = valueAfterXml.Value;
        }
    }
}
