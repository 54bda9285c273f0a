/*
 * Keeps the current configuration and strategy choice in settings handled by UserConfigFileUtils,
 * under five fixed keys. Save writes the configuration id and name plus the strategy id, index and
 * name. Find and FindStrategy read these values back and match them against loaded configurations,
 * preferring ids and falling back to the name or index, and they log how the match was made.
 * DescribeSaved returns all five stored values as one text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI;

namespace belviRex.Services
{
    /// <summary>Сохранение текущего выбора конфигурации отдельно для каждого пользователя Windows.</summary>
    internal static class CurrentConfigurationStore
    {
        private const string IdKey = "CurrentConfigurationId";
        private const string NameKey = "CurrentConfiguration";
        private const string StrategyIdKey = "CurrentStrategyId";
        private const string StrategyIndexKey = "CurrentStrategyIndex";
        private const string StrategyNameKey = "CurrentStrategyName";

        public static Models.Configuration Find(IEnumerable<Models.Configuration> configurations)
        {
            var storage = new UserConfigFileUtils(ModPlusConnector.Instance);
            var savedId = storage.GetValue(IdKey);
            var savedName = storage.GetValue(NameKey);
            // Several configurations may share an id, so among them the one with the saved name
            // wins, else the first; saved id X and name "B" with configurations (X,"A") and
            // (X,"B") returns "B".
            var sameIds = Guid.TryParse(savedId, out var id) && id != Guid.Empty
                ? configurations.Where(c => c.Id == id).ToList()
                : new List<Models.Configuration>();
            var byId = sameIds.FirstOrDefault(c => c.DisplayName == savedName) ?? sameIds.FirstOrDefault();
            // The name lookup is used when the saved id is missing, unparsable, empty or matches
            // nothing.
            var byName = configurations.FirstOrDefault(c => c.DisplayName == savedName);
            var result = byId ?? byName;
            App.Logger.LogInfo($"Поиск текущей конфигурации: сохранены идентификатор '{savedId}', имя '{savedName}'. " +
                               (result == null ? "Не найдена" : $"Найдена '{result.DisplayName}' ({result.Id}) " + (byId != null ? "по идентификатору" : "по имени")));
            return result;
        }

        public static Models.Strategy FindStrategy(Models.Configuration configuration)
        {
            var storage = new UserConfigFileUtils(ModPlusConnector.Instance);
            var savedId = storage.GetValue(StrategyIdKey);
            var savedIndex = storage.GetValue(StrategyIndexKey);
            // A missing saved name becomes empty so it can equal a strategy whose name is null.
            var savedName = storage.GetValue(StrategyNameKey) ?? string.Empty;
            var byId = Guid.TryParse(savedId, out var id) && id != Guid.Empty
                ? configuration.Strategies.FirstOrDefault(s => s.Id == id)
                : null;
            var result = byId;
            // The index is used only when the id finds nothing and the strategy there still has
            // the saved name; saved index 2 with name "Walls" matches only if Strategies[2] is
            // named "Walls".
            if (result == null && int.TryParse(savedIndex, out var index) && index >= 0 &&
                index < configuration.Strategies.Count && (configuration.Strategies[index].Name ?? string.Empty) == savedName)
            {
                result = configuration.Strategies[index];
            }

            App.Logger.LogInfo($"Поиск текущей стратегии: сохранены идентификатор '{savedId}', индекс '{savedIndex}', имя '{savedName}'. " +
                               (result == null ? "Не найдена" : $"Найдена '{result.Name}' ({result.Id}) " + (byId != null ? "по идентификатору" : "по индексу и имени")));
            return result;
        }

        public static void Save(Models.Configuration configuration, Models.Strategy strategy)
        {
            var storage = new UserConfigFileUtils(ModPlusConnector.Instance);
            storage.SetValue(configuration.Id.ToString(), IdKey);
            storage.SetValue(configuration.DisplayName, NameKey);
            // IndexOf gives -1 for a null strategy or one outside this configuration, and then all
            // three strategy keys are cleared to empty strings.
            var strategyIndex = strategy == null ? -1 : configuration.Strategies.IndexOf(strategy);
            storage.SetValue(strategyIndex < 0 ? string.Empty : strategy.Id.ToString(), StrategyIdKey);
            storage.SetValue(strategyIndex < 0 ? string.Empty : strategyIndex.ToString(), StrategyIndexKey);
            storage.SetValue(strategyIndex < 0 ? string.Empty : strategy.Name ?? string.Empty, StrategyNameKey);
        }

        public static string DescribeSaved()
        {
            var storage = new UserConfigFileUtils(ModPlusConnector.Instance);
            return $"идентификатор '{storage.GetValue(IdKey)}', имя '{storage.GetValue(NameKey)}', стратегия '{storage.GetValue(StrategyIdKey)}' (индекс '{storage.GetValue(StrategyIndexKey)}', имя '{storage.GetValue(StrategyNameKey)}')";
        }
    }
}
