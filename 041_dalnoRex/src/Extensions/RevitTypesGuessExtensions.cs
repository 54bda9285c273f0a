/*
 * Maps Revit spec ids to guessed parameter settings and supplies the fixed lists of groups and
 * data types that callers can choose from. A static table of Relation records is built once from
 * GetRelations when the class is first used. Each record pairs a spec with a Revit storage type, a
 * flag for whether the group-variation setting may change, a discipline and a preferred group.
 * Each Guess method scans that table for the first record whose spec matches the given id, reads
 * one field from it, and falls back to a fixed default when nothing matches. The other methods do
 * not use the table: they convert a storage type and spec to ParameterStorageType, turn a spec
 * into a display label, or lazily enumerate groups and data types.
 */
namespace dalnoRex.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Enums;

    /// <summary>
    /// Extension methods to get support data
    /// </summary>
    public static class RevitTypesGuessExtensions
    {
        /// <summary>
        /// Collection of relations
        /// </summary>
        private static readonly List<Relation> Relations;

        /// <summary>
        /// Runs once, before any member of the class is first used, so the table exists before any
        /// Guess method scans it. If building any entry throws, the type initializer fails, and
        /// every later call into this class throws TypeInitializationException.
        /// </summary>
        static RevitTypesGuessExtensions()
        {
            // ToList runs the iterator once and keeps the resulting objects. Without it, each
            // lookup would run GetRelations again and allocate every Relation anew.
            Relations = GetRelations().ToList();
        }

        /// <summary>
        /// Get parameter groups
        /// </summary>
        /// <param name="includeOther">Include Other group</param>
        /// <returns>Collection of parameter groups</returns>
        public static IEnumerable<ForgeTypeId> GetParameterGroups(bool includeOther)
        {
            // Yields lazily, so the sequence is produced again on each enumeration. With
            // includeOther true, the first element is null and the 46 fixed groups follow, so code
            // that enumerates the result must handle a null item. With false, only the 46 groups
            // are returned. Every non-empty group used in the relation table also appears in this
            // list, so a group returned by GuessParameterGroup can be found here.
            if (includeOther)
                yield return null;

            // Callers receive the groups in exactly the order written below. It is not
            // alphabetical by member name; for example, Geometry comes before DivisionGeometry.
            yield return GroupTypeId.AnalysisResults;
            yield return GroupTypeId.AnalyticalAlignment;
            yield return GroupTypeId.AnalyticalModel;
            yield return GroupTypeId.Constraints;
            yield return GroupTypeId.Construction;
            yield return GroupTypeId.Data;
            yield return GroupTypeId.Geometry;
            yield return GroupTypeId.DivisionGeometry;
            yield return GroupTypeId.Electrical;
            yield return GroupTypeId.ElectricalCircuiting;
            yield return GroupTypeId.ElectricalLighting;
            yield return GroupTypeId.ElectricalLoads;
            yield return GroupTypeId.ElectricalAnalysis;
            yield return GroupTypeId.ElectricalEngineering;
            yield return GroupTypeId.EnergyAnalysis;
            yield return GroupTypeId.FireProtection;
            yield return GroupTypeId.Forces;
            yield return GroupTypeId.General;
            yield return GroupTypeId.Graphics;
            yield return GroupTypeId.GreenBuilding;
            yield return GroupTypeId.IdentityData;
            yield return GroupTypeId.Ifc;
            yield return GroupTypeId.RebarSystemLayers;
            yield return GroupTypeId.LifeSafety;
            yield return GroupTypeId.Materials;
            yield return GroupTypeId.Mechanical;
            yield return GroupTypeId.MechanicalAirflow;
            yield return GroupTypeId.MechanicalLoads;
            yield return GroupTypeId.AdskModelProperties;
            yield return GroupTypeId.Moments;
            yield return GroupTypeId.OverallLegend;
            yield return GroupTypeId.Phasing;
            yield return GroupTypeId.LightPhotometrics;
            yield return GroupTypeId.Plumbing;
            yield return GroupTypeId.PrimaryEnd;
            yield return GroupTypeId.RebarArray;
            yield return GroupTypeId.ReleasesMemberForces;
            yield return GroupTypeId.SecondaryEnd;
            yield return GroupTypeId.SegmentsFittings;
            yield return GroupTypeId.CouplerArray;
            yield return GroupTypeId.SlabShapeEdit;
            yield return GroupTypeId.Structural;
            yield return GroupTypeId.StructuralAnalysis;
            yield return GroupTypeId.Text;
            yield return GroupTypeId.Title;
            yield return GroupTypeId.Visibility;
        }

        /// <summary>
        /// Преобразование тип хранения и тип данных в определенный расширенным тип хранения
        /// </summary>
        /// <param name="storageType">Revit тип хранения</param>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Тип хранения</returns>
        public static ParameterStorageType ToParameterStorageType(this Autodesk.Revit.DB.StorageType storageType, ForgeTypeId dataType)
        {
            // The Revit storage type decides the result first. The spec is consulted only to split
            // two cases: String becomes Multiline or String, and Integer becomes Boolean or
            // Integer.
            if (storageType == Autodesk.Revit.DB.StorageType.String)
            {
                // Only the exact multiline-text spec selects Multiline. Any other spec with String
                // storage, such as SpecTypeId.String.Url or SpecTypeId.String.Text, gives plain
                // String.
                return dataType == SpecTypeId.String.MultilineText
                    ? ParameterStorageType.Multiline
                    : ParameterStorageType.String;
            }

            if (storageType == Autodesk.Revit.DB.StorageType.Integer)
            {
                // Boolean requires the exact YesNo spec. SpecTypeId.Int.Integer and
                // SpecTypeId.Int.NumberOfPoles also store integers, but both give Integer.
                return dataType == SpecTypeId.Boolean.YesNo
                    ? ParameterStorageType.Boolean
                    : ParameterStorageType.Integer;
            }

            // Double and ElementId map one-to-one and ignore dataType. A spec such as
            // SpecTypeId.Length or SpecTypeId.Reference.Material therefore plays no part in the
            // result.
            if (storageType == Autodesk.Revit.DB.StorageType.Double) return ParameterStorageType.Double;
            if (storageType == Autodesk.Revit.DB.StorageType.ElementId) return ParameterStorageType.ElementId;

            // Reached for StorageType.None and for any storage value not tested above. The caller
            // gets ParameterStorageType.None rather than an exception.
            return ParameterStorageType.None;
        }

        /// <summary>
        /// Получение отображаемого имени для данного типа данных
        /// </summary>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Отображаемое имя</returns>
        public static string GetDisplayName(this ForgeTypeId dataType)
        {
            // Prefers the label that Revit's LabelUtils reports for the spec. The bare catch
            // handles any exception from that call, so an id Revit will not label does not break
            // the caller.
            try
            {
                return LabelUtils.GetLabelForSpec(dataType);
            }
            catch
            {
                // The fallback text comes from ForgeTypeId.ToString, not from LabelUtils. A list
                // of display names can therefore mix Revit labels with this text.
                return dataType.ToString();
            }
        }

        /// <summary>
        /// Угадать группу параметра
        /// </summary>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Группа параметра</returns>
        public static ForgeTypeId GuessParameterGroup(this ForgeTypeId dataType)
        {
            // Unlike the other Guess methods, this one matches by comparing the TypeId strings
            // with C# string equality, which is ordinal. The id text must be identical to the text
            // of the spec in the table. A null dataType makes the lambda throw
            // NullReferenceException.
            var suitableRelation = Relations.FirstOrDefault(r => r.DataType.TypeId == dataType.TypeId);
            // An unmatched spec and a matched spec whose Group is new ForgeTypeId() both return an
            // empty id, so the result alone cannot tell them apart. For example, SpecTypeId.Weight
            // and a spec missing from the table both return an empty group, while
            // SpecTypeId.AirFlow returns GroupTypeId.MechanicalAirflow.
            return suitableRelation != null ? suitableRelation.Group : new ForgeTypeId();
        }

        /// <summary>
        /// Угадать категорию параметра
        /// </summary>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Категория параметра</returns>
        public static string GuessCategory(this ForgeTypeId dataType)
        {
            // Finds the first record whose spec Equals dataType and returns Revit's label for that
            // record's discipline, not the discipline id itself.
            var suitableRelation = Relations.FirstOrDefault(r => r.DataType.Equals(dataType));
            // Specs missing from the table get the Common discipline label. Matched entries
            // recorded with DisciplineTypeId.Common, such as SpecTypeId.Currency, get the same
            // label, so the two cases look alike to the caller.
            return suitableRelation != null
                ? LabelUtils.GetLabelForDiscipline(suitableRelation.Discipline)
                : LabelUtils.GetLabelForDiscipline(DisciplineTypeId.Common);
        }

        /// <summary>
        /// Определение доступности/недоступности изменения группировки данного параметра
        /// </summary>
        /// <param name="dataType">Тип параметра</param>
        /// <returns>True - параметр можно группировать по любой группе, False - только по группе, определеной в <see cref="GuessParameterGroup"/></returns>
        public static bool GuessCanChangeVaryByGroup(this ForgeTypeId dataType)
        {
            // In the relation table, the flag is false only for YesNo, Length, Angle, Slope,
            // Int.Integer and Number. Every other record allows the setting to change.
            var suitableRelation = Relations.FirstOrDefault(r => r.DataType.Equals(dataType));
            // A missing record gives true, so an unlisted spec is treated as changeable. For
            // example, SpecTypeId.Length gives false, SpecTypeId.Distance gives true, and a spec
            // not in the table also gives true.
            return suitableRelation?.ChangableVaryInGroups ?? true;
        }

        /// <summary>
        /// Угадать Revit тип хранения по типу данных
        /// </summary>
        /// <param name="dataType">Тип данных</param>
        /// <returns>Тип хранения</returns>
        public static Autodesk.Revit.DB.StorageType GuessStorageType(this ForgeTypeId dataType)
        {
            // Returns the Revit storage type of the first record whose spec Equals dataType.
            // Passing that value and the same spec to ToParameterStorageType gives the extended
            // type. For example, SpecTypeId.Boolean.YesNo gives Integer here and Boolean there.
            var suitableRelation = Relations.FirstOrDefault(r => r.DataType.Equals(dataType));
            // Unlisted specs yield StorageType.None, which ToParameterStorageType in turn maps to
            // ParameterStorageType.None.
            return suitableRelation?.StorageType ?? Autodesk.Revit.DB.StorageType.None;
        }

        /// <summary>
        /// Получение типов данных для общих параметров
        /// </summary>
        /// <returns>Исключены типы и данные, которые не рекомендуются для общих параметров</returns>
        public static IEnumerable<ForgeTypeId> GetParameterDataTypes()
        {
            // Asks Revit for all specs again on each enumeration, because nothing is cached. It
            // keeps only the specs SpecUtils.IsValidDataType accepts, then removes eight specific
            // specs compared with Equals. The relation table does not need an entry for every spec
            // returned here, because the Guess methods fall back to defaults for unknown ones.
            return SpecUtils.GetAllSpecs()
                .Where(SpecUtils.IsValidDataType)
                .Where(t => 
                    !t.Equals(SpecTypeId.SheetLength) &&
                    !t.Equals(SpecTypeId.DecimalSheetLength) &&
                    !t.Equals(SpecTypeId.SiteAngle) &&
                    !t.Equals(SpecTypeId.LinearMomentScale) &&
                    !t.Equals(SpecTypeId.MomentScale) &&
                    !t.Equals(SpecTypeId.ForceScale) &&
                    !t.Equals(SpecTypeId.LinearForceScale) &&
                    !t.Equals(SpecTypeId.AreaForceScale));
        }

        /// <summary>
        /// Получение типов данных для параметров отчетов
        /// </summary>
        /// <returns>Коллекция типов данных</returns>
        public static IEnumerable<ForgeTypeId> GetReportParameterDataTypes()
        {
            // Returns four fixed specs in this order, and each also has a record in the relation
            // table. Length and Angle are recorded as not changeable and grouped under Geometry.
            // Distance and RotationAngle are changeable and have an empty group.
            yield return SpecTypeId.Length;
            yield return SpecTypeId.Angle;
            yield return SpecTypeId.Distance;
            yield return SpecTypeId.RotationAngle;
        }

        /// <summary>
        /// Defines the lookup table that every Guess method reads. Lookups use FirstOrDefault, so
        /// if two records share a spec, only the earlier one is ever used, and order matters. The
        /// fourth argument is the discipline that GuessCategory labels. The fifth is the group
        /// GuessParameterGroup returns, where new ForgeTypeId() means no preferred group. The
        /// section comments are only labels; many records under the Electrical heading carry other
        /// disciplines.
        /// </summary>
        private static IEnumerable<Relation> GetRelations()
        {
            // Web
            yield return new Relation(SpecTypeId.String.Url, StorageType.String, true, DisciplineTypeId.Common, GroupTypeId.IdentityData);

            // Piping
            yield return new Relation(SpecTypeId.PipeDimension, StorageType.Double, true, DisciplineTypeId.Piping, new ForgeTypeId());

            // Structural
            yield return new Relation(SpecTypeId.Weight, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            // Each argument feeds exactly one Guess method, so editing a single argument changes
            // only that method's answer for this spec.
            yield return new Relation(SpecTypeId.WeightPerUnitLength, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());

            // Mechanical
            yield return new Relation(SpecTypeId.AirFlow, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.MechanicalAirflow);
            // AirFlowDividedByVolume and AirFlowDividedByCoolingLoad go to the general Mechanical
            // group, not to MechanicalAirflow like AirFlow above. GuessParameterGroup therefore
            // returns different groups for these closely related specs.
            yield return new Relation(SpecTypeId.AirFlowDividedByVolume, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.AirFlowDividedByCoolingLoad, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);

            // Common
            yield return new Relation(SpecTypeId.Time, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());

            // Equation
            yield return new Relation(SpecTypeId.Boolean.YesNo, StorageType.Integer, false, DisciplineTypeId.Common, new ForgeTypeId());

            // HVAC
            yield return new Relation(SpecTypeId.HvacPressure, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.MechanicalAirflow);

            // Piping
            yield return new Relation(SpecTypeId.PipingPressure, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);

            // Currency
            yield return new Relation(SpecTypeId.Currency, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());

            // Wire Size
            yield return new Relation(SpecTypeId.WireDiameter, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Geometry);
            // BarDiameter sits under the wire-size heading but carries the Structural discipline
            // and no group, so GuessCategory reports the structural label for it.
            yield return new Relation(SpecTypeId.BarDiameter, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());

            // Viscosity
            yield return new Relation(SpecTypeId.HvacViscosity, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.PipingViscosity, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);

            // Length
            yield return new Relation(SpecTypeId.Length, StorageType.Double, false, DisciplineTypeId.Common, GroupTypeId.Geometry);
            // Length above is flagged false while ReinforcementLength is true.
            // GuessCanChangeVaryByGroup therefore answers differently for them, even though both
            // are grouped under Geometry.
            yield return new Relation(SpecTypeId.ReinforcementLength, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.Geometry);

            // Reinforcement Cover
            yield return new Relation(SpecTypeId.ReinforcementCover, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());

            // Image
            yield return new Relation(SpecTypeId.Reference.Image, StorageType.ElementId, true, DisciplineTypeId.Common, GroupTypeId.Graphics);

            // Moisture Diffusivity
            yield return new Relation(SpecTypeId.IsothermalMoistureCapacity, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());

            // Reinforcement Spacing
            yield return new Relation(SpecTypeId.ReinforcementSpacing, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());

            // Stationing Interval
            yield return new Relation(SpecTypeId.StationingInterval, StorageType.Double, true, DisciplineTypeId.Infrastructure, new ForgeTypeId());

            // Electrical
            yield return new Relation(new ForgeTypeId("autodesk.spec.aec.electrical:loadClassification-1.0.0"), StorageType.ElementId, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalLoads);
            // The record above is the only one built from a literal id string instead of a
            // SpecTypeId member. Because GuessParameterGroup compares TypeId text, a caller's id
            // matches it only if its text is identical.
            yield return new Relation(SpecTypeId.Int.NumberOfPoles, StorageType.Integer, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalEngineering);
            // Factor is recorded with the Hvac discipline and the Mechanical group even though it
            // sits among electrical entries. GuessCategory therefore reports the HVAC label for
            // it.
            yield return new Relation(SpecTypeId.Factor, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.DemandFactor, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalLoads);
            yield return new Relation(SpecTypeId.ThermalGradientCoefficientForMoistureCapacity, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Diffusivity, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ThermalExpansionCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.Structural);
            yield return new Relation(SpecTypeId.HeatTransferCoefficient, StorageType.Double, true, DisciplineTypeId.Energy, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.AreaSpringCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.AnalyticalModel);
            yield return new Relation(SpecTypeId.LineSpringCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.AnalyticalModel);
            yield return new Relation(SpecTypeId.LinearMoment, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.RotationalLineSpringCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.AnalyticalModel);
            yield return new Relation(SpecTypeId.PipingMass, StorageType.Double, true, DisciplineTypeId.Piping, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Mass, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HvacMassPerTime, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.PipingMassPerTime, StorageType.Double, true, DisciplineTypeId.Piping, new ForgeTypeId());
            yield return new Relation(SpecTypeId.PipeMassPerUnitLength, StorageType.Double, true, DisciplineTypeId.Piping, new ForgeTypeId());
            yield return new Relation(SpecTypeId.MassPerUnitLength, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.MassPerUnitArea, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.MassDensity, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());
            // Reference specs such as Material, FillPattern and Image use ElementId storage, which
            // ToParameterStorageType maps straight to ParameterStorageType.ElementId.
            yield return new Relation(SpecTypeId.Reference.Material, StorageType.ElementId, true, DisciplineTypeId.Common, GroupTypeId.Materials);
            // MultilineText and Text both use String storage and the Text group. Only
            // ToParameterStorageType tells them apart, returning Multiline for this one.
            yield return new Relation(SpecTypeId.String.MultilineText, StorageType.String, true, DisciplineTypeId.Common, GroupTypeId.Text);
            yield return new Relation(SpecTypeId.Moment, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.MomentOfInertia, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.SectionModulus, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ElectricalPower, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.HvacPower, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.ElectricalLoads);
            yield return new Relation(SpecTypeId.PowerPerLength, StorageType.Double, true, DisciplineTypeId.Electrical, new ForgeTypeId());
            yield return new Relation(SpecTypeId.PowerPerFlow, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HeatCapacityPerArea, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Stress, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.CostRateEnergy, StorageType.Double, true, DisciplineTypeId.Electrical, new ForgeTypeId());
            yield return new Relation(SpecTypeId.CostRatePower, StorageType.Double, true, DisciplineTypeId.Electrical, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Reference.FillPattern, StorageType.ElementId, true, DisciplineTypeId.Common, GroupTypeId.Materials);
            yield return new Relation(SpecTypeId.PipingVolume, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            // Volume and Area, further down, are Common-discipline specs grouped under
            // AnalysisResults. A parameter of either type is therefore guessed into that group
            // rather than Geometry.
            yield return new Relation(SpecTypeId.Volume, StorageType.Double, true, DisciplineTypeId.Common, GroupTypeId.AnalysisResults);
            yield return new Relation(SpecTypeId.ReinforcementVolume, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Illuminance, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
            yield return new Relation(SpecTypeId.HeatingLoad, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.HeatingLoadDividedByVolume, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.HeatingLoadDividedByArea, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.ElectricalTemperatureDifference, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.HvacTemperatureDifference, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.PipingTemperatureDifference, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.Period, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Stationing, StorageType.Double, true, DisciplineTypeId.Infrastructure, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HvacDensity, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.PipingDensity, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.AirFlowDensity, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.MechanicalAirflow);
            yield return new Relation(SpecTypeId.Area, StorageType.Double, true, DisciplineTypeId.Common, GroupTypeId.AnalysisResults);
            yield return new Relation(SpecTypeId.ReinforcementArea, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ReinforcementAreaPerUnitLength, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.AreaDividedByHeatingLoad, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.AreaDividedByCoolingLoad, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.SurfaceAreaPerUnitLength, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.SectionArea, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Rotation, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ApparentPowerDensity, StorageType.Double, true, DisciplineTypeId.Electrical, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ApparentPower, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalLoads);
            yield return new Relation(SpecTypeId.CrossSection, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.WarpingConstant, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.FlowPerPower, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Wattage, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalLoads);
            yield return new Relation(SpecTypeId.Permeability, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Pulsation, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.DuctSize, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.CableTraySize, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.ConduitSize, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.PipeSize, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.SectionDimension, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.LinearForce, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.Distance, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Flow, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.LuminousFlux, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
            yield return new Relation(SpecTypeId.SectionProperty, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.AreaForce, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.LuminousIntensity, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
            yield return new Relation(SpecTypeId.HvacVelocity, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.MechanicalAirflow);
            yield return new Relation(SpecTypeId.PipingVelocity, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.StructuralVelocity, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Speed, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Displacement, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.PointSpringCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.AnalyticalModel);
            yield return new Relation(SpecTypeId.RotationalPointSpringCoefficient, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.AnalyticalModel);
            yield return new Relation(SpecTypeId.CostPerArea, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());
            // Url, MultilineText and Text all use String storage, but only Url is grouped under
            // IdentityData; the other two go to Text.
            yield return new Relation(SpecTypeId.String.Text, StorageType.String, true, DisciplineTypeId.Common, GroupTypeId.Text);
            yield return new Relation(SpecTypeId.ElectricalTemperature, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.HvacTemperature, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.PipingTemperature, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.ThermalMass, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HeatGain, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.ThermalConductivity, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ThermalResistance, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Current, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalEngineering);
            yield return new Relation(SpecTypeId.DuctLiningThickness, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.DuctInsulationThickness, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            yield return new Relation(SpecTypeId.PipeInsulationThickness, StorageType.Double, true, DisciplineTypeId.Piping, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HvacFriction, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.MechanicalAirflow);
            yield return new Relation(SpecTypeId.PipingFriction, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.AngularSpeed, StorageType.Double, true, DisciplineTypeId.Hvac, new ForgeTypeId());
            // Angle here, and Slope below, have the same settings as Length: Common discipline,
            // Geometry group and false for the change flag.
            yield return new Relation(SpecTypeId.Angle, StorageType.Double, false, DisciplineTypeId.Common, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.RotationAngle, StorageType.Double, true, DisciplineTypeId.Common, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ElectricalPowerDensity, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.HvacPowerDensity, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.SpecificHeat, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.SpecificHeatOfVaporization, StorageType.Double, true, DisciplineTypeId.Energy, new ForgeTypeId());
            yield return new Relation(SpecTypeId.UnitWeight, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.Structural);
            yield return new Relation(SpecTypeId.HvacSlope, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.PipingSlope, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.Slope, StorageType.Double, false, DisciplineTypeId.Common, GroupTypeId.Geometry);
            yield return new Relation(SpecTypeId.Force, StorageType.Double, true, DisciplineTypeId.Structural, GroupTypeId.StructuralAnalysis);
            yield return new Relation(SpecTypeId.Acceleration, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.CoolingLoad, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.CoolingLoadDividedByVolume, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.CoolingLoadDividedByArea, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.ColorTemperature, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
            // Int.Integer and Number below have no group and false for the change flag, so they
            // are guessed into the empty group and cannot be changed. NumberOfPoles above also
            // uses Integer storage but stays changeable.
            yield return new Relation(SpecTypeId.Int.Integer, StorageType.Integer, false, DisciplineTypeId.Common, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ElectricalFrequency, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalEngineering);
            yield return new Relation(SpecTypeId.StructuralFrequency, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Number, StorageType.Double, false, DisciplineTypeId.Common, new ForgeTypeId());
            yield return new Relation(SpecTypeId.HvacRoughness, StorageType.Double, true, DisciplineTypeId.Hvac, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.PipingRoughness, StorageType.Double, true, DisciplineTypeId.Piping, GroupTypeId.Mechanical);
            yield return new Relation(SpecTypeId.CrackWidth, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.ElectricalPotential, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.ElectricalEngineering);
            yield return new Relation(SpecTypeId.ElectricalResistivity, StorageType.Double, true, DisciplineTypeId.Electrical, new ForgeTypeId());
            // HvacEnergy is recorded with the Energy discipline, while Energy below is recorded as
            // Structural. GuessCategory follows these arguments, not the spec names.
            yield return new Relation(SpecTypeId.HvacEnergy, StorageType.Double, true, DisciplineTypeId.Energy, GroupTypeId.EnergyAnalysis);
            yield return new Relation(SpecTypeId.Energy, StorageType.Double, true, DisciplineTypeId.Structural, new ForgeTypeId());
            yield return new Relation(SpecTypeId.Efficacy, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
            // Last record in the table. A record can be appended here, but if it repeats a spec
            // already listed above, the lookup will never find it.
            yield return new Relation(SpecTypeId.Luminance, StorageType.Double, true, DisciplineTypeId.Electrical, GroupTypeId.LightPhotometrics);
        }

        #pragma warning disable SA1401
        #pragma warning disable SA1204
        /// <summary>
        /// Immutable record of the guesses for one spec. Only GetRelations creates instances, and
        /// only members of this class read them.
        /// </summary>
        private class Relation
        {
            /// <summary>
            /// Stores the five arguments as given without validating them. Each spec is later
            /// matched exactly as it was stored here.
            /// </summary>
            public Relation(
                ForgeTypeId dataType,
                StorageType storageType,
                bool changableVaryInGroups,
                ForgeTypeId discipline,
                ForgeTypeId group)
            {
                DataType = dataType;
                StorageType = storageType;
                ChangableVaryInGroups = changableVaryInGroups;
                Discipline = discipline;
                Group = group;
            }

            /// <summary>
            /// Key compared against the caller's spec. GuessParameterGroup compares its TypeId
            /// string, while the other Guess methods call its Equals.
            /// </summary>
            public ForgeTypeId DataType { get; }
            /// <summary>
            /// Revit's own storage enum, returned unchanged by GuessStorageType, which is why it is
            /// typed as Autodesk.Revit.DB.StorageType.
            /// </summary>
            public StorageType StorageType { get; }
            /// <summary>
            /// Returned by GuessCanChangeVaryByGroup; false marks specs whose group-variation
            /// setting must stay fixed.
            /// </summary>
            public bool ChangableVaryInGroups { get; }
            /// <summary>
            /// Turned into a display label by GuessCategory through
            /// LabelUtils.GetLabelForDiscipline.
            /// </summary>
            public ForgeTypeId Discipline { get; }
            /// <summary>
            /// Returned by GuessParameterGroup; an empty ForgeTypeId here means the spec has no
            /// preferred group.
            /// </summary>
            public ForgeTypeId Group { get; }
        }
    }
}
