/*
 * Captures a configuration's Guid id and one strategy check state for each of its strategies, in
 * strategy order; the parameterless constructor only creates the empty list, which the copying
 * constructor then fills.
 */
using System;
using System.Collections.Generic;

namespace belviRex.Models.CheckState
{
    public class ConfigurationCheckState
    {
        public ConfigurationCheckState()
        {
            StrategyCheckStates = new List<StrategyCheckState>();
        }
        
        public ConfigurationCheckState(Configuration configuration) : this()
        {
            Id = configuration.Id;
            foreach (var strategy in configuration.Strategies)
            {
                StrategyCheckStates.Add(new StrategyCheckState(strategy));
            }
        }
        
        public Guid Id { get; set; }
        public List<StrategyCheckState> StrategyCheckStates { get; set; }
    }
}
