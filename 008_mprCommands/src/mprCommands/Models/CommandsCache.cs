/*
 * Keeps the recent and favourite command lists and a usage weight for each command. They are
 * restored from user settings at construction and written back in Save. Settings store button IDs,
 * which are matched to the known commands through an index that keeps the first command for each
 * button ID. Weights whose IDs match no command are kept aside, so Save writes them back
 * unchanged. Availability of the listed commands is recomputed on the dispatcher that created the
 * cache. An update is scheduled whenever WPF suggests a command requery or a command is added to
 * either list, and repeated requests collapse into one pending update.
 */
namespace mprCommands.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using ModPlusAPI.Services;

    public class CommandsCache
    {
        /// <summary>
        /// Weights loaded from settings are clamped to this value, and reaching it while counting
        /// runs halves every weight.
        /// </summary>
        private const int MaxWeight = 10000;
        private const int WeightNormalizationDivider = 2;
        private const string CommandWeightsSettingName = "CommandWeights";

        private readonly UserSettingsService _userSettingsService;
        private readonly IReadOnlyCollection<CommandInfo> _commandInfos;
        /// <summary>
        /// Captured from the thread that constructs the cache; availability updates are queued to
        /// it.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Weights read from settings for button IDs that match no known command, carried through
        /// to Save.
        /// </summary>
        private readonly List<CommandWeight> _unknownCommandWeights = new List<CommandWeight>();
        private bool _isAvailabilityUpdateScheduled;
        /// <summary>
        /// Held in a field because CommandManager.RequerySuggested keeps only a weak reference to
        /// its handlers.
        /// </summary>
        private readonly EventHandler _requerySuggestedHandler;

        public ObservableCollection<CommandInfo> RecentCommands { get; } = new ObservableCollection<CommandInfo>();

        public ObservableCollection<CommandInfo> FavoriteCommands { get; } = new ObservableCollection<CommandInfo>();

        public CommandsCache(
            IReadOnlyCollection<CommandInfo> commandInfos,
            UserSettingsService userSettingsService,
            IReadOnlyDictionary<string, CommandInfo> commandsByButtonId = null)
        {
            _commandInfos = commandInfos;
            _userSettingsService = userSettingsService;

            var index = commandsByButtonId ?? BuildIndex(commandInfos);
            foreach (var id in _userSettingsService.Get<List<string>>("RecentCommands"))
            {
                // Saved IDs that no longer resolve, or whose commands cannot be posted right now,
                // are dropped from the list.
                if (index.TryGetValue(id, out var cmd) && cmd.CanShow(null))
                    RecentCommands.Add(cmd);
            }

            foreach (var id in _userSettingsService.Get<List<string>>("FavoriteCommands"))
            {
                if (index.TryGetValue(id, out var cmd) && cmd.CanShow(null))
                {
                    // Sets the command's own Favorite flag so that it agrees with the list.
                    cmd.Favorite = true;
                    FavoriteCommands.Add(cmd);
                }
            }

            foreach (var commandWeight in _userSettingsService.Get<List<CommandWeight>>(CommandWeightsSettingName))
            {
                // Null entries, missing IDs and weights of zero or less are skipped.
                if (commandWeight is null || commandWeight.Weight <= 0 || commandWeight.Id is null)
                    continue;

                // Clamps the stored value: for example, a stored 12000 becomes 10000.
                var weight = commandWeight.Weight < MaxWeight ? commandWeight.Weight : MaxWeight;
                if (index.TryGetValue(commandWeight.Id, out var command))
                    command.Weight = weight;
                else
                    _unknownCommandWeights.Add(new CommandWeight { Id = commandWeight.Id, Weight = weight });
            }

            RecentCommands.CollectionChanged += OnCommandsCollectionChanged;
            FavoriteCommands.CollectionChanged += OnCommandsCollectionChanged;
            _requerySuggestedHandler = (_, _) => ScheduleAvailabilityUpdate();
            CommandManager.RequerySuggested += _requerySuggestedHandler;
            // Runs an initial availability pass for the restored lists.
            ScheduleAvailabilityUpdate();
        }

        public void RegisterCommandRun(CommandInfo command)
        {
            // The weight grows only for commands that were accepted into the recent list. Null or
            // non-postable commands leave all weights untouched.
            if (!AddRecentCommand(command))
                return;

            IncreaseWeight(command);
        }

        /// <summary>
        /// Добавляет команду в список недавно выполненных
        /// </summary>
        /// <param name="command">Команда</param>
        public bool AddRecentCommand(CommandInfo command)
        {
            // Rejects null commands and commands that cannot be posted.
            if (command is not { IsPostable: true })
                return false;

            // An existing entry is removed first and then reinserted at the front, so the list
            // does not grow and nothing is dropped.
            if (RecentCommands.Contains(command))
                RecentCommands.RemoveAt(RecentCommands.IndexOf(command));

            // At ten entries the last one is dropped before the insert, so the list never holds
            // more than ten.
            if (RecentCommands.Count == 10)
                RecentCommands.Remove(RecentCommands.Last());

            RecentCommands.Insert(0, command);
            return true;
        }

        /// <summary>
        /// Планирует пересчёт доступности команд в удобное для UI время
        /// </summary>
        public void ScheduleAvailabilityUpdate()
        {
            // Only one update is queued at a time. Further requests made before it runs are
            // ignored.
            if (_isAvailabilityUpdateScheduled)
                return;

            _isAvailabilityUpdateScheduled = true;
            _dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                // Cleared before updating, so a request raised during the update queues another
                // pass.
                _isAvailabilityUpdateScheduled = false;
                try
                {
                    // Exceptions are logged instead of escaping into the dispatcher loop.
                    UpdateAvailability();
                }
                catch (Exception exception)
                {
                    App.Logger.Log(exception, ModPlusAPI.Enums.ResultItemType.Failed, nameof(ScheduleAvailabilityUpdate));
                }
            }));
        }

        /// <summary>
        /// Пересчитывает доступность всех команд, представленных на данный момент в панели
        /// </summary>
        public void UpdateAvailability()
        {
            // Union drops duplicates by command ID, so a command that is both recent and favourite
            // is updated once. ToList takes a snapshot of both lists first.
            foreach (var command in RecentCommands.Union(FavoriteCommands).ToList())
            {
                command.UpdateAvailability();
            }
        }
        
        public void Save()
        {
            _userSettingsService.Set(RecentCommands.Select(c => c.Button.Id).ToList(), "RecentCommands");
            _userSettingsService.Set(FavoriteCommands.Select(c => c.Button.Id).ToList(), "FavoriteCommands");
            // Only positive weights are saved, followed by the carried-over unknown ones.
            _userSettingsService.Set(
                _commandInfos
                    .Where(c => c.Weight > 0)
                    .Select(c => new CommandWeight { Id = c.Button.Id, Weight = c.Weight })
                    .Concat(_unknownCommandWeights)
                    .ToList(),
                CommandWeightsSettingName);
        }

        private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Добавленные элементы могут быть недоступны в текущем контексте,
            // поэтому для них планируется пересчёт доступности
            var hasAddedItems = e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Replace;
            if (hasAddedItems)
                ScheduleAvailabilityUpdate();
        }

        private static Dictionary<string, CommandInfo> BuildIndex(IReadOnlyCollection<CommandInfo> commandInfos)
        {
            var commandsById = new Dictionary<string, CommandInfo>();
            foreach (var command in commandInfos)
            {
                // When two commands share a button ID, the first one wins.
                if (!commandsById.ContainsKey(command.Button.Id))
                    commandsById.Add(command.Button.Id, command);
            }

            return commandsById;
        }

        private void IncreaseWeight(CommandInfo command)
        {
            command.Weight++;
            // Below the limit, nothing else happens.
            if (command.Weight < MaxWeight)
                return;

            // При достижении верхнего предела все значения веса делятся на 2,
            // а неизвестные команды с нулевым весом удаляются
            foreach (var commandInfo in _commandInfos)
            {
                // Integer halving: 10000 becomes 5000, while 1 becomes 0 and is then left out of
                // Save.
                if (commandInfo.Weight > 0)
                    commandInfo.Weight /= WeightNormalizationDivider;
            }

            foreach (var commandWeight in _unknownCommandWeights)
            {
                commandWeight.Weight /= WeightNormalizationDivider;
            }

            // For example, an unknown weight of 1 halves to 0 and is removed here.
            _unknownCommandWeights.RemoveAll(c => c.Weight <= 0);
        }
    }
}
