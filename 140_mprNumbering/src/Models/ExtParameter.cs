using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprNumbering.Enums;

namespace mprNumbering.Models
{
    /// <summary>
    /// Параметр элементов для нумерации, префикса, суффикса, группировки или сортировки: находится у каждого
    /// элемента по встроенному параметру, GUID общего параметра или имени. Параметры имени (имя элемента, имя
    /// типа) - не параметры Revit, а свойство Name элемента или его типа
    /// </summary>
    public class ExtParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtParameter"/> class.
        /// </summary>
        /// <param name="parameter">Параметр Revit. null - пустой элемент списка (без параметра)</param>
        public ExtParameter(Parameter parameter)
        {
            if (parameter == null)
            {
                Name = string.Empty;
                return;
            }

            Name = parameter.Definition.Name;
            Id = parameter.Id;
            StorageType = parameter.StorageType;
            BuiltInParameter = (parameter.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
            Guid = parameter.IsShared ? parameter.GUID : Guid.Empty;
            IsInstanceParameter = !(parameter.Element is ElementType);
        }

        private ExtParameter(string name, NameKind nameKind)
        {
            Name = name;
            NameKind = nameKind;
            StorageType = StorageType.String;
            IsInstanceParameter = nameKind == NameKind.ElementName;
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public ElementId Id { get; } = ElementId.InvalidElementId;

        /// <summary>
        /// Тип хранения значения
        /// </summary>
        public StorageType StorageType { get; } = StorageType.None;

        /// <summary>
        /// Встроенный параметр или <see cref="BuiltInParameter.INVALID"/>
        /// </summary>
        public BuiltInParameter BuiltInParameter { get; } = BuiltInParameter.INVALID;

        /// <summary>
        /// GUID общего параметра или <see cref="Guid.Empty"/>
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Вид параметра имени
        /// </summary>
        public NameKind NameKind { get; }

        /// <summary>
        /// Параметр имени (имя элемента или имя типа)
        /// </summary>
        public bool IsNameParameter => NameKind != NameKind.None;

        /// <summary>
        /// Числовой параметр
        /// </summary>
        public bool IsNumeric => StorageType == StorageType.Integer || StorageType == StorageType.Double;

        /// <summary>
        /// Параметр экземпляра (иначе - параметр типа)
        /// </summary>
        public bool IsInstanceParameter { get; set; }

        /// <summary>
        /// Параметры имени элемента: имя его типа, если он есть, и имя самого элемента, если его можно менять
        /// (уровни, оси, виды)
        /// </summary>
        /// <param name="element">Элемент</param>
        public static IEnumerable<ExtParameter> CreateNameParameters(Element element)
        {
            if (element.Document?.GetElement(element.GetTypeId()) is ElementType)
                yield return new ExtParameter("Type Name", NameKind.TypeName);
            if (element is Level || element is Grid || element is Autodesk.Revit.DB.View)
                yield return new ExtParameter("Name", NameKind.ElementName);
        }

        /// <summary>
        /// Параметр можно нумеровать: доступен для записи, текстовый или числовой (не Да/Нет)
        /// </summary>
        public static bool IsValid(Parameter parameter)
        {
            if (parameter?.Definition == null || parameter.IsReadOnly)
                return false;
            return parameter.StorageType == StorageType.String ||
                   parameter.StorageType == StorageType.Double ||
                   (parameter.StorageType == StorageType.Integer && parameter.Definition.GetDataType() != SpecTypeId.Boolean.YesNo);
        }

        /// <summary>
        /// Значение параметра можно взять в префикс или суффикс (и группировать или сортировать по нему)
        /// </summary>
        public static bool IsValidForPrefixAndSuffix(Parameter parameter)
        {
            return parameter?.Definition != null && parameter.StorageType != StorageType.None;
        }

        /// <summary>
        /// Тот же параметр у элемента: у самого элемента, а для параметра типа - у его типа. Для параметров имени -
        /// null
        /// </summary>
        /// <param name="element">Элемент</param>
        public Parameter GetSameParameter(Element element)
        {
            if (element == null || IsNameParameter || string.IsNullOrEmpty(Name))
                return null;
            var parameter = FindIn(element);
            if (parameter == null && !(element is ElementType) && element.Document?.GetElement(element.GetTypeId()) is ElementType type)
                parameter = FindIn(type);
            return parameter;
        }

        /// <summary>
        /// Элемент, в который записывается значение параметра: сам элемент или, для параметра типа и имени типа, его тип
        /// </summary>
        /// <param name="element">Элемент</param>
        public Element GetOwner(Element element)
        {
            if (NameKind == NameKind.TypeName || (!IsInstanceParameter && !(element is ElementType)))
                return element.Document.GetElement(element.GetTypeId()) ?? element;
            return element;
        }

        /// <summary>
        /// Строковое значение у элемента (имя для параметров имени)
        /// </summary>
        /// <param name="element">Элемент</param>
        public string GetStringValue(Element element)
        {
            switch (NameKind)
            {
                case NameKind.TypeName:
                    return element.Document.GetElement(element.GetTypeId())?.Name ?? string.Empty;
                case NameKind.ElementName:
                    return element.Name ?? string.Empty;
            }

            var parameter = GetSameParameter(element);
            if (parameter == null || parameter.StorageType == StorageType.None)
                return string.Empty;
            return parameter.StorageType == StorageType.String ? parameter.AsString() ?? string.Empty : parameter.AsValueString() ?? string.Empty;
        }

        /// <summary>
        /// Записать значение элементу (для параметра типа - его типу). Число записывается в числовой параметр в
        /// единицах документа, текст - в текстовый параметр или имя (нужна открытая транзакция)
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="text">Значение текстом</param>
        /// <param name="number">Значение числом (для числовых параметров)</param>
        public void SetValue(Element element, string text, double number)
        {
            var owner = GetOwner(element);
            if (IsNameParameter)
            {
                owner.Name = text;
                return;
            }

            var parameter = GetSameParameter(owner);
            switch (parameter?.StorageType)
            {
                case StorageType.String:
                    parameter.Set(text);
                    break;
                case StorageType.Integer:
                    parameter.Set((int)Math.Round(number));
                    break;
                case StorageType.Double:
                    if (!parameter.SetValueString(text))
                        parameter.Set(number);
                    break;
            }
        }

        /// <summary>
        /// Параметр - встроенный параметр <paramref name="builtInParameter"/>
        /// </summary>
        public bool IsMatchBuiltInParameter(BuiltInParameter builtInParameter) =>
            BuiltInParameter != BuiltInParameter.INVALID && BuiltInParameter == builtInParameter;

        /// <summary>
        /// Параметр имеет идентификатор <paramref name="parameterId"/>
        /// </summary>
        public bool IsMatchParameterId(ElementId parameterId) => parameterId != null && Id == parameterId;

        /// <inheritdoc />
        public override string ToString() => Name;

        private Parameter FindIn(Element element)
        {
            if (BuiltInParameter != BuiltInParameter.INVALID)
                return element.get_Parameter(BuiltInParameter);
            if (Guid != Guid.Empty)
                return element.get_Parameter(Guid);
            return element.LookupParameter(Name);
        }
    }
}
