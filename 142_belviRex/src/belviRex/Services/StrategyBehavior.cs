/*
 * Maps every StrategyType to a fixed StrategyDescriptor and answers the app's questions about a
 * strategy through that table: display names, localized descriptions and headers, which pick and
 * select controls are shown, which element kinds must be collected, and when a filter counts as
 * empty. The table is built once as a static dictionary, and the static constructor then checks
 * that every enum member has an entry with a defined group. All public methods read the table
 * through Get. Some descriptors carry an ApplyImmutableFilters delegate, which
 * SetImmutableFilterProperties runs against a strategy's or rule's source and target filters to
 * force categories and the And/Or link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Enums;
using RenbeRia.Utils;
using belviRex.Enums;
using belviRex.Models;

namespace belviRex.Services
{
    /// <summary>
    /// Центральный реестр поведения стратегий параметризации: дескриптор каждой
    /// <see cref="StrategyType"/> — имя в системе, описания, группа, заголовки и подсказки
    /// исходных и целевых элементов, видимость вариантов выбора и жёсткие фильтры.
    /// </summary>
    internal static class StrategyBehavior
    {
        /// <summary>
        /// Property values not set in an entry keep whatever StrategyDescriptor defaults to.
        /// Several entries share the same language keys: "se3"/"sp3" appear in four room-related
        /// entries, and Parts reuses "se14"/"sp14" from OneToMany. The ApplyImmutableFilters
        /// lambdas receive (source, target) filters and may run many times on the same objects.
        /// Each lambda either clears Categories before adding to them or replaces the override list
        /// outright, so running it again does not stack duplicate entries.
        /// </summary>
        private static readonly Dictionary<StrategyType, StrategyDescriptor> Descriptors = new Dictionary<StrategyType, StrategyDescriptor>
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                TargetFilterScope = ElementApplyFilterControlScope.Categories,
                SourceHeaderKey = "se8",
                SourceParameterTooltipKey = "sp8",
                TargetHeaderKey = "te4",
                TargetParameterTooltipKey = "tp4",
                SourceFilterEmptyByParametersOnly = true,
                VisiblePickSourceElementFromLink = false,
                VisiblePickTargetElement = false,
                ApplyImmutableFilters = (source, target) =>
                {
                    // The source is pinned to one category here, while the target only gets a list
                    // of allowed categories. The target's Categories and AndOr are left untouched,
                    // so they keep whatever they held before.
                    PinSingleCategory(source, BuiltInCategory.OST_StructConnections);
                    // A fresh list is built on every call, so the main filter and the pre-filter
                    // never share one list instance.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_StructConnectionPlates, BuiltInCategory.OST_StructConnectionBolts,
                        BuiltInCategory.OST_StructConnectionWelds, BuiltInCategory.OST_StructConnectionAnchors,
                        BuiltInCategory.OST_StructConnectionShearStuds, BuiltInCategory.OST_StructConnectionHoles,
                        BuiltInCategory.OST_StructConnectionProfiles, BuiltInCategory.OST_StructConnectionOthers,
                        BuiltInCategory.OST_StructConnectionModifiers
                    };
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
                    // This entry only replaces the override lists on both sides. Neither filter's
                    // Categories nor AndOr is changed here.
                    source.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_FlexPipeCurves,
                        BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_PipeAccessory,
                        BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_FlexDuctCurves,
                        BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_DuctAccessory
                    };
                    // The target side is limited to these three categories. As with the source, no
                    // category is pre-selected.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_PipeInsulations,
                        BuiltInCategory.OST_DuctInsulations,
                        BuiltInCategory.OST_DuctLinings
                    };
                }
            },
            [StrategyType.RebarInSystem] = new StrategyDescriptor
            {
                SystemName = "Rebar In System",
                Group = StrategyGroup.InElement,
                HasSourceElement = true,
                TargetFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se11",
                SourceParameterTooltipKey = "sp11",
                TargetHeaderKey = "te7",
                TargetParameterTooltipKey = "tp7",
                TargetFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // Categories is not cleared, unlike in PinSingleCategory. Any categories
                    // already chosen in this source filter therefore stay, and only the offered
                    // set is fixed.
                    source.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_AreaRein, BuiltInCategory.OST_PathRein
                    };
                    // The And link is forced even though no category is forced.
                    source.AndOr = AndOr.And;
                    // The target side, by contrast, is fully pinned to one category.
                    PinSingleCategory(target, BuiltInCategory.OST_Rebar);
                }
            },
            [StrategyType.Materials] = new StrategyDescriptor
            {
                SystemName = "Materials",
                Group = StrategyGroup.WithoutRelations,
                Scope = StrategyProcessScope.Materials,
                TargetFilterScope = ElementApplyFilterControlScope.Parameters,
                TargetHeaderKey = "te8",
                TargetParameterTooltipKey = "tp8",
                TargetFilterEmptyByParametersOnly = true,
                VisiblePickTargetElement = false,
                ApplyImmutableFilters = (_, target) =>
                {
                    // The Materials category is forced the same way as in PinSingleCategory, but
                    // SourceCategoriesOverride is not assigned, so whatever override list the
                    // target filter already had is kept.
                    target.Categories.Clear();
                    // After the Clear, this is the filter's only category.
                    target.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Materials));
                    // Set last, after the categories, matching the order used in
                    // PinSingleCategory.
                    target.AndOr = AndOr.And;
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
                    // These three categories are offered for the source side without being
                    // selected, and Categories keeps its prior contents.
                    source.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_PipingSystem, BuiltInCategory.OST_DuctSystem,
                        BuiltInCategory.OST_ElectricalCircuit
                    };
                    // Only the link is fixed for the source filter. The target filter is ignored,
                    // since the lambda discards its second argument.
                    source.AndOr = AndOr.And;
                }
            },
            [StrategyType.CurtainWallComponents] = new StrategyDescriptor
            {
                SystemName = "Curtain Wall Components",
                Group = StrategyGroup.Components,
                HasSourceElement = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se13",
                SourceParameterTooltipKey = "sp13",
                TargetHeaderKey = "te1",
                TargetParameterTooltipKey = "tp1",
                SourceFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // The wall category appears on both sides: pinned as the only source category
                    // and listed again among the allowed target categories.
                    PinSingleCategory(source, BuiltInCategory.OST_Walls);
                    // Five categories are offered for the target side, and the target's own
                    // Categories stays as it was.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_CurtainWallMullions, BuiltInCategory.OST_CurtainWallPanels,
                        BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows,
                        BuiltInCategory.OST_Walls
                    };
                }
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
            },
            [StrategyType.Parts] = new StrategyDescriptor
            {
                SystemName = "Parts",
                Group = StrategyGroup.Components,
                HasSourceElement = true,
                ReportTargetsWithoutSource = true,
                TargetFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se14",
                SourceParameterTooltipKey = "sp14",
                TargetHeaderKey = "te9",
                TargetParameterTooltipKey = "tp10",
                ApplyImmutableFilters = (_, target) => PinSingleCategory(target, BuiltInCategory.OST_Parts)
            },
            [StrategyType.InAssembly] = new StrategyDescriptor
            {
                SystemName = "In Assembly",
                Group = StrategyGroup.InElement,
                HasSourceElement = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "view",
                SourceHeaderFromCommonItems = true,
                SourceParameterTooltipKey = "sp16",
                TargetHeaderKey = "te1",
                TargetParameterTooltipKey = "tp1",
                SourceFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, _) =>
                {
                    // PinSingleCategory handles a single category, so this two-category case is
                    // written out by hand. Clearing first keeps repeated calls from adding Views
                    // and Sheets twice.
                    source.Categories.Clear();
                    // The override and the selected categories name the same two categories. Both
                    // choices are therefore fixed and already selected.
                    source.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_Views, BuiltInCategory.OST_Sheets
                    };
                    // Added in the same order as listed in the override.
                    source.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Views));
                    // Second and last selected category; the filter now holds exactly Views and
                    // Sheets.
                    source.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Sheets));
                    // Forced to And, as in every helper path that fixes Categories.
                    source.AndOr = AndOr.And;
                }
            },
            [StrategyType.StairComponents] = new StrategyDescriptor
            {
                SystemName = "Stair Components",
                Group = StrategyGroup.Components,
                HasSourceElement = true,
                ReportTargetsWithoutSource = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se16",
                SourceParameterTooltipKey = "sp17",
                TargetHeaderKey = "te10",
                TargetParameterTooltipKey = "tp11",
                SourceFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // The source is reduced to stairs alone.
                    PinSingleCategory(source, BuiltInCategory.OST_Stairs);
                    // Four stair-part categories are offered for the target side. None of them is
                    // pre-selected.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_StairsRuns, BuiltInCategory.OST_StairsLandings,
                        BuiltInCategory.OST_StairsSupports, BuiltInCategory.OST_StairsRailing
                    };
                }
            },
            [StrategyType.RoomOpenings] = new StrategyDescriptor
            {
                SystemName = "Room Openings",
                Group = StrategyGroup.Rooms,
                HasSourceElement = true,
                ReportTargetsWithoutSource = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se3",
                SourceParameterTooltipKey = "sp3",
                TargetHeaderKey = "te11",
                TargetParameterTooltipKey = "tp9",
                SourceFilterEmptyByParametersOnly = true,
                RecommendedNotProcessInDocument = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // Same source pinning as InRoom and RoomBoundaries.
                    PinSingleCategory(source, BuiltInCategory.OST_Rooms);
                    // The target side is limited to two categories, with the target's Categories
                    // left unchanged.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows
                    };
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se3",
                SourceParameterTooltipKey = "sp3",
                TargetHeaderKey = "te12",
                TargetParameterTooltipKey = "tp12",
                SourceFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // Rooms are pinned as the source here, as in the other room-group entries.
                    PinSingleCategory(source, BuiltInCategory.OST_Rooms);
                    // Three host categories are offered for the target side without being
                    // selected.
                    target.SourceCategoriesOverride = new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Ceilings
                    };
                }
            },
            [StrategyType.OnLevel] = new StrategyDescriptor
            {
                SystemName = "On Level",
                Group = StrategyGroup.LevelsAndViews,
                HasSourceElement = true,
                ReportTargetsWithoutSource = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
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
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                TargetFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se19",
                SourceParameterTooltipKey = "sp20",
                TargetHeaderKey = "te7",
                TargetParameterTooltipKey = "tp7",
                SourceFilterEmptyByParametersOnly = true,
                TargetFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // Both sides are pinned, each to one category. That is why this entry sets
                    // both empty-by-parameters flags.
                    PinSingleCategory(source, BuiltInCategory.OST_Coupler);
                    // Pinning the target repeats the same pattern used for RebarInSystem's target.
                    PinSingleCategory(target, BuiltInCategory.OST_Rebar);
                }
            },
            [StrategyType.LevelViews] = new StrategyDescriptor
            {
                SystemName = "Level Views",
                Group = StrategyGroup.LevelsAndViews,
                HasSourceElement = true,
                SourceFilterScope = ElementApplyFilterControlScope.Parameters,
                TargetFilterScope = ElementApplyFilterControlScope.Parameters,
                SourceHeaderKey = "se18",
                SourceParameterTooltipKey = "sp19",
                TargetHeaderKey = "view",
                TargetHeaderFromCommonItems = true,
                TargetParameterTooltipKey = "tp13",
                SourceFilterEmptyByParametersOnly = true,
                TargetFilterEmptyByParametersOnly = true,
                ApplyImmutableFilters = (source, target) =>
                {
                    // Each side is reduced to a single category. The target header is taken from
                    // common items.
                    PinSingleCategory(source, BuiltInCategory.OST_Levels);
                    // The target is pinned to views only; ViewSpecific adds sheets as well.
                    PinSingleCategory(target, BuiltInCategory.OST_Views);
                }
            }
        };

        /// <summary>
        /// Field initializers run before this body, so Descriptors is already filled when these
        /// checks run. An exception thrown here surfaces as a TypeInitializationException on the
        /// first use of StrategyBehavior, and the class stays unusable for the rest of the process.
        /// </summary>
        static StrategyBehavior()
        {
            // Enum.GetValues lists only the named members, so these checks cover exactly the
            // declared strategies.
            foreach (StrategyType strategyType in Enum.GetValues(typeof(StrategyType)))
            {
                // Fails at startup when a new StrategyType member has no dictionary entry. Without
                // this check the gap would show up later as the ArgumentOutOfRangeException in
                // Get.
                if (!Descriptors.ContainsKey(strategyType))
                    throw new InvalidOperationException($"No {nameof(StrategyDescriptor)} for {nameof(StrategyType)}.{strategyType}");
                // Rejects a descriptor whose Group is not a named StrategyGroup member, for
                // example a value cast from an unlisted integer.
                if (!Enum.IsDefined(typeof(StrategyGroup), Descriptors[strategyType].Group))
                    throw new InvalidOperationException($"No {nameof(StrategyGroup)} for {nameof(StrategyType)}.{strategyType}");
            }
        }

        /// <summary>
        /// Prefixes the enum's integer value. For a member whose value is 5 and whose SystemName is
        /// "In Host", the result is "5. In Host".
        /// </summary>
        public static string GetSystemName(StrategyType strategyType) => $"{(int)strategyType}. {Get(strategyType).SystemName}";

        /// <summary>
        /// Returns the same name without the numeric prefix.
        /// </summary>
        public static string GetPlainName(StrategyType strategyType) => Get(strategyType).SystemName;

        /// <summary>
        /// The key is built from the integer value: a member with value 5 reads key "ssd5". No
        /// descriptor field is involved here, so the key format is the only link to the language
        /// data.
        /// </summary>
        public static string GetShortDescription(StrategyType strategyType) =>
            ModPlusAPI.Language.GetItem($"ssd{(int)strategyType}");

        /// <summary>
        /// Same numbering as the short description, under the "sld" prefix.
        /// </summary>
        public static string GetLongDescription(StrategyType strategyType) =>
            ModPlusAPI.Language.GetItem($"sld{(int)strategyType}");

        /// <summary>
        /// Reads the Group field that the static constructor has already checked to be a defined
        /// StrategyGroup value.
        /// </summary>
        public static StrategyGroup GetGroup(StrategyType strategyType) => Get(strategyType).Group;

        /// <summary>
        /// Group names and descriptions are keyed by the group's integer value with prefix "sg", so
        /// group 2 reads "sg2".
        /// </summary>
        public static string GetGroupName(StrategyGroup strategyGroup) =>
            ModPlusAPI.Language.GetItem($"sg{(int)strategyGroup}");

        /// <summary>
        /// Uses the "sgd" prefix with the same numbering as GetGroupName.
        /// </summary>
        public static string GetGroupDescription(StrategyGroup strategyGroup) =>
            ModPlusAPI.Language.GetItem($"sgd{(int)strategyGroup}");

        /// <summary>
        /// Strategies in the WithoutRelations group never set this flag in the table above. Every
        /// other entry sets it to true.
        /// </summary>
        public static bool HasSourceElement(StrategyType strategyType) => Get(strategyType).HasSourceElement;

        /// <summary>
        /// Only the ManyToMany entry sets this flag in the table.
        /// </summary>
        public static bool SupportsKeyJoin(StrategyType strategyType) => Get(strategyType).SupportsKeyJoin;

        /// <summary>
        /// Entries that don't set SourceFilterScope return the descriptor's default.
        /// </summary>
        public static ElementApplyFilterControlScope GetSourceElementFilterScope(StrategyType strategyType) =>
            Get(strategyType).SourceFilterScope;

        /// <summary>
        /// Only RebarInSystem, Materials, Parts, RebarCouplers and LevelViews set a target scope of
        /// Parameters, and ConnectionSubElements sets Categories.
        /// </summary>
        public static ElementApplyFilterControlScope GetTargetElementFilterScope(StrategyType strategyType) =>
            Get(strategyType).TargetFilterScope;

        /// <summary>
        /// Returns an empty string rather than a lookup result when no key is set. The key is
        /// resolved from common items or per-module items depending on the descriptor flag.
        /// </summary>
        public static string GetSourceHeader(StrategyType strategyType)
        {
            StrategyDescriptor descriptor = Get(strategyType);
            // Guards the lookup, so a strategy with no source key yields an empty header instead
            // of a lookup on an empty key.
            if (string.IsNullOrEmpty(descriptor.SourceHeaderKey))
                return string.Empty;
            // Only ViewSpecific sets SourceHeaderFromCommonItems. Its "view" key is looked up in
            // common items, not per-module items.
            return descriptor.SourceHeaderFromCommonItems
                ? ModPlusAPI.Language.GetCommonItem(descriptor.SourceHeaderKey)
                : ModPlusAPI.Language.GetItem(descriptor.SourceHeaderKey);
        }

        /// <summary>
        /// Unlike the headers, tooltips always use per-module items; Resolve maps a missing key to
        /// an empty string.
        /// </summary>
        public static string GetSourceParameterToolTip(StrategyType strategyType) =>
            Resolve(Get(strategyType).SourceParameterTooltipKey);

        /// <summary>
        /// Mirrors GetSourceHeader for the target side, using the target key and flag.
        /// </summary>
        public static string GetTargetHeader(StrategyType strategyType)
        {
            // The descriptor is fetched once and reused for both the key check and the flag check.
            StrategyDescriptor descriptor = Get(strategyType);
            // Every entry in the table sets a target header key. This guard only matters for
            // entries that omit it.
            if (string.IsNullOrEmpty(descriptor.TargetHeaderKey))
                return string.Empty;
            // LevelViews is the only entry that reads its target header from common items.
            return descriptor.TargetHeaderFromCommonItems
                ? ModPlusAPI.Language.GetCommonItem(descriptor.TargetHeaderKey)
                : ModPlusAPI.Language.GetItem(descriptor.TargetHeaderKey);
        }

        /// <summary>
        /// Goes through Resolve, so an unset key gives an empty string.
        /// </summary>
        public static string GetTargetParameterToolTip(StrategyType strategyType) =>
            Resolve(Get(strategyType).TargetParameterTooltipKey);

        /// <summary>
        /// True if any strategy's scope is anything other than Types, so Materials-scoped
        /// strategies count too. Any on an empty sequence gives false, so no strategies means no
        /// collection at all.
        /// </summary>
        public static bool NeedCollectInstances(IEnumerable<StrategyType> strategyTypes) =>
            strategyTypes.Any(t => Get(t).Scope != StrategyProcessScope.Types);

        /// <summary>
        /// True as soon as one strategy has Types scope, such as the Types entry. An empty sequence
        /// returns false.
        /// </summary>
        public static bool NeedCollectTypes(IEnumerable<StrategyType> strategyTypes) =>
            strategyTypes.Any(t => Get(t).Scope == StrategyProcessScope.Types);

        /// <summary>
        /// Only strategies with Materials scope, such as the Materials entry, make this true. A
        /// mixed list like {Self, Materials} makes both this and NeedCollectInstances true.
        /// </summary>
        public static bool NeedCollectMaterials(IEnumerable<StrategyType> strategyTypes) =>
            strategyTypes.Any(t => Get(t).Scope == StrategyProcessScope.Materials);

        /// <summary>
        /// Returns the descriptor's scope, or its default for entries that don't set one.
        /// </summary>
        public static StrategyProcessScope GetProcessScope(StrategyType strategyType) => Get(strategyType).Scope;

        /// <summary>
        /// Explicitly true only for OneToMany and explicitly false for ManyToMany; other entries
        /// keep the default.
        /// </summary>
        public static bool IsEnabledPickSourceElement(StrategyType strategyType) =>
            Get(strategyType).EnabledPickSourceElement;

        /// <summary>
        /// Set for InHost, InRoom, InSpace, InMass, InSolid, SolidTouch and RoomOpenings.
        /// </summary>
        public static bool IsRecommendedNotProcessInDocument(StrategyType strategyType) =>
            Get(strategyType).RecommendedNotProcessInDocument;

        /// <summary>
        /// Every entry that sets this flag also has HasSourceElement set.
        /// </summary>
        public static bool IsReportTargetsWithoutSource(StrategyType strategyType) =>
            Get(strategyType).ReportTargetsWithoutSource;

        /// <summary>
        /// NestedFamilies and InMEPSystem set this to false; all others keep the default.
        /// </summary>
        public static bool IsVisiblePickSourceElement(StrategyType strategyType) =>
            Get(strategyType).VisiblePickSourceElement;

        /// <summary>
        /// Turned off for InGroup, ConnectionSubElements, NestedFamilies, InMEPSystem and
        /// InAssembly.
        /// </summary>
        public static bool IsVisiblePickSourceElementFromLink(StrategyType strategyType) =>
            Get(strategyType).VisiblePickSourceElementFromLink;

        /// <summary>
        /// Types, ConnectionSubElements and Materials set this to false.
        /// </summary>
        public static bool IsVisiblePickTargetElement(StrategyType strategyType) =>
            Get(strategyType).VisiblePickTargetElement;

        /// <summary>
        /// Unlike the other visibility getters, this one combines two flags.
        /// </summary>
        public static bool IsVisiblePickTargetElementFromLink(StrategyType strategyType)
        {
            // One lookup serves both flags below.
            StrategyDescriptor descriptor = Get(strategyType);
            // Requires a source element as well. Self, Families, Types and Materials therefore
            // always return false here, whatever their link flag says.
            return descriptor.VisiblePickTargetElementFromLink && descriptor.HasSourceElement;
        }

        /// <summary>
        /// Only InMEPSystem sets this flag to true.
        /// </summary>
        public static bool IsVisibleSelectSystem(StrategyType strategyType) => Get(strategyType).VisibleSelectSystem;

        /// <summary>
        /// Derived from scope rather than a separate flag, so it matches NeedCollectMaterials for a
        /// single strategy.
        /// </summary>
        public static bool IsVisibleSelectMaterial(StrategyType strategyType) =>
            Get(strategyType).Scope == StrategyProcessScope.Materials;

        /// <summary>
        /// Derived from scope rather than a separate flag, so it matches NeedCollectTypes for a
        /// single strategy.
        /// </summary>
        public static bool IsVisibleSelectType(StrategyType strategyType) =>
            Get(strategyType).Scope == StrategyProcessScope.Types;

        /// <summary>
        /// Выставляет обе пары (основная и предварительная) фильтров стратегии жёсткими фильтрами —
        /// критерии, которые в редакторе не меняются: категории к выбору и элементам, связь И/ИЛИ.
        /// </summary>
        public static void SetImmutableFilterProperties(Strategy strategy)
        {
            // May be null; WithoutRelations entries other than Materials, and several
            // related-element entries, define no delegate.
            var apply = Get(strategy.StrategyType).ApplyImmutableFilters;
            // Strategies without fixed filters leave all four filters untouched.
            if (apply == null)
                return;

            // The main source and target filters are fixed first.
            apply(strategy.SourceElementFilter, strategy.TargetElementFilter);
            // The pre-filter pair gets the same treatment. Because each lambda builds new lists,
            // the two pairs end up with equal but separate override lists.
            apply(strategy.SourceElementPreFilter, strategy.TargetElementPreFilter);
        }

        /// <summary>
        /// Rule variant: a rule carries only one filter pair, so the delegate runs once.
        /// </summary>
        public static void SetImmutableFilterProperties(StrategyType strategyType, Rule rule)
        {
            // The null-conditional call skips strategies without a delegate, matching the early
            // return in the Strategy overload.
            Get(strategyType).ApplyImmutableFilters?.Invoke(rule.SourceElementFilter, rule.TargetElementFilter);
        }

        /// <summary>
        /// Decides whether the user has set anything in a source filter. For entries whose source
        /// categories are fixed, only equality parameters are counted.
        /// </summary>
        public static bool IsEmptySourceFilter(StrategyType strategyType, ElementApplyFilter sourceElementFilter)
        {
            // Every entry that sets SourceFilterEmptyByParametersOnly also fixes its source
            // categories in ApplyImmutableFilters, so those forced categories play no part in this
            // result. Otherwise the filter's own IsEmpty decides.
            return Get(strategyType).SourceFilterEmptyByParametersOnly
                ? !sourceElementFilter.EqualityParameters.Any()
                : sourceElementFilter.IsEmpty();
        }

        /// <summary>
        /// Target counterpart of IsEmptySourceFilter.
        /// </summary>
        public static bool IsEmptyTargetFilter(StrategyType strategyType, ElementApplyFilter targetElementFilter)
        {
            // Set for RebarInSystem, Materials, RebarCouplers and LevelViews. Each of these fixes
            // its target categories, so only equality parameters count.
            return Get(strategyType).TargetFilterEmptyByParametersOnly
                ? !targetElementFilter.EqualityParameters.Any()
                : targetElementFilter.IsEmpty();
        }

        /// <summary>
        /// The single lookup used by every public method.
        /// </summary>
        private static StrategyDescriptor Get(StrategyType strategyType)
        {
            // After the static constructor's checks, this throws only for StrategyType values
            // outside the named members, such as an integer cast to the enum.
            if (!Descriptors.TryGetValue(strategyType, out StrategyDescriptor descriptor))
                throw new ArgumentOutOfRangeException(nameof(strategyType), strategyType, null);
            // The descriptor instance is shared by all callers, not copied.
            return descriptor;
        }

        /// <summary>
        /// Used for tooltips only. Null and empty keys both map to an empty string without a
        /// lookup.
        /// </summary>
        private static string Resolve(string languageKey) =>
            string.IsNullOrEmpty(languageKey) ? string.Empty : ModPlusAPI.Language.GetItem(languageKey);

        /// <summary>
        /// Прибивает фильтр к одной категории: задаёт «категории к выбору», выбирает её в настройках
        /// и сбрасывает связь фильтров в И (assembly/room/space/mass/…).
        /// </summary>
        private static void PinSingleCategory(ElementApplyFilter filter, BuiltInCategory category)
        {
            // Clearing first makes repeated calls idempotent: after any number of calls the filter
            // holds exactly one category.
            filter.Categories.Clear();
            // The same category goes into the override list and into Categories, so the only
            // offered category is also the selected one.
            filter.SourceCategoriesOverride = new List<BuiltInCategory> { category };
            // Wraps the built-in category in RevitBuiltInCategory, which is the element type
            // Categories holds.
            filter.Categories.Add(new RevitBuiltInCategory(category));
            // Forces the And link, as the ViewSpecific and Materials lambdas do after fixing their
            // categories.
            filter.AndOr = AndOr.And;
        }
    }
}
