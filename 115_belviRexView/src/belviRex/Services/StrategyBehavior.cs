/*
 * Holds one fixed descriptor per StrategyType and answers every question the UI and the processing
 * code ask about a strategy from that table. A descriptor carries a display name, a group,
 * language keys for headers and tooltips, flags for button visibility and for reporting, a
 * processing scope, and an optional delegate that pins categories onto a source and a target
 * filter. The static constructor checks that each StrategyType member has an entry with a named
 * group before any method can run. Most public methods call the private Get, then return one
 * descriptor field, combine two fields, or turn a key into text through Language.
 * SetImmutableFilterProperties runs the pinning delegate on a strategy's filters, and
 * IsEmptySourceFilter and IsEmptyTargetFilter use per-strategy flags to decide what counts as an
 * empty filter.
 */
namespace belviRex.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Enums;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using Models;

/// <summary>
/// Single source of truth about Strategy behavior
/// </summary>
internal static class StrategyBehavior
{
    /// <summary>
    /// The lookup table behind every public method: Get returns these same descriptor instances
    /// rather than copies. The indexer-style initializer means a duplicated key would quietly
    /// replace the earlier entry instead of throwing, so each StrategyType must appear exactly
    /// once. Several strategies share language keys (for example "te1"/"tp1" for the target side),
    /// so editing one shared resource changes the text for all of them. Each ApplyImmutableFilters
    /// delegate takes (source, target) filters in that order and uses a discard for the side it
    /// leaves alone.
    /// </summary>
    private static readonly Dictionary<StrategyType, StrategyDescriptor> Descriptors = new()
    {
        [StrategyType.Self] = new StrategyDescriptor
        {
            SystemName = "Self",
            Group = StrategyGroup.WithoutRelations,
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1"
        },

        [StrategyType.OnlyFamilies] = new StrategyDescriptor
        {
            SystemName = "Families",
            Group = StrategyGroup.WithoutRelations,
            TargetHeaderKey = "te2",
            TargetParameterTooltipKey = "tp2"
        },

        [StrategyType.Types] = new StrategyDescriptor
        {
            SystemName = "Types",
            Group = StrategyGroup.WithoutRelations,
            Scope = StrategyProcessScope.Types,
            TargetHeaderKey = "te3",
            TargetParameterTooltipKey = "tp3",
            VisiblePickTargetElement = false
        },

        [StrategyType.InHost] = new StrategyDescriptor
        {
            SystemName = "In Host",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceHeaderKey = "se1",
            SourceParameterTooltipKey = "sp1",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            RecommendedNotProcessInDocument = true,
            ApplyImmutableFilters = (source, _) => source.ShowHostObjectsCategories = true
        },

        [StrategyType.InGroup] = new StrategyDescriptor
        {
            SystemName = "In Group",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se2",
            SourceParameterTooltipKey = "sp2",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            VisiblePickSourceElementFromLink = false,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_IOSModelGroups)
        },

        [StrategyType.InRoom] = new StrategyDescriptor
        {
            SystemName = "In Room",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se3",
            SourceParameterTooltipKey = "sp3",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            RecommendedNotProcessInDocument = true,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_Rooms)
        },

        [StrategyType.InSpace] = new StrategyDescriptor
        {
            SystemName = "In Space",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se4",
            SourceParameterTooltipKey = "sp4",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            RecommendedNotProcessInDocument = true,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_MEPSpaces)
        },

        [StrategyType.InMass] = new StrategyDescriptor
        {
            SystemName = "In Mass",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se5",
            SourceParameterTooltipKey = "sp5",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            RecommendedNotProcessInDocument = true,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_Mass)
        },

        [StrategyType.InSolid] = new StrategyDescriptor
        {
            SystemName = "In Solid",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceHeaderKey = "se6",
            SourceParameterTooltipKey = "sp6",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            RecommendedNotProcessInDocument = true
        },

        [StrategyType.SolidTouch] = new StrategyDescriptor
        {
            SystemName = "Solid Touch",
            Group = StrategyGroup.Adjacent,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceHeaderKey = "se7",
            SourceParameterTooltipKey = "sp7",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            RecommendedNotProcessInDocument = true
        },

        [StrategyType.RoomBoundaries] = new StrategyDescriptor
        {
            SystemName = "Room Boundaries",
            Group = StrategyGroup.Rooms,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se3",
            SourceParameterTooltipKey = "sp3",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_Rooms)
        },

        [StrategyType.ConnectionSubElements] = new StrategyDescriptor
        {
            SystemName = "Connection SubElements",
            Group = StrategyGroup.Components,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyForbidden,
            SourceHeaderKey = "se8",
            SourceParameterTooltipKey = "sp8",
            TargetHeaderKey = "te4",
            TargetParameterTooltipKey = "tp4",
            SourceFilterEmptyByParametersOnly = true,
            VisiblePickSourceElementFromLink = false,
            VisiblePickTargetElement = false,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source side is reduced to the single structural-connections category. The
                // target side is not pinned: only its override list is replaced below, so its
                // Categories and AndOr stay as they were before this delegate ran.
                PinSingleCategory(source, BuiltInCategory.OST_StructConnections);
                // Nine connection sub-element categories become the target override. Assigning a
                // new collection replaces any earlier list, so running this delegate more than
                // once leaves the same nine entries.
                target.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_StructConnectionPlates,
                    BuiltInCategory.OST_StructConnectionBolts,
                    BuiltInCategory.OST_StructConnectionAnchors,
                    BuiltInCategory.OST_StructConnectionHoles,
                    BuiltInCategory.OST_StructConnectionWelds,
                    BuiltInCategory.OST_StructConnectionShearStuds,
                    BuiltInCategory.OST_StructConnectionOthers,
                    BuiltInCategory.OST_StructConnectionProfiles,
                    BuiltInCategory.OST_StructConnectionModifiers
                ];
            }
        },

        [StrategyType.NestedFamilies] = new StrategyDescriptor
        {
            SystemName = "NestedFamilies",
            Group = StrategyGroup.Components,
            HasSourceElement = true,
            SourceHeaderKey = "se9",
            SourceParameterTooltipKey = "sp9",
            TargetHeaderKey = "te5",
            TargetParameterTooltipKey = "tp5",
            VisiblePickSourceElement = false,
            VisiblePickSourceElementFromLink = false,
            VisiblePickTargetElementFromLink = false
        },

        [StrategyType.MepInsulation] = new StrategyDescriptor
        {
            SystemName = "MEP Insulation",
            Group = StrategyGroup.Adjacent,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceHeaderKey = "se10",
            SourceParameterTooltipKey = "sp10",
            TargetHeaderKey = "te6",
            TargetParameterTooltipKey = "tp6",
            ApplyImmutableFilters = (source, target) =>
            {
                // Both sides are restricted only through SourceCategoriesOverride; neither
                // filter's Categories nor AndOr is touched here. The source list holds eight
                // categories: pipe and flex-pipe curves, pipe fittings and accessories, then the
                // same four for ducts.
                source.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_PipeCurves,
                    BuiltInCategory.OST_FlexPipeCurves,
                    BuiltInCategory.OST_PipeFitting,
                    BuiltInCategory.OST_PipeAccessory,
                    BuiltInCategory.OST_DuctCurves,
                    BuiltInCategory.OST_FlexDuctCurves,
                    BuiltInCategory.OST_DuctFitting,
                    BuiltInCategory.OST_DuctAccessory
                ];
                // The target override holds three categories: pipe insulation, duct insulation and
                // duct lining.
                target.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_PipeInsulations,
                    BuiltInCategory.OST_DuctInsulations,
                    BuiltInCategory.OST_DuctLinings
                ];
            }
        },

        [StrategyType.RebarInSystem] = new StrategyDescriptor
        {
            SystemName = "Rebar In System",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se11",
            SourceParameterTooltipKey = "sp11",
            TargetHeaderKey = "te7",
            TargetParameterTooltipKey = "tp7",
            TargetFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source gets a two-category override of area and path reinforcement, but its
                // Categories collection is neither cleared nor filled here. That differs from
                // PinSingleCategory, which also rewrites Categories.
                source.SourceCategoriesOverride = [BuiltInCategory.OST_AreaRein, BuiltInCategory.OST_PathRein];
                // AndOr is set on the source even though Categories was not rewritten, so this
                // value applies alongside whatever categories the filter already holds.
                source.AndOr = AndOr.OrAfterThis;
                // The target is fully pinned to the rebar category through the shared helper.
                PinSingleCategory(target, BuiltInCategory.OST_Rebar);
            }
        },

        [StrategyType.Materials] = new StrategyDescriptor
        {
            SystemName = "Materials",
            Group = StrategyGroup.WithoutRelations,
            Scope = StrategyProcessScope.Materials,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            TargetHeaderKey = "te8",
            TargetParameterTooltipKey = "tp8",
            TargetFilterEmptyByParametersOnly = true,
            VisiblePickTargetElement = false,
            ApplyImmutableFilters = (_, target) =>
            {
                // Only the target is changed here. Clearing first keeps repeated calls from piling
                // up several material entries.
                target.Categories.Clear();
                // A single materials category is added. SourceCategoriesOverride is not assigned
                // in this delegate, so it keeps whatever value it had.
                target.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Materials));
                // The same AndOr value that PinSingleCategory sets, applied by hand to the target.
                target.AndOr = AndOr.OrAfterThis;
            }
        },

        [StrategyType.InMEPSystem] = new StrategyDescriptor
        {
            SystemName = "In MEP System",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceHeaderKey = "se12",
            SourceParameterTooltipKey = "sp12",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            VisiblePickSourceElement = false,
            VisiblePickSourceElementFromLink = false,
            VisiblePickTargetElementFromLink = false,
            VisibleSelectSystem = true,
            ApplyImmutableFilters = (source, _) =>
            {
                // The source is limited through the override to three system-like categories:
                // piping systems, duct systems and electrical circuits. Its Categories collection
                // is left untouched.
                source.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_PipingSystem,
                    BuiltInCategory.OST_DuctSystem,
                    BuiltInCategory.OST_ElectricalCircuit
                ];
                // AndOr is set on the source even though only the override list changed above.
                source.AndOr = AndOr.OrAfterThis;
            }
        },

        [StrategyType.CurtainWallComponents] = new StrategyDescriptor
        {
            SystemName = "Curtain Wall Components",
            Group = StrategyGroup.Components,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se13",
            SourceParameterTooltipKey = "sp13",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // Walls is pinned on the source and also appears in the target override list
                // below. A wall can therefore be a source here and still match the target filter's
                // category list.
                PinSingleCategory(source, BuiltInCategory.OST_Walls);
                // Five target categories: mullions, panels, doors, windows and walls.
                target.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_CurtainWallMullions,
                    BuiltInCategory.OST_CurtainWallPanels,
                    BuiltInCategory.OST_Doors,
                    BuiltInCategory.OST_Windows,
                    BuiltInCategory.OST_Walls
                ];
            }
        },

        [StrategyType.StairComponents] = new StrategyDescriptor
        {
            SystemName = "Stair Components",
            Group = StrategyGroup.Components,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se16",
            SourceParameterTooltipKey = "sp17",
            TargetHeaderKey = "te10",
            TargetParameterTooltipKey = "tp11",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source is pinned to the stairs category. The target is restricted only by
                // the override list that follows.
                PinSingleCategory(source, BuiltInCategory.OST_Stairs);
                // Four stair component categories: landings, runs, supports and railings.
                target.SourceCategoriesOverride =
                [
                    BuiltInCategory.OST_StairsLandings,
                    BuiltInCategory.OST_StairsRuns,
                    BuiltInCategory.OST_StairsSupports,
                    BuiltInCategory.OST_StairsRailing
                ];
            }
        },

        [StrategyType.RoomOpenings] = new StrategyDescriptor
        {
            SystemName = "Room Openings",
            Group = StrategyGroup.Rooms,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se3",
            SourceParameterTooltipKey = "sp3",
            TargetHeaderKey = "te11",
            TargetParameterTooltipKey = "tp9",
            SourceFilterEmptyByParametersOnly = true,
            RecommendedNotProcessInDocument = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source is pinned to rooms, as in the other room-based entries that share the
                // "se3"/"sp3" keys.
                PinSingleCategory(source, BuiltInCategory.OST_Rooms);
                // The target override is limited to doors and windows, and the target's Categories
                // stays as it was.
                target.SourceCategoriesOverride = [BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows];
            }
        },

        [StrategyType.ManyToMany] = new StrategyDescriptor
        {
            SystemName = "Many To Many",
            Group = StrategyGroup.ArbitraryRelation,
            HasSourceElement = true,
            SupportsKeyJoin = true,
            SourceHeaderKey = "se17",
            SourceParameterTooltipKey = "sp18",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            EnabledPickSourceElement = false
        },

        [StrategyType.RoomFinishing] = new StrategyDescriptor
        {
            SystemName = "Room Finishing",
            Group = StrategyGroup.Rooms,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se3",
            SourceParameterTooltipKey = "sp3",
            TargetHeaderKey = "te12",
            TargetParameterTooltipKey = "tp12",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source is again pinned to rooms.
                PinSingleCategory(source, BuiltInCategory.OST_Rooms);
                // Three target categories: walls, floors and ceilings. Only the override is set,
                // so the target's Categories and AndOr keep their values.
                target.SourceCategoriesOverride = [BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Ceilings];
            }
        },

        [StrategyType.OnLevel] = new StrategyDescriptor
        {
            SystemName = "On Level",
            Group = StrategyGroup.LevelsAndViews,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se18",
            SourceParameterTooltipKey = "sp19",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_Levels)
        },

        [StrategyType.RebarCouplers] = new StrategyDescriptor
        {
            SystemName = "Rebar Couplers",
            Group = StrategyGroup.Adjacent,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se19",
            SourceParameterTooltipKey = "sp20",
            TargetHeaderKey = "te7",
            TargetParameterTooltipKey = "tp7",
            SourceFilterEmptyByParametersOnly = true,
            TargetFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // Both sides are fully pinned here, which matches this entry setting the
                // OnlyAllowed scope and EmptyByParametersOnly flags for both source and target.
                PinSingleCategory(source, BuiltInCategory.OST_Coupler);
                // The target is pinned to rebar, the same category RebarInSystem pins on its
                // target.
                PinSingleCategory(target, BuiltInCategory.OST_Rebar);
            }
        },

        [StrategyType.LevelViews] = new StrategyDescriptor
        {
            SystemName = "Level Views",
            Group = StrategyGroup.LevelsAndViews,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se18",
            SourceParameterTooltipKey = "sp19",
            TargetHeaderKey = "view",
            TargetHeaderFromCommonItems = true,
            TargetParameterTooltipKey = "tp13",
            SourceFilterEmptyByParametersOnly = true,
            TargetFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, target) =>
            {
                // The source is pinned to levels, and the target below is pinned to views. This is
                // one of two entries that also takes its target header from the common language
                // items.
                PinSingleCategory(source, BuiltInCategory.OST_Levels);
                // Pinning the target to views mirrors the descriptor's TargetHeaderFromCommonItems
                // and its "view" key.
                PinSingleCategory(target, BuiltInCategory.OST_Views);
            }
        },

        [StrategyType.InAssembly] = new StrategyDescriptor
        {
            SystemName = "In Assembly",
            Group = StrategyGroup.InElement,
            HasSourceElement = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se15",
            SourceParameterTooltipKey = "sp15",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            VisiblePickSourceElementFromLink = false,
            ApplyImmutableFilters = (source, _) => PinSingleCategory(source, BuiltInCategory.OST_Assemblies)
        },

        [StrategyType.ViewSpecific] = new StrategyDescriptor
        {
            SystemName = "ViewSpecific",
            Group = StrategyGroup.LevelsAndViews,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            SourceFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "view",
            SourceHeaderFromCommonItems = true,
            SourceParameterTooltipKey = "sp16",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            SourceFilterEmptyByParametersOnly = true,
            ApplyImmutableFilters = (source, _) =>
            {
                // PinSingleCategory is written out by hand here because it only accepts one
                // category and this source needs two. Clearing first keeps repeated calls from
                // duplicating entries.
                source.Categories.Clear();
                // The override lists views and sheets in the same order as the two Add calls
                // below, so the override and Categories stay in step.
                source.SourceCategoriesOverride = [BuiltInCategory.OST_Views, BuiltInCategory.OST_Sheets];
                // Views is added first.
                source.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Views));
                // Sheets is added second; after this call the source holds exactly these two
                // categories.
                source.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Sheets));
                // AndOr is set last, in the same order of steps as PinSingleCategory.
                source.AndOr = AndOr.OrAfterThis;
            }
        },

        [StrategyType.Parts] = new StrategyDescriptor
        {
            SystemName = "Parts",
            Group = StrategyGroup.Components,
            HasSourceElement = true,
            ReportTargetsWithoutSource = true,
            TargetFilterScope = ElementApplyFilterControlScope.OnlyAllowed,
            SourceHeaderKey = "se14",
            SourceParameterTooltipKey = "sp14",
            TargetHeaderKey = "te9",
            TargetParameterTooltipKey = "tp10",
            ApplyImmutableFilters = (_, target) => PinSingleCategory(target, BuiltInCategory.OST_Parts)
        },

        [StrategyType.OneToMany] = new StrategyDescriptor
        {
            SystemName = "One To Many",
            Group = StrategyGroup.ArbitraryRelation,
            HasSourceElement = true,
            SourceHeaderKey = "se14",
            SourceParameterTooltipKey = "sp14",
            TargetHeaderKey = "te1",
            TargetParameterTooltipKey = "tp1",
            EnabledPickSourceElement = true
        }
    };

    /// <summary>
    /// Runs once, before the first use of any member. An exception here surfaces to callers as a
    /// TypeInitializationException, and every later access to the class fails in the same way.
    /// </summary>
    static StrategyBehavior()
    {
        // Iterates the declared members of StrategyType, so a new enum member added without a
        // descriptor is caught the first time the class is used rather than when that strategy is
        // picked.
        foreach (var strategyType in Enum.GetValues(typeof(StrategyType)).Cast<StrategyType>())
        {
            // A missing entry would otherwise only show up as ArgumentOutOfRangeException from
            // Get, and only when that strategy is first queried.
            if (!Descriptors.ContainsKey(strategyType))
                throw new InvalidOperationException($"No {nameof(StrategyDescriptor)} for {nameof(StrategyType)}.{strategyType}");

            // Rejects a Group value that isn't a named StrategyGroup member. Such a value would
            // still format into an "sg{n}"/"sgd{n}" key in GetGroupName and GetGroupDescription,
            // but for a group that doesn't exist.
            if (!Enum.IsDefined(typeof(StrategyGroup), Descriptors[strategyType].Group))
                throw new InvalidOperationException($"No {nameof(StrategyGroup)} for {nameof(StrategyType)}.{strategyType}");
        }
    }

    /// <summary>
    /// Get strategy with name for UI
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetSystemName(StrategyType strategyType) =>
        $"{(int)strategyType}. {Get(strategyType).SystemName}";

    /// <summary>
    /// Get strategy system name
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetPlainName(StrategyType strategyType) => Get(strategyType).SystemName;

    /// <summary>
    /// Get short strategy description
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetShortDescription(StrategyType strategyType) =>
        Language.GetItem($"ssd{(int)strategyType}");

    /// <summary>
    /// Get long strategy description
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetLongDescription(StrategyType strategyType) =>
        Language.GetItem($"sld{(int)strategyType}");

    /// <summary>
    /// Gets the strategy group
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="StrategyGroup"/></returns>
    public static StrategyGroup GetGroup(StrategyType strategyType) => Get(strategyType).Group;

    /// <summary>
    /// Gets the strategy group display name
    /// </summary>
    /// <param name="strategyGroup"><see cref="StrategyGroup"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetGroupName(StrategyGroup strategyGroup) => Language.GetItem($"sg{(int)strategyGroup}");

    /// <summary>
    /// Gets the strategy group tooltip
    /// </summary>
    /// <param name="strategyGroup"><see cref="StrategyGroup"/></param>
    /// <returns><see cref="string"/></returns>
    public static string GetGroupDescription(StrategyGroup strategyGroup) => Language.GetItem($"sgd{(int)strategyGroup}");

    /// <summary>
    /// Determines whether the strategy has source element
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="bool"/></returns>
    public static bool HasSourceElement(StrategyType strategyType) => Get(strategyType).HasSourceElement;

    /// <summary>
    /// Determines whether the strategy supports key (join) matching without source element
    /// </summary>
    /// <param name="strategyType"><see cref="StrategyType"/></param>
    /// <returns><see cref="bool"/></returns>
    public static bool SupportsKeyJoin(StrategyType strategyType) => Get(strategyType).SupportsKeyJoin;

    /// <summary>
    /// Gets the visibility scope of the source element filter fields
    /// </summary>
    public static ElementApplyFilterControlScope GetSourceElementFilterScope(StrategyType strategyType) =>
        Get(strategyType).SourceFilterScope;

    /// <summary>
    /// Gets the visibility scope of the target element filter fields
    /// </summary>
    public static ElementApplyFilterControlScope GetTargetElementFilterScope(StrategyType strategyType) =>
        Get(strategyType).TargetFilterScope;

    /// <summary>
    /// Source header display text for UI
    /// </summary>
    public static string GetSourceHeader(StrategyType strategyType)
    {
        // Get throws ArgumentOutOfRangeException for a value that isn't in the table.
        var descriptor = Get(strategyType);

        // An unset or empty key returns an empty header without asking Language for it.
        if (string.IsNullOrEmpty(descriptor.SourceHeaderKey))
            return string.Empty;

        // Picks the common resource set or the module's own items. Among the entries above, only
        // ViewSpecific sets SourceHeaderFromCommonItems, with its "view" key.
        return descriptor.SourceHeaderFromCommonItems
            ? Language.GetCommonItem(descriptor.SourceHeaderKey)
            : Language.GetItem(descriptor.SourceHeaderKey);
    }

    /// <summary>
    /// Tooltip for the source element parameter control (there is a source element)
    /// </summary>
    public static string GetSourceParameterToolTip(StrategyType strategyType) =>
        Resolve(Get(strategyType).SourceParameterTooltipKey);

    /// <summary>
    /// Target header display text for UI
    /// </summary>
    public static string GetTargetHeader(StrategyType strategyType)
    {
        // Follows the same steps as GetSourceHeader, but for the target side.
        var descriptor = Get(strategyType);

        // An empty or null key short-circuits to string.Empty.
        if (string.IsNullOrEmpty(descriptor.TargetHeaderKey))
            return string.Empty;

        // Among the entries above, only LevelViews sets TargetHeaderFromCommonItems, so its "view"
        // key is read from the common items and every other target key from the module's own
        // items.
        return descriptor.TargetHeaderFromCommonItems
            ? Language.GetCommonItem(descriptor.TargetHeaderKey)
            : Language.GetItem(descriptor.TargetHeaderKey);
    }

    /// <summary>
    /// Tooltip for the target element parameter control (there is a source element)
    /// </summary>
    public static string GetTargetParameterToolTip(StrategyType strategyType) =>
        Resolve(Get(strategyType).TargetParameterTooltipKey);

    /// <summary>
    /// Does the document need to be scanned for regular instances
    /// </summary>
    public static bool NeedCollectInstances(IEnumerable<StrategyType> strategyTypes) =>
        strategyTypes.Any(t => Get(t).Scope != StrategyProcessScope.Types);

    /// <summary>
    /// Does the document need to be scanned for types
    /// </summary>
    public static bool NeedCollectTypes(IEnumerable<StrategyType> strategyTypes) =>
        strategyTypes.Any(t => Get(t).Scope == StrategyProcessScope.Types);

    /// <summary>
    /// Does the document need to be scanned for materials
    /// </summary>
    public static bool NeedCollectMaterials(IEnumerable<StrategyType> strategyTypes) =>
        strategyTypes.Any(t => Get(t).Scope == StrategyProcessScope.Materials);

    /// <summary>
    /// The scope in which the strategy works: element instances, types, materials
    /// </summary>
    public static StrategyProcessScope GetProcessScope(StrategyType strategyType) => Get(strategyType).Scope;

    /// <summary>
    /// Determines whether it is allowed to pick a source element
    /// </summary>
    public static bool IsEnabledPickSourceElement(StrategyType strategyType) =>
        Get(strategyType).EnabledPickSourceElement;

    /// <summary>
    /// Recommended not to process elements in the document
    /// </summary>
    public static bool IsRecommendedNotProcessInDocument(StrategyType strategyType) =>
        Get(strategyType).RecommendedNotProcessInDocument;

    /// <summary>
    /// Determines whether it is necessary to include elements not included in the assignment of a relationship in the report
    /// </summary>
    public static bool IsReportTargetsWithoutSource(StrategyType strategyType) =>
        Get(strategyType).ReportTargetsWithoutSource;

    /// <summary>
    /// Determines whether the PickSourceElement button is visible to the User
    /// </summary>
    public static bool IsVisiblePickSourceElement(StrategyType strategyType) =>
        Get(strategyType).VisiblePickSourceElement;

    /// <summary>
    /// Determines whether the PickSourceElementFromLink button is visible to the User
    /// </summary>
    public static bool IsVisiblePickSourceElementFromLink(StrategyType strategyType) =>
        Get(strategyType).VisiblePickSourceElementFromLink;

    /// <summary>
    /// Determines whether the PickTargetElement button is visible to the User
    /// </summary>
    public static bool IsVisiblePickTargetElement(StrategyType strategyType) =>
        Get(strategyType).VisiblePickTargetElement;

    /// <summary>
    /// Determines whether the PickTargetElementFromLink button is visible to the User
    /// </summary>
    public static bool IsVisiblePickTargetElementFromLink(StrategyType strategyType)
    {
        // One descriptor lookup serves both flags tested below.
        var descriptor = Get(strategyType);

        // Both flags must be true. A strategy whose descriptor doesn't have HasSourceElement set
        // gets false here, whatever its VisiblePickTargetElementFromLink value.
        return descriptor.VisiblePickTargetElementFromLink && descriptor.HasSourceElement;
    }

    /// <summary>
    /// Read straight from VisibleSelectSystem, which only the InMEPSystem entry sets among those
    /// above.
    /// </summary>
    public static bool IsVisibleSelectSystem(StrategyType strategyType) =>
        Get(strategyType).VisibleSelectSystem;

    /// <summary>
    /// Derived from Scope instead of a separate flag. Among the entries above, only Materials has
    /// the Materials scope, so only it gets true here.
    /// </summary>
    public static bool IsVisibleSelectMaterial(StrategyType strategyType) =>
        Get(strategyType).Scope == StrategyProcessScope.Materials;

    /// <summary>
    /// Also derived from Scope. Only the Types entry declares the Types scope, so only it returns
    /// true.
    /// </summary>
    public static bool IsVisibleSelectType(StrategyType strategyType) =>
        Get(strategyType).Scope == StrategyProcessScope.Types;

    /// <summary>
    /// Pinned filter categories for the specified strategy
    /// </summary>
    public static void SetImmutableFilterProperties(Strategy strategy)
    {
        // The delegate is read from the shared descriptor. The same instance is applied to both
        // filter pairs below.
        var applier = Get(strategy.StrategyType).ApplyImmutableFilters;

        // When the descriptor holds no delegate, every filter of the strategy is left exactly as
        // it was.
        if (applier == null) return;

        // The first argument is always the source filter and the second the target filter,
        // matching the (source, target) order the delegates in the table expect.
        applier(strategy.SourceElementFilter, strategy.TargetElementFilter);
        // The pre-filters get the same pinned categories as the main filters, so both pairs end up
        // in the same category state. Each delegate in the table either clears before adding or
        // replaces whole lists, so running it again gives the same result instead of duplicates.
        applier(strategy.SourceElementPreFilter, strategy.TargetElementPreFilter);
    }

    /// <summary>
    /// Pinned filter categories for the specified strategy
    /// </summary>
    public static void SetImmutableFilterProperties(StrategyType strategyType, Rule rule) =>
        Get(strategyType).ApplyImmutableFilters?.Invoke(rule.SourceElementFilter, rule.TargetElementFilter);

    /// <summary>
    /// Determines whether the source filter is empty for the specified strategy
    /// </summary>
    public static bool IsEmptySourceFilter(StrategyType strategyType, ElementApplyFilter sourceElementFilter) =>
        Get(strategyType).SourceFilterEmptyByParametersOnly
            ? !sourceElementFilter.EqualityParameters.Any()
            : sourceElementFilter.IsEmpty();

    /// <summary>
    /// Determines whether the target filter is empty for the specified strategy
    /// </summary>
    public static bool IsEmptyTargetFilter(StrategyType strategyType, ElementApplyFilter targetElementFilter) =>
        Get(strategyType).TargetFilterEmptyByParametersOnly
            ? !targetElementFilter.EqualityParameters.Any()
            : targetElementFilter.IsEmpty();

    /// <summary>
    /// The lookup behind every public query.
    /// </summary>
    private static StrategyDescriptor Get(StrategyType strategyType)
    {
        // All named members are guaranteed to be present by the static constructor. This branch is
        // therefore reached only for a numeric value cast to StrategyType that isn't a declared
        // member, for example (StrategyType)999.
        if (!Descriptors.TryGetValue(strategyType, out var descriptor))
            throw new ArgumentOutOfRangeException(nameof(strategyType), strategyType, null);

        // Returns the shared instance held in the table, not a copy.
        return descriptor;
    }

    /// <summary>
    /// Used for tooltips. A null or empty key yields an empty string instead of a call to
    /// Language.GetItem.
    /// </summary>
    private static string Resolve(string languageKey) =>
        string.IsNullOrEmpty(languageKey) ? string.Empty : Language.GetItem(languageKey);

    /// <summary>
    /// Makes a filter accept exactly one category. Every shown call passes a Revit BuiltInCategory,
    /// which is also wrapped as a RevitBuiltInCategory for the Categories collection.
    /// </summary>
    private static void PinSingleCategory(ElementApplyFilter filter, BuiltInCategory category)
    {
        // Clearing first is what makes repeated calls safe to run: after any number of calls the
        // filter holds one category, not several copies of it.
        filter.Categories.Clear();
        // The override becomes a one-element collection, replacing any earlier list.
        filter.SourceCategoriesOverride = [category];
        // Categories now holds the same single category as the override, for example just
        // OST_Rooms for the room-based strategies.
        filter.Categories.Add(new RevitBuiltInCategory(category));
        // AndOr is set last, after both category collections are in place.
        filter.AndOr = AndOr.OrAfterThis;
    }
}
