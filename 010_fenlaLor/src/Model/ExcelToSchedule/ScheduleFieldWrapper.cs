/*
 * Writes one spreadsheet cell's text, held in `Value`, into the Revit parameter that backs one
 * schedule field for one element. The constructor captures the field type, heading and parameter
 * id, and marks only instance, type and material-quantity fields as fillable. `SetParameter`
 * locates the parameter through `GetElementParameterByFieldType`, then dispatches on storage type
 * to a setter. Each setter compares the text with the current value and skips the write when they
 * match. Failures go to `ResultService`: `UserException` as warnings, any other exception or a
 * rejected write as errors. Parameter writes need an open Revit transaction, which this class does
 * not start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Exceptions;
using ModPlusAPI.Services;
using fenlaLor.Utils;
using belviRex.Services;
using Color = System.Drawing.Color;

namespace fenlaLor.Model.ExcelToSchedule
{
    public class ScheduleFieldWrapper
    {
        /// <summary>
        /// `SkippedSameValue` means the value already matched and nothing was written; otherwise
        /// `Set` holds whether the write succeeded, and `false` is reported as an error.
        /// </summary>
        private class SetResult
        {
            public bool SkippedSameValue { get; set; }
            public bool Set { get; set; }
        }

        /// <summary>
        /// Localized "no", lowercased once in the static constructor; Yes/No parsing compares
        /// lowercased input against it.
        /// </summary>
        private static readonly string No;
        /// <summary>
        /// Captured when the wrapper is created, so it stays bound to the document that was active
        /// then.
        /// </summary>
        private readonly Document _doc = ModPlus.UiApplication.ActiveUIDocument.Document;
        private readonly ScheduleFieldType _fieldType;
        private readonly string _columnHeading;
        private readonly FillElement _fillElement;
        private readonly ElementId _parameterId;

        /// <summary>
        /// `null` means the field has no cell value and is skipped entirely; an empty string is
        /// distinct and is written only when `fillEmptyValues` is `true`.
        /// </summary>
        public string Value { get; set; } = null;

        static ScheduleFieldWrapper()
        {
            No = Language.GetCommonItem("no").ToLower();
        }

        public ScheduleFieldWrapper(ScheduleField field, FillElement fillElement)
        {
            _fieldType = field.FieldType;
            _columnHeading = field.ColumnHeading;
            _fillElement = fillElement;
            _parameterId = field.ParameterId;

            // Other field types, such as formulas or counts, have no single element parameter to
            // write, so `SetParameter` ignores them.
            Fillable = field.FieldType is
                ScheduleFieldType.Instance or ScheduleFieldType.ElementType or ScheduleFieldType.MaterialQuantity;
        }

        public bool Fillable { get; }
        
        public void SetParameter(bool fillEmptyValues, ResultService resultService)
        {
            // Skip not defined this value
            if (!Fillable) return;

            // Skip null values
            if (Value is null) return;

            // Skip empty values
            if (!fillEmptyValues && string.IsNullOrEmpty(Value)) return;

            // Stays empty when the failure happens before an element is resolved, so such result
            // entries carry no element id.
            var elementId = string.Empty;
            try
            {
                var (parameter, element, isTypeParameter) = GetElementParameterByFieldType();
                    
                // Missing and read-only parameters raise `UserException`, which the first catch
                // turns into a warning instead of an error.
                if (parameter is null)
                    throw new UserException(Language.GetItem("m19"), true, false);
                    
                if (parameter.IsReadOnly)
                    throw new UserException(string.Format(Language.GetItem("m20"), parameter.Definition.Name), true, false);
                
                elementId = element.Id.ToString();
                SetResult result;
                // The storage type decides how the text is interpreted: display units, integer or
                // Yes/No, element name, or plain string.
                if (parameter.StorageType == StorageType.Double)
                {
                    result = SetNumericParameter(parameter);
                }
                else if (parameter.StorageType == StorageType.Integer)
                {
                    result = SetIntegerParameter(parameter);
                }
                else if (parameter.StorageType == StorageType.ElementId)
                {
                    result = SetElementIdParameter(parameter, isTypeParameter);
                }
                else if (parameter.StorageType == StorageType.String)
                {
                    result = SetStringParameter(parameter, element);
                }
                else
                {
                    throw new Exception($"{Language.GetItem("m24")}: {parameter.StorageType}");
                }

                // An unchanged value produces no result entry at all.
                if (result.SkippedSameValue)
                    return;

                if (!result.Set)
                {
                    resultService.Add(string.Format(Language.GetItem("m25"), Value, parameter.Definition.Name), elementId, ResultItemType.Error);
                }
            }
            catch (UserException exception)
            {
                // The message combines the column heading with the reason, so the user can locate
                // the offending column.
                resultService.Add(string.Format(Language.GetItem("m21"), _columnHeading) + ": " + exception.Message, elementId, ResultItemType.Warning);
            }
            catch (Exception exception)
            {
                resultService.Add(string.Format(Language.GetItem("m22"), _columnHeading) + ": " + exception.Message, elementId, ResultItemType.Error);
            }
        }

        /// <summary>
        /// Get <see cref="Parameter"/> from <see cref="_fillElement"/> by <see cref="_fieldType"/> and <see cref="_parameterId"/>
        /// </summary>
        /// <returns>
        /// Parameter, Parameter element type and type parameter flag
        /// </returns>
        /// <exception cref="Exception"></exception>
        private (Parameter Parameter, Element Element, bool IsTypeParameter) GetElementParameterByFieldType()
        {
            Element element;
            // Although named `parameter`, this holds the filled element itself, fetched by its
            // unique id.
            var parameter = _doc.GetElement(_fillElement.UniqueId);
            Parameter source;
            var isTypeParameter = false;
            switch (_fieldType)
            {
                // The instance parameter is preferred when it exists and is writable. Otherwise
                // the same parameter id is looked up on the element's type. Example: an instance
                // parameter that is read-only while the type carries that id leads to the type
                // parameter, with `isTypeParameter` set to `true`. If the type lacks it, the
                // possibly null or read-only instance parameter is returned, and `SetParameter`
                // rejects it.
                case ScheduleFieldType.Instance:
                    element = parameter;
                    var instanceParameter = GetParameter(parameter, _parameterId);
                    if (instanceParameter is not null && !instanceParameter.IsReadOnly)
                    {
                        source = instanceParameter;
                    }
                    else
                    {
                        var typeParameter = _doc.GetElement(parameter.GetTypeId());
                        var typeParameterParameter = GetParameter(typeParameter, _parameterId);
                        if (typeParameterParameter is null)
                        {
                            source = instanceParameter;
                            element = parameter;
                        }
                        else
                        {
                            source = typeParameterParameter;
                            isTypeParameter = true;
                            element = typeParameter;
                        }
                    }

                    break;
                case ScheduleFieldType.ElementType:
                    element = _doc.GetElement(parameter.GetTypeId());
                    source = GetParameter(element, _parameterId);
                    isTypeParameter = true;
                    break;
                // `GetMaterialIds(false)` excludes paint materials, and only the first material is
                // written. With no materials the source is `null`, which `SetParameter` reports as
                // a missing parameter.
                case ScheduleFieldType.MaterialQuantity:
                    var materialIds = parameter.GetMaterialIds(false);
                    element = _doc.GetElement(materialIds.FirstOrDefault());
                    source = materialIds.Count > 0 ? GetParameter(element, _parameterId) : null;
                    break;
                default:
                    throw new Exception(string.Format(Language.GetItem("m26"), _fieldType));
            }

            return (source, element, isTypeParameter);
        }

        private SetResult SetNumericParameter(Parameter parameter)
        {
            var value = Value;
            // Empty text reaches here only when `fillEmptyValues` is set, and it is written as
            // zero.
            if (string.IsNullOrEmpty(Value))
                value = "0";
            // The comparison uses the display string, so "2,5" against a current "2.5" counts as
            // unchanged.
            if (parameter.AsValueString() == value || parameter.AsValueString() == value.Replace(',', '.'))
                return new SetResult { SkippedSameValue = true };

            // `SetValueString` parses in the parameter's display units. If the text as given is
            // rejected, a second attempt uses commas replaced by dots, so "2,5" is retried as
            // "2.5".
            if (parameter.SetValueString(value))
                return new SetResult { Set = true };

            var valueToSet = value.Replace(',', '.');
            return new SetResult { Set = parameter.SetValueString(valueToSet) };
        }

        private SetResult SetIntegerParameter(Parameter parameter)
        {
            // The workset parameter stores a workset id, so the text is resolved as a workset name
            // instead of being parsed as a number.
            if (ParameterUtils.Is(parameter, BuiltInParameter.ELEM_PARTITION_PARAM))
            {
                return SetWorkset(parameter);
            }

            var value = Value;
            if (string.IsNullOrEmpty(Value))
                value = "0";
            // Yes/No mapping: the localized "no" (any case), "-" and "0" become 0, and any other
            // text becomes 1. For example, "yes", "1" or "x" all set 1.
            if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
            {
                if (string.IsNullOrEmpty(value) || string.Equals(value.ToLower(), No, StringComparison.Ordinal) || value == "-" || value == "0")
                {
                    if (parameter.HasValue && parameter.AsInteger() == 0)
                        return new SetResult { SkippedSameValue = true };
                    return new SetResult { Set = parameter.Set(0) };
                }

                if (parameter.HasValue && parameter.AsInteger() == 1)
                    return new SetResult { SkippedSameValue = true };
                return new SetResult { Set = parameter.Set(1) };
            }

            // Text that is not an integer, such as "1.5", throws, and the error names the original
            // `Value`.
            if (!int.TryParse(value, out var intValue))
                throw new Exception(string.Format(Language.GetItem("m23"), Value, parameter.Definition.Name));
            if (parameter.HasValue && parameter.AsInteger() == intValue)
                return new SetResult { SkippedSameValue = true };
            return new SetResult { Set = parameter.Set(intValue) };
        }

        private SetResult SetStringParameter(Parameter parameter, Element element)
        {
            // For loss-method parameters, the text is first translated through
            // `LossMethodsService` into a server GUID string, which is what gets compared and
            // stored. When no GUID is found, the code falls through to the other branches.
            if (LossMethodsService.IsLossMethodParameter(parameter) && 
                LossMethodsService.GetServerGuid(parameter, Value) is { } s && 
                !string.IsNullOrEmpty(s))
            { 
                return parameter.AsString() == s
                    ? new SetResult { SkippedSameValue = true }
                    : new SetResult {Set = parameter.Set(s)};
            }

            // Insulation parameters are delegated to `InsulationService` with the owning element,
            // and no same-value check is made here.
            if (InsulationService.IsInsulationParameter(parameter))
            {
                return new SetResult { Set = InsulationService.SetInsulation(parameter, Value, element) };
            }
            
            // Plain strings are compared with `==`, which is ordinal and case-sensitive.
            return parameter.AsString() == Value
                ? new SetResult { SkippedSameValue = true }
                : new SetResult { Set = parameter.Set(Value) };
        }

        private SetResult SetElementIdParameter(Parameter parameter, bool isTypeParameter)
        {
            var elementId = parameter.AsElementId();
            // The current value is compared by the referenced element's name, not by id.
            if (_doc.GetElement(elementId)?.Name == Value)
                return new SetResult { SkippedSameValue = true };

            // The category comes from the currently referenced element, so a parameter that
            // references nothing cannot be filled and throws.
            var category = _doc.GetElement(elementId)?.Category;
            if (category is null)
                throw new Exception(string.Format(Language.GetItem("m27"), parameter.Definition.Name));

            // Candidates are searched in that category, among types or instances according to
            // `isTypeParameter`. When several elements share the name, the first one found is
            // used. Example: a wall type parameter set to "B" searches wall types named exactly
            // "B".
            var elements = FindElementsByCategoryAndName(category.Id.ToBuiltInCategory(), isTypeParameter);
            if (elements.Count == 0)
                throw new Exception(string.Format(Language.GetItem("m28"), category.Name, Value));

            return new SetResult { Set = parameter.Set(elements.First().Id) };
        }

        private List<Element> FindElementsByCategoryAndName(BuiltInCategory category, bool isTypeParameter)
        {
            var collector = new FilteredElementCollector(_doc)
                .OfCategory(category);
            collector = isTypeParameter ? collector.WhereElementIsElementType() : collector.WhereElementIsNotElementType();

            // `Equals` here is case-sensitive, so "wall" does not match "Wall".
            return collector
                .Where(el => el.Name.Equals(Value))
                .ToList();
        }

        private Parameter GetParameter(Element element, ElementId parameterId)
        {
            // A `null` element yields `null`, which lets callers pass a missing type or material
            // directly.
            return element?
                .Parameters
                .OfType<Parameter>()
                .FirstOrDefault(p => p.Id == parameterId);
        }

        private SetResult SetWorkset(Parameter parameter)
        {
            // The workset parameter stores the workset id as an integer.
            var value = parameter.AsInteger();
            // Only user worksets are searched, and the name must match `Value` exactly.
            var category = new FilteredWorksetCollector(ModPlus.UiApplication.ActiveUIDocument.Document)
                .OfKind(WorksetKind.UserWorkset)
                .FirstOrDefault(w => w.Name == Value);
            if (category is null)
                throw new Exception(string.Format(Language.GetItem("m29"), Value));

            return category.Id.IntegerValue != value
                ? new SetResult { Set = parameter.Set(category.Id.IntegerValue) }
                : new SetResult { SkippedSameValue = true };
        }
    }
}
