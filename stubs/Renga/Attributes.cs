// Stand-in of the Renga API for running the add-ins here: parameters, properties and quantities of model objects, with their units.
namespace Renga
{
    using System;

    public interface IGuidCollection
    {
        int Count { get; }

        Guid Get(int index);
    }

    public interface IParameterContainer
    {
        IGuidCollection GetIds();

        IParameter Get(Guid id);
    }

    public interface IParameterDefinition
    {
        string Name { get; }

        /// <summary>
        /// The name shown to the user.
        /// </summary>
        string Text { get; }

        ParameterType ParameterType { get; }
    }

    public interface IParameter
    {
        /// <summary>
        /// The id of the parameter's definition, the same on every object that has it.
        /// </summary>
        Guid Id { get; }

        IParameterDefinition Definition { get; }

        ParameterValueType ValueType { get; }

        bool HasValue { get; }

        /// <summary>
        /// The text of a string parameter; an empty string for other parameters.
        /// </summary>
        string GetStringValue();

        int GetIntValue();

        double GetDoubleValue();

        bool GetBoolValue();

        void SetStringValue(string value);

        void SetIntValue(int value);

        void SetDoubleValue(double value);
    }

    public enum ParameterValueType
    {
        ParameterValueType_Unknown,
        ParameterValueType_None,
        ParameterValueType_Bool,
        ParameterValueType_Int,
        ParameterValueType_Double,
        ParameterValueType_String
    }

    public enum ParameterType
    {
        ParameterType_Bool,
        ParameterType_Int,
        ParameterType_Double,
        ParameterType_String,

        /// <summary>
        /// An int parameter holding the id of a model object or material.
        /// </summary>
        ParameterType_ModelObjectReference,
        ParameterType_Image,
        ParameterType_ImageFileName
    }

    public interface IPropertyContainer
    {
        IGuidCollection GetIds();

        IProperty Get(Guid id);
    }

    public interface IProperty
    {
        Guid Id { get; }

        string Name { get; }

        PropertyType Type { get; }

        bool HasValue();

        string GetStringValue();

        string GetEnumerationValue();

        Logical GetLogicalValue();

        bool GetBooleanValue();

        int GetIntegerValue();

        double GetDoubleValue();

        double GetAngleValue(AngleUnit unit);

        double GetAreaValue(AreaUnit unit);

        double GetLengthValue(LengthUnit unit);

        double GetMassValue(MassUnit unit);

        double GetVolumeValue(VolumeUnit unit);

        void SetStringValue(string value);

        void SetIntegerValue(int value);

        void SetDoubleValue(double value);

        void SetAngleValue(double value, AngleUnit unit);

        void SetAreaValue(double value, AreaUnit unit);

        void SetLengthValue(double value, LengthUnit unit);

        void SetMassValue(double value, MassUnit unit);

        void SetVolumeValue(double value, VolumeUnit unit);
    }

    public enum PropertyType
    {
        PropertyType_Unknown,
        PropertyType_String,
        PropertyType_Enumeration,
        PropertyType_Logical,
        PropertyType_Boolean,
        PropertyType_Integer,
        PropertyType_Double,
        PropertyType_Angle,
        PropertyType_Area,
        PropertyType_Length,
        PropertyType_Mass,
        PropertyType_Volume
    }

    public enum Logical
    {
        Logical_Undefined,
        Logical_True,
        Logical_False
    }

    public interface IQuantityContainer
    {
        /// <summary>
        /// The quantity with the id (one of <see cref="Quantities"/>), or null when the object has none.
        /// </summary>
        IQuantity Get(Guid id);
    }

    public interface IQuantity
    {
        QuantityType Type { get; }

        bool HasValue();

        double AsLength(LengthUnit unit);

        double AsArea(AreaUnit unit);

        double AsVolume(VolumeUnit unit);

        double AsMass(MassUnit unit);

        int AsCount();
    }

    public enum QuantityType
    {
        QuantityType_Undefined,
        QuantityType_Unknown,
        QuantityType_Count,
        QuantityType_Length,
        QuantityType_Area,
        QuantityType_Volume,
        QuantityType_Mass
    }

    /// <summary>
    /// The quantities that the host computes for objects, one Guid property each.
    /// </summary>
    public static class Quantities
    {
        public static Guid Count => new Guid("7ef059e3-237c-4595-82bf-8336e151d8ea");

        public static Guid Length => new Guid("c410ab78-da84-4c09-89ac-035b6f1eb937");

        public static Guid Area => new Guid("e8cc5659-ccaf-47c4-aea5-d6277f91f2f7");

        public static Guid Volume => new Guid("d5e84d74-eb4b-4813-a154-7ac6bb7e2894");

        public static Guid Mass => new Guid("c25b83aa-940d-448e-9d3b-34dab6006e5d");
    }

    public enum LengthUnit
    {
        LengthUnit_Millimeter,
        LengthUnit_Centimeter,
        LengthUnit_Meter
    }

    public enum AreaUnit
    {
        AreaUnit_SquareMillimeter,
        AreaUnit_SquareCentimeter,
        AreaUnit_SquareMeter
    }

    public enum VolumeUnit
    {
        VolumeUnit_CubicMillimeter,
        VolumeUnit_CubicCentimeter,
        VolumeUnit_CubicMeter
    }

    public enum MassUnit
    {
        MassUnit_Gram,
        MassUnit_Kilogram,
        MassUnit_Ton
    }

    public enum AngleUnit
    {
        AngleUnit_Degree,
        AngleUnit_Radian
    }
}

namespace Renga.Host
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Units of the held values: lengths in millimetres, areas in square metres, volumes in cubic
    /// metres, masses in kilograms, angles in degrees. Each method gives how many of the unit make one.
    /// </summary>
    internal static class Units
    {
        public static double Of(LengthUnit unit) => unit switch
        {
            LengthUnit.LengthUnit_Meter => 0.001,
            LengthUnit.LengthUnit_Centimeter => 0.1,
            _ => 1
        };

        public static double Of(AreaUnit unit) => unit switch
        {
            AreaUnit.AreaUnit_SquareCentimeter => 1e4,
            AreaUnit.AreaUnit_SquareMillimeter => 1e6,
            _ => 1
        };

        public static double Of(VolumeUnit unit) => unit switch
        {
            VolumeUnit.VolumeUnit_CubicCentimeter => 1e6,
            VolumeUnit.VolumeUnit_CubicMillimeter => 1e9,
            _ => 1
        };

        public static double Of(MassUnit unit) => unit switch
        {
            MassUnit.MassUnit_Gram => 1000,
            MassUnit.MassUnit_Ton => 0.001,
            _ => 1
        };

        public static double Of(AngleUnit unit) => unit == AngleUnit.AngleUnit_Radian ? Math.PI / 180 : 1;
    }

    /// <summary>
    /// Parameters or properties of an object, in the order they were added.
    /// </summary>
    public abstract class AttributeContainer<T> : IGuidCollection
    {
        private readonly OrderedDictionary<Guid, T> _items = new OrderedDictionary<Guid, T>();

        public int Count => _items.Count;

        public IEnumerable<T> Items => _items.Values;

        public Guid Get(int index) => _items.GetAt(index).Key;

        protected void Add(Guid id, T item) => _items.Add(id, item);

        protected T Find(Guid id) => _items.TryGetValue(id, out var item) ? item : default;
    }

    public class ParameterContainer : AttributeContainer<Parameter>, IParameterContainer
    {
        private readonly ModelObject _owner;

        public ParameterContainer(ModelObject owner) => _owner = owner;

        public void Add(Parameter parameter)
        {
            parameter.Owner = _owner;
            Add(parameter.Id, parameter);
        }

        public IGuidCollection GetIds() => this;

        public IParameter Get(Guid id) => Find(id);
    }

    public class PropertyContainer : AttributeContainer<Property>, IPropertyContainer
    {
        private readonly ModelObject _owner;

        public PropertyContainer(ModelObject owner) => _owner = owner;

        public void Add(Property property)
        {
            property.Owner = _owner;
            Add(property.Id, property);
        }

        public IGuidCollection GetIds() => this;

        public IProperty Get(Guid id) => Find(id);
    }

    public class QuantityContainer : Dictionary<Guid, Quantity>, IQuantityContainer
    {
        public IQuantity Get(Guid id) => TryGetValue(id, out var quantity) ? quantity : null;
    }

    /// <summary>
    /// A value of a model object that changes only inside a started operation of its project.
    /// </summary>
    public abstract class AttributeValue
    {
        internal ModelObject Owner { get; set; }

        /// <summary>
        /// The held value (see <see cref="Units"/>), or null when there is none.
        /// </summary>
        public object Value { get; private set; }

        protected void Set(object value)
        {
            var old = Value;
            Owner?.Change(() => Value = old);
            Value = value;
        }

        protected void Load(object value) => Value = value;

        protected void Check(bool rightType, object type)
        {
            if (!rightType)
                throw new InvalidOperationException($"The attribute holds no value of type {type}.");
        }
    }

    /// <summary>
    /// A parameter together with its definition.
    /// </summary>
    public class Parameter : AttributeValue, IParameter, IParameterDefinition
    {
        public Parameter(Guid id, string name, ParameterValueType valueType, ParameterType parameterType, object value)
        {
            Id = id;
            Name = name;
            Text = name;
            ValueType = valueType;
            ParameterType = parameterType;
            Load(value);
        }

        public Guid Id { get; }

        public string Name { get; }

        public string Text { get; set; }

        public ParameterType ParameterType { get; }

        public ParameterValueType ValueType { get; }

        public IParameterDefinition Definition => this;

        public bool HasValue => Value != null;

        public string GetStringValue() => Value as string ?? string.Empty;

        public int GetIntValue() => Value is int i ? i : 0;

        public double GetDoubleValue() => Value is double d ? d : 0;

        public bool GetBoolValue() => Value is bool b && b;

        public void SetStringValue(string value) => Set(value, ParameterValueType.ParameterValueType_String);

        public void SetIntValue(int value) => Set(value, ParameterValueType.ParameterValueType_Int);

        public void SetDoubleValue(double value) => Set(value, ParameterValueType.ParameterValueType_Double);

        private void Set(object value, ParameterValueType valueType)
        {
            Check(ValueType == valueType, valueType);
            Set(value);
        }
    }

    public class Property : AttributeValue, IProperty
    {
        public Property(Guid id, string name, PropertyType type, object value)
        {
            Id = id;
            Name = name;
            Type = type;
            Load(value);
        }

        public Guid Id { get; }

        public string Name { get; }

        public PropertyType Type { get; }

        public bool HasValue() => Value != null;

        public string GetStringValue() => Value as string ?? string.Empty;

        public string GetEnumerationValue() => Value as string ?? string.Empty;

        public Logical GetLogicalValue() => Value is Logical l ? l : Logical.Logical_Undefined;

        public bool GetBooleanValue() => Value is bool b && b;

        public int GetIntegerValue() => Value is int i ? i : 0;

        public double GetDoubleValue() => Measure(PropertyType.PropertyType_Double, 1);

        public double GetAngleValue(AngleUnit unit) => Measure(PropertyType.PropertyType_Angle, Units.Of(unit));

        public double GetAreaValue(AreaUnit unit) => Measure(PropertyType.PropertyType_Area, Units.Of(unit));

        public double GetLengthValue(LengthUnit unit) => Measure(PropertyType.PropertyType_Length, Units.Of(unit));

        public double GetMassValue(MassUnit unit) => Measure(PropertyType.PropertyType_Mass, Units.Of(unit));

        public double GetVolumeValue(VolumeUnit unit) => Measure(PropertyType.PropertyType_Volume, Units.Of(unit));

        public void SetStringValue(string value) => Set(value, PropertyType.PropertyType_String);

        public void SetIntegerValue(int value) => Set(value, PropertyType.PropertyType_Integer);

        public void SetDoubleValue(double value) => Set(value, PropertyType.PropertyType_Double);

        public void SetAngleValue(double value, AngleUnit unit) => Set(value / Units.Of(unit), PropertyType.PropertyType_Angle);

        public void SetAreaValue(double value, AreaUnit unit) => Set(value / Units.Of(unit), PropertyType.PropertyType_Area);

        public void SetLengthValue(double value, LengthUnit unit) => Set(value / Units.Of(unit), PropertyType.PropertyType_Length);

        public void SetMassValue(double value, MassUnit unit) => Set(value / Units.Of(unit), PropertyType.PropertyType_Mass);

        public void SetVolumeValue(double value, VolumeUnit unit) => Set(value / Units.Of(unit), PropertyType.PropertyType_Volume);

        private double Measure(PropertyType type, double factor)
        {
            Check(Type == type, type);
            return Value is double d ? d * factor : 0;
        }

        private void Set(object value, PropertyType type)
        {
            Check(Type == type, type);
            Set(value);
        }
    }

    /// <summary>
    /// A quantity the host computed for an object; it is read, never written.
    /// </summary>
    public class Quantity : IQuantity
    {
        public Quantity(QuantityType type, double? value)
        {
            Type = type;
            Value = value;
        }

        public QuantityType Type { get; }

        public double? Value { get; }

        public bool HasValue() => Value.HasValue;

        public double AsLength(LengthUnit unit) => As(QuantityType.QuantityType_Length, Units.Of(unit));

        public double AsArea(AreaUnit unit) => As(QuantityType.QuantityType_Area, Units.Of(unit));

        public double AsVolume(VolumeUnit unit) => As(QuantityType.QuantityType_Volume, Units.Of(unit));

        public double AsMass(MassUnit unit) => As(QuantityType.QuantityType_Mass, Units.Of(unit));

        public int AsCount() => (int)As(QuantityType.QuantityType_Count, 1);

        private double As(QuantityType type, double factor)
        {
            if (Type != type)
                throw new InvalidOperationException($"The quantity is not of type {type}.");
            return (Value ?? 0) * factor;
        }
    }
}
