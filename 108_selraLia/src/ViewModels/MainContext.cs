/*
 * Holds per-configuration lists of settings for the main window, each pairing a level name with a
 * top level name, and hands the active configuration to SetLevelService. The level list is built
 * once in the constructor: five special entries come first, then the model's levels, and settings
 * refer to entries by name. Loaded configurations are migrated and reconciled against that list,
 * and before saving, each setting's level types are recomputed from it. Running closes the window,
 * applies the settings to the chosen scope, and reports both returned id lists in a result window.
 */
namespace selraLia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Enums;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Contexts;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using ModPlusAPI.Windows.Controls;
    using ModPlusStyle.Controls;
    using Models;
    using Services;
    using Views;
    using Language = ModPlusAPI.Language;

    internal class MainContext : ConfigurationsContext<Configuration>
    {
        /// <summary>
        /// Both services are created once per context and reused for the level queries and for
        /// every run.
        /// </summary>
        private readonly SetLevelService _setLevelService;
        private readonly GetElementService _getElementService;

        public MainContext(MainWindow mainWindow)
            : base(ModPlusConnector.Instance, mainWindow, false, true)
        {
            _setLevelService = new SetLevelService();
            _getElementService = new GetElementService();
            // GetLevels is lazy, so copying it here runs the element queries once; its order makes
            // Levels.First() the closest-level entry that AddSetting and CheckSavedLevels depend
            // on.
            Levels = new ObservableCollection<LevelModel>(GetLevels());
            AddSettingCommand = new RelayCommand(AddSetting);
            RemoveSettingCommand = new RelayCommand<SettingModel>(
                settings => SafeExecute.Execute(() => RemoveSettings(settings)));
        }

        public bool UseVisibleLevelsOnly
        {
            // The value is kept through UserConfigFileUtils rather than in a Configuration, so
            // switching configurations does not change it.
            get => UserConfigFileUtils.GetValue(false);
            set
            {
                UserConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(UseVisibleLevelsOnly));
            }
        }

        public ObservableCollection<LevelModel> Levels { get; }

        public ICommand AddSettingCommand { get; }

        public ICommand RemoveSettingCommand { get; }

        /// <summary>
        /// A new RelayCommand is built on every read. The left, center and right options select the
        /// selected-element, active-view and whole-project scopes, and CanExecute gates the button.
        /// </summary>
        public ICommand ExecuteCommand =>
            new RelayCommand<ButtonWithOptionsArgs>(
                args => SafeExecute.Execute(() =>
                {
                    var scopeType = args.Option switch
                    {
                        ButtonOption.Left => ScopeType.SelectedElement,
                        ButtonOption.Center => ScopeType.InActiveView,
                        ButtonOption.Right => ScopeType.InProject,
                        _ => throw new ArgumentOutOfRangeException(),
                    };

                    Execute(scopeType, args.Window);
                }),
                _ => CanExecute());

        /// <inheritdoc />
        public override void OnLoaded()
        {
        }

        /// <inheritdoc />
        public override void OnClosed()
        {
            // ReclameBox is shown on closing only when Registration reports the function as not
            // bought.
            if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                ReclameBox.Show();
        }

        /// <inheritdoc />
        public override void PrepareConfiguration(Configuration configuration) =>
            SafeExecute.Execute(() =>
            {
                // Migration must come first so that names copied from old level objects are then
                // checked against Levels.
                BackwardCompatibility(configuration);
                CheckSavedLevels(configuration);
            });

        /// <inheritdoc />
        public override void OnConfigurationsLoaded()
        {
        }

        /// <inheritdoc />
        public override void OnConfigurationsSaving()
        {
            SafeExecute.Execute(() =>
            {
                // This runs on every save, across all configurations, not only the active one.
                foreach (var setting in Configurations.SelectMany(c => c.Settings))
                {
                    // Types are taken from the current names, so a name that is not found in
                    // Levels is saved with the Invalid type.
                    setting.SelectedLevelType = GetLevelType(setting.SelectedLevelName);
                    setting.SelectedTopLevelType = GetLevelType(setting.SelectedTopLevelName);
                }
            });
        }

        private void AddSetting()
        {
            try
            {
                // The new setting takes the first entry, the closest level, and the fake entry as
                // its top level. If either lookup finds nothing, the exception is reported with
                // the e3 message and no setting is added.
                var closestLevel = Levels.First();
                var fakeLevel = Levels.First(l => l.LevelType == LevelType.Fake);
                var setting = new SettingModel
                {
                    SelectedLevelName = closestLevel.Name,
                    SelectedLevelType = closestLevel.LevelType,
                    SelectedTopLevelName = fakeLevel.Name,
                    SelectedTopLevelType = fakeLevel.LevelType
                };
                Configuration.Settings.Add(setting);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(new Exception($"{Language.GetItem("e3")}: {exception.Message}"));
            }
        }

        private void RemoveSettings(SettingModel settingModel) => Configuration.Settings.Remove(settingModel);

        private void Execute(ScopeType scopeType, ModPlusWindow win)
        {
            // The window is closed first, so it stays closed even when the run below fails or
            // returns early.
            win.Close();
            try
            {
                var resultService = new ResultService();
                // This stays null unless visible-only filtering is switched on and some setting
                // uses a closest-type level; the null is then passed to SetLevels as is.
                HashSet<ElementId> visibleLevelIds = null;

                if (UseVisibleLevelsOnly && HasClosestLevelInSettings())
                {
                    visibleLevelIds = _getElementService.GetVisibleLevelIds();
                    // When filtering is needed but no level is visible, nothing is changed: one
                    // error line is shown and the method returns.
                    if (visibleLevelIds.Count == 0)
                    {
                        resultService.Add(Language.GetItem("e4"), ResultItemType.Error);
                        resultService.Show(ModPlus.GetRevitWindowHandle());
                        return;
                    }
                }

                // SetLevels receives a copy of Levels and returns two id collections, which are
                // reported below.
                var result = _setLevelService.SetLevels(scopeType, Configuration, resultService, Levels.ToList(), visibleLevelIds);
                // Each id gets its own line, formatted with the full count of its list and the id
                // itself. For example, three ids give three lines, each carrying 3.
                foreach (var elementId in result.Item1)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("t5"), result.Item1.Count, elementId),
                        ResultItemType.Ok);
                }

                foreach (var elementId in result.Item2)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("u5"), result.Item2.Count, elementId),
                        ResultItemType.Ok);
                }

                resultService.Show(ModPlus.GetRevitWindowHandle());
            }
            catch (Exception exception)
            {
                // Any failure is wrapped with the e2 message, and no result window is shown.
                ExceptionBox.ShowInExceptionBox(new Exception($"{Language.GetItem("e2")}: {exception.Message}"));
            }
        }

        /// <summary>
        /// Fills empty names with defaults and reconciles stored names with the entries in Levels.
        /// </summary>
        private void CheckSavedLevels(Configuration configuration) => SafeExecute.Execute(() =>
        {
            foreach (var setting in configuration.Settings)
            {
                if (string.IsNullOrEmpty(setting.SelectedLevelName))
                {
                    // An empty level name falls back to the first entry, which is the closest
                    // level.
                    setting.SelectedLevelName = Levels.First().Name;
                    setting.SelectedLevelType = Levels.First().LevelType;
                }
                else
                {
                    RestoreLevelName(setting, false);
                }

                if (string.IsNullOrEmpty(setting.SelectedTopLevelName))
                {
                    // An empty top level name falls back to the fake entry; First throws if no
                    // such entry exists.
                    var fakeLevel = Levels.First(l => l.LevelType == LevelType.Fake);
                    setting.SelectedTopLevelName = fakeLevel.Name;
                    setting.SelectedTopLevelType = fakeLevel.LevelType;
                }
                else
                {
                    RestoreLevelName(setting, true);
                }
            }
        });

        private void RestoreLevelName(SettingModel setting, bool isTopLevel)
        {
            var savedName = isTopLevel ? setting.SelectedTopLevelName : setting.SelectedLevelName;
            var savedType = isTopLevel ? setting.SelectedTopLevelType : setting.SelectedLevelType;

            // Model and Invalid types are matched by name. Special types are matched by type
            // alone, so a special entry saved under a different name is given the current entry's
            // name. For example, a saved ClosestBelow type with any name resolves to the
            // ClosestBelow entry.
            var needLevel = savedType switch
            {
                LevelType.Model => true,
                LevelType.Invalid => true,
                _ => false
            };

            var level = needLevel
                ? Levels.FirstOrDefault(l => l.Name.Equals(savedName))
                : Levels.FirstOrDefault(l => l.LevelType == savedType);
            if (level == null)
            {
                // When nothing matches, an Invalid entry with an invalid id is added, but only if
                // no entry already has this name. The setting therefore keeps its saved name, and
                // two settings with the same missing name share one entry.
                if (Levels.All(l => !l.Name.Equals(savedName)))
                {
                    Levels.Add(new LevelModel { Name = savedName, LevelId = ElementId.InvalidElementId, LevelType = LevelType.Invalid });
                }
            }
            else
            {
                if (isTopLevel)
                    setting.SelectedTopLevelName = level.Name;
                else
                    setting.SelectedLevelName = level.Name;
            }
        }

        /// <summary>
        /// The five special entries are yielded first and in a fixed order, followed by the levels
        /// found in the model.
        /// </summary>
        private IEnumerable<LevelModel> GetLevels()
        {
            yield return _getElementService.GetClosestLevelModel();
            yield return _getElementService.GetClosestBelowLevelModel();
            yield return _getElementService.GetClosestAboveLevelModel();
            yield return _getElementService.GetFakeLevelModel();
            yield return _getElementService.GetNoBindLevelModel();
            foreach (var levelModel in _getElementService.GetLevelsInModel())
            {
                yield return levelModel;
            }
        }

        private bool CanExecute()
        {
            // The command needs at least one setting, and every level and top level name must
            // resolve to an entry whose IsValid is true. A name that is missing from Levels counts
            // as invalid.
            return Configuration != null
                   && Configuration.Settings.Any()
                   && Configuration.Settings.All(s => IsValidLevel(s.SelectedLevelName))
                   && Configuration.Settings.All(s => IsValidLevel(s.SelectedTopLevelName));
        }

        private bool HasClosestLevelInSettings()
        {
            if (Configuration == null) return false;
            // The top level is looked up by the name the window sets; a rule that leaves the top level as it is
            // names the fake level, which is not a closest one.
            return Configuration.Settings.Any(s =>
                IsClosestLevel(s.SelectedLevelName) ||
                IsClosestLevel(s.SelectedTopLevelName));
        }

        private bool IsClosestLevel(string levelName)
        {
            // A name not found in Levels gives null, which matches none of the three types, so the
            // result is false.
            var levelType = Levels.FirstOrDefault(l => l.Name.Equals(levelName))?.LevelType;
            return levelType is LevelType.Closest or LevelType.ClosestBelow or LevelType.ClosestAbove;
        }

        private bool IsValidLevel(string levelName)
        {
            return Levels.FirstOrDefault(l => l.Name.Equals(levelName))?.IsValid ?? false;
        }

        private LevelType GetLevelType(string levelName)
        {
            // An unknown name maps to Invalid, which is the value saved by OnConfigurationsSaving.
            return Levels.FirstOrDefault(l => l.Name.Equals(levelName))?.LevelType ?? LevelType.Invalid;
        }

        // Support of older configurations
        private void BackwardCompatibility(Configuration configuration)
        {
            // Older configurations stored level objects. Their names are copied into the name
            // fields and the objects are cleared, so only the names carry the selection
            // afterwards.
            foreach (var setting in configuration.Settings)
            {
                if (setting.SelectedLevel != null)
                {
                    setting.SelectedLevelName = setting.SelectedLevel.Name;
                    setting.SelectedLevel = null;
                }

                if (setting.SelectedTopLevel != null)
                {
                    setting.SelectedTopLevelName = setting.SelectedTopLevel.Name;
                    setting.SelectedTopLevel = null;
                }
            }
        }
    }
}
