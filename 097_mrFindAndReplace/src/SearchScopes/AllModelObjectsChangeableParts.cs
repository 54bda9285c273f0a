/*
 * Searches every model object, or only the selected ones, that passes the settings' model filter,
 * and reports each property and then each parameter whose text value matches the search criteria.
 * Values are read as text in fixed units (kilograms, cubic and square meters, degrees, meters)
 * with the current culture. Each result carries a callback that parses replacement text back with
 * the same culture and units before writing it. Boolean, enumeration, logical, image and valueless
 * attributes are skipped when searching and rejected when writing.
 */
namespace mrFindAndReplace.SearchScopes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using ModPlus.Helpers;
    using ModPlusAPI;
    using Renga;
    using SearchResultItems;
    using SearchAndReplaceCore;

    /// <summary>
    /// Все объекты модели со всеми меняемыми частями
    /// </summary>
    public class AllModelObjectsChangeableParts : SearchScope
    {
        /// <summary>
        /// Provide search result items
        /// </summary>
        /// <param name="application">Current Renga application</param>
        /// <param name="searchSettings">Search settings</param>
        /// <returns></returns>
        public override IEnumerable<SearchResultItem> Search(IApplication application, SearchSettings searchSettings)
        {
            // Search is an iterator: objects are collected and checked only when the caller
            // enumerates the results, one object's hits at a time.
            foreach (var modelObject in GetAllObjects(application, searchSettings))
            {
                if (!searchSettings.ModelFilter.IsMatch(modelObject))
                    continue;
                
                foreach (var property in GetAllowedProperties(modelObject, searchSettings))
                {
                    // The returned text is the value after the search-replace pairs are applied; a
                    // null or empty result counts as no hit, so the attribute is skipped.
                    string result = IsMatchSearchCriteria(GetStringValueFromProperty(property), searchSettings);
                    if (string.IsNullOrEmpty(result))
                        continue;
                    
                    // The result is labelled with the property's own name and an
                    // object-type-plus-property scope label, and writes back through
                    // SetValueToProperties.
                    yield return new PropertySearchResultItem(
                        modelObject,
                        property.Name,
                        result,
                        BuildPropertyName(modelObject),
                        property,
                        SetValueToProperties);
                }

                // Parameters are scanned after properties, so an object's property hits always
                // come before its parameter hits.
                foreach (var parameter in GetAllowedParameters(modelObject, searchSettings))
                {
                    string result = IsMatchSearchCriteria(GetStringValueFromParameter(parameter), searchSettings);
                    if (string.IsNullOrEmpty(result))
                        continue;
                    
                    // Parameters are named by their definition and write back through
                    // SetValueToParameter.
                    yield return new ParameterSearchResultItem(
                        modelObject,
                        GetParameterName(parameter),
                        result,
                        BuildParameterName(modelObject),
                        parameter,
                        SetValueToParameter);
                }
            }
        }

        /// <summary>
        /// Получает все разрешенные свойства
        /// </summary>
        protected IEnumerable<IProperty> GetAllowedProperties(IModelObject modelObject, SearchSettings searchSettings)
        {
            // A null object yields an empty sequence.
            if (modelObject is null)
                yield break;

            var propertyContainer = modelObject.GetProperties();
            // The container is walked by index over its id collection, fetching each property by
            // id.
            var ids = propertyContainer.GetIds();
            for (var i = 0; i < ids.Count; i++)
            {
                var property = propertyContainer.Get(ids.Get(i));
                // A property is kept only if it passes the attribute-name filter and is not
                // boolean, enumeration or logical.
                if (IsNameAllowedByAttributeFilter(property.Name, searchSettings) &&
                    IsPropertyTypeAllowed(property))
                {
                    yield return property;
                }
            }
        }

        /// <summary>
        /// Получает все разрешенные параметры
        /// </summary>
        protected IEnumerable<IParameter> GetAllowedParameters(IModelObject modelObject, SearchSettings searchSettings)
        {
            if (modelObject is null)
                yield break;

            var parameterContainer = modelObject.GetParameters();
            var ids = parameterContainer.GetIds();
            for (var i = 0; i < ids.Count; i++)
            {
                var parameter = parameterContainer.Get(ids.Get(i));
                // Skips parameters failing the name or type filter and any whose string value
                // parses as a GUID; thanks to short-circuiting, GetStringValue is read only after
                // the name and type checks pass.
                if (!IsNameAllowedByAttributeFilter(GetParameterName(parameter), searchSettings) ||
                    !IsParameterTypeAllowed(parameter) ||
                    Guid.TryParse(parameter.GetStringValue(), out _))
                {
                    continue;
                }

                yield return parameter;
            }
        }

        /// <summary>
        /// Получает строковое значение из свойства
        /// </summary>
        private string GetStringValueFromProperty(IProperty property) =>
            property.Type switch
            {
                PropertyType.PropertyType_Boolean => string.Empty,
                PropertyType.PropertyType_Enumeration => string.Empty,
                PropertyType.PropertyType_Logical => string.Empty,
                PropertyType.PropertyType_String => property.GetStringValue(),
                PropertyType.PropertyType_Integer => property.GetIntegerValue().ToString(),
                PropertyType.PropertyType_Double => property.GetDoubleValue().ToString(CultureInfo.CurrentCulture),
                PropertyType.PropertyType_Mass => property.GetMassValue(MassUnit.MassUnit_Kilogram)
                    .ToString(CultureInfo.CurrentCulture),
                PropertyType.PropertyType_Volume => property.GetVolumeValue(VolumeUnit.VolumeUnit_CubicMeter)
                    .ToString(CultureInfo.CurrentCulture),
                PropertyType.PropertyType_Area => property.GetAreaValue(AreaUnit.AreaUnit_SquareMeter).ToString(
                    CultureInfo.CurrentCulture),
                PropertyType.PropertyType_Angle => property.GetAngleValue(AngleUnit.AngleUnit_Degree).ToString(
                    CultureInfo.CurrentCulture),
                PropertyType.PropertyType_Length => property.GetLengthValue(LengthUnit.LengthUnit_Meter).ToString(
                    CultureInfo.CurrentCulture),
                _ => string.Empty
            };

        /// <summary>
        /// Получает строковое значение из параметра
        /// </summary>
        private string GetStringValueFromParameter(IParameter parameter) =>
            parameter.ValueType switch
            {
                ParameterValueType.ParameterValueType_None => string.Empty,
                ParameterValueType.ParameterValueType_Bool => string.Empty,
                ParameterValueType.ParameterValueType_String => parameter.GetStringValue(),
                ParameterValueType.ParameterValueType_Int => parameter.GetIntValue().ToString(),
                ParameterValueType.ParameterValueType_Double => parameter.GetDoubleValue()
                    .ToString(CultureInfo.CurrentCulture),
                _ => string.Empty
            };

        /// <summary>
        /// Write-back for property hits. The text is parsed up front as both double and int with
        /// the current culture, matching how values were formatted for searching. It is then stored
        /// according to the property's type in the same units used when reading: a length shown as
        /// 2.5 (meters) and replaced with 3.5 is set to 3.5 meters.
        /// </summary>
        private void SetValueToProperties(IProperty property, string newValue)
        {
            var canBeDouble = double.TryParse(newValue, out var d);
            var canBeInt = int.TryParse(newValue, out var i);
            switch (property.Type)
            {
                case PropertyType.PropertyType_Boolean:
                case PropertyType.PropertyType_Enumeration:
                case PropertyType.PropertyType_Logical:
                    // These types are already excluded by GetAllowedProperties; writing them is
                    // refused outright.
                    throw new ArgumentException(Language.GetItem("err2"));
                case PropertyType.PropertyType_String:
                    property.SetStringValue(newValue);
                    return;
                case PropertyType.PropertyType_Integer:
                    // Unparseable text such as 2.5 or 12a for an integer breaks out to the final
                    // throw instead of writing.
                    if (!canBeInt)
                        break;
                    property.SetIntegerValue(i);
                    return;
                case PropertyType.PropertyType_Double:
                    if (!canBeDouble)
                        break;
                    property.SetDoubleValue(d);
                    return;
                case PropertyType.PropertyType_Mass:
                    if (!canBeDouble)
                        break;
                    property.SetMassValue(d, MassUnit.MassUnit_Kilogram);
                    return;
                case PropertyType.PropertyType_Volume:
                    if (!canBeDouble)
                        break;
                    property.SetVolumeValue(d, VolumeUnit.VolumeUnit_CubicMeter);
                    return;
                case PropertyType.PropertyType_Area:
                    if (!canBeDouble)
                        break;
                    property.SetAreaValue(d, AreaUnit.AreaUnit_SquareMeter);
                    return;
                case PropertyType.PropertyType_Angle:
                    if (!canBeDouble)
                        break;
                    property.SetAngleValue(d, AngleUnit.AngleUnit_Degree);
                    return;
                case PropertyType.PropertyType_Length:
                    if (!canBeDouble)
                        break;
                    property.SetLengthValue(d, LengthUnit.LengthUnit_Meter);
                    return;
            }

            // Reached for every failed parse and every type not listed above, so a write either
            // succeeds or raises ArgumentException with the localized err2 message.
            throw new ArgumentException(Language.GetItem("err2"));
        }

        /// <summary>
        /// Write-back for parameter hits, parsing with the current culture like
        /// SetValueToProperties; strings are stored as is, while int and double parameters need
        /// parseable text.
        /// </summary>
        private void SetValueToParameter(IParameter parameter, string newValue)
        {
            var canBeDouble = double.TryParse(newValue, out var d);
            var canBeInt = int.TryParse(newValue, out var i);
            switch (parameter.ValueType)
            {
                case ParameterValueType.ParameterValueType_None:
                case ParameterValueType.ParameterValueType_Bool:
                    // Boolean and valueless parameters never reach here from Search, since
                    // IsParameterTypeAllowed filters them out.
                    throw new ArgumentException(Language.GetItem("err1"));
                case ParameterValueType.ParameterValueType_String:
                    parameter.SetStringValue(newValue);
                    return;
                case ParameterValueType.ParameterValueType_Int:
                    if (!canBeInt)
                        break;
                    parameter.SetIntValue(i);
                    return;
                case ParameterValueType.ParameterValueType_Double:
                    if (!canBeDouble)
                        break;
                    parameter.SetDoubleValue(d);
                    return;
            }

            // Any failed parse or unlisted value type ends here with the localized err1 message.
            throw new ArgumentException(Language.GetItem("err1"));
        }

        private string BuildPropertyName(IModelObject modelObject)
        {
            // Builds the scope label shown with a hit: the localized object type, a hyphen, then
            // the localized word for property.
            return $"{Localization.RengaObjectType(modelObject.ObjectType)}-{Language.GetCommonItem("property")}";
        }

        private string BuildParameterName(IModelObject modelObject)
        {
            return
                $"{Localization.RengaObjectType(modelObject.ObjectType)}-{Language.GetCommonItem("parameter")}";
        }

        /// <summary>
        /// A blank or whitespace AttributeName lets every name through; otherwise names must match
        /// exactly and case-sensitively, so Mark does not match mark.
        /// </summary>
        private bool IsNameAllowedByAttributeFilter(string name, SearchSettings searchSettings)
        {
            return string.IsNullOrWhiteSpace(searchSettings.AttributeName) || name == searchSettings.AttributeName;
        }

        private bool IsParameterTypeAllowed(IParameter parameter)
        {
            // Image and image-file parameters are excluded by their definition type even when
            // their value type is string.
            return parameter.ValueType != ParameterValueType.ParameterValueType_Bool &&
                   parameter.ValueType != ParameterValueType.ParameterValueType_None &&
                   parameter.Definition.ParameterType != ParameterType.ParameterType_ImageFileName &&
                   parameter.Definition.ParameterType != ParameterType.ParameterType_Image;
        }

        private bool IsPropertyTypeAllowed(IProperty property)
        {
            // Mirrors the types SetValueToProperties refuses.
            return property.Type != PropertyType.PropertyType_Boolean &&
                   property.Type != PropertyType.PropertyType_Enumeration &&
                   property.Type != PropertyType.PropertyType_Logical;
        }

        private string GetParameterName(IParameter parameter)
        {
            // The definition's name serves as the parameter's name for both the attribute filter
            // and the result's display name.
            return parameter.Definition.Name; 
        }
    }
}
