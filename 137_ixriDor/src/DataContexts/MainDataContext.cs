/*
 * View model for a Revit window that splits or joins MEP curves (pipes, ducts and similar). It
 * keeps a list of named configurations, each holding conditions whose element filters pick curves
 * from the active document; the list is saved to user settings when the window closes and read
 * back when it loads. A split-method value stored in the user config file selects one cached
 * context and control pair, and the context's CanProcess reaches CanSplit through a
 * PropertyChanged subscription. The split and union commands run inside RenbeRiaEvent.Run and hide
 * the window. They gather curves either by an interactive pick or from the current configuration's
 * conditions, pass them to SplitService or UnionService, then show the window modeless again.
 */
namespace ixriDor.DataContexts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Autodesk.Revit.UI.Selection;
    using Enums;
    using Microsoft.Win32;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Models;
    using SelectionFilters;
    using Services;
    using SplitMethodContexts;
    using SplitMethodContexts.Contracts;
    using Views;
    using Views.Contracts;
    using Views.Controls;

    public class MainDataContext : ObservableObject
    {
        private readonly MainWindow _window;
        private readonly UserSettingsService _userSettingsService;
        private readonly UserConfigFileUtils _userConfigFileUtils;

        /// <summary>
        /// Context last given a PropertyChanged subscription; SwitchSplitMethodContextAndControl
        /// removes that subscription before replacing it.
        /// </summary>
        private ISplitMethodContext? _currentSplitMethodContext;
        /// <summary>
        /// Contexts and controls are created at most once per SplitMethod value and reused, so
        /// values entered for one method survive switching away and back.
        /// </summary>
        private readonly List<ISplitMethodContext> _splitMethodContexts;
        private readonly List<ISplitMethodControl> _splitMethodControls;
        private readonly SplitService _splitService;
        private readonly UnionService _unionService;
        private Configuration? _currentConfiguration;
        private ObservableCollection<Configuration> _configurations;
        /// <summary>
        /// Cleared only by the second delegate passed to SafeExecute in LoadAll, so a window closed
        /// that way does not save its empty list over the stored configurations.
        /// </summary>
        private bool _canSave = true;

        public MainDataContext(MainWindow window)
        {
            // The handler forwards view activation to every cached context, not only the current
            // one.
            RenbeRia.ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
            _window = window;
            _userSettingsService = new UserSettingsService(new ModPlusConnector().Name);
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _splitMethodContexts = new List<ISplitMethodContext>();
            _splitMethodControls = new List<ISplitMethodControl>();
            _splitService = new SplitService();
            _unionService = new UnionService();
            // Starts empty; LoadAll replaces it when the window raises its loaded command.
            Configurations = new ObservableCollection<Configuration>();
            // Runs last because it reads SplitMethod from the config file and fills the two cache
            // lists created above.
            SwitchSplitMethodContextAndControl();
        }

        public ObservableCollection<Configuration> Configurations
        {
            get => _configurations;
            set
            {
                // Reference comparison, so assigning the same collection again raises no
                // notification.
                if (Equals(value, _configurations))
                    return;
                _configurations = value;
                OnPropertyChanged();
            }
        }

        public Configuration? CurrentConfiguration
        {
            get => _currentConfiguration;
            set
            {
                // No equality check: every assignment writes the name to the config file, and null
                // is stored as an empty string.
                _currentConfiguration = value;
                OnPropertyChanged(nameof(IsVisibleConfigurationContent));
                OnPropertyChanged(nameof(IsEnabledByFilter));
                OnPropertyChanged();

                _userConfigFileUtils.SetValue(value?.Name ?? string.Empty, nameof(CurrentConfiguration));
            }
        }

        public SplitMethod SplitMethod
        {
            // Not backed by a field: each read goes to the config file, with ByLevels used when
            // nothing is stored.
            get => _userConfigFileUtils.GetValue(SplitMethod.ByLevels, nameof(SplitMethod));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(SplitMethod));
                OnPropertyChanged();
                // Runs even when the value is unchanged; in that case the cached pair for the same
                // method is simply reselected.
                SwitchSplitMethodContextAndControl();
            }
        }

        public ISplitMethodContext? CurrentSplitMethodContext
        {
            get => _currentSplitMethodContext;
            set
            {
                if (Equals(value, _currentSplitMethodContext))
                    return;
                _currentSplitMethodContext = value;
                OnPropertyChanged();
            }
        }

        public ISplitMethodControl? CurrentSplitMethodControl { get; private set; }

        /// <summary>
        /// False when there is no context or its CanProcess is false; kept current by
        /// CurrentSplitMethodContextOnPropertyChanged.
        /// </summary>
        public bool CanSplit => CurrentSplitMethodContext is { CanProcess: true };

        public bool IsVisibleConfigurationContent => CurrentConfiguration is not null;

        /// <summary>
        /// Needs at least one condition. It is recomputed only when notified, so the commands that
        /// add and delete conditions raise the notification themselves.
        /// </summary>
        public bool IsEnabledByFilter => CurrentConfiguration is not null &&
                                         CurrentConfiguration.Conditions.Any();

        /// <summary>
        /// Like every command property here, each read builds a new RelayCommand.
        /// </summary>
        public ICommand OnWindowClosed => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            if (_canSave)
            {
                // Saved under the key "Configurations", the same key LoadAll reads.
                _userSettingsService.Set(Configurations.ToList(), nameof(Configurations));
                if (CurrentConfiguration is not null)
                    _userConfigFileUtils.SetValue(CurrentConfiguration.Name, nameof(CurrentConfiguration));

                // ReclameBox is shown only when Registration reports the function as not bought.
                if (!Registration.IsFunctionBought(ModPlusConnector.Instance))
                    ReclameBox.Show();
            }
        }));

        public ICommand AddCondition => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var condition = new Condition();
            // Assumes a configuration is selected; this command has no can-execute check.
            CurrentConfiguration!.Conditions.Add(condition);
            OnPropertyChanged(nameof(IsEnabledByFilter));
        }));

        public ICommand CloneCondition => new RelayCommand<Condition>(condition => SafeExecute.Execute(() =>
        {
            // The clone is appended after the existing conditions rather than placed next to its
            // source.
            var newItem = condition.Clone();
            CurrentConfiguration!.Conditions.Add(newItem);
        }));

        public ICommand SelectElementsCondition => new RelayCommand<Condition>(condition => SafeExecute.Execute(() =>
        {
            // Searches the whole active document for curves matching this one condition, then
            // selects them and brings them into view.
            var list = GetMepCurvsFromCondition(condition);
            // When nothing matches, the Revit selection and view are left unchanged.
            if (list is not null &&
                list.Any())
            {
                var ids = list.Select(c => c.Id).ToList();
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ShowElements(ids);
            }
        }));

        public ICommand DeleteCondition => new RelayCommand<Condition>(condition => SafeExecute.Execute(() =>
        {
            CurrentConfiguration!.Conditions.Remove(condition);
            OnPropertyChanged(nameof(IsEnabledByFilter));
        }));

        /// <summary>
        /// The command parameter chooses the source: the string "0" means picking in the model, and
        /// any other value uses the current configuration's conditions.
        /// </summary>
        public ICommand SplitProcessCommand =>
            new RelayCommand<object>(index => RenbeRia.RenbeRiaEvent.Run(() =>
            {
                try
                {
                    // Hiding the window frees the Revit view for PickObjects.
                    _window.Hide();
                    
                    SplitProcess(index);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
                catch (Exception exception)
                {
                    // Cancelling the pick raises Revit's OperationCanceledException, which the
                    // previous catch ignores; any other exception is shown in the exception box.
                    exception.ShowInExceptionBox();
                }
                finally
                {
                    // Runs after success, cancellation or failure, so the window always comes
                    // back.
                    RenbeRia.ModPlus.ShowModeless(_window);
                }
            }));

        /// <summary>
        /// Same flow as SplitProcessCommand, but it does not use the split method context.
        /// </summary>
        public ICommand UnionProcessCommand =>
            new RelayCommand<object>(index => RenbeRia.RenbeRiaEvent.Run(() =>
            {
                try
                {
                    _window.Hide();
                    
                    UnionProcess(index);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
                catch (Exception exception)
                {
                    exception.ShowInExceptionBox();
                }
                finally
                {
                    RenbeRia.ModPlus.ShowModeless(_window);
                }
            }));

        public ICommand OnLoadedCommand => new RelayCommand(LoadAll);

        public ICommand AddConfigurationCommand => new RelayCommand<ModPlusWindow>(window => SafeExecute.ExecuteAsync(async () =>
        {
            var name = await DialogManager.ShowInputAsync(
                window,
                Language.GetItem("t21"),
                string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel")
                });

            // A cancelled dialog or an empty name adds nothing. Duplicate names are accepted;
            // LoadAll restores the first configuration that carries the saved name.
            if (string.IsNullOrEmpty(name))
                return;

            var newConfiguration = new Configuration
            {
                Name = name
            };
            Configurations.Add(newConfiguration);
            // Selecting the new configuration also writes its name to the config file.
            CurrentConfiguration = newConfiguration;
        }));

        public ICommand CloneCurrentConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            var newItem = CurrentConfiguration!.Clone();
            // Example: cloning "Main" gives "Main copy", and cloning that clone gives "Main copy
            // copy".
            newItem.Name += " copy";
            Configurations.Add(newItem);
            CurrentConfiguration = newItem;
        }), _ => CurrentConfiguration is not null);

        public ICommand RemoveConfigurationCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The index is read before removal. Example with three items: removing index 1 selects
            // the item that was at index 2. Removing index 2 selects the new last item. Removing
            // the only item leaves null, which hides the configuration content.
            var index = Configurations.IndexOf(CurrentConfiguration!);
            Configurations.Remove(CurrentConfiguration!);

            CurrentConfiguration = index < Configurations.Count
                ? Configurations[index]
                : Configurations.LastOrDefault();
        }), _ => CurrentConfiguration is not null);

        public ICommand RenameConfigurationCommand => new RelayCommand<ModPlusWindow>(window => SafeExecute.ExecuteAsync(async () =>
        {
            var name = await DialogManager.ShowInputAsync(
                window,
                Language.GetItem("t21"),
                string.Empty,
                new MetroDialogSettings
                {
                    DefaultText = CurrentConfiguration!.Name,
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel")
                });

            // A cancelled or empty input keeps the old name.
            if (!string.IsNullOrEmpty(name)) 
                CurrentConfiguration.Name = name;
        }),_=> CurrentConfiguration is not null);

        public ICommand ExportConfigurationsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Enabled only while at least one configuration exists, so an empty list is never
            // exported.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = @"XML|*.xml",
                OverwritePrompt = true,
                AddExtension = true,
                FileName = @"ixriDor.xml"
            };

            if (saveFileDialog.ShowDialog() != true)
                return;

            // Written under the same key that ImportConfigurationsCommand reads.
            _userSettingsService.SetToFile(saveFileDialog.FileName, Configurations, nameof(Configurations));

            FileSystemHelper.OpenExplorerAndSelectFile(saveFileDialog.FileName);
        }), _ => Configurations.Any());

        public ICommand ImportConfigurationsCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(async () =>
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Multiselect = false };
            openFileDialog.Filter = @"XML|*.xml";
            openFileDialog.CheckFileExists = true;
            if (openFileDialog.ShowDialog() != true)
                return;

            var configurations = _userSettingsService.GetFromFile<List<Configuration>>(openFileDialog.FileName, nameof(Configurations));

            // A file with no configurations shows a message and leaves the current list and
            // selection unchanged.
            if (configurations.Count == 0)
            {
                await DialogManager.ShowMessageAsync(_window, Language.GetItem("t22"));
                return;
            }

            Configuration? selectedConfiguration = null;

            // The replace-or-append question is asked only when configurations already exist.
            if (Configurations.Any())
            {
                var result = await DialogManager.ShowMessageAsync(
                    _window,
                    Language.GetItem("t23"),
                    null,
                    MessageDialogStyle.AffirmativeAndNegative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = Language.GetItem("t24"),
                        NegativeButtonText = Language.GetItem("t25")
                    });

                // Affirmative replaces the whole list. Negative keeps the existing configurations
                // and the current selection, and the imported ones are appended after them.
                if (result == MessageDialogResult.Affirmative)
                    Configurations.Clear();
                else
                    selectedConfiguration = CurrentConfiguration;
            }

            foreach (var configuration in configurations)
            {
                Configurations.Add(configuration);
            }

            // Example: after a replace, or an import into an empty list, the first imported
            // configuration is selected; after an append, the earlier selection stays.
            CurrentConfiguration = selectedConfiguration ?? Configurations.FirstOrDefault();
        }));

        /// <summary>
        /// Builds a new collection and assigns it whole, so the Configurations binding is notified
        /// once instead of once per item.
        /// </summary>
        private void LoadAll() => SafeExecute.Execute(() =>
        {
            var configurations = new ObservableCollection<Configuration>();
            var list = _userSettingsService.Get<List<Configuration>>("Configurations");
            foreach (var configuration in list)
            {
                configurations.Add(configuration);
            }

            Configurations = configurations;

            var savedConfiguration = _userConfigFileUtils.GetValue("CurrentConfiguration");
            // Restores the saved selection by name, falls back to the first configuration, and
            // gives null when the list is empty.
            CurrentConfiguration = Configurations.FirstOrDefault(c => c.Name == savedConfiguration) ?? Configurations.FirstOrDefault();

            OnPropertyChanged(nameof(IsEnabledByFilter));
        }, () =>
        {
            // The second delegate clears _canSave before closing, so OnWindowClosed does not save.
            _canSave = false;
            _window.Close();
        }, () => { });

        /// <summary>
        /// Gathers the curves to join and passes them to UnionService. Runs inside
        /// RenbeRiaEvent.Run from UnionProcessCommand.
        /// </summary>
        private void UnionProcess(object index)
        {
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;
            MepCurveSelectionFilter meFilter = new MepCurveSelectionFilter();
            List<MepCurveWrapper>? list;
            // Only the literal string "0" starts a pick; a boxed integer 0 or null falls through
            // to the conditions.
            if (index is string s && s == @"0")
            {
                list = new List<MepCurveWrapper>();
                // The selection filter limits what can be picked. Pressing Esc throws
                // OperationCanceledException, which the calling command ignores.
                var refs = uiDoc.Selection.PickObjects(ObjectType.Element, meFilter, Language.GetItem("t4"));
                foreach (var r in refs)
                {
                    var el = doc.GetElement(r);
                    // GetElement returns a plain Element, so the type is checked again before
                    // wrapping.
                    if (el is MEPCurve mepCurve)
                        list.Add(new MepCurveWrapper(mepCurve));
                }
            }
            else
            {
                // A curve matched by several conditions appears once for each condition.
                list = GetMepCurvsFromConditions(CurrentConfiguration!.Conditions);
            }

            // An empty result does nothing, so no service is called with no curves.
            if (list != null &&
                list.Any())
            {
                _unionService.Union(list);
            }
        }

        /// <summary>
        /// Same gathering as UnionProcess, but the curves are split by the context of the current
        /// SplitMethod.
        /// </summary>
        private void SplitProcess(object index)
        {
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;
            MepCurveSelectionFilter meFilter = new MepCurveSelectionFilter();
            List<MepCurveWrapper>? list;
            if (index is string s && s == @"0")
            {
                list = new List<MepCurveWrapper>();
                var refs = uiDoc.Selection.PickObjects(ObjectType.Element, meFilter, Language.GetItem("t4"));
                foreach (var r in refs)
                {
                    var el = doc.GetElement(r);
                    if (el is MEPCurve mepCurve)
                        list.Add(new MepCurveWrapper(mepCurve));
                }
            }
            else
            {
                list = GetMepCurvsFromConditions(CurrentConfiguration!.Conditions);
            }

            if (list != null &&
                list.Any())
            {
                _splitService.Split(CurrentSplitMethodContext!, list);
            }
        }

        /// <summary>
        /// Concatenates the matches of each condition in order; duplicates are not removed.
        /// </summary>
        private List<MepCurveWrapper> GetMepCurvsFromConditions(IList<Condition> conditions)
        {
            var result = new List<MepCurveWrapper>();
            foreach (var condition in conditions)
            {
                var list = GetMepCurvsFromCondition(condition);
                result.AddRange(list);
            }

            return result;
        }

        private List<MepCurveWrapper> GetMepCurvsFromCondition(Condition condition)
        {
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            // Every non-type element in the document goes through the condition's IsMatch before
            // the MEPCurve type test, so the filter also sees elements that are not curves.
            return new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .Where(condition.ElementApplyFilter.IsMatch)
                .OfType<MEPCurve>()
                .Select(e => new MepCurveWrapper(e))
                .ToList();
        }

        /// <summary>
        /// The old context is unsubscribed first, so only the current context can raise CanSplit.
        /// </summary>
        private void SwitchSplitMethodContextAndControl() => SafeExecute.Execute(() =>
        {
            if (CurrentSplitMethodContext is not null)
                CurrentSplitMethodContext.PropertyChanged -= CurrentSplitMethodContextOnPropertyChanged;

            // SplitMethod is read from the config file here, so the lookup follows the stored
            // value.
            ISplitMethodContext? context =
                _splitMethodContexts.FirstOrDefault(c => c.SplitMethod == SplitMethod);
            if (context is null)
            {
                context = CreateSplitMethodContext();
                _splitMethodContexts.Add(context);
            }

            CurrentSplitMethodContext = context;
            CurrentSplitMethodContext.PropertyChanged += CurrentSplitMethodContextOnPropertyChanged;
            // Raised explicitly because the setter stays silent when the same cached context is
            // reselected.
            OnPropertyChanged(nameof(CurrentSplitMethodContext));

            ISplitMethodControl? control =
                _splitMethodControls.FirstOrDefault(c => c.SplitMethod == SplitMethod);
            if (control is null)
            {
                control = CreateSplitMethodControl();
                _splitMethodControls.Add(control);
            }

            CurrentSplitMethodControl = control;
            OnPropertyChanged(nameof(CurrentSplitMethodControl));

            // The new context's CanProcess may differ from the previous one, so CanSplit is
            // refreshed.
            OnPropertyChanged(nameof(CanSplit));
        });

        /// <summary>
        /// An unknown enum value throws, and SafeExecute in the caller handles it.
        /// </summary>
        private ISplitMethodControl CreateSplitMethodControl() => SplitMethod switch
        {
            SplitMethod.ByLevels => new ByLevelsControl(),
            SplitMethod.ByReferencePlanes => new ByReferencePlanesControl(),
            SplitMethod.MaximumLenght => new MaximumLenghtControl(),
            SplitMethod.ExactLenght => new ExactLenghtControl(),
            SplitMethod.Count => new CountControl(),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// Each context gets the shared config-file helper.
        /// </summary>
        private ISplitMethodContext CreateSplitMethodContext() => SplitMethod switch
        {
            SplitMethod.ByLevels => new ByLevelsContext(_userConfigFileUtils),
            SplitMethod.ByReferencePlanes => new ByReferencePlanesContext(_userConfigFileUtils),
            SplitMethod.MaximumLenght => new MaximumLenghtContext(_userConfigFileUtils),
            SplitMethod.ExactLenght => new ExactLenghtContext(_userConfigFileUtils),
            SplitMethod.Count => new CountContext(_userConfigFileUtils),
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// Inactive cached contexts also receive the event, so they can stay current while hidden.
        /// </summary>
        private void UiApplicationOnViewActivated(object? sender, ViewActivatedEventArgs e) => _splitMethodContexts.ForEach(c => c.UiApplicationOnViewActivated(e));
        private void CurrentSplitMethodContextOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CanProcess changes are passed on, as CanSplit changes.
            if (e.PropertyName == nameof(ISplitMethodContext.CanProcess))
                OnPropertyChanged(nameof(CanSplit));
        }
    }
}
