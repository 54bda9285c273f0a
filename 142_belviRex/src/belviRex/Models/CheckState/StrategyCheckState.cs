/*
 * Snapshots a strategy's Guid id, its IsChecked flag and one rule check state for each of its
 * rules, in rule order, forming the level between configuration and rule snapshots.
 */
using System;
using System.Collections.Generic;

namespace belviRex.Models.CheckState
{
    public class StrategyCheckState
    {
        public StrategyCheckState()
        {
            RuleCheckStates = new List<RuleCheckState>();
        }
        
        public StrategyCheckState(Strategy strategy) : this()
        {
            Id = strategy.Id;
            IsChecked = strategy.IsChecked;
            foreach (var rule in strategy.Rules)
            {
                RuleCheckStates.Add(new RuleCheckState(rule));
            }
        }
        
        public Guid Id { get; set; }
        
        public bool IsChecked { get; set; }

        public List<RuleCheckState> RuleCheckStates { get; set; }
    }
}
