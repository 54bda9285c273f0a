/*
 * Exposes one parameter of a Revit subelement through the IParameter contract, reading and writing
 * it by id through the subelement's GetParameterValue and SetParameterValue. It can be built from
 * a parameter element, where shared parameters are keyed by GUID, or from a built-in parameter id.
 * The storage type is inferred from the stored value, or from the parameter's data type when no
 * value is stored, and is cached. Doubles are converted between internal and display units, with
 * special keyword rules for steel built-ins. SetReference turns a name into an element id by
 * trying phase, type, material, subcategory and general name lookups in a fixed order.
 */
namespace belviRex.Models.Wrappers
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Services;

    internal class SubelementParameterWrapper : IParameter
    {
        /// <summary>
        /// Fixed built-in parameter values that SetReference compares against BuiltInParameter to
        /// pick a special lookup, plus the built-in category whose subcategories are searched for
        /// SubcategoryParameter.
        /// </summary>
        private const BuiltInParameter FirstPhaseParameter = (BuiltInParameter)(-1012100);
        private const BuiltInParameter SecondPhaseParameter = (BuiltInParameter)(-1012101);
        private const BuiltInParameter TypeIdParameter = (BuiltInParameter)(-1002050);
        private const BuiltInParameter SubcategoryParameter = (BuiltInParameter)(-1017002);
        private const BuiltInCategory SubcategoryOwnerCategory = (BuiltInCategory)(-2009000);

        /// <summary>
        /// Parameter id used for every read and write on the subelement.
        /// </summary>
        private readonly ElementId _id;
        private readonly SubelementWrapper _subelementWrapper;
        /// <summary>
        /// Null until the first StorageType read, then reused.
        /// </summary>
        private StorageType? _storageType;

        public SubelementParameterWrapper(ParameterElement parameterElement, SubelementWrapper subelementWrapper)
        {
            _id = parameterElement.Id;
            _subelementWrapper = subelementWrapper;
            var definition = parameterElement.GetDefinition();
            Name = definition.Name;
            // A shared parameter is identified by its GUID and gets BuiltInParameter.INVALID; any
            // other parameter element gets an empty GUID and the definition's BuiltInParameter.
            if (parameterElement is SharedParameterElement sharedParameterElement)
            {
                Guid = sharedParameterElement.GuidValue;
                BuiltInParameter = BuiltInParameter.INVALID;
            }
            else
            {
                Guid = System.Guid.Empty;
                BuiltInParameter = definition.BuiltInParameter;
            }
        }

        public SubelementParameterWrapper(ElementId parameterId, SubelementWrapper subelementWrapper)
        {
            _id = parameterId;
            _subelementWrapper = subelementWrapper;
            // For built-in parameters the id's integer value is the enum value, and the display
            // name comes from Revit's label for it.
            BuiltInParameter = (BuiltInParameter)parameterId.IntegerValue;
            Name = LabelUtils.GetLabelFor(BuiltInParameter);
            Guid = System.Guid.Empty;
        }

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public Guid Guid { get; }

        /// <inheritdoc/>
        public BuiltInParameter BuiltInParameter { get; }

        /// <inheritdoc/>
        public StorageType StorageType
        {
            get
            {
                if (_storageType.HasValue)
                    return _storageType.Value;

                // The kind of value object currently stored decides the storage type; a
                // NullParameterValue or any unrecognised kind gives None.
                var value = _subelementWrapper.SubElement.GetParameterValue(_id);
                var st = value switch
                {
                    StringParameterValue _ => StorageType.String,
                    IntegerParameterValue _ => StorageType.Integer,
                    DoubleParameterValue _ => StorageType.Double,
                    ElementIdParameterValue _ => StorageType.ElementId,
                    NullParameterValue _ => StorageType.None,
                    _ => StorageType.None
                };

                _storageType = st;
                // With no stored value, the type comes from the parameter element's data type.
                // Integer specs map to Integer, and number, mass, area and length specs map to
                // Double. Text, multiline and URL map to String, and material, image and load
                // classification references map to ElementId. Ids that do not resolve to a
                // ParameterElement keep None.
                if (_storageType.Value == StorageType.None && _subelementWrapper.Connection.Document.GetElement(_id) is ParameterElement parameterElement)
                {
                    var dt = parameterElement.GetDefinition().GetDataType();
                    if (dt == SpecTypeId.Int.Integer)
                        _storageType = StorageType.Integer;
                    else if (dt == SpecTypeId.Number ||
                             dt == SpecTypeId.Mass ||
                             dt == SpecTypeId.MassDensity ||
                             dt == SpecTypeId.MassPerUnitArea ||
                             dt == SpecTypeId.MassPerUnitLength ||
                             dt == SpecTypeId.Area ||
                             dt == SpecTypeId.Length)
                        _storageType = StorageType.Double;
                    else if (dt == SpecTypeId.String.Text ||
                             dt == SpecTypeId.String.MultilineText ||
                             dt == SpecTypeId.String.Url)
                        _storageType = StorageType.String;
                    else if (dt == SpecTypeId.Reference.Material ||
                        dt == SpecTypeId.Reference.Image ||
                        dt == SpecTypeId.Reference.LoadClassification)
                        _storageType = StorageType.ElementId;
                    else
                        _storageType = StorageType.None;
                }

                // The result is cached, so a later change in the kind of stored value is not
                // reflected.
                return _storageType.Value;
            }
        }

        /// <inheritdoc/>
        public bool HasValue => throw new NotSupportedException(Language.GetItem("err79"));

        /// <inheritdoc/>
        public string Value
        {
            get
            {
                // Each call reads the current value from the subelement; nothing is cached here.
                var value = _subelementWrapper.SubElement.GetParameterValue(_id);
                switch (value)
                {
                    case StringParameterValue stringParameterValue:
                        return stringParameterValue.Value;
                    case IntegerParameterValue integerParameterValue:
                        return integerParameterValue.Value.ToString();
                    case DoubleParameterValue doubleParameterValue:
                        var b = BuiltInParameter.ToString();
                        // Steel built-ins are recognised by enum name and converted by keyword:
                        // VOLUME to cubic metres, AREA to square metres, and length-like words to
                        // millimetres. Example: an internal value of 1.0 foot on a name containing
                        // LENGTH gives 304.8. Rounding to 6 decimals and the 0.### pattern drop
                        // trailing zeros, and the decimal separator comes from
                        // Utils.GetCultureInfo. A steel name with none of these words falls
                        // through.
                        if (b.StartsWith("STEEL_ELEM"))
                        {
                            if (b.Contains("VOLUME"))
                                return Math.Round(UnitUtils.ConvertFromInternalUnits(doubleParameterValue.Value, UnitTypeId.CubicMeters), 6).ToString("0.###############", Utils.GetCultureInfo());
                            if (b.Contains("AREA"))
                                return Math.Round(UnitUtils.ConvertFromInternalUnits(doubleParameterValue.Value, UnitTypeId.SquareMeters), 6).ToString("0.###############", Utils.GetCultureInfo());
                            if (b.Contains("LENGTH") ||
                                b.Contains("WIDTH") ||
                                b.Contains("THICKNESS") ||
                                b.Contains("DIST") ||
                                b.Contains("RADIUS") ||
                                b.Contains("DIAMETER"))
                                return Math.Round(doubleParameterValue.Value.FtToMm(), 6).ToString("0.###############", Utils.GetCultureInfo());
                        }

                        // Other parameters backed by a ParameterElement are shown in the default
                        // unit of a new metric or imperial Units object, chosen by the document's
                        // display unit system rather than by the document's own unit settings.
                        var doc = _subelementWrapper.Connection.Document;
                        if (doc.GetElement(_id) is ParameterElement parameterElement)
                        {
                            var definition = parameterElement.GetDefinition();
                            var fti = new Units(doc.DisplayUnitSystem == DisplayUnit.METRIC ?
                                UnitSystem.Metric :
                                UnitSystem.Imperial).GetFormatOptions(definition.GetDataType()).GetUnitTypeId();
                            return Math.Round(UnitUtils.ConvertFromInternalUnits(doubleParameterValue.Value, fti), 6)
                                .ToString("0.###############", Utils.GetCultureInfo());
                        }

                        // Built-in doubles that match no rule are returned in Revit's internal
                        // units.
                        return doubleParameterValue.Value.ToString("0.###############", Utils.GetCultureInfo());
                    case ElementIdParameterValue elementIdParameterValue:
                        // A reference is shown as the referenced element's name, or as an empty
                        // string when the id does not resolve.
                        return _subelementWrapper.SubElement.Document.GetElement(elementIdParameterValue.Value)?.Name ?? string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <inheritdoc/>
        public string AsValueString => Value;

        /// <inheritdoc/>
        public int? GetIntegerValue()
        {
            // Only integer values give a result; strings, doubles, ids and empty values give null.
            return _subelementWrapper.SubElement.GetParameterValue(_id) is IntegerParameterValue iv
                ? (int?)iv.Value
                : null;
        }

        /// <inheritdoc/>
        public bool Set(string value)
        {
            try
            {
                // Any exception from Revit, such as a value kind the parameter does not accept, is
                // caught and reported as false.
                _subelementWrapper.SubElement.SetParameterValue(_id, new StringParameterValue(value));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public bool Set(int value)
        {
            try
            {
                // Same contract as the string overload: failure is returned as false, not thrown.
                _subelementWrapper.SubElement.SetParameterValue(_id, new IntegerParameterValue(value));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public bool Set(double value)
        {
            try
            {
                var builtInParameterName = BuiltInParameter.ToString();
                // Uses the same keyword rules as Value, so the input is read in cubic metres,
                // square metres or millimetres. Example: Set(304.8) on a LENGTH name stores 1.0
                // foot internally. A steel name with no keyword falls through to the general path.
                if (builtInParameterName.StartsWith("STEEL_ELEM"))
                {
                    ForgeTypeId? steelUnitTypeId = null;
                    if (builtInParameterName.Contains("VOLUME"))
                        steelUnitTypeId = UnitTypeId.CubicMeters;
                    else if (builtInParameterName.Contains("AREA"))
                        steelUnitTypeId = UnitTypeId.SquareMeters;
                    else if (builtInParameterName.Contains("LENGTH") ||
                             builtInParameterName.Contains("WIDTH") ||
                             builtInParameterName.Contains("THICKNESS") ||
                             builtInParameterName.Contains("DIST") ||
                             builtInParameterName.Contains("RADIUS") ||
                             builtInParameterName.Contains("DIAMETER"))
                        steelUnitTypeId = UnitTypeId.Millimeters;

                    if (steelUnitTypeId != null)
                    {
                        _subelementWrapper.SubElement.SetParameterValue(
                            _id,
                            new DoubleParameterValue(UnitUtils.ConvertToInternalUnits(value, steelUnitTypeId)));
                        return true;
                    }
                }

                // The input is treated as being in display units and is converted to internal
                // units before it is stored; other built-in parameters get the value unchanged.
                var doc = _subelementWrapper.Connection.Document;
                if (doc.GetElement(_id) is ParameterElement parameterElement)
                {
                    var definition = parameterElement.GetDefinition();
                    // The unit is chosen exactly as in Value, so a number written here reads back
                    // as the same number within the 6-decimal rounding.
                    var fti = new Units(doc.DisplayUnitSystem == DisplayUnit.METRIC ?
                        UnitSystem.Metric : 
                        UnitSystem.Imperial).GetFormatOptions(definition.GetDataType()).GetUnitTypeId();
                    _subelementWrapper.SubElement.SetParameterValue(_id, new DoubleParameterValue(UnitUtils.ConvertToInternalUnits(value, fti)));
                }
                else
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new DoubleParameterValue(value));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public ProcessResultType SetReference(string value)
        {
            // Names are resolved in a fixed order: first phase, second phase, type, material data
            // type, subcategory, then a general search by element name.
            var doc = _subelementWrapper.Connection.Document;

            if (BuiltInParameter == FirstPhaseParameter)
            {
                // Phases are matched by name ignoring case, and the first match wins.
                // ReferenceNotFound means no phase has that name; RevitNotSet means Revit rejected
                // the write.
                var phase = SelectionService.GetPhases().FirstOrDefault(p => p.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (phase == null)
                    return ProcessResultType.ReferenceNotFound;
                try
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(phase.Id));
                    return ProcessResultType.Set;
                }
                catch
                {
                    return ProcessResultType.RevitNotSet;
                }
            }

            if (BuiltInParameter == SecondPhaseParameter)
            {
                // Same lookup and results as for the first phase parameter.
                var phase = SelectionService.GetPhases().FirstOrDefault(p => p.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (phase == null)
                    return ProcessResultType.ReferenceNotFound;
                try
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(phase.Id));
                    return ProcessResultType.Set;
                }
                catch
                {
                    return ProcessResultType.RevitNotSet;
                }
            }

            if (BuiltInParameter == TypeIdParameter)
            {
                // If the current type already has the requested name, nothing is written and
                // SkipSameValue is returned.
                if (doc.GetElement(_subelementWrapper.SubElement.TypeId) is { } type &&
                    type.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                    return ProcessResultType.SkipSameValue;

                // Only types the subelement reports as valid are searched, by name ignoring case.
                // This branch always returns, so later branches never handle TypeIdParameter.
                var material = _subelementWrapper.SubElement.GetValidTypes()
                    .Select(id => doc.GetElement(id))
                    .OfType<ElementType>()
                    .FirstOrDefault(t => t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (material != null)
                {
                    _subelementWrapper.SubElement.ChangeTypeId(material.Id);
                    // Runs only after ChangeTypeId succeeds; an exception from ChangeTypeId is not
                    // caught here and reaches the caller.
                    ElementWrapperLight.NotifyTypeChanged();
                    return ProcessResultType.Set;
                }

                return ProcessResultType.NotFoundValidType;
            }

            ParameterElement? paramElem;
            // paramElem is set only when the id passes IsPositive and resolves to a
            // ParameterElement in the connection's document; otherwise the material branch is
            // skipped.
            if (_id.IsPositive() && _subelementWrapper.Connection.Document.GetElement(_id) is ParameterElement pe)
                paramElem = pe;
            else
                paramElem = null;

            if (paramElem != null && paramElem.GetDefinition().GetDataType() == SpecTypeId.Reference.Material)
            {
                // Materials are matched through MaterialWrapper.Match against the requested text,
                // and the first match is written.
                var materialWrapper = SelectionService
                    .GetMaterials()
                    .OfType<MaterialWrapper>()
                    .FirstOrDefault(m => m.Match(value));
                if (materialWrapper == null)
                    return ProcessResultType.ReferenceNotFound;
                try
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(materialWrapper.Material.Id));
                    return ProcessResultType.Set;
                }
                catch
                {
                    return ProcessResultType.RevitNotSet;
                }
            }

            if (BuiltInParameter == SubcategoryParameter)
            {
                // Each step of the lookup is null-conditional, so a missing owner category or no
                // name match falls through to the general search instead of returning.
                var category = doc.Settings.Categories?[SubcategoryOwnerCategory]
                    ?.SubCategories
                    ?.OfType<Category>()
                    .FirstOrDefault(c => c.Name.Equals(value, StringComparison.OrdinalIgnoreCase));

                if (category != null)
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(category.Id));
                    return ProcessResultType.Set;
                }
            }

            // Candidates are tried in the order FindElementsByName yields them; the first one
            // Revit accepts is kept, and rejected ones are skipped silently.
            foreach (var element in SelectionService.FindElementsByName(doc, value))
            {
                try
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(element.Id));
                    return ProcessResultType.Set;
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            // Reached when no candidate exists or every write was rejected.
            return ProcessResultType.ReferenceNotFound;
        }
    }
}
