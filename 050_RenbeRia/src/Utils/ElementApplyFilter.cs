using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using RenbeRia.Enums;
using RenbeRia.Models;

namespace RenbeRia.Utils
{
    /// <summary>
    /// Фильтр элементов по категориям и условиям на значения параметров
    /// </summary>
    public class ElementApplyFilter : ObservableObject
    {
        private ObservableCollection<RevitBuiltInCategory> _categories;
        private ObservableCollection<EqualityParameterValue> _equalityParameters;
        private AndOr _andOr = AndOr.And;

        // the window is kept untyped, so that a copy of the filter doesn't load the window library
        private object _parentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementApplyFilter"/> class.
        /// </summary>
        public ElementApplyFilter()
        {
            Categories = new ObservableCollection<RevitBuiltInCategory>();
            EqualityParameters = new ObservableCollection<EqualityParameterValue>();
        }

        /// <summary>
        /// Категории (элемент подходит, если его категория в списке)
        /// </summary>
        public ObservableCollection<RevitBuiltInCategory> Categories
        {
            get => _categories;
            set
            {
                if (_categories != null)
                    _categories.CollectionChanged -= CategoriesOnCollectionChanged;
                _categories = value ?? new ObservableCollection<RevitBuiltInCategory>();
                _categories.CollectionChanged += CategoriesOnCollectionChanged;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CategoriesString));
                OnPropertyChanged(nameof(IsEnabledParametersEdit));
            }
        }

        /// <summary>
        /// Условия на значения параметров
        /// </summary>
        public ObservableCollection<EqualityParameterValue> EqualityParameters
        {
            get => _equalityParameters;
            set
            {
                _equalityParameters = value ?? new ObservableCollection<EqualityParameterValue>();
                OnPropertyChanged();
                OnPropertyChanged(nameof(EqualityParametersString));
            }
        }

        /// <summary>
        /// Сочетание условий на параметры
        /// </summary>
        public AndOr EqualityParametersMatchType { get; set; } = AndOr.And;

        /// <summary>
        /// Сочетание категорий и условий на параметры
        /// </summary>
        public AndOr AndOr
        {
            get => _andOr;
            set
            {
                _andOr = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Окно, в котором показываются диалоги фильтра
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ModPlusWindow ParentWindow
        {
            get => (ModPlusWindow)_parentWindow;
            set => _parentWindow = value;
        }

        /// <summary>
        /// Категории для выбора вместо всех категорий модели
        /// </summary>
        public List<BuiltInCategory> SourceCategoriesOverride { get; set; }

        /// <summary>
        /// Для выбора показываются только категории основ
        /// </summary>
        public bool ShowHostObjectsCategories { get; set; }

        /// <summary>
        /// Имена параметров для выбора вместо найденных в документе
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<CategoryParameterNamesItem> ParameterNamesByCategoriesOverride { get; set; }

        /// <summary>
        /// Условия по параметрам не редактируются, пока не выбраны категории
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool DisableParametersEditIfNoCategories { get; set; }

        /// <summary>
        /// Условия по параметрам можно редактировать: категории выбраны или <see cref="DisableParametersEditIfNoCategories"/> не задано
        /// </summary>
        public bool IsEnabledParametersEdit => !DisableParametersEditIfNoCategories || Categories.Count > 0;

        /// <summary>
        /// Группы условий по параметрам не создаются
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool DisableGroupEqualityParameters { get; set; }

        /// <summary>
        /// Наибольшее число условий по параметрам (0 - без ограничения)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int EqualityParametersMaximumCount { get; set; }

        /// <summary>
        /// Категории через запятую
        /// </summary>
        public string CategoriesString => string.Join(", ", Categories.Select(c => c.DisplayName));

        /// <summary>
        /// Условия на параметры через запятую
        /// </summary>
        public string EqualityParametersString => string.Join(
            EqualityParametersMatchType == AndOr.And ? " & " : " | ", EqualityParameters);

        /// <summary>
        /// Нет ни категорий, ни условий
        /// </summary>
        public bool IsEmpty() => Categories.Count == 0 && EqualityParameters.Count == 0;

        /// <summary>
        /// Элемент подходит под фильтр. Пустой фильтр пропускает любой элемент, пустая часть фильтра не
        /// участвует в проверке
        /// </summary>
        /// <param name="element">Элемент</param>
        public bool IsMatch(Element element)
        {
            if (element == null)
                return false;
            var hasCategories = Categories.Count > 0;
            var hasParameters = EqualityParameters.Count > 0;
            if (!hasCategories && !hasParameters)
                return true;

            var categoryMatch = hasCategories && element.Category != null &&
                                Categories.Any(c => element.Category.BuiltInCategory == c.SourceBuiltInCategory);
            if (!hasParameters)
                return categoryMatch;

            var parametersMatch = EqualityParametersMatchType == AndOr.And
                ? EqualityParameters.All(p => p.IsMatch(element))
                : EqualityParameters.Any(p => p.IsMatch(element));
            if (!hasCategories)
                return parametersMatch;

            return AndOr == AndOr.And ? categoryMatch && parametersMatch : categoryMatch || parametersMatch;
        }

        /// <summary>
        /// Сообщить об изменении строки условий
        /// </summary>
        public void RiseEqualityParametersStringChanged() => OnPropertyChanged(nameof(EqualityParametersString));

        /// <summary>
        /// Фильтр в XML
        /// </summary>
        public XElement GetAsXElement()
        {
            return new XElement(
                nameof(ElementApplyFilter),
                new XAttribute(nameof(AndOr), AndOr),
                new XAttribute(nameof(EqualityParametersMatchType), EqualityParametersMatchType),
                new XElement(nameof(Categories), Categories.Select(c => new XElement("Category", c.SourceBuiltInCategory))),
                new XElement(nameof(EqualityParameters), EqualityParameters.Select(p => p.GetAsXElement())));
        }

        /// <summary>
        /// Задать фильтр из XML
        /// </summary>
        /// <param name="xElement">XML фильтра</param>
        public void SetFromXElement(XElement xElement)
        {
            if (Enum.TryParse(xElement.Attribute(nameof(AndOr))?.Value, out AndOr andOr))
                AndOr = andOr;
            if (Enum.TryParse(xElement.Attribute(nameof(EqualityParametersMatchType))?.Value, out AndOr matchType))
                EqualityParametersMatchType = matchType;
            Categories = new ObservableCollection<RevitBuiltInCategory>(
                (xElement.Element(nameof(Categories))?.Elements("Category") ?? Enumerable.Empty<XElement>())
                .Select(x => Enum.TryParse(x.Value, out BuiltInCategory c) ? new RevitBuiltInCategory(c) : null)
                .Where(c => c != null));
            EqualityParameters = new ObservableCollection<EqualityParameterValue>(
                (xElement.Element(nameof(EqualityParameters))?.Elements(nameof(EqualityParameterValue)) ?? Enumerable.Empty<XElement>())
                .Select(EqualityParameterValue.FromXElement));
        }

        /// <summary>
        /// Задать категории из строки вида <see cref="CategoriesString"/> (отображаемые имена через запятую)
        /// </summary>
        /// <param name="stringRepresentation">Строковое представление</param>
        /// <param name="invalidItems">Имена, для которых категория не найдена</param>
        public void SetCategoriesFromStringRepresentation(string stringRepresentation, ref List<string> invalidItems)
        {
            invalidItems = new List<string>();
            var allCategories = (SourceCategoriesOverride ?? Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>())
                .Where(c => c != BuiltInCategory.INVALID)
                .Select(c => new RevitBuiltInCategory(c))
                .ToList();
            Categories.Clear();
            foreach (var name in (stringRepresentation ?? string.Empty).Split(',').Select(n => n.Trim()).Where(n => n.Length > 0))
            {
                var category = allCategories.FirstOrDefault(c => string.Equals(c.DisplayName, name, StringComparison.CurrentCultureIgnoreCase));
                if (category == null)
                    invalidItems.Add(name);
                else if (Categories.All(c => c.SourceBuiltInCategory != category.SourceBuiltInCategory))
                    Categories.Add(category);
            }
        }

        /// <summary>
        /// Задать условия на параметры из строки вида <see cref="EqualityParametersString"/>
        /// </summary>
        /// <param name="stringRepresentation">Строковое представление</param>
        /// <param name="invalidItems">Условия, которые не удалось разобрать</param>
        public void SetParametersFromStringRepresentation(string stringRepresentation, ref List<string> invalidItems)
        {
            invalidItems = new List<string>();
            var parameters = new ObservableCollection<EqualityParameterValue>();
            var parts = SplitConditions(stringRepresentation ?? string.Empty, out var matchType);
            foreach (var part in parts)
            {
                var parameter = ParseCondition(part);
                if (parameter == null)
                    invalidItems.Add(part);
                else
                    parameters.Add(parameter);
            }

            EqualityParametersMatchType = matchType;
            EqualityParameters = parameters;
        }

        /// <summary>
        /// Копия фильтра
        /// </summary>
        public ElementApplyFilter Clone()
        {
            var clone = new ElementApplyFilter
            {
                _parentWindow = _parentWindow,
                SourceCategoriesOverride = SourceCategoriesOverride,
                ShowHostObjectsCategories = ShowHostObjectsCategories,
                ParameterNamesByCategoriesOverride = ParameterNamesByCategoriesOverride,
                DisableParametersEditIfNoCategories = DisableParametersEditIfNoCategories,
                DisableGroupEqualityParameters = DisableGroupEqualityParameters,
                EqualityParametersMaximumCount = EqualityParametersMaximumCount
            };
            clone.SetFromXElement(GetAsXElement());
            return clone;
        }

        /// <summary>
        /// Имена параметров экземпляров и типов элементов заданных категорий в активном документе
        /// </summary>
        /// <param name="categories">Категории</param>
        /// <param name="excludeInteger">Без целочисленных параметров</param>
        /// <param name="excludeDouble">Без вещественных параметров</param>
        /// <param name="excludeString">Без строковых параметров</param>
        /// <param name="excludeElementId">Без параметров-ссылок на элементы</param>
        public static IEnumerable<CategoryParameterNamesItem> SearchParameterNamesFromInstancesInCurrentDocument(
            IEnumerable<RevitBuiltInCategory> categories,
            bool excludeInteger = false,
            bool excludeDouble = false,
            bool excludeString = false,
            bool excludeElementId = false)
        {
            var document = ModPlus.GetCurrentDocument();
            if (document == null)
                yield break;

            bool IsIncluded(Parameter p) =>
                !(excludeInteger && p.StorageType == StorageType.Integer) &&
                !(excludeDouble && p.StorageType == StorageType.Double) &&
                !(excludeString && p.StorageType == StorageType.String) &&
                !(excludeElementId && p.StorageType == StorageType.ElementId);

            foreach (var category in categories)
            {
                var instances = new FilteredElementCollector(document)
                    .OfCategory(category.SourceBuiltInCategory)
                    .WhereElementIsNotElementType()
                    .ToElements();
                var instanceParameters = new Dictionary<string, DisplayParameter>();
                var typeParameters = new Dictionary<string, DisplayParameter>();
                foreach (var instance in instances)
                {
                    foreach (var parameter in instance.GetOrderedParameters().Where(IsIncluded))
                        instanceParameters[parameter.Definition.Name] = new DisplayParameter(parameter);
                    if (document.GetElement(instance.GetTypeId()) is { } type)
                    {
                        foreach (var parameter in type.GetOrderedParameters().Where(IsIncluded))
                            typeParameters[parameter.Definition.Name] = new DisplayParameter(parameter);
                    }
                }

                yield return new CategoryParameterNamesItem(
                    category, instanceParameters.Values.ToList(), typeParameters.Values.ToList());
            }
        }

        /// <summary>
        /// Условия верхнего уровня строки (скобки групп не разбиваются) и их сочетание
        /// </summary>
        private static List<string> SplitConditions(string text, out AndOr matchType)
        {
            matchType = AndOr.And;
            string separator = null;
            var parts = new List<string>();
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
                    depth++;
                else if (text[i] == ')')
                    depth--;
                else if (depth == 0 && i + 3 <= text.Length && (text.Substring(i, 3) == " & " || text.Substring(i, 3) == " | ") &&
                         (separator == null || text.Substring(i, 3) == separator))
                {
                    separator = text.Substring(i, 3);
                    parts.Add(text.Substring(start, i - start));
                    start = i + 3;
                    i += 2;
                }
            }

            parts.Add(text.Substring(start));
            if (separator == " | ")
                matchType = AndOr.Or;
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// Условие из строки вида "Имя Условие Значения" или группа условий в скобках; null, если разобрать нельзя
        /// </summary>
        private static EqualityParameterValue ParseCondition(string text)
        {
            var trimmed = text.Trim();
            if (trimmed.StartsWith("(") && trimmed.EndsWith(")"))
            {
                var group = new EqualityParameterValue { IsGroup = true };
                foreach (var part in SplitConditions(trimmed.Substring(1, trimmed.Length - 2), out var subMatchType))
                {
                    var subCondition = ParseCondition(part);
                    if (subCondition == null)
                        return null;
                    group.SubConditions.Add(subCondition);
                    group.SubConditionsMatchType = subMatchType;
                }

                return group.SubConditions.Count > 0 ? group : null;
            }

            var match = Regex.Match(
                text.TrimStart(),
                $@"^(?<name>.+?) (?<type>{string.Join("|", Enum.GetNames(typeof(ParameterEqualityType)))})(?: (?<values>.*))?$");
            if (!match.Success)
                return null;
            return new EqualityParameterValue
            {
                Name = match.Groups["name"].Value,
                EqualityType = (ParameterEqualityType)Enum.Parse(typeof(ParameterEqualityType), match.Groups["type"].Value),
                StringValues = match.Groups["values"].Value
            };
        }

        private void CategoriesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CategoriesString));
            OnPropertyChanged(nameof(IsEnabledParametersEdit));
        }
    }
}
