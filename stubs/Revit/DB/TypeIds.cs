// Stand-in of the Revit API for running the add-ins here: the ids of specs, units, parameter groups and
// disciplines (ForgeTypeId values), with the members that the add-ins use.

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Each id wraps a short fixed string such as spec:length, unlike Revit, whose ids are longer
    /// qualified strings that carry a version, so code that reads or compares TypeId text sees
    /// other values here.
    /// </summary>
    public static class SpecTypeId
    {
        public static ForgeTypeId Acceleration { get; } = new ForgeTypeId("spec:acceleration");
        public static ForgeTypeId AirFlow { get; } = new ForgeTypeId("spec:air-flow");
        public static ForgeTypeId AirFlowDensity { get; } = new ForgeTypeId("spec:air-flow-density");
        public static ForgeTypeId AirFlowDividedByCoolingLoad { get; } = new ForgeTypeId("spec:air-flow-divided-by-cooling-load");
        public static ForgeTypeId AirFlowDividedByVolume { get; } = new ForgeTypeId("spec:air-flow-divided-by-volume");
        public static ForgeTypeId Angle { get; } = new ForgeTypeId("spec:angle");
        public static ForgeTypeId AngularSpeed { get; } = new ForgeTypeId("spec:angular-speed");
        public static ForgeTypeId ApparentPower { get; } = new ForgeTypeId("spec:apparent-power");
        public static ForgeTypeId ApparentPowerDensity { get; } = new ForgeTypeId("spec:apparent-power-density");
        public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
        public static ForgeTypeId AreaDividedByCoolingLoad { get; } = new ForgeTypeId("spec:area-divided-by-cooling-load");
        public static ForgeTypeId AreaDividedByHeatingLoad { get; } = new ForgeTypeId("spec:area-divided-by-heating-load");
        public static ForgeTypeId AreaForce { get; } = new ForgeTypeId("spec:area-force");
        public static ForgeTypeId AreaForceScale { get; } = new ForgeTypeId("spec:area-force-scale");
        public static ForgeTypeId AreaSpringCoefficient { get; } = new ForgeTypeId("spec:area-spring-coefficient");
        public static ForgeTypeId BarDiameter { get; } = new ForgeTypeId("spec:bar-diameter");
        public static ForgeTypeId CableTraySize { get; } = new ForgeTypeId("spec:cable-tray-size");
        public static ForgeTypeId ColorTemperature { get; } = new ForgeTypeId("spec:color-temperature");
        public static ForgeTypeId ConduitSize { get; } = new ForgeTypeId("spec:conduit-size");
        public static ForgeTypeId CoolingLoad { get; } = new ForgeTypeId("spec:cooling-load");
        public static ForgeTypeId CoolingLoadDividedByArea { get; } = new ForgeTypeId("spec:cooling-load-divided-by-area");
        public static ForgeTypeId CoolingLoadDividedByVolume { get; } = new ForgeTypeId("spec:cooling-load-divided-by-volume");
        public static ForgeTypeId CostPerArea { get; } = new ForgeTypeId("spec:cost-per-area");
        public static ForgeTypeId CostRateEnergy { get; } = new ForgeTypeId("spec:cost-rate-energy");
        public static ForgeTypeId CostRatePower { get; } = new ForgeTypeId("spec:cost-rate-power");
        public static ForgeTypeId CrackWidth { get; } = new ForgeTypeId("spec:crack-width");
        public static ForgeTypeId CrossSection { get; } = new ForgeTypeId("spec:cross-section");
        public static ForgeTypeId Currency { get; } = new ForgeTypeId("spec:currency");
        public static ForgeTypeId Current { get; } = new ForgeTypeId("spec:current");
        public static ForgeTypeId DecimalSheetLength { get; } = new ForgeTypeId("spec:decimal-sheet-length");
        public static ForgeTypeId DemandFactor { get; } = new ForgeTypeId("spec:demand-factor");
        public static ForgeTypeId Diffusivity { get; } = new ForgeTypeId("spec:diffusivity");
        public static ForgeTypeId Displacement { get; } = new ForgeTypeId("spec:displacement");
        public static ForgeTypeId Distance { get; } = new ForgeTypeId("spec:distance");
        public static ForgeTypeId DuctInsulationThickness { get; } = new ForgeTypeId("spec:duct-insulation-thickness");
        public static ForgeTypeId DuctLiningThickness { get; } = new ForgeTypeId("spec:duct-lining-thickness");
        public static ForgeTypeId DuctSize { get; } = new ForgeTypeId("spec:duct-size");
        public static ForgeTypeId Efficacy { get; } = new ForgeTypeId("spec:efficacy");
        public static ForgeTypeId ElectricalFrequency { get; } = new ForgeTypeId("spec:electrical-frequency");
        public static ForgeTypeId ElectricalPotential { get; } = new ForgeTypeId("spec:electrical-potential");
        public static ForgeTypeId ElectricalPower { get; } = new ForgeTypeId("spec:electrical-power");
        public static ForgeTypeId ElectricalPowerDensity { get; } = new ForgeTypeId("spec:electrical-power-density");
        public static ForgeTypeId ElectricalResistivity { get; } = new ForgeTypeId("spec:electrical-resistivity");
        public static ForgeTypeId ElectricalTemperature { get; } = new ForgeTypeId("spec:electrical-temperature");
        public static ForgeTypeId ElectricalTemperatureDifference { get; } = new ForgeTypeId("spec:electrical-temperature-difference");
        public static ForgeTypeId Energy { get; } = new ForgeTypeId("spec:energy");
        public static ForgeTypeId Factor { get; } = new ForgeTypeId("spec:factor");
        public static ForgeTypeId Flow { get; } = new ForgeTypeId("spec:flow");
        public static ForgeTypeId FlowPerPower { get; } = new ForgeTypeId("spec:flow-per-power");
        public static ForgeTypeId Force { get; } = new ForgeTypeId("spec:force");
        public static ForgeTypeId ForceScale { get; } = new ForgeTypeId("spec:force-scale");
        public static ForgeTypeId HeatCapacityPerArea { get; } = new ForgeTypeId("spec:heat-capacity-per-area");
        public static ForgeTypeId HeatGain { get; } = new ForgeTypeId("spec:heat-gain");
        public static ForgeTypeId HeatTransferCoefficient { get; } = new ForgeTypeId("spec:heat-transfer-coefficient");
        public static ForgeTypeId HeatingLoad { get; } = new ForgeTypeId("spec:heating-load");
        public static ForgeTypeId HeatingLoadDividedByArea { get; } = new ForgeTypeId("spec:heating-load-divided-by-area");
        public static ForgeTypeId HeatingLoadDividedByVolume { get; } = new ForgeTypeId("spec:heating-load-divided-by-volume");
        public static ForgeTypeId HvacDensity { get; } = new ForgeTypeId("spec:hvac-density");
        public static ForgeTypeId HvacEnergy { get; } = new ForgeTypeId("spec:hvac-energy");
        public static ForgeTypeId HvacFriction { get; } = new ForgeTypeId("spec:hvac-friction");
        public static ForgeTypeId HvacMassPerTime { get; } = new ForgeTypeId("spec:hvac-mass-per-time");
        public static ForgeTypeId HvacPower { get; } = new ForgeTypeId("spec:hvac-power");
        public static ForgeTypeId HvacPowerDensity { get; } = new ForgeTypeId("spec:hvac-power-density");
        public static ForgeTypeId HvacPressure { get; } = new ForgeTypeId("spec:hvac-pressure");
        public static ForgeTypeId HvacRoughness { get; } = new ForgeTypeId("spec:hvac-roughness");
        public static ForgeTypeId HvacSlope { get; } = new ForgeTypeId("spec:hvac-slope");
        public static ForgeTypeId HvacTemperature { get; } = new ForgeTypeId("spec:hvac-temperature");
        public static ForgeTypeId HvacTemperatureDifference { get; } = new ForgeTypeId("spec:hvac-temperature-difference");
        public static ForgeTypeId HvacVelocity { get; } = new ForgeTypeId("spec:hvac-velocity");
        public static ForgeTypeId HvacViscosity { get; } = new ForgeTypeId("spec:hvac-viscosity");
        public static ForgeTypeId Illuminance { get; } = new ForgeTypeId("spec:illuminance");
        public static ForgeTypeId IsothermalMoistureCapacity { get; } = new ForgeTypeId("spec:isothermal-moisture-capacity");
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
        public static ForgeTypeId LineSpringCoefficient { get; } = new ForgeTypeId("spec:line-spring-coefficient");
        public static ForgeTypeId LinearForce { get; } = new ForgeTypeId("spec:linear-force");
        public static ForgeTypeId LinearForceScale { get; } = new ForgeTypeId("spec:linear-force-scale");
        public static ForgeTypeId LinearMoment { get; } = new ForgeTypeId("spec:linear-moment");
        public static ForgeTypeId LinearMomentScale { get; } = new ForgeTypeId("spec:linear-moment-scale");
        public static ForgeTypeId Luminance { get; } = new ForgeTypeId("spec:luminance");
        public static ForgeTypeId LuminousFlux { get; } = new ForgeTypeId("spec:luminous-flux");
        public static ForgeTypeId LuminousIntensity { get; } = new ForgeTypeId("spec:luminous-intensity");
        public static ForgeTypeId Mass { get; } = new ForgeTypeId("spec:mass");
        public static ForgeTypeId MassDensity { get; } = new ForgeTypeId("spec:mass-density");
        public static ForgeTypeId MassPerUnitArea { get; } = new ForgeTypeId("spec:mass-per-unit-area");
        public static ForgeTypeId MassPerUnitLength { get; } = new ForgeTypeId("spec:mass-per-unit-length");
        public static ForgeTypeId Moment { get; } = new ForgeTypeId("spec:moment");
        public static ForgeTypeId MomentOfInertia { get; } = new ForgeTypeId("spec:moment-of-inertia");
        public static ForgeTypeId MomentScale { get; } = new ForgeTypeId("spec:moment-scale");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("spec:number");
        public static ForgeTypeId Period { get; } = new ForgeTypeId("spec:period");
        public static ForgeTypeId Permeability { get; } = new ForgeTypeId("spec:permeability");
        public static ForgeTypeId PipeDimension { get; } = new ForgeTypeId("spec:pipe-dimension");
        public static ForgeTypeId PipeInsulationThickness { get; } = new ForgeTypeId("spec:pipe-insulation-thickness");
        public static ForgeTypeId PipeMassPerUnitLength { get; } = new ForgeTypeId("spec:pipe-mass-per-unit-length");
        public static ForgeTypeId PipeSize { get; } = new ForgeTypeId("spec:pipe-size");
        public static ForgeTypeId PipingDensity { get; } = new ForgeTypeId("spec:piping-density");
        public static ForgeTypeId PipingFriction { get; } = new ForgeTypeId("spec:piping-friction");
        public static ForgeTypeId PipingMass { get; } = new ForgeTypeId("spec:piping-mass");
        public static ForgeTypeId PipingMassPerTime { get; } = new ForgeTypeId("spec:piping-mass-per-time");
        public static ForgeTypeId PipingPressure { get; } = new ForgeTypeId("spec:piping-pressure");
        public static ForgeTypeId PipingRoughness { get; } = new ForgeTypeId("spec:piping-roughness");
        public static ForgeTypeId PipingSlope { get; } = new ForgeTypeId("spec:piping-slope");
        public static ForgeTypeId PipingTemperature { get; } = new ForgeTypeId("spec:piping-temperature");
        public static ForgeTypeId PipingTemperatureDifference { get; } = new ForgeTypeId("spec:piping-temperature-difference");
        public static ForgeTypeId PipingVelocity { get; } = new ForgeTypeId("spec:piping-velocity");
        public static ForgeTypeId PipingViscosity { get; } = new ForgeTypeId("spec:piping-viscosity");
        public static ForgeTypeId PipingVolume { get; } = new ForgeTypeId("spec:piping-volume");
        public static ForgeTypeId PointSpringCoefficient { get; } = new ForgeTypeId("spec:point-spring-coefficient");
        public static ForgeTypeId PowerPerFlow { get; } = new ForgeTypeId("spec:power-per-flow");
        public static ForgeTypeId PowerPerLength { get; } = new ForgeTypeId("spec:power-per-length");
        public static ForgeTypeId Pulsation { get; } = new ForgeTypeId("spec:pulsation");
        public static ForgeTypeId ReinforcementArea { get; } = new ForgeTypeId("spec:reinforcement-area");
        public static ForgeTypeId ReinforcementAreaPerUnitLength { get; } = new ForgeTypeId("spec:reinforcement-area-per-unit-length");
        public static ForgeTypeId ReinforcementCover { get; } = new ForgeTypeId("spec:reinforcement-cover");
        public static ForgeTypeId ReinforcementLength { get; } = new ForgeTypeId("spec:reinforcement-length");
        public static ForgeTypeId ReinforcementSpacing { get; } = new ForgeTypeId("spec:reinforcement-spacing");
        public static ForgeTypeId ReinforcementVolume { get; } = new ForgeTypeId("spec:reinforcement-volume");
        public static ForgeTypeId Rotation { get; } = new ForgeTypeId("spec:rotation");
        public static ForgeTypeId RotationAngle { get; } = new ForgeTypeId("spec:rotation-angle");
        public static ForgeTypeId RotationalLineSpringCoefficient { get; } = new ForgeTypeId("spec:rotational-line-spring-coefficient");
        public static ForgeTypeId RotationalPointSpringCoefficient { get; } = new ForgeTypeId("spec:rotational-point-spring-coefficient");
        public static ForgeTypeId SectionArea { get; } = new ForgeTypeId("spec:section-area");
        public static ForgeTypeId SectionDimension { get; } = new ForgeTypeId("spec:section-dimension");
        public static ForgeTypeId SectionModulus { get; } = new ForgeTypeId("spec:section-modulus");
        public static ForgeTypeId SectionProperty { get; } = new ForgeTypeId("spec:section-property");
        public static ForgeTypeId SheetLength { get; } = new ForgeTypeId("spec:sheet-length");
        public static ForgeTypeId SiteAngle { get; } = new ForgeTypeId("spec:site-angle");
        public static ForgeTypeId Slope { get; } = new ForgeTypeId("spec:slope");
        public static ForgeTypeId SpecificHeat { get; } = new ForgeTypeId("spec:specific-heat");
        public static ForgeTypeId SpecificHeatOfVaporization { get; } = new ForgeTypeId("spec:specific-heat-of-vaporization");
        public static ForgeTypeId Speed { get; } = new ForgeTypeId("spec:speed");
        public static ForgeTypeId Stationing { get; } = new ForgeTypeId("spec:stationing");
        public static ForgeTypeId StationingInterval { get; } = new ForgeTypeId("spec:stationing-interval");
        public static ForgeTypeId Stress { get; } = new ForgeTypeId("spec:stress");
        public static ForgeTypeId StructuralFrequency { get; } = new ForgeTypeId("spec:structural-frequency");
        public static ForgeTypeId StructuralVelocity { get; } = new ForgeTypeId("spec:structural-velocity");
        public static ForgeTypeId SurfaceAreaPerUnitLength { get; } = new ForgeTypeId("spec:surface-area-per-unit-length");
        public static ForgeTypeId ThermalConductivity { get; } = new ForgeTypeId("spec:thermal-conductivity");
        public static ForgeTypeId ThermalExpansionCoefficient { get; } = new ForgeTypeId("spec:thermal-expansion-coefficient");
        public static ForgeTypeId ThermalGradientCoefficientForMoistureCapacity { get; } = new ForgeTypeId("spec:thermal-gradient-coefficient-for-moisture-capacity");
        public static ForgeTypeId ThermalMass { get; } = new ForgeTypeId("spec:thermal-mass");
        public static ForgeTypeId ThermalResistance { get; } = new ForgeTypeId("spec:thermal-resistance");
        public static ForgeTypeId Time { get; } = new ForgeTypeId("spec:time");
        public static ForgeTypeId UnitWeight { get; } = new ForgeTypeId("spec:unit-weight");
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("spec:volume");
        public static ForgeTypeId WarpingConstant { get; } = new ForgeTypeId("spec:warping-constant");
        public static ForgeTypeId Wattage { get; } = new ForgeTypeId("spec:wattage");
        public static ForgeTypeId Weight { get; } = new ForgeTypeId("spec:weight");
        public static ForgeTypeId WeightPerUnitLength { get; } = new ForgeTypeId("spec:weight-per-unit-length");
        public static ForgeTypeId WireDiameter { get; } = new ForgeTypeId("spec:wire-diameter");

        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("spec:boolean.yes-no");
        }

        public static class Int
        {
            public static ForgeTypeId Integer { get; } = new ForgeTypeId("spec:int.integer");
            public static ForgeTypeId NumberOfPoles { get; } = new ForgeTypeId("spec:int.number-of-poles");
        }

        public static class Reference
        {
            public static ForgeTypeId FillPattern { get; } = new ForgeTypeId("spec:reference.fill-pattern");
            public static ForgeTypeId Image { get; } = new ForgeTypeId("spec:reference.image");
            public static ForgeTypeId LoadClassification { get; } = new ForgeTypeId("spec:reference.load-classification");
            public static ForgeTypeId Material { get; } = new ForgeTypeId("spec:reference.material");
        }

        public static class String
        {
            public static ForgeTypeId MultilineText { get; } = new ForgeTypeId("spec:string.multiline-text");
            public static ForgeTypeId Text { get; } = new ForgeTypeId("spec:string.text");
            public static ForgeTypeId Url { get; } = new ForgeTypeId("spec:string.url");
        }
    }

    /// <summary>
    /// Only ten units are defined here, far fewer than Revit offers.
    /// </summary>
    public static class UnitTypeId
    {
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("unit:cubic-meters");
        public static ForgeTypeId General { get; } = new ForgeTypeId("unit:general");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("unit:square-meters");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("unit:feet");
        public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("unit:square-feet");
        public static ForgeTypeId CubicFeet { get; } = new ForgeTypeId("unit:cubic-feet");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("unit:meters");
        public static ForgeTypeId Degrees { get; } = new ForgeTypeId("unit:degrees");
        public static ForgeTypeId Radians { get; } = new ForgeTypeId("unit:radians");
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId AdskModelProperties { get; } = new ForgeTypeId("group:adsk-model-properties");
        public static ForgeTypeId AnalysisResults { get; } = new ForgeTypeId("group:analysis-results");
        public static ForgeTypeId AnalyticalAlignment { get; } = new ForgeTypeId("group:analytical-alignment");
        public static ForgeTypeId AnalyticalModel { get; } = new ForgeTypeId("group:analytical-model");
        public static ForgeTypeId AnalyticalProperties { get; } = new ForgeTypeId("group:analytical-properties");
        public static ForgeTypeId Constraints { get; } = new ForgeTypeId("group:constraints");
        public static ForgeTypeId Construction { get; } = new ForgeTypeId("group:construction");
        public static ForgeTypeId CouplerArray { get; } = new ForgeTypeId("group:coupler-array");
        public static ForgeTypeId Data { get; } = new ForgeTypeId("group:data");
        public static ForgeTypeId DivisionGeometry { get; } = new ForgeTypeId("group:division-geometry");
        public static ForgeTypeId Electrical { get; } = new ForgeTypeId("group:electrical");
        public static ForgeTypeId ElectricalAnalysis { get; } = new ForgeTypeId("group:electrical-analysis");
        public static ForgeTypeId ElectricalCircuiting { get; } = new ForgeTypeId("group:electrical-circuiting");
        public static ForgeTypeId ElectricalEngineering { get; } = new ForgeTypeId("group:electrical-engineering");
        public static ForgeTypeId ElectricalLighting { get; } = new ForgeTypeId("group:electrical-lighting");
        public static ForgeTypeId ElectricalLoads { get; } = new ForgeTypeId("group:electrical-loads");
        public static ForgeTypeId EnergyAnalysis { get; } = new ForgeTypeId("group:energy-analysis");
        public static ForgeTypeId FireProtection { get; } = new ForgeTypeId("group:fire-protection");
        public static ForgeTypeId Forces { get; } = new ForgeTypeId("group:forces");
        public static ForgeTypeId General { get; } = new ForgeTypeId("group:general");
        public static ForgeTypeId Geometry { get; } = new ForgeTypeId("group:geometry");
        public static ForgeTypeId Graphics { get; } = new ForgeTypeId("group:graphics");
        public static ForgeTypeId GreenBuilding { get; } = new ForgeTypeId("group:green-building");
        public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("group:identity-data");
        public static ForgeTypeId Ifc { get; } = new ForgeTypeId("group:ifc");
        public static ForgeTypeId LifeSafety { get; } = new ForgeTypeId("group:life-safety");
        public static ForgeTypeId LightPhotometrics { get; } = new ForgeTypeId("group:light-photometrics");
        public static ForgeTypeId Materials { get; } = new ForgeTypeId("group:materials");
        public static ForgeTypeId Mechanical { get; } = new ForgeTypeId("group:mechanical");
        public static ForgeTypeId MechanicalAirflow { get; } = new ForgeTypeId("group:mechanical-airflow");
        public static ForgeTypeId MechanicalLoads { get; } = new ForgeTypeId("group:mechanical-loads");
        public static ForgeTypeId Moments { get; } = new ForgeTypeId("group:moments");
        public static ForgeTypeId OverallLegend { get; } = new ForgeTypeId("group:overall-legend");
        public static ForgeTypeId Phasing { get; } = new ForgeTypeId("group:phasing");
        public static ForgeTypeId Plumbing { get; } = new ForgeTypeId("group:plumbing");
        public static ForgeTypeId PrimaryEnd { get; } = new ForgeTypeId("group:primary-end");
        public static ForgeTypeId RebarArray { get; } = new ForgeTypeId("group:rebar-array");
        public static ForgeTypeId RebarSystemLayers { get; } = new ForgeTypeId("group:rebar-system-layers");
        public static ForgeTypeId ReleasesMemberForces { get; } = new ForgeTypeId("group:releases-member-forces");
        public static ForgeTypeId SecondaryEnd { get; } = new ForgeTypeId("group:secondary-end");
        public static ForgeTypeId SegmentsFittings { get; } = new ForgeTypeId("group:segments-fittings");
        public static ForgeTypeId SlabShapeEdit { get; } = new ForgeTypeId("group:slab-shape-edit");
        public static ForgeTypeId Structural { get; } = new ForgeTypeId("group:structural");
        public static ForgeTypeId StructuralAnalysis { get; } = new ForgeTypeId("group:structural-analysis");
        public static ForgeTypeId StructuralSectionDimensions { get; } = new ForgeTypeId("group:structural-section-dimensions");
        public static ForgeTypeId StructuralSectionGeometry { get; } = new ForgeTypeId("group:structural-section-geometry");
        public static ForgeTypeId Text { get; } = new ForgeTypeId("group:text");
        public static ForgeTypeId Title { get; } = new ForgeTypeId("group:title");
        public static ForgeTypeId ToposolidSubdivision { get; } = new ForgeTypeId("group:toposolid-subdivision");
        public static ForgeTypeId TrussFamilyBottomChord { get; } = new ForgeTypeId("group:truss-family-bottom-chord");
        public static ForgeTypeId TrussFamilyDiagWeb { get; } = new ForgeTypeId("group:truss-family-diag-web");
        public static ForgeTypeId TrussFamilyTopChord { get; } = new ForgeTypeId("group:truss-family-top-chord");
        public static ForgeTypeId TrussFamilyVertWeb { get; } = new ForgeTypeId("group:truss-family-vert-web");
        public static ForgeTypeId Visibility { get; } = new ForgeTypeId("group:visibility");
    }

    public static class DisciplineTypeId
    {
        public static ForgeTypeId Common { get; } = new ForgeTypeId("discipline:common");
        public static ForgeTypeId Electrical { get; } = new ForgeTypeId("discipline:electrical");
        public static ForgeTypeId Energy { get; } = new ForgeTypeId("discipline:energy");
        public static ForgeTypeId Hvac { get; } = new ForgeTypeId("discipline:hvac");
        public static ForgeTypeId Infrastructure { get; } = new ForgeTypeId("discipline:infrastructure");
        public static ForgeTypeId Piping { get; } = new ForgeTypeId("discipline:piping");
        public static ForgeTypeId Structural { get; } = new ForgeTypeId("discipline:structural");
    }
}
