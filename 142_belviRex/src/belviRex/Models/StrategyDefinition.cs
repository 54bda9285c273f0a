/*
 * Captures how one strategy type is presented in the UI. The constructor asks StrategyBehavior for
 * the name, description, filter scopes and column headers once and keeps the answers in get-only
 * properties. Clone is a shallow memberwise copy, which holds only string, bool and scope values.
 */
using ModPlusAPI.Abstractions;
using belviRex.Enums;
using belviRex.Services;
using MpsLanguage = ModPlusAPI.Language;

namespace belviRex.Models
{
    public class StrategyDefinition : ICloneable<StrategyDefinition>
    {
        public StrategyDefinition(StrategyType strategyType)
        {
            StrategyTypeName = StrategyBehavior.GetSystemName(strategyType);
            Description = StrategyBehavior.GetLongDescription(strategyType);
            IsVisibleSourceElementFilterColumn = StrategyBehavior.HasSourceElement(strategyType);
            SourceElementApplyFilterControlScope = StrategyBehavior.GetSourceElementFilterScope(strategyType);
            TargetElementApplyFilterControlScope = StrategyBehavior.GetTargetElementFilterScope(strategyType);
            SourceElementFilterHeader = StrategyBehavior.GetSourceHeader(strategyType);
            TargetElementFilterHeader = StrategyBehavior.GetTargetHeader(strategyType);
            // The match key column and the target group key column are never both visible:
            // whichever way SupportsKeyJoin answers, exactly one of them is shown.
            IsVisibleMatchKeyColumn = StrategyBehavior.SupportsKeyJoin(strategyType);
            IsVisibleTargetGroupKeyColumn = !StrategyBehavior.SupportsKeyJoin(strategyType);
            MatchKeyHeader = MpsLanguage.GetItem("t184");
            // The group key header is the localized "t183" item, a colon and a space, then the
            // same target header as TargetElementFilterHeader.
            TargetGroupKeyHeader = MpsLanguage.GetItem("t183") + ": " +
                StrategyBehavior.GetTargetHeader(strategyType);
            IsEnabledPickSourceElement = StrategyBehavior.IsEnabledPickSourceElement(strategyType);
        }

        public string StrategyTypeName { get; }

        public string Description { get; }

        public bool IsVisibleSourceElementFilterColumn { get; }

        public RenbeRia.Enums.ElementApplyFilterControlScope SourceElementApplyFilterControlScope { get; }

        public RenbeRia.Enums.ElementApplyFilterControlScope TargetElementApplyFilterControlScope { get; }

        public string SourceElementFilterHeader { get; }

        public string TargetElementFilterHeader { get; }

        public bool IsVisibleMatchKeyColumn { get; }

        public bool IsVisibleTargetGroupKeyColumn { get; }

        public string MatchKeyHeader { get; }

        public string TargetGroupKeyHeader { get; }

        public bool IsEnabledPickSourceElement { get; }

        public StrategyDefinition Clone() => (StrategyDefinition)MemberwiseClone();
    }
}
