// Stand-in of the Revit API for running the add-ins here: type ids, units, their conversion and labels.
// Internal units are feet, square feet, cubic feet and radians.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this(string.Empty)
        {
        }

        public ForgeTypeId(string typeId) => TypeId = typeId ?? string.Empty;

        public string TypeId { get; }

        public bool Empty() => TypeId.Length == 0;

        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId.GetHashCode();

        public override string ToString() => TypeId;

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);

        /// <summary>The words of the id after its prefix, capitalized: "spec:air-flow" gives "Air flow".</summary>
        internal string Label()
        {
            var s = TypeId;
            var i = s.IndexOf(':');
            if (i >= 0)
                s = s.Substring(i + 1);
            s = s.Replace('-', ' ').Replace('.', ' ');
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        internal static IEnumerable<ForgeTypeId> AllOf(Type holder)
        {
            foreach (var p in holder.GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (p.PropertyType == typeof(ForgeTypeId))
                    yield return (ForgeTypeId)p.GetValue(null);
            }

            foreach (var nested in holder.GetNestedTypes())
            {
                foreach (var id in AllOf(nested))
                    yield return id;
            }
        }
    }

    public static class UnitUtils
    {
        private static readonly Dictionary<ForgeTypeId, double> Factors = new Dictionary<ForgeTypeId, double>
        {
            { UnitTypeId.General, 1.0 },
            { UnitTypeId.Feet, 1.0 },
            { UnitTypeId.SquareFeet, 1.0 },
            { UnitTypeId.CubicFeet, 1.0 },
            { UnitTypeId.Radians, 1.0 },
            { UnitTypeId.Millimeters, 304.8 },
            { UnitTypeId.Meters, 0.3048 },
            { UnitTypeId.SquareMeters, 0.3048 * 0.3048 },
            { UnitTypeId.CubicMeters, 0.3048 * 0.3048 * 0.3048 },
            { UnitTypeId.Degrees, 180.0 / Math.PI },
        };

        /// <summary>How many display units make one internal unit.</summary>
        internal static double Factor(ForgeTypeId unitTypeId) =>
            unitTypeId != null && Factors.TryGetValue(unitTypeId, out var f) ? f : 1.0;

        /// <summary>
        /// Units missing from the table convert with factor 1 here, so inches or Celsius pass
        /// unchanged. Revit converts every unit it knows and throws for an id that is not a unit.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
    }

    public class FormatOptions
    {
        public FormatOptions(ForgeTypeId unitTypeId) => UnitTypeId = unitTypeId;

        public ForgeTypeId UnitTypeId { get; set; }

        public double Accuracy { get; set; } = 0.01;

        public ForgeTypeId GetUnitTypeId() => UnitTypeId;
    }

    /// <summary>The display units of a document: a format per spec.</summary>
    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _options = new Dictionary<ForgeTypeId, FormatOptions>();

        public Units(UnitSystem unitSystem) => UnitSystem = unitSystem;

        public UnitSystem UnitSystem { get; }

        /// <summary>
        /// Any spec without stored options gets new options with a default unit here, even null or
        /// a spec that is not measurable. Revit throws for an id that is not a measurable spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (specTypeId != null && _options.TryGetValue(specTypeId, out var options))
                return options;
            return new FormatOptions(DefaultUnit(specTypeId));
        }

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => _options[specTypeId] = options;

        private ForgeTypeId DefaultUnit(ForgeTypeId spec)
        {
            var metric = UnitSystem == UnitSystem.Metric;
            if (spec == SpecTypeId.Length || spec == SpecTypeId.Distance || spec == SpecTypeId.SectionDimension ||
                spec == SpecTypeId.BarDiameter || spec == SpecTypeId.ReinforcementCover ||
                spec == SpecTypeId.ReinforcementLength || spec == SpecTypeId.ReinforcementSpacing ||
                spec == SpecTypeId.PipeSize || spec == SpecTypeId.DuctSize || spec == SpecTypeId.CableTraySize ||
                spec == SpecTypeId.ConduitSize || spec == SpecTypeId.SheetLength || spec == SpecTypeId.WireDiameter)
                return metric ? UnitTypeId.Millimeters : UnitTypeId.Feet;
            if (spec == SpecTypeId.Area || spec == SpecTypeId.SectionArea)
                return metric ? UnitTypeId.SquareMeters : UnitTypeId.SquareFeet;
            if (spec == SpecTypeId.Volume || spec == SpecTypeId.PipingVolume || spec == SpecTypeId.ReinforcementVolume)
                return metric ? UnitTypeId.CubicMeters : UnitTypeId.CubicFeet;
            if (spec == SpecTypeId.Angle || spec == SpecTypeId.RotationAngle || spec == SpecTypeId.SiteAngle)
                return UnitTypeId.Degrees;
            return UnitTypeId.General;
        }
    }

    public static class UnitFormatUtils
    {
        /// <summary>
        /// This stub ignores forEditing and the options' Accuracy and adds no unit symbol. For
        /// example, 0.5 feet shown in millimeters gives "152.4", rounded to six places, where Revit
        /// rounds to the accuracy and may add a symbol.
        /// </summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing)
        {
            var unit = units.GetFormatOptions(specTypeId).GetUnitTypeId();
            return Math.Round(UnitUtils.ConvertFromInternalUnits(value, unit), 6).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Only a plain number is read here, and it is taken to be in the spec's display unit.
        /// Revit also reads unit symbols and feet-and-inch text.
        /// </summary>
        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value)
        {
            value = 0;
            if (!double.TryParse(stringToParse?.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out var v) &&
                !double.TryParse(stringToParse?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                return false;
            value = UnitUtils.ConvertToInternalUnits(v, units.GetFormatOptions(specTypeId).GetUnitTypeId());
            return true;
        }
    }

    public static class SpecUtils
    {
        public static IList<ForgeTypeId> GetAllSpecs() => ForgeTypeId.AllOf(typeof(SpecTypeId)).ToList();

        public static bool IsSpec(ForgeTypeId specTypeId) => GetAllSpecs().Contains(specTypeId);

        public static bool IsValidDataType(ForgeTypeId dataType) =>
            dataType != null && (IsSpec(dataType) || Category.IsBuiltInCategory(dataType));
    }

    /// <summary>Labels are made from the names: OST_GenericModel gives "Generic Model", VIEW_NAME "View Name".</summary>
    public static class LabelUtils
    {
        /// <summary>
        /// The label comes from the enum name, so ALL_MODEL_MARK gives "All Model Mark", where
        /// Revit gives its localized label "Mark".
        /// </summary>
        public static string GetLabelFor(BuiltInParameter parameter) => WordsOf(parameter.ToString());

        public static string GetLabelFor(BuiltInCategory category) => Category.NameOf(category);

        public static string GetLabelFor(ForgeTypeId typeId) => typeId?.Label() ?? string.Empty;

        public static string GetLabelFor(ParameterType parameterType) => WordsOf(parameterType.ToString());

        public static string GetLabelForSpec(ForgeTypeId specTypeId) => specTypeId?.Label() ?? string.Empty;

        public static string GetLabelForGroup(ForgeTypeId groupTypeId) => groupTypeId?.Label() ?? string.Empty;

        public static string GetLabelForDiscipline(ForgeTypeId disciplineTypeId) => disciplineTypeId?.Label() ?? string.Empty;

        internal static string WordsOf(string enumName)
        {
            var words = enumName.Split('_', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1).ToLowerInvariant());
            return string.Join(" ", words);
        }
    }
}
