/*
 * Keeps the recent and favorite command lists and per-command usage weights, restoring them from
 * user settings at construction and writing them back in Save. Stored button ids are resolved
 * through an index of the given commands. Ids that no longer resolve drop out of the lists, while
 * their weights are kept aside so saving does not lose them. Running a command moves it to the
 * front of the recent list and raises its weight. Additions to either list and WPF requery
 * requests schedule one background availability refresh on the constructing thread's dispatcher.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace mprCommands.Models
{
    public class CommandsCache
    {
        /// <summary>
        /// Cap for any weight. Reaching it halves every weight, so relative order survives while
        /// values stay bounded.
        /// </summary>
        private const int MaxWeight = 10000;
        private const int WeightNormalizationDivider = 2;
        private const string CommandWeightsSettingName = "CommandWeights";
        private readonly UserSettingsService _userSettingsService;
        private readonly IReadOnlyCollection<CommandInfo> _commandInfos;
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Weights from settings whose id matches no current command. They are only halved with the
        /// rest and written back by Save.
        /// </summary>
        private readonly List<CommandWeight> _unknownCommandWeights = new List<CommandWeight>();
        private bool _isAvailabilityUpdateScheduled;
        /// <summary>
        /// Kept in a field because CommandManager.RequerySuggested holds handlers weakly, and an
        /// unreferenced lambda could be collected and stop firing.
        /// </summary>
        private readonly System.EventHandler _requerySuggestedHandler;

        public ObservableCollection<CommandInfo> RecentCommands { get; } = new ObservableCollection<CommandInfo>();
        public ObservableCollection<CommandInfo> FavoriteCommands { get; } = new ObservableCollection<CommandInfo>();

        public CommandsCache(IReadOnlyCollection<CommandInfo> commandInfos, UserSettingsService userSettingsService, 
            IReadOnlyDictionary<string, CommandInfo> commandsByButtonId = null)
        {
            _commandInfos = commandInfos;
            _userSettingsService = userSettingsService;
            // Without a supplied index, one is built in which the first command with a given
            // button id wins.
            var index = commandsByButtonId ?? BuildIndex(commandInfos);
            foreach (string c in _userSettingsService.Get<List<string>>("RecentCommands"))
            {
                // Only commands Revit can post right now are restored, so the next Save drops the
                // others from the stored lists.
                if (index.TryGetValue(c, out CommandInfo command) && command.CanShow(null))
                    RecentCommands.Add(command);
            }
            
            foreach (string c in _userSettingsService.Get<List<string>>("FavoriteCommands"))
            {
                if (index.TryGetValue(c, out CommandInfo command) && command.CanShow(null))
                {
                    command.Favorite = true;
                    FavoriteCommands.Add(command);
                }
            }

            foreach (CommandWeight weight in _userSettingsService
                         .Get<List<CommandWeight>>(CommandWeightsSettingName))
            {
                if (weight == null || weight.Weight <= 0 || weight.Id == null)
                    continue;

                // Clamps stored values: 15000 becomes 10000.
                int value = weight.Weight < MaxWeight ? weight.Weight : MaxWeight;
                if (index.TryGetValue(weight.Id, out CommandInfo command))
                    command.Weight = value;
                else
                    _unknownCommandWeights.Add(new CommandWeight { Id = weight.Id, Weight = value });
            }

            // Subscribed after loading so restored entries do not each schedule a refresh; one
            // refresh is scheduled explicitly below.
            RecentCommands.CollectionChanged += OnCommandsCollectionChanged;
            FavoriteCommands.CollectionChanged += OnCommandsCollectionChanged;

            _requerySuggestedHandler = (_, _) => ScheduleAvailabilityUpdate();
            CommandManager.RequerySuggested += _requerySuggestedHandler;
            ScheduleAvailabilityUpdate();
        }

        public void RegisterCommandRun(CommandInfo command)
        {
            if (!AddRecentCommand(command))
                return;
            IncreaseWeight(command);
        }

        public bool AddRecentCommand(CommandInfo command)
        {
            if (!(command != null && command.IsPostable))
                return false;

            // An existing entry is removed first, so a repeat moves to the front without eviction.
            // With 10 distinct entries, the last one is dropped before inserting at index 0.
            if (RecentCommands.Contains(command))
                RecentCommands.RemoveAt(RecentCommands.IndexOf(command));
            if (RecentCommands.Count == 10)
                RecentCommands.Remove(RecentCommands.Last());
            RecentCommands.Insert(0, command);
            return true;
        }

        public void ScheduleAvailabilityUpdate()
        {
            if (_isAvailabilityUpdateScheduled) return;
            _isAvailabilityUpdateScheduled = true;
            _dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                // Cleared before the refresh runs, so requests made during it queue another
                // refresh instead of being lost.
                _isAvailabilityUpdateScheduled = false;
                try
                {
                    UpdateAvailability();
                }
                catch (System.Exception e)
                {
                    App.Logger.Log(e, ResultItemType.Error);
                }
            }));
        }

        public void UpdateAvailability()
        {
            // Union drops commands present in both lists by command id, and ToList takes a
            // snapshot before the loop.
            foreach (var commandInfo in RecentCommands.Union(FavoriteCommands).ToList())
            {
                commandInfo.UpdateAvailability();
            }
        }

        public void Save()
        {
            _userSettingsService.Set(RecentCommands.Select(c => c.Button.Id).ToList(), "RecentCommands");
            _userSettingsService.Set(FavoriteCommands.Select(c => c.Button.Id).ToList(), "FavoriteCommands");
            _userSettingsService.Set(_commandInfos.Where(c => c.Weight > 0)
                                                  .Select(c => new CommandWeight { Id = c.Button.Id, Weight = c.Weight })
                                                  .Concat(_unknownCommandWeights)
                                                  .ToList(), CommandWeightsSettingName);
        }

        private void OnCommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
                ScheduleAvailabilityUpdate();
        }

        private static Dictionary<string, CommandInfo> BuildIndex(
            IReadOnlyCollection<CommandInfo> commandInfos)
        {
            var index = new Dictionary<string, CommandInfo>();
            foreach (CommandInfo commandInfo in commandInfos)
            {
                if (!index.ContainsKey(commandInfo.Button.Id))
                    index.Add(commandInfo.Button.Id, commandInfo);
            }

            return index;
        }

        private void IncreaseWeight(CommandInfo command)
        {
            // Example: 9999 rises to 10000 and triggers halving, giving 5000. Any weight of 1
            // becomes 0, and unknown entries at 0 are removed.
            command.Weight++;
            if (command.Weight < MaxWeight)
                return;

            foreach (var commandInfo in _commandInfos)
            {
                if (commandInfo.Weight > 0)
                    commandInfo.Weight /= WeightNormalizationDivider;
            }

            foreach (var commandWeight in _unknownCommandWeights)
            {
                commandWeight.Weight /= WeightNormalizationDivider;
            }

            _unknownCommandWeights.RemoveAll(c => c.Weight <= 0);
        }
    }
}
