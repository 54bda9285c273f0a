/*
 * Holds the settings for one strategy: its system name, group and processing scope, the labels and
 * scopes of its source and target filter controls, which pick controls show, and an optional
 * callback that takes two element filters. Only the properties below with initializers have
 * non-default starting values.
 */
using System;
using RenbeRia.Utils;
using belviRex.Enums;
using RenbeRia.Enums;

namespace belviRex.Services;

internal sealed class StrategyDescriptor
{
    public string SystemName { get; set; }
    public StrategyGroup Group { get; set; }
    /// <summary>
    /// Starts at Instances unless the creator sets another scope.
    /// </summary>
    public StrategyProcessScope Scope { get; set; } = StrategyProcessScope.Instances;

    public bool HasSourceElement { get; set; }
    public bool SupportsKeyJoin { get; set; }
    public string SourceHeaderKey { get; set; }
    public bool SourceHeaderFromCommonItems { get; set; }
    public string SourceParameterTooltipKey { get; set; }
    /// <summary>
    /// Defaults to the whole filter (categories and parameters) unless a narrower scope is set.
    /// </summary>
    public ElementApplyFilterControlScope SourceFilterScope { get; set; } = ElementApplyFilterControlScope.CategoriesAndParameters;

    public string TargetHeaderKey { get; set; }
    public bool TargetHeaderFromCommonItems { get; set; }
    public string TargetParameterTooltipKey { get; set; }
    /// <summary>
    /// Same default as the source side, so both filters cover categories and parameters until
    /// narrowed.
    /// </summary>
    public ElementApplyFilterControlScope TargetFilterScope { get; set; } = ElementApplyFilterControlScope.CategoriesAndParameters;

    public bool SourceFilterEmptyByParametersOnly { get; set; }
    public bool TargetFilterEmptyByParametersOnly { get; set; }
    public bool RecommendedNotProcessInDocument { get; set; }
    public bool ReportTargetsWithoutSource { get; set; }

    public bool VisibleSelectSystem { get; set; }

    /// <summary>
    /// The pick controls start visible, while the enabled flag starts false.
    /// </summary>
    public bool VisiblePickSourceElement { get; set; } = true;
    public bool VisiblePickSourceElementFromLink { get; set; } = true;
    public bool EnabledPickSourceElement { get; set; }

    public bool VisiblePickTargetElement { get; set; } = true;
    public bool VisiblePickTargetElementFromLink { get; set; } = true;

    /// <summary>
    /// No initializer, so this stays null until assigned.
    /// </summary>
    public Action<ElementApplyFilter, ElementApplyFilter> ApplyImmutableFilters { get; set; }
}
