/*
 * Pairs a strategy with its list label: the strategy's own name, or when that is empty, the given
 * number and the type name, as in "3. " followed by the type name.
 */
namespace belviRex.View
{
    using ModPlusAPI;
    using Models;

    internal class StrategyListItem
    {
        public StrategyListItem(Strategy strategy, int number)
        {
            Strategy = strategy;
            DisplayName = string.IsNullOrEmpty(strategy.Name)
                ? $"{number}. {strategy.Definition.StrategyTypeName}"
                : strategy.Name;
        }

        public Strategy Strategy { get; }

        public string DisplayName { get; }
    }
}
