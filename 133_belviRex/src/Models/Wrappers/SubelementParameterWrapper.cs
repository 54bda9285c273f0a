/*
 * Exposes one parameter of a Revit Subelement through IParameter, reading and writing it with
 * typed ParameterValue objects via GetParameterValue and SetParameterValue. The parameter is
 * identified by an ElementId taken either from a ParameterElement or from a built-in parameter id.
 * That id is also used to look up the ParameterElement definition when units or data types are
 * needed. Double values are converted between internal units and display units, and STEEL_ELEM
 * built-ins are handled by keywords in their names. SetReference tries a fixed sequence of lookups
 * and uses a ReferenceCache for phases, materials and names matched before.
 */
namespace belviRex.Models.Wrappers
{
    using System;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Services;
    using Utils = Services.Utils;

    internal class SubelementParameterWrapper : IParameter
    {
        /// <summary>
        /// Parameter id that SetReference compares against to route a value to a name lookup among
        /// the subcategories of the rebar category.
        /// </summary>
        private const long SubcategoryParameterId = -1017002;

        private readonly ElementId _id;
        private readonly SubelementWrapper _subelementWrapper;
        /// <summary>
        /// Filled on the first StorageType read and reused afterwards, even when the result is
        /// None.
        /// </summary>
        private StorageType? _storageType;

        public SubelementParameterWrapper(ParameterElement parameterElement, SubelementWrapper subelementWrapper)
        {
            _id = parameterElement.Id;
            _subelementWrapper = subelementWrapper;
            var definition = parameterElement.GetDefinition();
            Name = definition.Name;
            // Shared parameters are identified by their GUID and carry no built-in parameter.
            // Other parameter elements carry an empty GUID and whatever BuiltInParameter their
            // definition reports.
            if (parameterElement is SharedParameterElement sharedParameterElement)
            {
                Guid = sharedParameterElement.GuidValue;
                BuiltInParameter = BuiltInParameter.INVALID;
            }
            else
            {
                Guid = Guid.Empty;
                BuiltInParameter = definition.BuiltInParameter;
            }
        }

        public SubelementParameterWrapper(ElementId parameterId, SubelementWrapper subelementWrapper)
        {
            _id = parameterId;
            _subelementWrapper = subelementWrapper;
            // For built-in parameters the id value is the BuiltInParameter enum value itself, so
            // it is cast directly and the display name comes from LabelUtils.
            BuiltInParameter = (BuiltInParameter)parameterId.Value;
            Name = LabelUtils.GetLabelFor(BuiltInParameter);
            Guid = Guid.Empty;
        }

        public string Name { get; }

        public Guid Guid { get; }

        public BuiltInParameter BuiltInParameter { get; }

        public StorageType StorageType
        {
            get
            {
                if (_storageType != null)
                    return _storageType.Value;

                var param = _subelementWrapper.SubElement.GetParameterValue(_id);
                // The kind of the current value decides the storage type; a null value or an
                // unknown value kind yields None.
                _storageType = param switch
                {
                    StringParameterValue => StorageType.String,
                    IntegerParameterValue => StorageType.Integer,
                    DoubleParameterValue => StorageType.Double,
                    ElementIdParameterValue => StorageType.ElementId,
                    NullParameterValue => StorageType.None,
                    _ => StorageType.None
                };

                // When no value is stored, the data type of a project or shared parameter is
                // mapped instead. For example, a Length spec gives Double and a Material reference
                // gives ElementId; specs outside the listed ones stay None.
                if (_storageType == StorageType.None &&
                    _subelementWrapper.Connection.Document.GetElement(_id) is ParameterElement parameterElement)
                {
                    var type = parameterElement.GetDefinition().GetDataType();
                    if (type == SpecTypeId.Int.Integer)
                        _storageType = StorageType.Integer;
                    else if (type == SpecTypeId.Number || type == SpecTypeId.Mass || type == SpecTypeId.MassDensity ||
                             type == SpecTypeId.MassPerUnitArea || type == SpecTypeId.MassPerUnitLength ||
                             type == SpecTypeId.Area || type == SpecTypeId.Length)
                        _storageType = StorageType.Double;
                    else if (type == SpecTypeId.String.Text || type == SpecTypeId.String.MultilineText ||
                             type == SpecTypeId.String.Url)
                        _storageType = StorageType.String;
                    else if (type == SpecTypeId.Reference.Material || type == SpecTypeId.Reference.Image ||
                             type == SpecTypeId.Reference.LoadClassification)
                        _storageType = StorageType.ElementId;
                    else
                        _storageType = StorageType.None;
                }

                return _storageType.Value;
            }
        }

        /// <summary>
        /// Every read throws NotSupportedException with a localized message.
        /// </summary>
        public bool HasValue => throw new NotSupportedException(Language.GetItem("err79"));

        public string Value
        {
            get
            {
                switch (_subelementWrapper.SubElement.GetParameterValue(_id))
                {
                    case StringParameterValue stringParameterValue:
                        return stringParameterValue.Value;
                    case IntegerParameterValue integerParameterValue:
                        return integerParameterValue.Value.ToString();
                    case DoubleParameterValue doubleParameterValue:
                    {
                        // STEEL_ELEM built-ins take their unit from keywords in the enum name.
                        // VOLUME is tested before AREA, and both before the length-like words, so
                        // the first match wins.
                        var builtInParameterName = BuiltInParameter.ToString();
                        if (builtInParameterName.StartsWith("STEEL_ELEM"))
                        {
                            if (builtInParameterName.Contains("VOLUME"))
                                return Math.Round(
                                        UnitUtils.ConvertFromInternalUnits(
                                            doubleParameterValue.Value,
                                            UnitTypeId.CubicMeters),
                                        6)
                                    .ToString("0.###############", Utils.GetCultureInfo());
                            
                            if (builtInParameterName.Contains("AREA"))
                                return Math.Round(
                                        UnitUtils.ConvertFromInternalUnits(
                                            doubleParameterValue.Value,
                                            UnitTypeId.SquareMeters),
                                        6)
                                    .ToString("0.###############", Utils.GetCultureInfo());
                            
                            // Example: an internal value of 0.5 ft becomes 152.4 mm and is rounded
                            // to 6 decimals. It is printed as 152.4 with the decimal separator of
                            // Utils.GetCultureInfo(); the format drops trailing zeros and shows at
                            // most 15 decimals.
                            if (builtInParameterName.Contains("LENGTH") ||
                                builtInParameterName.Contains("WIDTH") ||
                                builtInParameterName.Contains("THICKNESS") ||
                                builtInParameterName.Contains("DIST") ||
                                builtInParameterName.Contains("RADIUS") ||
                                builtInParameterName.Contains("DIAMETER"))
                                return Math.Round(doubleParameterValue.Value.FtToMm(), 6)
                                    .ToString("0.###############", Utils.GetCultureInfo());
                        }

                        // Other doubles use the unit that the document's metric or imperial
                        // display system gives by default for the parameter's data type. A
                        // STEEL_ELEM name with no matching keyword also ends up here.
                        var doc = _subelementWrapper.Connection.Document;
                        if (doc.GetElement(_id) is ParameterElement parameterElement)
                        {
                            var definition = parameterElement.GetDefinition();
                            var unitTypeId =
                                new Units(doc.DisplayUnitSystem == DisplayUnit.METRIC
                                        ? UnitSystem.Metric
                                        : UnitSystem.Imperial)
                                    .GetFormatOptions(definition.GetDataType()).GetUnitTypeId();

                            return Math.Round(UnitUtils.ConvertFromInternalUnits(doubleParameterValue.Value, unitTypeId), 6)
                                .ToString("0.###############", Utils.GetCultureInfo());
                        }

                        // Without a ParameterElement the raw internal value is printed
                        // unconverted.
                        return doubleParameterValue.Value.ToString("0.###############", Utils.GetCultureInfo());
                    }

                    case ElementIdParameterValue elementIdParameterValue:
                        // References are shown by the referenced element's name; a missing element
                        // gives an empty string.
                        return _subelementWrapper.SubElement.Document.GetElement(elementIdParameterValue.Value)
                                   ?.Name ?? string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        public string AsValueString => Value;

        /// <summary>
        /// True for ElementId parameters whose value is InvalidElementId or is not an ElementId
        /// value at all. Parameters of any other storage type never count as empty references.
        /// </summary>
        public bool IsEmptyReference =>
            StorageType == StorageType.ElementId &&
            _subelementWrapper.SubElement.GetParameterValue(_id) switch
            {
                ElementIdParameterValue elementIdParameterValue =>
                    elementIdParameterValue.Value == ElementId.InvalidElementId,
                _ => true
            };

        /// <summary>
        /// Returns null unless the current value is an integer value; no conversion from other
        /// kinds is attempted.
        /// </summary>
        public int? GetIntegerValue()
        {
            if (_subelementWrapper.SubElement.GetParameterValue(_id) is IntegerParameterValue parameter)
                return parameter.Value;

            return null;
        }

        /// <summary>
        /// Each Set overload returns false instead of throwing, so callers must check the result.
        /// </summary>
        public bool Set(string value)
        {
            try
            {
                _subelementWrapper.SubElement.SetParameterValue(_id, new StringParameterValue(value));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Set(int value)
        {
            try
            {
                _subelementWrapper.SubElement.SetParameterValue(_id, new IntegerParameterValue(value));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors the unit choices of Value in reverse, so a number in the units Value displays is
        /// converted back to internal units. For example, 152.4 for a STEEL_ELEM length becomes 0.5
        /// ft internally.
        /// </summary>
        public bool Set(double value)
        {
            try
            {
                var builtInParameterName = BuiltInParameter.ToString();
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

                    // A STEEL_ELEM name with no matching keyword falls through to the
                    // definition-based conversion below.
                    if (steelUnitTypeId != null)
                    {
                        _subelementWrapper.SubElement.SetParameterValue(
                            _id,
                            new DoubleParameterValue(UnitUtils.ConvertToInternalUnits(value, steelUnitTypeId)));
                        return true;
                    }
                }

                var doc = _subelementWrapper.Connection.Document;
                if (doc.GetElement(_id) is ParameterElement parameterElement)
                {
                    var definition = parameterElement.GetDefinition();

                    var unitTypeId =
                        new Units(doc.DisplayUnitSystem == DisplayUnit.METRIC
                                ? UnitSystem.Metric
                                : UnitSystem.Imperial)
                            .GetFormatOptions(definition.GetDataType()).GetUnitTypeId();
                    _subelementWrapper.SubElement.SetParameterValue(
                        _id,
                        new DoubleParameterValue(UnitUtils.ConvertToInternalUnits(value, unitTypeId)));
                }
                else
                {
                    // Without a ParameterElement the value is taken as already being in internal
                    // units.
                    _subelementWrapper.SubElement.SetParameterValue(_id, new DoubleParameterValue(value));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The type parameter cannot be cleared, and an already empty reference is left alone. If
        /// Revit rejects the invalid id, the result reports that empty references are not allowed.
        /// </summary>
        public ProcessResultType ClearReference()
        {
            if (BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
                return ProcessResultType.NotFoundValidType;
            if (IsEmptyReference)
                return ProcessResultType.SkipSameValue;
            try
            {
                _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(ElementId.InvalidElementId));
                return ProcessResultType.Set;
            }
            catch (Exception)
            {
                return ProcessResultType.EmptyReferenceNotAllowed;
            }
        }

        /// <summary>
        /// Tries lookups in a fixed order and returns at the first one that decides: phase
        /// parameters, the type parameter, material parameters, the rebar subcategory parameter,
        /// the current reference, the cache, then a search by name. Phase and material lookups end
        /// the search even when nothing is found, while a missing subcategory falls through to the
        /// generic steps.
        /// </summary>
        public ProcessResultType SetReference(string value, ReferenceCache cache)
        {
            var doc = _subelementWrapper.Connection.Document;

            if (BuiltInParameter == BuiltInParameter.PHASE_CREATED || BuiltInParameter == BuiltInParameter.PHASE_DEMOLISHED)
            {
                var newPhaseId = cache.GetPhaseId(doc, value);
                return newPhaseId == null
                    ? ProcessResultType.ReferenceNotFound
                    : SetReferenceId(newPhaseId);
            }

            if (BuiltInParameter == BuiltInParameter.ELEM_TYPE_PARAM)
            {
                // Type names are compared ignoring case, and only types returned by GetValidTypes
                // are candidates, so a type name that exists elsewhere in the document still
                // yields NotFoundValidType.
                var currentType = doc.GetElement(_subelementWrapper.SubElement.TypeId);
                if (currentType != null &&
                    currentType.Name.Equals(value, StringComparison.OrdinalIgnoreCase))
                    return ProcessResultType.SkipSameValue;
                var newType = _subelementWrapper.SubElement.GetValidTypes()
                    .Select(id => doc.GetElement(id))
                    .OfType<ElementType>()
                    .FirstOrDefault(t => t.Name.Equals(value, StringComparison.OrdinalIgnoreCase));

                if (newType != null)
                {
                    _subelementWrapper.SubElement.ChangeTypeId(newType.Id);
                    ElementWrapperLight.NotifyTypeChanged();
                    return ProcessResultType.Set;
                }

                return ProcessResultType.NotFoundValidType;
            }

            if (_id.IsPositive() &&
                _subelementWrapper.Connection.Document.GetElement(_id) is ParameterElement parameterElement)
            {
                var parameterDefinition = parameterElement.GetDefinition();
                // Material parameters resolve the name through the cache's material lookup; any
                // other data type continues to the generic steps.
                if (parameterDefinition.GetDataType() == SpecTypeId.Reference.Material)
                {
                    var materialId = cache.GetMaterialId(doc, value);
                    return materialId == null
                        ? ProcessResultType.ReferenceNotFound
                        : SetReferenceId(materialId);
                }
            }

            if ((long)BuiltInParameter == SubcategoryParameterId)
            {
                var category = doc.Settings.Categories?[BuiltInCategory.OST_Rebar]?.SubCategories?
                    .OfType<Category>().FirstOrDefault(c => c.Name.Equals(value, StringComparison.OrdinalIgnoreCase));
                if (category != null)
                    return SetReferenceId(category.Id);
            }

            var currentReferenceId = GetReferenceId();

            // If ReferenceCache.HasName says the element already referenced matches the name,
            // nothing is written.
            if (currentReferenceId != null &&
                doc.GetElement(currentReferenceId) is { } currentReferenceElement &&
                ReferenceCache.HasName(currentReferenceElement, value))
                return ProcessResultType.SkipSameValue;

            // The cache key ties a remembered match to this parameter id, the subelement's
            // category and its type. For example, parameter 501, category 42 and type 77 give
            // subelement|501|42|77, so the same name can resolve differently elsewhere.
            var uniqueKey = $"subelement|{_id}|{_subelementWrapper.CategoryId}|{_subelementWrapper.SubElement.TypeId}";
            var cachedId = cache.Find(doc, uniqueKey, value, e => ReferenceCache.HasName(e, value));
            // A cached id that Revit rejects, or that is already set, does not return here, and
            // the name search below still runs.
            if (cachedId != null &&
                SetReferenceId(cachedId) == ProcessResultType.Set)
                return ProcessResultType.Set;

            // Each element with the name is tried in turn, and the first one Revit accepts is
            // stored in the cache. Rejections are swallowed so the next candidate can be tried.
            foreach (var element in SelectionService.FindElementsByName(doc, value))
            {
                try
                {
                    _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(element.Id));
                    cache.Remember(uniqueKey, value, element.Id);
                    return ProcessResultType.Set;
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return ProcessResultType.ReferenceNotFound;
        }

        /// <summary>
        /// Null when the current value is not an ElementId value, and SetReferenceId treats that as
        /// different from any id.
        /// </summary>
        private ElementId? GetReferenceId() =>
            _subelementWrapper.SubElement.GetParameterValue(_id) is ElementIdParameterValue elementIdParameterValue
                ? elementIdParameterValue.Value
                : null;

        private ProcessResultType SetReferenceId(ElementId id)
        {
            // Writing the same id again is skipped as SkipSameValue, and a Revit failure is
            // reported as RevitNotSet rather than thrown.
            if (id.Equals(GetReferenceId()))
                return ProcessResultType.SkipSameValue;
            try
            {
                _subelementWrapper.SubElement.SetParameterValue(_id, new ElementIdParameterValue(id));
                return ProcessResultType.Set;
            }
            catch
            {
                return ProcessResultType.RevitNotSet;
            }
        }
    }
}
