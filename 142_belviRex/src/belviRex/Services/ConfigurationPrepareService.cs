/*
 * Normalises a configuration before processing. Strategies and the configuration with an empty
 * Guid get a new one, legacy match keys are migrated and filter properties are fixed per strategy
 * type. Categories whose source no longer resolves to a Revit category are removed. Prepare hands
 * each strategy to PrepareStrategy, which passes the strategy's four filters and each rule's
 * source and target filters to RemoveInvalidCategories. Each removal goes to the process log and,
 * when a ResultService is given, into it as a warning.
 */
using System;
using belviRex.Models;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace belviRex.Services
{
    /// <summary>
    /// Prepare configuration before processing
    /// </summary>
    internal static class ConfigurationPrepareService
    {
        /// <summary>
        /// Configuration preparation main method 
        /// </summary>
        /// <param name="configuration"><see cref="Configuration"/></param>
        /// <param name="resultService"><see cref="ResultService"/></param>
        public static void Prepare(Configuration configuration, ResultService resultService = null)
        {
            // An empty Guid counts as unassigned; an existing id is kept.
            if (configuration.Id == Guid.Empty)
                configuration.Id = Guid.NewGuid();

            foreach (var strategy in configuration.Strategies)
            {
                PrepareStrategy(configuration, strategy, resultService);
            }
        }
        
        /// <summary>
        /// Prepare strategy before processing
        /// </summary>
        /// <param name="configuration"><see cref="Configuration"/></param>
        /// <param name="strategy"><see cref="Strategy"/></param>
        /// <param name="resultService"><see cref="ResultService"/></param>
        public static void PrepareStrategy(Configuration configuration, Strategy strategy, ResultService resultService)
        {
            if (strategy.Id == Guid.Empty)
                strategy.Id = Guid.NewGuid();

            strategy.MigrateLegacyMatchKeys();
            StrategyBehavior.SetImmutableFilterProperties(strategy);

            // Source filters report with msg30 and target filters with msg31, for both the main
            // filters and the pre-filters.
            RemoveInvalidCategories(strategy.SourceElementFilter, configuration, resultService, "msg30", strategy.DisplayName);
            RemoveInvalidCategories(strategy.TargetElementFilter, configuration, resultService, "msg31", strategy.DisplayName);
            RemoveInvalidCategories(strategy.SourceElementPreFilter, configuration, resultService, "msg30", strategy.DisplayName);
            RemoveInvalidCategories(strategy.TargetElementPreFilter, configuration, resultService, "msg31", strategy.DisplayName);

            foreach (var rule in strategy.Rules)
            {
                // Rules get their fixed filter properties from the strategy type, then their own
                // cleanup with msg32 and msg33, whose texts also take the rule id.
                StrategyBehavior.SetImmutableFilterProperties(strategy.StrategyType, rule);
                RemoveInvalidCategories(rule.SourceElementFilter, configuration, resultService, "msg32", strategy.DisplayName, rule.Id);
                RemoveInvalidCategories(rule.TargetElementFilter, configuration, resultService, "msg33", strategy.DisplayName, rule.Id);
            }
        }
        
        private static void RemoveInvalidCategories(ElementApplyFilter filter, Configuration configuration, ResultService resultService, string messageKey, string strategyDisplayName, int? ruleId = default)
        {
            // A filter that is not set is skipped.
            if (filter == null) return;
            // Walks backwards so RemoveAt never shifts an index not yet visited.
            for (var i = filter.Categories.Count - 1; i >= 0; i--)
            {
                // Only categories whose source built-in category is INVALID are dropped; the rest
                // stay in place.
                if (filter.Categories[i].SourceBuiltInCategory != Autodesk.Revit.DB.BuiltInCategory.INVALID)
                    continue;

                var configurationText = $"{Language.GetCommonItem("configuration")} \"{configuration.DisplayName}\": ";
                // With a rule id the template gets the rule id as {0} and the strategy name as
                // {1}; without one the strategy name is {0}.
                var message = configurationText + (ruleId.HasValue
                    ? string.Format(Language.GetItem(messageKey), ruleId.Value, strategyDisplayName)
                    : string.Format(Language.GetItem(messageKey), strategyDisplayName));
                ProcessLog.Warning(message + ": " + filter.Categories[i].BuiltInCategory);
                // The result service is optional; without it the warning only reaches the process
                // log.
                resultService?.Add(message, filter.Categories[i].BuiltInCategory.ToString(), ResultItemType.Warning);
                filter.Categories.RemoveAt(i);
            }
        }
    }
}
