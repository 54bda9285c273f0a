using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
        public ModPlusWindow ParentWindow { get; set; }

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
        public List<CategoryParameterNamesItem> ParameterNamesByCategoriesOverride { get; set; }

        /// <summary>
        /// Условия по параметрам не редактируются, пока не выбраны категории
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool DisableParametersEditIfNoCategories { get; set; }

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
        /// Копия фильтра
        /// </summary>
        public ElementApplyFilter Clone()
        {
            var clone = new ElementApplyFilter
            {
                ParentWindow = ParentWindow,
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

        private void CategoriesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            OnPropertyChanged(nameof(CategoriesString));
    }
}
