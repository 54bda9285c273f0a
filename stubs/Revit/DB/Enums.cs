// Stand-in of the Revit API for running the add-ins here: the enumerations of Autodesk.Revit.DB, with the values
// that the add-ins use.

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Declares the Revit DB enumerations as plain enums whose members, apart from ConnectorType,
    /// are numbered from zero in the order written, so wherever that order differs from Revit's,
    /// casts to int, ordering comparisons and default values differ from Revit as well.
    /// </summary>
    public enum ACADVersion
    {
        R2007,
        R2010,
        R2013,
        R2018
    }

    public enum BooleanOperationsType
    {
        Difference,
        Union,
        Intersect
    }

    public enum BoxPlacement
    {
        TopLeft
    }

    public enum BuiltInParameterGroup
    {
        PG_DATA
    }

    public enum CategoryType
    {
        AnalyticalModel,
        Annotation,
        Internal,
        Invalid,
        Model
    }

    public enum CellType
    {
        CombinedParameter,
        Parameter,
        ParameterText
    }

    public enum CheckoutStatus
    {
        OwnedByNobody,
        OwnedByOtherUser
    }

    public enum ColorDepthType
    {
        BlackLine,
        Color,
        GrayScale
    }

    public enum ConnectorProfileType
    {
        Invalid,
        Oval,
        Rectangular,
        Round
    }

    /// <summary>Flags, as the add-ins test them with &amp;.</summary>
    public enum ConnectorType
    {
        End = 1,
        Curve = 2,
        Reference = 4
    }

    public enum DWFImageFormat
    {
        Lossless,
        Lossy
    }

    public enum DWFImageQuality
    {
        High,
        Low,
        Medium
    }

    public enum DimensionStyleType
    {
        Linear,
        SpotElevation
    }

    public enum DisplayStyle
    {
        ShadingWithEdges
    }

    public enum DisplayUnit
    {
        IMPERIAL,
        METRIC
    }

    public enum Domain
    {
        DomainCableTrayConduit,
        DomainElectrical,
        DomainHvac,
        DomainPiping
    }

    public enum DuplicateTypeAction
    {
        Abort,
        UseDestinationTypes
    }

    public enum ElementOnPhaseStatus
    {
        Future,
        Past,
        Demolished,
        Existing,
        New,
        Temporary
    }

    public enum ElementTypeGroup
    {
        AreaReinforcementType,
        FloorType,
        LinearDimensionType,
        RebarBarType,
        WallType
    }

    public enum ExportPaperFormat
    {
        ANSI_A,
        ANSI_B,
        ANSI_C,
        ANSI_D,
        ANSI_E,
        ARCH_A,
        ARCH_B,
        ARCH_C,
        ARCH_D,
        ARCH_E,
        ARCH_E1,
        ARCH_E2,
        ARCH_E3,
        ISO_A0,
        ISO_A1,
        ISO_A2,
        ISO_A3,
        ISO_A4,
        ISO_B1,
        ISO_B2,
        ISO_B3,
        ISO_B4
    }

    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithCommit,
        ProceedWithRollBack
    }

    public enum FailureResolutionType
    {
        DeleteElements,
        DetachAndPlace,
        DetachElements
    }

    /// <summary>In the order of gravity, as the comparisons of severities need.</summary>
    public enum FailureSeverity
    {
        None,
        Warning,
        Error,
        DocumentCorruption
    }

    public enum FamilyInstanceReferenceType
    {
        CenterFrontBack,
        CenterLeftRight
    }

    public enum FamilyPlacementType
    {
        OneLevelBasedHosted,
        WorkPlaneBased
    }

    public enum FamilySizeTableErrorType
    {
        CannotOpenFile,
        CannotSetParameter,
        InvalidColumnDataType,
        InvalidFileFormat,
        InvalidHeaderRow,
        InvalidUnknown,
        TableDoesNotExist
    }

    public enum FillPatternTarget
    {
        Drafting,
        Model
    }

    public enum GraphicsStyleType
    {
        Cut,
        Projection
    }

    public enum HiddenLineViewsType
    {
        RasterProcessing,
        VectorProcessing
    }

    public enum HorizontalAlignmentStyle
    {
        Center,
        Left,
        Right
    }

    public enum HorizontalTextAlignment
    {
        Center,
        Left,
        Right
    }

    public enum ImageTypeSource
    {
        Import,
        Link
    }

    public enum ImportColorMode
    {
        Inverted
    }

    public enum ImportPlacement
    {
        Centered,
        Origin,
        Shared,
        Site
    }

    public enum ImportUnit
    {
        Default
    }

    public enum LeaderEndCondition
    {
        Free
    }

    public enum LinePatternSegmentType
    {
        Dash,
        Dot,
        Space
    }

    public enum LinkedFileStatus
    {
        Loaded,
        NotFound
    }

    public enum MaterialFunctionAssignment
    {
        Finish1,
        Finish2,
        Insulation,
        Membrane,
        None,
        StructuralDeck,
        Structure,
        Substrate
    }

    public enum PageOrientationType
    {
        Portrait
    }

    public enum PaperPlacementType
    {
        Margins
    }

    public enum ParameterType
    {
        Acceleration,
        Angle,
        Area,
        AreaForce,
        AreaForcePerLength,
        BarDiameter,
        ColorTemperature,
        CrackWidth,
        Currency,
        DisplacementDeflection,
        ElectricalApparentPower,
        ElectricalCableTraySize,
        ElectricalConduitSize,
        ElectricalCurrent,
        ElectricalDemandFactor,
        ElectricalEfficacy,
        ElectricalFrequency,
        ElectricalIlluminance,
        ElectricalLuminance,
        ElectricalLuminousFlux,
        ElectricalLuminousIntensity,
        ElectricalPotential,
        ElectricalPower,
        ElectricalPowerDensity,
        ElectricalResistivity,
        ElectricalTemperature,
        ElectricalTemperatureDifference,
        ElectricalWattage,
        Energy,
        FamilyType,
        FixtureUnit,
        Force,
        ForceLengthPerAngle,
        ForcePerLength,
        HVACAirflow,
        HVACAirflowDensity,
        HVACAirflowDividedByCoolingLoad,
        HVACAirflowDividedByVolume,
        HVACAreaDividedByCoolingLoad,
        HVACAreaDividedByHeatingLoad,
        HVACCoefficientOfHeatTransfer,
        HVACCoolingLoad,
        HVACCoolingLoadDividedByArea,
        HVACCoolingLoadDividedByVolume,
        HVACCrossSection,
        HVACDensity,
        HVACDuctInsulationThickness,
        HVACDuctLiningThickness,
        HVACDuctSize,
        HVACEnergy,
        HVACFactor,
        HVACFriction,
        HVACHeatGain,
        HVACHeatingLoad,
        HVACHeatingLoadDividedByArea,
        HVACHeatingLoadDividedByVolume,
        HVACPermeability,
        HVACPower,
        HVACPowerDensity,
        HVACPressure,
        HVACRoughness,
        HVACSlope,
        HVACSpecificHeat,
        HVACSpecificHeatOfVaporization,
        HVACTemperature,
        HVACTemperatureDifference,
        HVACThermalConductivity,
        HVACThermalMass,
        HVACThermalResistance,
        HVACVelocity,
        HVACViscosity,
        Image,
        Integer,
        Invalid,
        Length,
        LinearForce,
        LinearForceLengthPerAngle,
        LinearForcePerLength,
        LinearMoment,
        LoadClassification,
        Mass,
        MassDensity,
        MassPerUnitArea,
        MassPerUnitLength,
        Material,
        Moment,
        MomentOfInertia,
        MultilineText,
        Number,
        NumberOfPoles,
        Period,
        PipeDimension,
        PipeInsulationThickness,
        PipeMass,
        PipeMassPerUnitLength,
        PipeSize,
        PipingDensity,
        PipingFlow,
        PipingFriction,
        PipingPressure,
        PipingRoughness,
        PipingSlope,
        PipingTemperature,
        PipingTemperatureDifference,
        PipingVelocity,
        PipingViscosity,
        PipingVolume,
        Pulsation,
        ReinforcementArea,
        ReinforcementAreaPerUnitLength,
        ReinforcementCover,
        ReinforcementLength,
        ReinforcementSpacing,
        ReinforcementVolume,
        Rotation,
        SectionArea,
        SectionDimension,
        SectionModulus,
        SectionProperty,
        Slope,
        Speed,
        Stress,
        StructuralFrequency,
        StructuralVelocity,
        SurfaceArea,
        Text,
        ThermalExpansion,
        TimeInterval,
        URL,
        UnitWeight,
        Volume,
        WarpingConstant,
        Weight,
        WeightPerUnitLength,
        WireSize,
        YesNo
    }

    public enum PartType
    {
        SpudAdjustable,
        SpudPerpendicular,
        TapAdjustable,
        TapPerpendicular,
        Tee,
        Undefined,
        Union
    }

    public enum PhaseStatusPresentation
    {
        DontShow,
        ShowByCategory,
        ShowOverriden
    }

    public enum PlanViewPlane
    {
        BottomClipPlane,
        CutPlane,
        TopClipPlane,
        ViewDepthPlane
    }

    public enum PrintRange
    {
        Current,
        Select
    }

    public enum RasterQualityType
    {
        High,
        Low,
        Medium,
        Presentation
    }

    public enum RoutingPreferenceRuleGroupType
    {
        Junctions
    }

    public enum ScheduleFieldType
    {
        ElementType,
        Instance,
        MaterialQuantity
    }

    public enum ScheduleFilterType
    {
        BeginsWith,
        Contains,
        Equal,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        NotBeginsWith,
        NotContains,
        NotEqual
    }

    public enum SectionType
    {
        Body,
        Header
    }

    public enum SetComparisonResult
    {
        Disjoint,
        Equal,
        Overlap,
        Subset,
        Superset
    }

    public enum SolidCurveIntersectionMode
    {
        CurveSegmentsInside,
        CurveSegmentsOutside
    }

    public enum SpatialElementBoundaryLocation
    {
        Center,
        Finish
    }

    public enum SpatialElementType
    {
        Room
    }

    /// <summary>
    /// Here default(StorageType) and the value 0 are Double, while in Revit 0 is None, so an unset
    /// storage type reads as Double in this stub; the int values of the other members differ from
    /// Revit's too.
    /// </summary>
    public enum StorageType
    {
        Double,
        ElementId,
        Integer,
        None,
        String
    }

    public enum StripedRowPattern
    {
        FirstRow,
        SecondRow
    }

    public enum TagOrientation
    {
        Horizontal
    }

    public enum TemporaryViewMode
    {
        TemporaryHideIsolate,
        TemporaryViewProperties
    }

    public enum TextElementBackground
    {
        TBGR_OPAQUE,
        TBGR_TRANSPARENT
    }

    /// <summary>
    /// Here default(TransactionStatus) and the value 0 are Committed, while in Revit 0 is
    /// Uninitialized, so a status that was never set reads as committed in this stub.
    /// </summary>
    public enum TransactionStatus
    {
        Committed,
        Error,
        RolledBack,
        Started,
        Uninitialized
    }

    public enum UnitSystem
    {
        Imperial,
        Metric
    }

    public enum VerticalAlignmentStyle
    {
        Bottom,
        Middle,
        Top
    }

    public enum VerticalTextAlignment
    {
        Bottom,
        Middle,
        Top
    }

    /// <summary>
    /// Members take 0 to 3 in the order written, so Coarse is 0 and Fine sorts below Medium here,
    /// unlike Revit, where Undefined is 0 and Coarse, Medium and Fine rise in that order.
    /// </summary>
    public enum ViewDetailLevel
    {
        Coarse,
        Fine,
        Medium,
        Undefined
    }

    public enum ViewDuplicateOption
    {
        AsDependent,
        Duplicate,
        WithDetailing
    }

    public enum ViewFamily
    {
        Drafting,
        Elevation,
        FloorPlan,
        Section,
        ThreeDimensional
    }

    /// <summary>
    /// AreaPlan is 0 here, while Revit gives Undefined the value 0 and FloorPlan the value 1 among
    /// its fixed values, so casts between ViewType and int do not match Revit.
    /// </summary>
    public enum ViewType
    {
        AreaPlan,
        CeilingPlan,
        ColumnSchedule,
        CostReport,
        Detail,
        DraftingView,
        DrawingSheet,
        Elevation,
        EngineeringPlan,
        FloorPlan,
        Legend,
        LoadsReport,
        PanelSchedule,
        PresureLossReport,
        ProjectBrowser,
        Rendering,
        Report,
        Schedule,
        Section,
        SystemBrowser,
        SystemsAnalysisReport,
        ThreeD,
        Undefined,
        Walkthrough
    }

    public enum ViewportRotation
    {
        None,
        Clockwise,
        Counterclockwise
    }

    public enum WallKind
    {
        Curtain,
        Basic,
        Stacked
    }

    public enum WallLocationLine
    {
        FinishFaceInterior,
        WallCenterline
    }

    public enum WorksetConfigurationOption
    {
        OpenAllWorksets,
        OpenLastViewed,
        CloseAllWorksets
    }

    public enum WorksetKind
    {
        UserWorkset
    }

    public enum WorksetVisibility
    {
        Hidden,
        UseGlobalSetting,
        Visible
    }

    public enum ZoomType
    {
        Zoom
    }

    public enum ShellLayerType
    {
        Interior,
        Exterior
    }
}
