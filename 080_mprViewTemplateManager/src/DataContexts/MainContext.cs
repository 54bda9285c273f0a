/*
 * View model for a window that lists Revit view templates and edits, deletes, duplicates and
 * copies settings between them. UpdateData loads the templates and document data through a new
 * RevitService into AllViewTemplates, and FilterViewTemplates rebuilds the sorted, filtered list
 * the window shows. Work that touches the model is passed to RenbeRiaEvent.Run, and changes to the
 * document happen inside transactions named after the plugin. Selection changes restart a 10 ms
 * DispatcherTimer; its tick refreshes the selected templates and EditSettings. A ViewActivated
 * handler compares document hash codes to detect a switch of document, then retargets the
 * clipboard and reloads. LoadedWindowCommand must run before commands that use _revitService, and
 * OnClosingCommand undoes the subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprViewTemplateManager.Models;
using mprViewTemplateManager.Services;
using mprViewTemplateManager.Views;

namespace mprViewTemplateManager.DataContexts
{
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Localized plugin name, used as the name of every transaction started in this class.
        /// </summary>
        private static readonly string TransactionName =
            ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

        private readonly Autodesk.Revit.UI.UIApplication _uiApplication;
        private readonly UserSettingsService _userSettingsService;
        private readonly DispatcherTimer _selectionTimer;
        /// <summary>
        /// Hash code of the document last seen; UiApplicationOnViewActivated compares against it to
        /// tell a real document switch from a view switch in the same document.
        /// </summary>
        private int _docHash;
        /// <summary>
        /// Stays null until UpdateData runs, so the tick handler reaches it through a
        /// null-conditional call.
        /// </summary>
        private RevitService _revitService;
        /// <summary>
        /// Master list of wrappers; FilteredViewTemplates is rebuilt from it and holds the same
        /// instances.
        /// </summary>
        private List<ViewTemplateWrapper> _allViewTemplates = new List<ViewTemplateWrapper>();
        private ObservableCollection<ViewTemplateWrapper> _filteredViewTemplates = new ObservableCollection<ViewTemplateWrapper>();
        private ObservableCollection<ViewTemplateWrapper> _selectedViewTemplates = new ObservableCollection<ViewTemplateWrapper>();
        private DocumentData _documentData;
        private ViewTemplateWrapper _selectViewTemplate;
        private string _searchTextFiltersViewTemplates;
        private bool _isVisibleViewTemplates;
        private int _countSelectedViewTemplates;

        /// <summary> Конструктор </summary>
        public MainContext()
        {
            _uiApplication = RenbeRia.ModPlus.UiApplication;
            // The constructor needs an active UI document, since it reads the active document's
            // hash code here.
            _docHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();

            // Removed again in OnClosingCommand, so the application keeps no reference to this
            // context after the window closes.
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;

            EditSettings = new TemplateSettingsContext(this);
            Clipboard = new TemplateSettingsClipboard(_docHash);

            _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            UserConfig = _userSettingsService.Get<UserConfig>();

            // Used as a debounce: each restart pushes the tick 10 ms further, so a burst of
            // selection changes leads to one refresh.
            _selectionTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(10)
            };
            _selectionTimer.Tick += SelectionTimerOnTick;
        }

        /// <summary>
        /// Настройки плагина 
        /// </summary>
        public UserConfig UserConfig { get; }

        public TemplateSettingsContext EditSettings { get; }

        public TemplateSettingsClipboard Clipboard { get; }

        /// <summary> Данные документа </summary>
        public DocumentData DocumentData
        {
            get => _documentData;
            set
            {
                if (Equals(value, _documentData))
                    return;
                _documentData = value;
                OnPropertyChanged(nameof(DocumentData));
            }
        }

        /// <summary> Все шаблоны вида </summary>
        public List<ViewTemplateWrapper> AllViewTemplates
        {
            get => _allViewTemplates;
            set
            {
                if (Equals(value, _allViewTemplates))
                    return;
                _allViewTemplates = value;
                OnPropertyChanged(nameof(AllViewTemplates));
                OnPropertyChanged(nameof(CountViewTemplates));
            }
        }

        /// <summary> Отфильтрованные по условиям шаблоны вида </summary>
        public ObservableCollection<ViewTemplateWrapper> FilteredViewTemplates
        {
            get => _filteredViewTemplates;
            set
            {
                if (Equals(value, _filteredViewTemplates))
                    return;
                _filteredViewTemplates = value;
                OnPropertyChanged(nameof(FilteredViewTemplates));
            }
        }

        public ObservableCollection<ViewTemplateWrapper> SelectedViewTemplates
        {
            get => _selectedViewTemplates;
            set
            {
                if (Equals(value, _selectedViewTemplates))
                    return;
                _selectedViewTemplates = value;
                OnPropertyChanged(nameof(SelectedViewTemplates));
            }
        }

        /// <summary> Выбранный шаблон вида </summary>
        public ViewTemplateWrapper SelectViewTemplate
        {
            get => _selectViewTemplate;
            set
            {
                // The incoming wrapper is swapped for the instance in AllViewTemplates with the
                // same Id, so a wrapper kept from before a reload still selects the current
                // object; with no match the selection becomes null.
                _selectViewTemplate = value == null 
                    ? null 
                    : AllViewTemplates.FirstOrDefault(t => t.Id == value.Id);
                OnPropertyChanged(nameof(SelectViewTemplate));
            }
        }

        /// <summary> Строка фильтрации по имени шаблона вида </summary>
        public string SearchTextFiltersViewTemplates
        {
            get => _searchTextFiltersViewTemplates;
            set
            {
                // Setting the text does not filter by itself; FilteredViewTemplatesCommand calls
                // FilterViewTemplates.
                if (value == _searchTextFiltersViewTemplates)
                    return;
                _searchTextFiltersViewTemplates = value;
                OnPropertyChanged(nameof(SearchTextFiltersViewTemplates));
            }
        }

        /// <summary>Видимость вкладки "Назначение фильтров"</summary>
        public bool IsVisibleViewTemplates
        {
            get => _isVisibleViewTemplates;
            set
            {
                if (_isVisibleViewTemplates == value)
                    return;
                _isVisibleViewTemplates = value;
                OnPropertyChanged(nameof(IsVisibleViewTemplates));
            }
        }

        /// <summary> Выбрана ли вьюшка </summary>
        public bool IsSelectViewTemplate => SelectedViewTemplates?.Count > 0;

        /// <summary> Все видовые фильтры </summary>
        public int CountViewTemplates => AllViewTemplates?.Count ?? 0;

        /// <summary> Количество отфильтрованных видовых фильтров </summary>
        public int CountViewTemplatesByFilter => FilteredViewTemplates?.Count ?? 0;

        /// <summary> Количество выделенных видовых фильтров </summary>
        public int CountSelectedViewTemplates
        {
            get => _countSelectedViewTemplates;
            set
            {
                if (value == _countSelectedViewTemplates)
                    return;
                _countSelectedViewTemplates = value;
                OnPropertyChanged(nameof(CountSelectedViewTemplates));
            }
        }

        /// <summary> Команда, выполняющаяся по кнопке "Применить" </summary>
        public ICommand AcceptCommand => new RelayCommand(
            () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
            {
                // Only wrappers with pending changes are written, all in one transaction; SetValue
                // reports into this ResultService, which is shown once the transaction has been
                // committed.
                var resultService = new ResultService();
                using (Transaction transaction = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document))
                {
                    transaction.Start(TransactionName);
                    foreach (var viewTemplateWrapper in AllViewTemplates.Where(t => t.IsChanged))
                        viewTemplateWrapper.SetValue(resultService);
                    transaction.Commit();
                }

                // Reloads the edit panel from the now-saved wrappers.
                EditSettings.UpdateSelectedProperties();

                resultService.Show(Command.Window);
            })), _ => CanRevertOrAcceptValues());

        /// <summary> Отмена изменений </summary>
        public ICommand CancelCommand => new RelayCommand(
            () => SafeExecute.Execute(Undo),
            _ => CountEditedViewTemplates > 0);

        /// <summary> Команда, выполняющаяся по кнопке "Удалить" </summary>
        public ICommand DeleteViewTemplatesCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                if (!MessageBox.ShowYesNo(Language.GetItem("msg1"), MessageBoxIcon.Alert))
                    return;

                // Snapshot of the selection, because the queued action runs later and
                // SelectedViewTemplates is cleared at its end.
                List<ViewTemplateWrapper> viewTemplates = SelectedViewTemplates.ToList();
                RenbeRiaEvent.Run(
                    () => SafeExecute.Execute(() =>
                    {
                        using (Transaction t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document))
                        {
                            t.Start(TransactionName);
                            foreach (var viewTemplate in viewTemplates)
                            {
                                viewTemplate.Delete();
                                // The wrapper is removed from the master list as well as deleted,
                                // so the list rebuilt by FilterViewTemplates no longer shows it.
                                AllViewTemplates.Remove(viewTemplate);
                            }

                            t.Commit();
                        }

                        SelectedViewTemplates.Clear();
                        FilterViewTemplates();
                    }));
            }),
            _ => IsSelectViewTemplate);

        /// <summary> Команда, выполняющаяся по кнопке "Дублирование шаблона вида" </summary>
        public ICommand DuplicateViewTemplateCommand => new RelayCommand(
            () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
            {
                var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                using (Transaction transaction = new Transaction(doc))
                {
                    transaction.Start(TransactionName);
                    foreach (var viewTemplateWrapper in SelectedViewTemplates)
                    {
                        // Copies the template into the same document with an identity transform;
                        // the returned ids are then checked one by one, and only those that
                        // resolve to a View are renamed and wrapped.
                        var duplicateIds = ElementTransformUtils.CopyElements(
                            doc,
                            new List<ElementId> { viewTemplateWrapper.Id },
                            doc,
                            Transform.Identity,
                            new CopyPasteOptions());
                        foreach (var duplicateId in duplicateIds)
                        {
                            if (!(doc.GetElement(duplicateId) is View viewTemplate))
                                continue;

                            // The name comes from the source name, which already exists, so the
                            // copy normally gets a numbered suffix such as " (1)".
                            TryRename(viewTemplate, NewNameViewTemplate(viewTemplateWrapper.Name));

                            // Adding the wrapper before the next loop pass lets
                            // NewNameViewTemplate count the name just used, so a second copy of
                            // the same source gets the next number.
                            AllViewTemplates.Add(new ViewTemplateWrapper(viewTemplate, DocumentData));
                        }
                    }

                    transaction.Commit();
                }

                FilterViewTemplates();
            })),
            _ => IsSelectViewTemplate);

        public ICommand CopySettingsCommand => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // The command is enabled only when exactly one object is selected, but that object
                // may not be a wrapper, hence the null guard.
                var source = SelectedViewTemplates.FirstOrDefault();
                if (source == null)
                    return;
                Clipboard.Copy(source);
            }),
            _ => CountSelectedViewTemplates == 1);

        public ICommand PasteSettingsCommand =>
            new RelayCommand(() => SafeExecute.Execute(PasteSettings), _ => CanPasteSettings());

        public ICommand FilteredViewTemplatesCommand =>
            new RelayCommand(() => SafeExecute.Execute(FilterViewTemplates));

        public ICommand SelectionChangedTableTypesCommand => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(() => ProcessSelectionChange(objects)));

        public ICommand SelectAllInstanceCommand => new RelayCommand<List<ElementId>>(
            views => SafeExecute.Execute(() => _revitService.ShowElements(views)));

        /// <summary>
        /// Loads the data asynchronously once the window has loaded.
        /// </summary>
        public ICommand LoadedWindowCommand => new RelayCommand(() => SafeExecute.ExecuteAsync(UpdateData));

        /// <summary>
        /// Reactivating the window reruns the timed refresh, so the selected templates are reread
        /// from Revit after the user worked in the model.
        /// </summary>
        public ICommand ActivatedWindowCommand => new RelayCommand(() => SafeExecute.Execute(RestartSelectionTimer));

        public ICommand OnClosingCommand => new RelayCommand(() => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            // Stops and unhooks the timer, saves the user settings and drops the ViewActivated
            // subscription.
            _selectionTimer.Stop();
            _selectionTimer.Tick -= SelectionTimerOnTick;
            _userSettingsService.Set(UserConfig);
            _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
        })));

        /// <summary>Количество видовых фильтров с фильтрами, которые нужно править отдельно</summary>
        private int CountEditedViewTemplates =>
            AllViewTemplates.Count(t => t.IsChanged);

        /// <summary>
        /// First wrapper of the last non-empty selection; UpdateData uses it to restore the
        /// selection after a reload.
        /// </summary>
        private ViewTemplateWrapper SelectedViewTemplateWrapper { get; set; }

        public void RefreshChangedState()
        {
            // Makes WPF query CanExecute again, so Accept and Cancel enable themselves as soon as
            // a wrapper's changed state flips.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Applies the "only used" option, then a case-insensitive substring match on the name
        /// (search "wall" keeps "Exterior Wall Plan"), then sorts by name with
        /// OrdinalStringComparer.
        /// </summary>
        private void FilterViewTemplates()
        {
            var viewTemplates = AllViewTemplates.AsEnumerable();
            if (UserConfig.IsOnlyUsedViewTemplates)
                viewTemplates = viewTemplates.Where(t => t.IsUsedViewTemplate).ToList();
            if (!string.IsNullOrWhiteSpace(SearchTextFiltersViewTemplates))
                viewTemplates = viewTemplates
                    .Where(t => t.Name.IndexOf(SearchTextFiltersViewTemplates, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            
            var tmp = new ObservableCollection<ViewTemplateWrapper>();
            foreach (var viewTemplate in viewTemplates.OrderBy(t => t.Name, new OrdinalStringComparer()))
                tmp.Add(viewTemplate);

            // A new collection is assigned instead of refilling the old one, so the setter raises
            // the change notification for the bound list.
            FilteredViewTemplates = tmp;
            OnPropertyChanged(nameof(CountViewTemplatesByFilter));
            // Raised here because delete and duplicate change AllViewTemplates in place, which
            // bypasses the setter that would raise it.
            OnPropertyChanged(nameof(CountViewTemplates));
        }

        private async Task UpdateData()
        {
            // The list is hidden during the reload; each short delay yields to the dispatcher,
            // giving it a chance to apply the visibility change.
            IsVisibleViewTemplates = false;
            await Task.Delay(10);

            _revitService = new RevitService();
            AllViewTemplates = _revitService.ViewTemplates;
            DocumentData = _revitService.DocumentData;

            FilterViewTemplates();

            await Task.Delay(10);
            IsVisibleViewTemplates = true;

            // Reselects by Id in the newly loaded list through the SelectViewTemplate setter.
            if (SelectedViewTemplateWrapper != null)
                SelectViewTemplate = SelectedViewTemplateWrapper;
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e) =>
            SafeExecute.Execute(() =>
            {
                var actualDocHash = e.Document.GetHashCode();
                if (_docHash == actualDocHash)
                    return;

                _docHash = actualDocHash;
                // The clipboard is told about the new document before the data is reloaded.
                Clipboard.SetActiveDocument(actualDocHash);

                // The reload is queued on the window's dispatcher and is not awaited, so the event
                // handler returns at once.
                _selectionTimer.Dispatcher.InvokeAsync(() => SafeExecute.ExecuteAsync(UpdateData));
            });

        private void ProcessSelectionChange(IList<object> objects)
        {
            // Counts every selected object, while SelectedViewTemplates keeps only wrappers;
            // copying settings depends on this count being 1.
            CountSelectedViewTemplates = objects.Count;
            SelectedViewTemplates = new ObservableCollection<ViewTemplateWrapper>(objects.OfType<ViewTemplateWrapper>());

            if (SelectedViewTemplates.Count > 0)
            {
                SelectedViewTemplateWrapper = SelectedViewTemplates.FirstOrDefault();
            }

            // IsSelectViewTemplate is computed, so its change has to be announced by hand.
            OnPropertyChanged(nameof(IsSelectViewTemplate));

            RestartSelectionTimer();
        }

        private void RestartSelectionTimer()
        {
            // Stopping before starting restarts the interval; without the Stop, a running timer
            // would keep its original deadline.
            _selectionTimer.Stop();
            _selectionTimer.Start();
        }

        private void SelectionTimerOnTick(object sender, EventArgs e)
        {
            // Stopped first so that one restart gives exactly one tick.
            _selectionTimer.Stop();
            SafeExecute.Execute(() =>
            {
                var viewTemplates = SelectedViewTemplates.ToList();
                if (viewTemplates.Count == 0)
                {
                    // With nothing selected the edit panel is cleared directly, without going
                    // through RenbeRiaEvent.Run.
                    EditSettings.UpdateSelectedProperties();
                    return;
                }

                RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    // Refresh from revit
                    foreach (var viewTemplate in viewTemplates.Where(t => !t.IsChanged))
                    {
                        viewTemplate.RefreshFromRevit();
                    }

                    // set values
                    EditSettings.UpdateSelectedProperties();

                    _revitService?.SetSelected(viewTemplates);
                }));
            });
        }

        private bool CanPasteSettings()
        {
            // Needs a copied source and at least one selected template other than it: with source
            // A, selecting only A disables paste, and selecting A and B enables it.
            return Clipboard.HasSource &&
                   IsSelectViewTemplate &&
                   SelectedViewTemplates.Any(t => t.Id != Clipboard.Resolve(AllViewTemplates)?.Id);
        }

        private void PasteSettings()
        {
            // When Resolve finds no matching template in AllViewTemplates, the user is told and
            // the clipboard is cleared, which disables paste.
            var source = Clipboard.Resolve(AllViewTemplates);
            if (source == null) {
                MessageBox.Show(Language.GetItem("msg2"), MessageBoxIcon.Close);
                Clipboard.Clear();
                return;
            }

            // The source itself is never a paste target.
            var targets = SelectedViewTemplates.Where(t => t.Id != source.Id).ToList();
            if (targets.Count == 0)
                return;

            // Pasting is refused while the source or any target has unapplied edits.
            if (source.IsChanged || targets.Any(t => t.IsChanged)) {
                MessageBox.Show(Language.GetItem("msg3"), MessageBoxIcon.Close);
                return;
            }

            var ctx = new CopySettingsContext(source, targets, DocumentData);
            // When the source has no parameters to offer, a message naming it is shown and no
            // dialog opens.
            if (!ctx.HasParams) {
                MessageBox.Show(string.Format(Language.GetItem("msg4"), source.Name), MessageBoxIcon.Close);
                return;
            }

            var window = new CopySettingsWindow(ctx) { Owner = Command.Window };
            var mainWindow = Command.Window;
            // The overlay covers the main window while the dialog is open; the finally block
            // removes it on cancel, success or exception.
            mainWindow.ShowOverlay();
            try {
                if (window.ShowDialog() != true)
                    return;

                // Stops a pending refresh, so it does not run between the dialog closing and the
                // paste.
                _selectionTimer.Stop();

                // Choices are read from the dialog context now, before the action is queued.
                var paramIds = ctx.GetSelectedParamIds();
                var isCopyControlledFlags = ctx.IsCopyControlledFlags;

                RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    var resultService = new ResultService();
                    // Apply returns the number of updated templates; 3 gives msg5 formatted with
                    // 3, and 0 gives msg6.
                    var updated = CopySettingsService.Apply(source, targets, paramIds, isCopyControlledFlags, resultService);
                    EditSettings.UpdateSelectedProperties();
                    resultService.Add(updated > 0
                        ? string.Format(Language.GetItem("msg5"), updated)
                        : Language.GetItem("msg6"), ResultItemType.Info);
                    resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle());
                }));
            }
            finally {
                mainWindow.HideOverlay();
            }
        }

        /// <summary>
        /// A Revit ApplicationException from setting the name is ignored, so the copy then keeps
        /// the name Revit gave it.
        /// </summary>
        private void TryRename(View viewTemplate, string newName)
        {
            try
            {
                viewTemplate.Name = newName;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // ignore
            }
        }

        private string NewNameViewTemplate(string name)
        {
            // Names are compared case-insensitively; if "Plan" and "Plan (1)" exist, the loop
            // returns "Plan (2)", and a name not yet used is returned unchanged.
            var viewTemplateNames = new HashSet<string>(AllViewTemplates.Select(t => t.Name), StringComparer.OrdinalIgnoreCase);
            if (!viewTemplateNames.Contains(name))
                return name;

            var i = 1;
            while (true)
            {
                var clearName = $"{name} ({i})";
                if (!viewTemplateNames.Contains(clearName))
                    return clearName;

                ++i;
            }
        }

        /// <summary>
        /// Calls RejectChanges on each changed wrapper, then refreshes the change flags in the edit
        /// panel.
        /// </summary>
        private void Undo()
        {
            foreach (var viewTemplateWrapper in AllViewTemplates.Where(e => e.IsChanged))
            {
                viewTemplateWrapper.RejectChanges();
            }

            EditSettings.UpdateChangedFlags();
        }

        /// <summary>
        /// Accept is enabled only when something has changed and the edit panel reports no name
        /// error.
        /// </summary>
        private bool CanRevertOrAcceptValues() => CountEditedViewTemplates > 0 && !EditSettings.HasNameError;
    }
}
