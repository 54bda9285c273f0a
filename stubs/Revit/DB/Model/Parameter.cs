// Stand-in of the Revit API for running the add-ins here: parameters and their definitions. A parameter holds a
// string, double (in internal units), integer or element id; some built-in ones read the element's own state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Parameter : IDisposable, IOwnedState
    {
        private object _value;
        private bool _hasValue;
        private Func<object> _getter;
        private Func<object, bool> _setter;
        private ElementId _globalParameterId = ElementId.InvalidElementId;

        public Parameter(Definition definition, StorageType storageType)
        {
            Definition = definition;
            StorageType = storageType;
        }

        public Definition Definition { get; }

        public Element Element { get; internal set; }

        public StorageType StorageType { get; }

        public bool IsReadOnly { get; set; }

        public bool UserModifiable => !IsReadOnly;

        public bool IsShared => GUID != Guid.Empty;

        public Guid GUID => Definition switch
        {
            ExternalDefinition e => e.GUID,
            InternalDefinition i => i.SharedGuid,
            _ => Guid.Empty,
        };

        public ElementId Id
        {
            get
            {
                if (Definition is InternalDefinition d)
                {
                    if (d.BuiltInParameter != BuiltInParameter.INVALID)
                        return new ElementId(d.BuiltInParameter);
                    if (d.Id != ElementId.InvalidElementId)
                        return d.Id;
                }

                var doc = Element?.Document;
                if (doc == null)
                    return ElementId.InvalidElementId;
                var element = IsShared
                    ? doc.AllElements().OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == GUID)
                    : doc.AllElements().OfType<ParameterElement>().FirstOrDefault(e => e.Name == Definition.Name);
                return element?.Id ?? ElementId.InvalidElementId;
            }
        }

        public bool IsValidObject => Element == null || Element.IsValidObject;

        public bool HasValue => _getter != null ? _getter() != null : _hasValue;

        private object Value => _getter != null ? _getter() : _value;

        public string AsString() => StorageType == StorageType.String ? Value as string : null;

        public double AsDouble() => StorageType == StorageType.Double && Value is double d ? d : 0;

        public int AsInteger() => StorageType == StorageType.Integer && Value is int i ? i : 0;

        public ElementId AsElementId() =>
            StorageType == StorageType.ElementId && Value is ElementId id ? id : ElementId.InvalidElementId;

        /// <summary>The value as the user sees it: doubles in the document's display units, ids as the element's name.</summary>
        public string AsValueString() => AsValueString(null);

        public string AsValueString(FormatOptions formatOptions)
        {
            if (!HasValue)
                return StorageType == StorageType.String ? null : string.Empty;
            switch (StorageType)
            {
                case StorageType.String:
                    return AsString();
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        return AsInteger() != 0 ? "Yes" : "No";
                    return AsInteger().ToString(CultureInfo.CurrentCulture);
                case StorageType.Double:
                    // Only the unit is taken from formatOptions, and the number is always rounded
                    // to three decimals with no unit symbol, whereas Revit formats it with the
                    // options' accuracy, rounding and symbol.
                    var unit = formatOptions?.GetUnitTypeId() ?? GetUnitTypeId();
                    return Math.Round(UnitUtils.ConvertFromInternalUnits(AsDouble(), unit), 3).ToString(CultureInfo.CurrentCulture);
                case StorageType.ElementId:
                    var id = AsElementId();
                    if (id.Value < 0 && id != ElementId.InvalidElementId)
                        return Category.GetCategory(Element?.Document, id)?.Name ?? string.Empty;
                    return Element?.Document?.GetElement(id)?.Name ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        public ForgeTypeId GetUnitTypeId()
        {
            var units = Element?.Document?.GetUnits() ?? new Units(UnitSystem.Metric);
            return units.GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();
        }

        public ForgeTypeId GetTypeId() =>
            Definition is InternalDefinition { BuiltInParameter: not BuiltInParameter.INVALID } d
                ? ParameterUtils.GetParameterTypeId(d.BuiltInParameter)
                : new ForgeTypeId();

        public bool Set(string value) => StorageType == StorageType.String && Assign(value);

        public bool Set(double value) => StorageType == StorageType.Double && Assign(value);

        public bool Set(int value) => StorageType == StorageType.Integer && Assign(value);

        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Assign(value ?? ElementId.InvalidElementId);

        public bool SetValueString(string valueString)
        {
            switch (StorageType)
            {
                case StorageType.String:
                    return Set(valueString);
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo && (valueString == "Yes" || valueString == "No"))
                        return Set(valueString == "Yes" ? 1 : 0);
                    return int.TryParse(valueString, NumberStyles.Integer, CultureInfo.CurrentCulture, out var i) && Set(i);
                case StorageType.Double:
                    var text = valueString?.Trim() ?? string.Empty;
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d) &&
                        !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return false;
                    return Set(UnitUtils.ConvertToInternalUnits(d, GetUnitTypeId()));
                default:
                    return false;
            }
        }

        public bool ClearValue()
        {
            if (IsReadOnly || _getter != null)
                return false;
            _value = null;
            _hasValue = false;
            return true;
        }

        public ElementId GetAssociatedGlobalParameter() => _globalParameterId;

        /// <summary>
        /// No check is made here that the id names a global parameter of a compatible type, while
        /// Revit throws ArgumentException for one that is not.
        /// </summary>
        public void AssociateWithGlobalParameter(ElementId globalParameterId)
        {
            _globalParameterId = globalParameterId;
            if (Element?.Document?.GetElement(globalParameterId) is GlobalParameter gp && gp.GetValue() is { } v)
                Assign(v.Boxed);
        }

        public void DissociateFromGlobalParameter() => _globalParameterId = ElementId.InvalidElementId;

        public bool CanBeAssociatedWithGlobalParameters() => StorageType != StorageType.None && !IsReadOnly;

        /// <summary>
        /// Unlike Revit, nothing here requires an open transaction, and a read-only parameter gives
        /// false where Revit's Set throws InvalidOperationException.
        /// </summary>
        private bool Assign(object value)
        {
            if (IsReadOnly)
                return false;
            if (_getter != null)
                return _setter != null && _setter(value);
            _value = value;
            _hasValue = value != null;
            return true;
        }

        /// <summary>Puts the value in place whether or not the parameter is read-only (the model is built with it).</summary>
        public void Store(object value)
        {
            _value = value is int i && StorageType == StorageType.Double ? (double)i : value;
            _hasValue = value != null;
        }

        internal static Parameter Live(Element owner, BuiltInParameter bip, StorageType storageType, Func<object> getter, Func<object, bool> setter) =>
            new Parameter(InternalDefinition.Of(bip, DefaultDataType(storageType)), storageType)
            {
                Element = owner,
                _getter = getter,
                _setter = setter,
                IsReadOnly = setter == null,
            };

        internal static ForgeTypeId DefaultDataType(StorageType storageType) => storageType switch
        {
            StorageType.String => SpecTypeId.String.Text,
            StorageType.Integer => SpecTypeId.Int.Integer,
            StorageType.Double => SpecTypeId.Number,
            _ => new ForgeTypeId(),
        };

        /// <summary>
        /// Dispose does nothing in this stub, unlike Revit, where it releases the native object
        /// behind the parameter.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString() => $"{Definition?.Name} = {Value}";
    }

    public abstract class Definition
    {
        private ForgeTypeId _groupTypeId = new ForgeTypeId();

        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name ?? string.Empty;
            DataType = dataType ?? new ForgeTypeId();
        }

        public string Name { get; internal set; }

        internal ForgeTypeId DataType { get; set; }

        public ForgeTypeId GetDataType() => DataType;

        public ForgeTypeId GetGroupTypeId() => _groupTypeId;

        public void SetGroupTypeId(ForgeTypeId groupTypeId) => _groupTypeId = groupTypeId ?? new ForgeTypeId();

        /// <summary>The older kind of the data type, matched by name where one of its values is named like the spec.</summary>
        public ParameterType ParameterType
        {
            get
            {
                if (DataType == SpecTypeId.Reference.Material)
                    return ParameterType.Material;
                if (DataType == SpecTypeId.Boolean.YesNo)
                    return ParameterType.YesNo;
                if (DataType == SpecTypeId.String.Text)
                    return ParameterType.Text;
                if (DataType == SpecTypeId.String.MultilineText)
                    return ParameterType.MultilineText;
                if (DataType == SpecTypeId.Int.Integer)
                    return ParameterType.Integer;
                var name = DataType.Label().Replace(" ", string.Empty);
                return Enum.TryParse<ParameterType>(name, true, out var t) ? t : ParameterType.Invalid;
            }
        }
    }

    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name, ForgeTypeId dataType) : base(name, dataType)
        {
        }

        public BuiltInParameter BuiltInParameter { get; internal set; } = BuiltInParameter.INVALID;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public bool VariesAcrossGroups { get; internal set; }

        public bool Visible { get; internal set; } = true;

        internal Guid SharedGuid { get; set; } = Guid.Empty;

        public ICollection<ElementId> SetAllowVaryBetweenGroups(Document document, bool allowVaryBetweenGroups)
        {
            VariesAcrossGroups = allowVaryBetweenGroups;
            return new List<ElementId>();
        }

        internal static InternalDefinition Of(BuiltInParameter bip, ForgeTypeId dataType) =>
            new InternalDefinition(LabelUtils.GetLabelFor(bip), dataType) { BuiltInParameter = bip };
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid) : base(name, dataType) => GUID = guid;

        public Guid GUID { get; }

        public string Description { get; internal set; } = string.Empty;

        public bool Visible { get; internal set; } = true;

        public bool UserModifiable { get; internal set; } = true;

        public bool HideWhenNoValue { get; internal set; }

        public DefinitionGroup OwnerGroup { get; internal set; }
    }

    public class ParameterSet : System.Collections.Generic.IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;

        internal ParameterSet(IEnumerable<Parameter> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Parameter item) => _items.Contains(item);

        public bool Insert(Parameter item)
        {
            if (_items.Contains(item))
                return false;
            _items.Add(item);
            return true;
        }

        public int Erase(Parameter item) => _items.Remove(item) ? 1 : 0;

        public System.Collections.Generic.IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public ParameterSetIterator ForwardIterator() => new ParameterSetIterator(_items);
    }

    public class ParameterSetIterator : IEnumerator
    {
        private readonly IList<Parameter> _items;
        private int _index = -1;

        internal ParameterSetIterator(IList<Parameter> items) => _items = items;

        public object Current => _items[_index];

        public bool MoveNext() => ++_index < _items.Count;

        public void Reset() => _index = -1;
    }

    public class ParameterMap : IEnumerable
    {
        private readonly List<KeyValuePair<string, Parameter>> _items = new List<KeyValuePair<string, Parameter>>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(string key) => _items.Any(p => p.Key == key);

        public Parameter get_Item(string key) => _items.FirstOrDefault(p => p.Key == key).Value;

        public bool Insert(string key, Parameter item)
        {
            if (Contains(key))
                return false;
            _items.Add(new KeyValuePair<string, Parameter>(key, item));
            return true;
        }

        public IEnumerator GetEnumerator() => _items.Select(p => p.Value).GetEnumerator();
    }

    internal static class ParameterUtils
    {
        /// <summary>
        /// Ids here are the lower-cased enum name after "parameter:", unlike Revit, whose parameter
        /// type ids are versioned schema ids of another form.
        /// </summary>
        internal static ForgeTypeId GetParameterTypeId(BuiltInParameter builtInParameter) =>
            new ForgeTypeId("parameter:" + builtInParameter.ToString().ToLowerInvariant());

        internal static BuiltInParameter GetBuiltInParameter(ForgeTypeId parameterTypeId)
        {
            var id = parameterTypeId?.TypeId ?? string.Empty;
            return id.StartsWith("parameter:") && Enum.TryParse<BuiltInParameter>(id.Substring(10), true, out var bip)
                ? bip
                : BuiltInParameter.INVALID;
        }

        internal static bool IsBuiltInParameter(ForgeTypeId parameterTypeId) =>
            GetBuiltInParameter(parameterTypeId) != BuiltInParameter.INVALID;
    }
}
