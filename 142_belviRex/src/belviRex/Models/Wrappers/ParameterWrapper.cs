/*
 * Adapts a Revit Parameter to IParameter. Reads become strings, with GetValue choosing a format
 * per storage type, while the Set overloads pass straight to the Revit parameter and return its
 * success flag. Definition facts (name, Guid, built-in id, storage type) are read once and cached,
 * since the wrapped parameter is fixed at construction. SetReference turns a text value into an
 * element reference by trying a fixed sequence of special cases: phases, element type, family/type
 * name, material and one sub-category parameter. It then falls back to a document-wide search by
 * element name and reports the outcome as ProcessResultType instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Enums;
using belviRex.Services;

namespace belviRex.Models.Wrappers
{
    /// <summary>Обертка параметра Revit</summary>
    internal class ParameterWrapper : IParameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Parameter _parameter;

        /// <summary>
        /// These nullable fields are lazy caches, where null means not yet read from the Revit
        /// parameter. The getters below fill them on first access and never refresh them.
        /// </summary>
        private StorageType? _storageType;

        private BuiltInParameter? _builtInParameter;

        private Guid? _guid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;

        /// <summary>Создание новой обертки параметра</summary>
        /// <param name="parameter">Параметр</param>
        public ParameterWrapper(Parameter parameter)
        {
            _parameter = parameter;
        }

        /// <summary>Имя параметра</summary>
        public string Name => _name ?? (_name = _parameter.Definition.Name);

        /// <summary>Guid параметра (для общего параметра)</summary>
        /// <returns>Если параметр не является общим - Guid.Empty</returns>
        public Guid Guid
        {
            get
            {
                // Non-shared parameters have no GUID, so Guid.Empty is cached for them, and later
                // reads skip the IsShared check.
                if (!_guid.HasValue)
                    _guid = _parameter.IsShared ? _parameter.GUID : Guid.Empty;
                return _guid.Value;
            }
        }

        /// <summary>Встроенный параметр (если параметр отсутствует, то BuiltInParameter.INVALID)</summary>
        public BuiltInParameter BuiltInParameter
        {
            get
            {
                // This is a direct cast: a definition that is not an InternalDefinition makes this
                // getter throw InvalidCastException.
                if (!_builtInParameter.HasValue)
                    _builtInParameter = ((InternalDefinition) _parameter.Definition).BuiltInParameter;
                return _builtInParameter.Value;
            }
        }

        /// <summary>Storage type</summary>
        public StorageType StorageType
        {
            get
            {
                if (!_storageType.HasValue)
                    _storageType = _parameter.StorageType;
                return _storageType.Value;
            }
        }

        /// <summary>Признак только для чтения</summary>
        public bool IsReadOnly => _parameter.IsReadOnly;

        /// <summary>Value</summary>
        public string Value => GetValue();

        /// <summary>Value as value string</summary>
        public string AsValueString => _parameter.AsValueString();

        /// <summary>Признак того, что параметр имеет значение</summary>
        public bool HasValue => _parameter.HasValue;

        /// <summary>Dissociate from global parameter</summary>
        public void DissociateFromGlobalParameter()
        {
            // Only parameters that can be associated with global parameters are dissociated, so
            // for any other parameter this call does nothing.
            if (_parameter.CanBeAssociatedWithGlobalParameters())
                _parameter.DissociateFromGlobalParameter();
        }

        /// <summary>Return <see langword="int" /> value. If type of storage <see cref="StorageType" /> is not Integer the
        /// return value is 0.</summary>
        public int? GetIntegerValue()
        {
            // The nullable return is always populated here; no path yields null.
            return _parameter.AsInteger();
        }

        /// <summary>Set value as string value</summary>
        /// <param name="valueString">Value string</param>
        public bool SetValueString(string valueString)
        {
            // Returns Revit's success flag, with the string parsed in the parameter's display
            // format rather than in internal units.
            return _parameter.SetValueString(valueString);
        }

        /// <summary>Set string</summary>
        /// <param name="value"></param>
        public bool Set(string value)
        {
            return _parameter.Set(value);
        }

        /// <summary>Set integer</summary>
        /// <param name="value"></param>
        public bool Set(int value)
        {
            return _parameter.Set(value);
        }

        /// <summary>Set double</summary>
        /// <param name="value"></param>
        public bool Set(double value)
        {
            return _parameter.Set(value);
        }

        /// <summary>Получение связанного элемента. Работает, если параметр ссылочный</summary>
        public Element GetReferencedElement()
        {
            // Only ElementId-storage parameters are resolved. The { } pattern rejects a null from
            // GetElement, so a non-reference parameter and an unresolvable id both return null.
            if (StorageType is StorageType.ElementId &&
                _parameter.Element.Document.GetElement(_parameter.AsElementId()) is { } referencedElement)
            {
                return referencedElement;
            }

            return null;
        }

        /// <summary>
        /// Delegates to CircuitNamingService with the raw Revit parameter; the result type comes
        /// from that service.
        /// </summary>
        public ProcessResultType SetCircuitNaming(string value)
        {
            return CircuitNamingService.SetCircuitNaming(_parameter, value);
        }

        /// <summary>Set reference value</summary>
        /// <param name="value"></param>
        public ProcessResultType SetReference(string value)
        {
            var doc = _parameter.Element.Document;

            // Checks run in this order, and the first matching branch usually decides. The
            // family-name branch can fall through when the element has no type, and so can the
            // sub-category branch when no name matches. Either way the final generic name search
            // is reached.
            if (BuiltInParameter == BuiltInParameter.PHASE_CREATED)
            {
                // Фаза создания
                var phase = SelectionService.GetPhases().FirstOrDefault(p =>
                    p.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (phase == null)
                    return ProcessResultType.ReferenceNotFound;
                // Phase names match case-insensitively, and a false from Set is reported as
                // ReadOnly rather than as a failure.
                return _parameter.Set(phase.Id) ? ProcessResultType.Set : ProcessResultType.ReadOnly;
            }

            // Same lookup as for the creation phase, applied to the demolition phase parameter.
            if (BuiltInParameter == BuiltInParameter.PHASE_DEMOLISHED)
            {
                // Фаза сноса
                var phase = SelectionService.GetPhases().FirstOrDefault(p =>
                    p.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (phase == null)
                    return ProcessResultType.ReferenceNotFound;
                return _parameter.Set(phase.Id) ? ProcessResultType.Set : ProcessResultType.ReadOnly;
            }

            if (BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
            {
                // Тип
                var e = doc.GetElement(_parameter.Element.GetTypeId());
                // If the current type already has the requested name (ignoring case), nothing
                // changes and SkipSameValue is returned.
                if (e != null && e.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                    return ProcessResultType.SkipSameValue;
                // Candidates come only from the element's valid types, so any match is a type it
                // can switch to. The first case-insensitive name match wins.
                var type = _parameter.Element
                    .GetValidTypes()
                    .Select(id => doc.GetElement(id))
                    .OfType<ElementType>()
                    .FirstOrDefault(t => t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    // ChangeTypeId swaps the element's type, after which ElementWrapperLight is
                    // notified of the change.
                    _parameter.Element.ChangeTypeId(type.Id);
                    ElementWrapperLight.NotifyTypeChanged();
                    return ProcessResultType.Set;
                }

                return ProcessResultType.NotFoundValidType;
            }

            if (BuiltInParameter == BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)
            {
                // When the parameter belongs to a type itself, setting it renames that type.
                // Otherwise the code after this block renames the owning element's type.
                if (_parameter.Element is ElementType elementType)
                {
                    // The parameter specifies the type of the argument FamilySymbol (for example, Desk : 801 | 83x44. In this example FAMILY_NAME_PARAM = "Desk").
                    var similarTypes = elementType.GetSimilarTypes();
                    // Rejects the rename if another similar type already uses the name. For
                    // example, renaming type A to "X" while sibling B in the same family is named
                    // "X" returns TypeWithSameNameExists.
                    foreach (var id in similarTypes)
                    {
                        var el = doc.GetElement(id);
                        // The type being renamed is skipped so that its own name does not count as
                        // a clash.
                        if (elementType.Id == id)
                            continue;
                        // For family symbols, similar types from a different family are ignored,
                        // so a name only has to be unique within one family.
                        if (elementType is FamilySymbol f1 &&
                            el is FamilySymbol f2 &&
                            f1.Family.Id != f2.Family.Id)
                            continue;
                        // This comparison and the one before the rename are case-sensitive, unlike
                        // the other branches.
                        if (el.Name == value)
                            return ProcessResultType.TypeWithSameNameExists;
                    }

                    if (elementType.Name == value)
                        return ProcessResultType.SkipSameValue;

                    elementType.Name = value;
                    return ProcessResultType.Set;
                }

                // Параметр задает имя семейства аргумента FamilySymbol (например, Стол : 801 | 83х44. В этом примере FAMILY_NAME_PARAM = "Стол").	
                var element = doc.GetElement(_parameter.Element.GetTypeId()); // It is Family Symbol
                // If the element has no type, control falls through to the material, sub-category
                // and name-search checks below.
                if (element != null)
                {
                    if (element.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                        return ProcessResultType.SkipSameValue;
                    var type = _parameter.Element.GetValidTypes()
                        .Select(doc.GetElement)
                        .OfType<ElementType>()
                        .FirstOrDefault(t => t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                    // The type is renamed only when no valid type already has that name (ignoring
                    // case); otherwise TypeWithSameNameExists is returned.
                    if (type == null)
                    {
                        element.Name = value;
                        return ProcessResultType.Set;
                    }

                    return ProcessResultType.TypeWithSameNameExists;
                }
            }

            // Material parameters are recognized by data type rather than by built-in id.
            // MaterialWrapper.Match accepts either the material name or the material's
            // ALL_MODEL_TYPE_NAME value, ignoring case.
            if (StorageType == StorageType.ElementId &&
                _parameter.Definition.GetDataType() == SpecTypeId.Reference.Material)
            {
                // Материал
                var material = SelectionService
                    .GetMaterials()
                    .OfType<MaterialWrapper>()
                    .FirstOrDefault(m => m.Match(value));
                // An unknown material returns ReferenceNotFound at once, without trying the
                // generic name search.
                if (material == null)
                    return ProcessResultType.ReferenceNotFound;
                return _parameter.Set(material.Material.Id) ? ProcessResultType.Set : ProcessResultType.ReadOnly;
            }

            // For this built-in id, the value is looked up among the sub-categories of the
            // category with the given built-in id. The ?. chain yields null if the category or its
            // sub-categories are missing.
            if (BuiltInParameter == (BuiltInParameter)(-1017002))
            {
                // Подкатегория
                var subCategory = doc.Settings.Categories?[(BuiltInCategory)(-2009000)]?.SubCategories?
                    .OfType<Category>()
                    .FirstOrDefault(c => c.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (subCategory != null)
                    return _parameter.Set(subCategory.Id) ? ProcessResultType.Set : ProcessResultType.ReadOnly;
            }

            // Fallback: each element whose name matches is tried in turn, and the first one the
            // parameter accepts is kept. Candidates whose Set call throws are skipped.
            var elements = SelectionService.FindElementsByName(doc, value);
            foreach (var foundElement in elements)
            {
                try
                {
                    if (_parameter.Set(foundElement.Id))
                        return ProcessResultType.Set;
                }
                catch (Exception)
                {
                    // skip
                }
            }

            // Reached when no candidate was accepted, including when nothing matched by name.
            return ProcessResultType.ReferenceNotFound;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Uses Value, so the text matches GetValue's formatting, e.g. "Width: 1.5".
            return Name + ": " + Value;
        }

        // Only read values
        private string GetValue()
        {
            // Switches on the live storage type of the Revit parameter, not the cached StorageType
            // property.
            switch (_parameter.StorageType)
            {
                case StorageType.None: return string.Empty;
                case StorageType.Integer:
                    if (_parameter.Definition is InternalDefinition id && 
                        id.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
                    {
                        // Workset parameter: the integer is a workset id, so the workset's name is
                        // returned instead of the number.
                        var workset = new WorksetId(_parameter.AsInteger());
                        return _parameter.Element.Document.GetWorksetTable().GetWorkset(workset).Name;
                    }

                    // For this one built-in id the display string is returned instead of the raw
                    // integer, with null turned into an empty string.
                    if (_parameter.Definition is InternalDefinition id1 &&
                        id1.BuiltInParameter == (BuiltInParameter)(-1140087))
                        return _parameter.AsValueString() ?? string.Empty;

                    return _parameter.AsInteger().ToString();
                case StorageType.Double:
                    // Converts from Revit's internal units to the parameter's own unit and rounds
                    // to 6 decimals. For example, an internal length of 1 foot on a millimetre
                    // parameter gives 304.8.
                    var v = Math.Round(UnitUtils.ConvertFromInternalUnits(_parameter.AsDouble(), _parameter.GetUnitTypeId()), 6);
                    // The format keeps up to 15 fractional digits and drops trailing zeros, so
                    // 304.8 prints as "304.8" and 2.0 as "2". The decimal separator comes from
                    // Utils.GetCultureInfo().
                    return v.ToString("0.###############", Utils.GetCultureInfo());
                // Reference parameters return Revit's display string rather than the numeric id.
                case StorageType.ElementId: return _parameter.AsValueString();
                case StorageType.String: return _parameter.AsString() ?? string.Empty;
                // Any storage type outside the cases above throws.
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
