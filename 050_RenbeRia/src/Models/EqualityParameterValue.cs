using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using RenbeRia.Enums;
using RenbeRia.Utils;

namespace RenbeRia.Models
{
    /// <summary>
    /// Условие на значение параметра элемента или группа условий
    /// </summary>
    public class EqualityParameterValue : ObservableObject
    {
        private string _name = string.Empty;
        private ParameterEqualityType _equalityType = ParameterEqualityType.Equals;

        /// <summary>
        /// Уникальное имя условия (не меняется при изменении условия)
        /// </summary>
        public string UniqName { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Имя или ключ параметра (GUID, BuiltInParameter, имя специфического параметра)
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value ?? string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EqualityParameterValue"/> class.
        /// </summary>
        public EqualityParameterValue()
        {
            Values.CollectionChanged += (_, _) => OnPropertyChanged(nameof(StringValues));
        }

        /// <summary>
        /// Значения для сравнения (подходит любое)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<string> Values { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Значения для сравнения через ";" (подходит любое)
        /// </summary>
        public string StringValues
        {
            get => string.Join(";", Values);
            set
            {
                Values.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var v in value.Split(';'))
                        Values.Add(v);
                }
            }
        }

        /// <summary>
        /// Условие сравнения
        /// </summary>
        public ParameterEqualityType EqualityType
        {
            get => _equalityType;
            set
            {
                _equalityType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Порядковый номер в фильтре
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Условие - группа условий
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Сочетание условий группы
        /// </summary>
        public AndOr SubConditionsMatchType { get; set; } = AndOr.And;

        /// <summary>
        /// Условия группы
        /// </summary>
        public ObservableCollection<EqualityParameterValue> SubConditions { get; set; } = new ObservableCollection<EqualityParameterValue>();

        /// <summary>
        /// Элемент (или его тип) подходит под условие
        /// </summary>
        /// <param name="element">Элемент</param>
        public bool IsMatch(Element element)
        {
            if (IsGroup)
            {
                return SubConditionsMatchType == AndOr.And
                    ? SubConditions.All(c => c.IsMatch(element))
                    : SubConditions.Any(c => c.IsMatch(element));
            }

            string value;
            if (Utils.Internal.SpecificParameterHelper.IsSpecificParameter(Name))
            {
                value = Utils.Internal.SpecificParameterHelper.GetValue(element, Name);
            }
            else
            {
                var parameter = element.GetParameterByIdentifier(Name)
                                ?? element.Document.GetElement(element.GetTypeId())?.GetParameterByIdentifier(Name);
                if (parameter == null)
                    return EqualityType == ParameterEqualityType.Absence;
                if (EqualityType == ParameterEqualityType.Presence)
                    return true;
                if (EqualityType == ParameterEqualityType.Absence)
                    return false;
                value = parameter.HasValue ? parameter.GetStringValue() : null;
            }

            if (EqualityType == ParameterEqualityType.Presence)
                return value != null;
            if (EqualityType == ParameterEqualityType.Absence)
                return value == null;
            if (EqualityType == ParameterEqualityType.HasNoValue)
                return string.IsNullOrEmpty(value);

            var values = StringValues.Split(';');
            return EqualityType == ParameterEqualityType.NotEquals || EqualityType == ParameterEqualityType.NotContains
                ? values.All(v => IsMatch(value ?? string.Empty, v))
                : values.Any(v => IsMatch(value ?? string.Empty, v));
        }

        /// <summary>
        /// Условие в XML
        /// </summary>
        public XElement GetAsXElement()
        {
            var xElement = new XElement(
                nameof(EqualityParameterValue),
                new XAttribute(nameof(UniqName), UniqName),
                new XAttribute(nameof(Name), Name),
                new XAttribute(nameof(StringValues), StringValues),
                new XAttribute(nameof(EqualityType), EqualityType),
                new XAttribute(nameof(IsGroup), IsGroup),
                new XAttribute(nameof(SubConditionsMatchType), SubConditionsMatchType));
            foreach (var subCondition in SubConditions)
                xElement.Add(subCondition.GetAsXElement());
            return xElement;
        }

        /// <summary>
        /// Условие из XML
        /// </summary>
        /// <param name="xElement">XML условия</param>
        public static EqualityParameterValue FromXElement(XElement xElement)
        {
            var value = new EqualityParameterValue
            {
                UniqName = xElement.Attribute(nameof(UniqName))?.Value ?? Guid.NewGuid().ToString(),
                Name = xElement.Attribute(nameof(Name))?.Value,
                StringValues = xElement.Attribute(nameof(StringValues))?.Value,
                IsGroup = bool.TryParse(xElement.Attribute(nameof(IsGroup))?.Value, out var isGroup) && isGroup
            };
            if (Enum.TryParse(xElement.Attribute(nameof(EqualityType))?.Value, out ParameterEqualityType equalityType))
                value.EqualityType = equalityType;
            if (Enum.TryParse(xElement.Attribute(nameof(SubConditionsMatchType))?.Value, out AndOr andOr))
                value.SubConditionsMatchType = andOr;
            foreach (var xSub in xElement.Elements(nameof(EqualityParameterValue)))
                value.SubConditions.Add(FromXElement(xSub));
            return value;
        }

        /// <summary>
        /// Копия условия
        /// </summary>
        public EqualityParameterValue Clone() => FromXElement(GetAsXElement());

        /// <inheritdoc />
        public override string ToString() => IsGroup
            ? "(" + string.Join(SubConditionsMatchType == AndOr.And ? " & " : " | ", SubConditions) + ")"
            : $"{Name} {EqualityType} {StringValues}";

        private bool IsMatch(string value, string sample)
        {
            switch (EqualityType)
            {
                case ParameterEqualityType.Equals:
                    return string.Equals(value, sample, StringComparison.OrdinalIgnoreCase);
                case ParameterEqualityType.NotEquals:
                    return !string.Equals(value, sample, StringComparison.OrdinalIgnoreCase);
                case ParameterEqualityType.Contains:
                    return value.IndexOf(sample, StringComparison.OrdinalIgnoreCase) >= 0;
                case ParameterEqualityType.NotContains:
                    return value.IndexOf(sample, StringComparison.OrdinalIgnoreCase) < 0;
                case ParameterEqualityType.BeginWith:
                    return value.StartsWith(sample, StringComparison.OrdinalIgnoreCase);
            }

            if (!TryParse(value, out var number) || !TryParse(sample, out var sampleNumber))
                return false;
            return EqualityType switch
            {
                ParameterEqualityType.Greater => number > sampleNumber,
                ParameterEqualityType.GreaterOrEqual => number >= sampleNumber,
                ParameterEqualityType.Less => number < sampleNumber,
                ParameterEqualityType.LessOrEqual => number <= sampleNumber,
                _ => false
            };
        }

        private static bool TryParse(string s, out double number)
        {
            var numberPart = new string(s.Trim().TakeWhile(c => char.IsDigit(c) || c == '.' || c == ',' || c == '-').ToArray());
            return double.TryParse(numberPart.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
