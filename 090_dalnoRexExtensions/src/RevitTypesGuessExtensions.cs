/*
 * Maps Revit parameter data types to a suggested storage type, a localized discipline label, a
 * parameter group and a "vary by group" flag, and supplies ordered sequences of parameter groups
 * and data types. The shared state is a private table of Relation records. It is built once when
 * the class is first used and kept in a static list. Each Guess method does a first-match search
 * over that table and returns a fixed fallback when the data type has no entry. The other methods
 * don't read the table: one converts a Revit storage type plus data type into the plugin's own
 * storage enum, one asks Revit for a display label, and three emit fixed or filtered sequences.
 */
namespace dalnoRex.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;
    using ModPlusAPI;

    /// <summary>
    /// Extensions for guessing something about specific revit types
    /// </summary>
    public static class RevitTypesGuessExtensions
    {
        /// <summary>
        /// Localized discipline labels, read once through Language.GetItem during type
        /// initialization. Because the fields are static readonly and the same strings are stored
        /// into the Relation entries, a later language switch does not change any label that
        /// GuessCategory returns.
        /// </summary>
        private static readonly string Common = Language.GetItem("d1");
        private static readonly string Electrical = Language.GetItem("d2");
        private static readonly string Energy = Language.GetItem("d3");
        private static readonly string Hvac = Language.GetItem("d4");
        private static readonly string Piping = Language.GetItem("d5");
        private static readonly string Structural = Language.GetItem("d6");

        /// <summary>
        /// Static field initializers run in textual order, so the six label fields above are
        /// already set when GetRelations runs. Moving this line above them would store null
        /// disciplines in every entry. ToList runs the iterator once and keeps its 134 entries, so
        /// lookups do not rebuild the Relation objects on every call.
        /// </summary>
        private static readonly List<Relation> Relations = GetRelations().ToList();

        /// <summary>
        /// Parameter groups, in the specified sequence
        /// </summary>
        /// <param name="includeOther">We need to include "Other" group?</param>
        /// <returns></returns>
        public static IEnumerable<BuiltInParameterGroup> GetParameterGroups(bool includeOther)
        {
            // The result order is the order of these yields, not a numeric sort, and the integers
            // are cast straight to the enum. Every group other than -1 that GuessParameterGroup
            // can return is in this sequence, so its result can be found here. The sequence has 43
            // values, or 44 with includeOther. It is lazy: nothing runs until enumeration, and
            // each enumeration starts again from the top.
            yield return (BuiltInParameterGroup)(-5000161);
            yield return (BuiltInParameterGroup)(-5000191);
            yield return (BuiltInParameterGroup)(-5000145);
            yield return (BuiltInParameterGroup)(-5000119);
            yield return (BuiltInParameterGroup)(-5000103);
            yield return (BuiltInParameterGroup)(-5000175);
            yield return (BuiltInParameterGroup)(-5000101);
            yield return (BuiltInParameterGroup)(-5000206);
            yield return (BuiltInParameterGroup)(-5000110);
            yield return (BuiltInParameterGroup)(-5000174);
            yield return (BuiltInParameterGroup)(-5000124);
            yield return (BuiltInParameterGroup)(-5000125);
            yield return (BuiltInParameterGroup)(-5000129);
            yield return (BuiltInParameterGroup)(-5000148);
            yield return (BuiltInParameterGroup)(-5000211);
            yield return (BuiltInParameterGroup)(-5000173);
            yield return (BuiltInParameterGroup)(-5000104);
            yield return (BuiltInParameterGroup)(-5000157);
            yield return (BuiltInParameterGroup)(-5000100);
            yield return (BuiltInParameterGroup)(-5000131);
            yield return (BuiltInParameterGroup)(-5000143);
            yield return (BuiltInParameterGroup)(-5000105);
            yield return (BuiltInParameterGroup)(-5000113);
            yield return (BuiltInParameterGroup)(-5000127);
            yield return (BuiltInParameterGroup)(-5000126);
            yield return (BuiltInParameterGroup)(-5000165);
            yield return (BuiltInParameterGroup)(-5000212);
            // When includeOther is true, -1 is inserted at index 27, between -5000212 and
            // -5000187. It is the value GuessParameterGroup returns for unmapped data types and
            // for many mapped ones. A sequence built with includeOther false therefore contains
            // none of those results.
            if (includeOther)
                yield return (BuiltInParameterGroup)(-1);
            yield return (BuiltInParameterGroup)(-5000187);
            yield return (BuiltInParameterGroup)(-5000114);
            yield return (BuiltInParameterGroup)(-5000159);
            yield return (BuiltInParameterGroup)(-5000111);
            yield return (BuiltInParameterGroup)(-5000213);
            yield return (BuiltInParameterGroup)(-5000144);
            yield return (BuiltInParameterGroup)(-5000216);
            yield return (BuiltInParameterGroup)(-5000214);
            yield return (BuiltInParameterGroup)(-5000205);
            yield return (BuiltInParameterGroup)(-5000218);
            yield return (BuiltInParameterGroup)(-5000160);
            yield return (BuiltInParameterGroup)(-5000112);
            yield return (BuiltInParameterGroup)(-5000128);
            yield return (BuiltInParameterGroup)(-5000123);
            yield return (BuiltInParameterGroup)(-5000149);
            yield return (BuiltInParameterGroup)(-5000186);
        }

        /// <summary>Convert <see cref="T:Autodesk.Revit.DB.StorageType" /> to <see cref="T:dalnoRex.Enums.ParameterStorageType" /></summary>
        /// <param name="storageType">Revit storage type</param>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static ParameterStorageType ToParameterStorageType(this StorageType storageType, ParameterType dataType)
        {
            // The data type only refines Integer and String storage. For example, (Integer, YesNo)
            // gives Int while (Integer, NumberOfPoles) gives Integer, and (String, MultilineText)
            // gives Text while (String, URL) gives String. The checks are independent of the
            // Relations table.
            if (storageType == StorageType.Integer)
                return dataType == ParameterType.YesNo ? ParameterStorageType.Int : ParameterStorageType.Integer;
            if (storageType == StorageType.String)
                return dataType == ParameterType.MultilineText ? ParameterStorageType.Text : ParameterStorageType.String;
            // Double and ElementId storage ignore the data type, so (Double, Length) and (Double,
            // Angle) both give Double.
            if (storageType == StorageType.Double)
                return ParameterStorageType.Double;
            if (storageType == StorageType.ElementId)
                return ParameterStorageType.ElementId;
            // Every other storage value lands here, including StorageType.None. That is the value
            // GuessStorageType returns for an unmapped data type, so chaining the two methods on
            // such a type yields ParameterStorageType.None.
            return ParameterStorageType.None;
        }

        /// <summary>Gets the data type display name</summary>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static string GetDisplayName(this ParameterType dataType)
        {
            // The result comes straight from Revit's label lookup for the data type when that
            // lookup succeeds.
            try
            {
                return LabelUtils.GetLabelFor(dataType);
            }
            catch
            {
                // The bare catch swallows any exception from the label lookup and falls back to
                // the enum member name, for example "HVACAirflow". The method therefore returns a
                // string for every value instead of throwing, though this fallback text is not
                // localized.
                return dataType.ToString();
            }
        }

        /// <summary>
        /// Guess parameter group for revit data type
        /// </summary>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static BuiltInParameterGroup GuessParameterGroup(this ParameterType dataType)
        {
            // Linear first-match search over the table. If a data type were ever listed twice,
            // only the earlier entry would be used by this method and by every other Guess method.
            var r = Relations.FirstOrDefault(rActiveDataTypes => rActiveDataTypes.DataType == dataType);
            // A data type with no entry, such as FamilyType or Invalid, gets -1. Many mapped
            // entries also store -1, for example Weight, YesNo and Integer. So a result of -1
            // alone does not show whether the type was in the table.
            return r?.Group ?? (BuiltInParameterGroup)(-1);
        }

        /// <summary>
        /// Guess discipline from data type
        /// </summary>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static string GuessCategory(this ParameterType dataType)
        {
            // Uses the same first-match search as GuessParameterGroup, but reads the stored
            // discipline label instead of the group.
            var r = Relations.FirstOrDefault(rActiveDataTypes => rActiveDataTypes.DataType == dataType);
            // An unmapped data type falls back to the Common label, the same label that mapped
            // entries such as Length, Text or Material carry. So the result cannot distinguish
            // "unknown" from "common".
            return r != null ? r.Discipline : Common;
        }

        /// <summary>
        /// Can changing varying by group parameter for this data type
        /// </summary>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static bool GuessCanChangeVaryByGroup(this ParameterType dataType)
        {
            // Equals on the enum gives the same result as the == used in the other lookups. Only
            // the comparison form differs.
            var r = Relations.FirstOrDefault(rActiveDataTypes => rActiveDataTypes.DataType.Equals(dataType));
            // Defaults to true when the data type is not in the table. Only the YesNo, Length,
            // Angle, Slope, Integer and Number entries store false, so those six are the only data
            // types for which this returns false.
            return r?.ChangableVaryInGroups ?? true;
        }

        /// <summary>
        /// Guess StorageType for data type
        /// </summary>
        /// <param name="dataType">Revit parameter data type</param>
        /// <returns></returns>
        public static StorageType GuessStorageType(this ParameterType dataType)
        {
            // Same first-match lookup as the methods above, reading the stored Revit storage type.
            var r = Relations.FirstOrDefault(rActiveDataTypes => rActiveDataTypes.DataType.Equals(dataType));
            // Mapped results are ElementId for Image, LoadClassification and Material, and Integer
            // for YesNo, NumberOfPoles and Integer. URL, MultilineText and Text get String, and
            // every other entry gets Double. Unmapped data types get StorageType.None.
            return r?.StorageType ?? StorageType.None;
        }

        /// <summary>
        /// List of all data types
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ParameterType> GetParameterDataTypes()
        {
            // Enum.GetValues is evaluated again on each enumeration, and only Invalid and
            // FamilyType are filtered out. Any other enum member without a table entry still
            // appears here and then receives the fallbacks from the Guess methods: group -1, the
            // Common label, flag true and StorageType.None.
            return Enum.GetValues(typeof(ParameterType))
                       .OfType<ParameterType>()
                       .Where(t => t != ParameterType.Invalid && t != ParameterType.FamilyType);
        }

        /// <summary>
        /// Report parameter data types in specified sequence
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<ParameterType> GetReportParameterDataTypes()
        {
            // Only two data types are emitted, in this order. In the table both map to Double
            // storage, the Common label, group -5000101 and a false vary-by-group flag.
            yield return ParameterType.Length;
            yield return ParameterType.Angle;
        }

        /// <summary>
        /// Each yield is one table row: data type, Revit storage type, vary-by-group flag,
        /// discipline label and group. The only reader is the Relations initializer, which
        /// materializes the rows once. Calling this again would create a fresh set of objects that
        /// the lookups never see.
        /// </summary>
        private static IEnumerable<Relation> GetRelations()
        {
            // URL is one of three String-storage entries. MultilineText and Text are the other
            // two.
            yield return new Relation(ParameterType.URL, StorageType.String, true, Common, (BuiltInParameterGroup)(-5000100));
            yield return new Relation(ParameterType.PipeDimension, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Weight, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.WeightPerUnitLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACAirflow, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000127));
            yield return new Relation(ParameterType.HVACAirflowDividedByVolume, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACAirflowDividedByCoolingLoad, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.TimeInterval, StorageType.Double, true, Common, (BuiltInParameterGroup)(-1));
            // YesNo is stored as Integer with a false flag. ToParameterStorageType later separates
            // it from plain Integer by returning Int for this pairing.
            yield return new Relation(ParameterType.YesNo, StorageType.Integer, false, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACPressure, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000127));
            yield return new Relation(ParameterType.PipingPressure, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.Currency, StorageType.Double, true, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.WireSize, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.BarDiameter, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACViscosity, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.PipingViscosity, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            // Length is one of the six entries with a false vary-by-group flag, and it is also
            // emitted by GetReportParameterDataTypes.
            yield return new Relation(ParameterType.Length, StorageType.Double, false, Common, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.ReinforcementLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.ReinforcementCover, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            // Image, LoadClassification and Material are the only entries with ElementId storage.
            yield return new Relation(ParameterType.Image, StorageType.ElementId, true, Common, (BuiltInParameterGroup)(-5000104));
            yield return new Relation(ParameterType.ReinforcementSpacing, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.LoadClassification, StorageType.ElementId, true, Electrical, (BuiltInParameterGroup)(-5000125));
            yield return new Relation(ParameterType.NumberOfPoles, StorageType.Integer, true, Electrical, (BuiltInParameterGroup)(-5000110));
            yield return new Relation(ParameterType.HVACFactor, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.ElectricalDemandFactor, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000125));
            yield return new Relation(ParameterType.ThermalExpansion, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000112));
            yield return new Relation(ParameterType.HVACCoefficientOfHeatTransfer, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.AreaForcePerLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000145));
            yield return new Relation(ParameterType.LinearForcePerLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000145));
            yield return new Relation(ParameterType.LinearMoment, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.LinearForceLengthPerAngle, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000145));
            yield return new Relation(ParameterType.PipeMass, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Mass, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.PipeMassPerUnitLength, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.MassPerUnitLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.MassPerUnitArea, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.MassDensity, StorageType.Double, true, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Material, StorageType.ElementId, true, Common, (BuiltInParameterGroup)(-5000105));
            // MultilineText and Text share String storage, the Common label and group -5000123.
            // Only ToParameterStorageType tells them apart, returning Text for this one and String
            // for Text.
            yield return new Relation(ParameterType.MultilineText, StorageType.String, true, Common, (BuiltInParameterGroup)(-5000123));
            yield return new Relation(ParameterType.Moment, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.MomentOfInertia, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.SectionModulus, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalPower, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACPower, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000125));
            yield return new Relation(ParameterType.Stress, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.PipingVolume, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.Volume, StorageType.Double, true, Common, (BuiltInParameterGroup)(-5000161));
            yield return new Relation(ParameterType.ReinforcementVolume, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalIlluminance, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            yield return new Relation(ParameterType.HVACHeatingLoad, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACHeatingLoadDividedByVolume, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACHeatingLoadDividedByArea, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.ElectricalTemperatureDifference, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACTemperatureDifference, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.PipingTemperatureDifference, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.Period, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACDensity, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.PipingDensity, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACAirflowDensity, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000127));
            yield return new Relation(ParameterType.Area, StorageType.Double, true, Common, (BuiltInParameterGroup)(-5000161));
            yield return new Relation(ParameterType.ReinforcementArea, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ReinforcementAreaPerUnitLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACAreaDividedByHeatingLoad, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACAreaDividedByCoolingLoad, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.SurfaceArea, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.SectionArea, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Rotation, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalApparentPower, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000125));
            yield return new Relation(ParameterType.HVACCrossSection, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.WarpingConstant, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalWattage, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000125));
            yield return new Relation(ParameterType.HVACPermeability, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Pulsation, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACDuctSize, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.ElectricalCableTraySize, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.ElectricalConduitSize, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.PipeSize, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.SectionDimension, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.LinearForce, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.PipingFlow, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.ElectricalLuminousFlux, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            yield return new Relation(ParameterType.SectionProperty, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.AreaForce, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.ElectricalLuminousIntensity, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            yield return new Relation(ParameterType.HVACVelocity, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000127));
            yield return new Relation(ParameterType.PipingVelocity, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.StructuralVelocity, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Speed, StorageType.Double, true, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.DisplacementDeflection, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ForcePerLength, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000145));
            yield return new Relation(ParameterType.ForceLengthPerAngle, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000145));
            yield return new Relation(ParameterType.Text, StorageType.String, true, Common, (BuiltInParameterGroup)(-5000123));
            yield return new Relation(ParameterType.ElectricalTemperature, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACTemperature, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.PipingTemperature, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.HVACThermalMass, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACHeatGain, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACThermalConductivity, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACThermalResistance, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalCurrent, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000110));
            yield return new Relation(ParameterType.HVACDuctLiningThickness, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACDuctInsulationThickness, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.PipeInsulationThickness, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACFriction, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000127));
            yield return new Relation(ParameterType.PipingFriction, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            // Angle shares storage, label, group and the false flag with Length, matching its
            // pairing with Length in GetReportParameterDataTypes.
            yield return new Relation(ParameterType.Angle, StorageType.Double, false, Common, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.ElectricalPowerDensity, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACPowerDensity, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACSpecificHeat, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACSpecificHeatOfVaporization, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.UnitWeight, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000112));
            yield return new Relation(ParameterType.HVACSlope, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.PipingSlope, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.Slope, StorageType.Double, false, Common, (BuiltInParameterGroup)(-5000101));
            yield return new Relation(ParameterType.Force, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-5000128));
            yield return new Relation(ParameterType.Acceleration, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACCoolingLoad, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACCoolingLoadDividedByVolume, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.HVACCoolingLoadDividedByArea, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.ColorTemperature, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            // Integer and Number both carry a false flag and group -1, but Integer is stored as
            // Integer while Number is stored as Double.
            yield return new Relation(ParameterType.Integer, StorageType.Integer, false, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalFrequency, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000110));
            yield return new Relation(ParameterType.StructuralFrequency, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.Number, StorageType.Double, false, Common, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACRoughness, StorageType.Double, true, Hvac, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.PipingRoughness, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
            yield return new Relation(ParameterType.CrackWidth, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalPotential, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000110));
            yield return new Relation(ParameterType.ElectricalResistivity, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.HVACEnergy, StorageType.Double, true, Energy, (BuiltInParameterGroup)(-5000129));
            yield return new Relation(ParameterType.Energy, StorageType.Double, true, Structural, (BuiltInParameterGroup)(-1));
            yield return new Relation(ParameterType.ElectricalEfficacy, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            yield return new Relation(ParameterType.ElectricalLuminance, StorageType.Double, true, Electrical, (BuiltInParameterGroup)(-5000159));
            // Appended entries are found by the lookups wherever they sit. Position only matters
            // if a data type is duplicated, because the first match wins.
            yield return new Relation(ParameterType.FixtureUnit, StorageType.Double, true, Piping, (BuiltInParameterGroup)(-5000113));
        }

        /// <summary>
        /// Immutable table row. All five properties are get-only and set once in the constructor,
        /// so the shared static list cannot be changed through its entries.
        /// </summary>
        private class Relation
        {
            /// <summary>
            /// Positional arguments in GetRelations follow this parameter order: data type, storage
            /// type, flag, discipline, group.
            /// </summary>
            public Relation(
                ParameterType dataType, 
                StorageType storageType, 
                bool changableVaryInGroups,
                string discipline,
                BuiltInParameterGroup group)
            {
                ChangableVaryInGroups = changableVaryInGroups;
                Discipline = discipline;
                Group = group;
                StorageType = storageType;
                DataType = dataType;
            }

            /// <summary>
            /// The key that every Guess lookup compares against the requested data type.
            /// </summary>
            public ParameterType DataType { get; }

            /// <summary>
            /// The Revit storage type that GuessStorageType returns for this entry.
            /// </summary>
            public StorageType StorageType { get; }

            /// <summary>
            /// Can it change the "Vary by group" property
            /// </summary>
            public bool ChangableVaryInGroups { get; }

            /// <summary>
            /// Holds one of the six localized label fields, returned as-is by GuessCategory.
            /// </summary>
            public string Discipline { get; }

            /// <summary>
            /// The group returned by GuessParameterGroup. It may be -1, which GetParameterGroups
            /// emits only when includeOther is true.
            /// </summary>
            public BuiltInParameterGroup Group { get; }
        }
    }
}
