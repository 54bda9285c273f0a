/*
 * Acts as the view model for a window that lists the active Revit document's views, legends,
 * schedules, sheets and assembly views as check-box trees of BrowserGroup and BrowserView items,
 * shown in three tabs: index 0 for open views (OpenViews), 1 for all views (ViewGroups) and 2 for
 * favorites (FavoriteViews). ReadData fills the trees, loads the named configurations and selects
 * one. Setting Configuration rebuilds the favorites tree from that configuration's stored view
 * ids. Commands read the shared IsChecked, IsVisible and IsExpanded flags of the trees to open,
 * close, select or favorite views. SaveSettings writes the configurations to an XML file named
 * after the document title.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using drasaTro.Models;

namespace drasaTro
{
    /// <summary>
    /// Контекст основного окна
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// The active document, taken once in the constructor; every collector, GetElement call and
        /// the settings file name use it.
        /// </summary>
        private readonly Document _doc;
        private readonly UIApplication _uIApplication;
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private readonly UserSettingsService _userSettingsService;
        /// <summary>
        /// Closed or hidden after the open, close and select actions, depending on KeepWindowOpen.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Stays null until ReadData picks a configuration, and the configuration commands and
        /// favorite updates dereference it, so ReadData has to run before the window's commands are
        /// used.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Tab index shared by the count, check, expand and select helpers: 0 is OpenViews, 1 is
        /// ViewGroups, 2 is FavoriteViews.
        /// </summary>
        private int _tabControlSelectedIndex;
        private string _searchStringOpenViews;
        private string _searchStringViewGroups;
        private bool _isEnabled = true;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainContext"/>
        /// </summary>
        /// <param name="uiApplication">Экземпляр текущего приложения</param>
        /// <param name="mainWindow">Главное окно</param>
        public MainContext(UIApplication uiApplication, MainWindow mainWindow)
        {
            // ActiveUIDocument is read here without a null check, so a document has to be open
            // when the window is created.
            _doc = uiApplication.ActiveUIDocument.Document;
            _uIApplication = uiApplication;
            _mainWindow = mainWindow;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _userSettingsService = new UserSettingsService("Settings", nameof(FavoriteViews));

            Configurations = new ObservableCollection<Configuration>();
            ViewGroups = new ObservableCollection<BrowserGroup>();
            OpenViews = new ObservableCollection<BrowserGroup>();
            FavoriteViews = new ObservableCollection<BrowserGroup>();

            // Stores "True" for the IsEnabled key under the "drasaTro" section on every
            // construction, whatever the property held before.
            UserConfigFile.SetValue("drasaTro", nameof(IsEnabled), true.ToString(), true);

            // Removes the given favorites entry from the tree, then rebuilds the configuration's
            // id set from every view still in the tree, checked or not. Dependent views promoted
            // by the removal therefore keep their ids.
            ClearFavoriteViewCheck = new RelayCommand<IBrowserItem>(view =>
            {
                RemoveFromFavoriteViews(FavoriteViews, view);
                OnPropertyChanged(nameof(FavoriteViewsCount));
                Configuration.ViewIds =
                    new HashSet<long>(GetAllViewIds(FavoriteViews));
            });
            // Only adding or removing top-level groups is caught here; check changes deeper in the
            // trees reach the counts through BrowserSheetOnPropertyChanged.
            FavoriteViews.CollectionChanged += (_, _) => OnPropertyChanged(nameof(FavoriteViewsCount));
            ViewGroups.CollectionChanged += (_, _) => OnPropertyChanged(nameof(SelectedViewsCount));
            OpenViews.CollectionChanged += (_, _) => OnPropertyChanged(nameof(SelectedViewsCount));
        }

        /// <summary>
        /// Коллекция наборов настроек
        /// </summary>
        public ObservableCollection<Configuration> Configurations { get; }

        /// <summary>
        /// Текущий набор настроек
        /// </summary>
        public Configuration Configuration
        {
            get => _configuration;
            set
            {
                // The reference check stops the favorites tab from being rebuilt when the same
                // configuration is assigned again.
                if (_configuration == value)
                    return;
                _configuration = value;
                OnPropertyChanged(nameof(Configuration));
                // The favorites tree is emptied before it is read, because ReadFavoriteViews
                // reuses any folder with a matching name and returns early when the id set is
                // empty.
                FavoriteViews.Clear();
                ReadFavoriteViews(Configuration.ViewIds);
            }
        }

        /// <summary>
        /// Команда добавления нового набора конфигурации
        /// </summary>
        public ICommand CreateNewConfigurationCommand
        {
            // Builds a unique default name, asks the user for a name, adds the new empty
            // configuration in sorted position and makes it current.
            get => new RelayCommand<MainWindow>(win =>
                SafeExecute.ExecuteAsync(async () =>
                {
                    var nameBase = Language.GetCommonItem("configuration");
                    var index = 1;
                    var name = $"{nameBase} {index}";
                    // Finds the first free numeric suffix: with "Configuration 1" and
                    // "Configuration 2" already present, index ends at 3 and the default becomes
                    // "Configuration 3".
                    while (Configurations.Any(b => b.Name == name))
                    {
                        index++;
                        name = $"{nameBase} {index}";
                    }

                    var newName = await DialogManager.ShowInputAsync(win, Language.GetCommonItem("configurationEnterNewName"),
                        null,
                        new MetroDialogSettings { DefaultText = name, AffirmativeButtonText = Language.GetCommonItem("accept"), NegativeButtonText = Language.GetCommonItem("cancel") });
                    // A null or empty answer from the dialog falls back to the generated name; a
                    // typed name is used as entered.
                    var configuration = new Configuration
                    {
                        Name = string.IsNullOrEmpty(newName) ? name : newName,
                        ViewIds = new HashSet<long>()
                    };
                    Configurations.Add(configuration);
                    // ObservableCollection has no in-place sort, so the list is sorted with the
                    // ordinal comparer, cleared and refilled, which raises a reset and then one
                    // add per item for the bound list.
                    var configurations = Configurations.OrderBy(e => e.Name, new OrdinalStringComparer()).ToList();
                    Configurations.Clear();
                    foreach (Configuration c in configurations)
                    {
                        Configurations.Add(c);
                    }

                    // Assigning the new object runs the Configuration setter, which clears
                    // FavoriteViews and reads its empty id set.
                    Configuration = configuration;
                    FavoriteViews.Clear();
                }));
        }

        /// <summary>
        /// Команда дублирования текущего набора конфигурации
        /// </summary>
        public ICommand DuplicateConfigurationCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // Copies the current configuration through Clone, appends " copy" to the name,
                // inserts it in sorted order and switches to it; the setter then rebuilds
                // favorites from the copied ids.
                var configuration = Configuration.Clone();
                configuration.Name += " copy";
                Configurations.Add(configuration);
                var configurations = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                Configurations.Clear();
                foreach (Configuration c in configurations)
                {
                    Configurations.Add(c);
                }

                Configuration = configuration;
            }));
        }

        /// <summary>
        /// Команда переименования текущего набора конфигурации
        /// </summary>
        public ICommand RenameConfigurationCommand
        {
            get => new RelayCommand<MainWindow>(win =>
                SafeExecute.ExecuteAsync(async () =>
                {
                    var newName = await DialogManager.ShowInputAsync(win, Language.GetCommonItem("configurationEnterNewName"),
                        null,
                        new MetroDialogSettings
                        {
                            DefaultText = Configuration.Name,
                            AffirmativeButtonText = Language.GetCommonItem("accept"),
                            NegativeButtonText = Language.GetCommonItem("cancel")
                        });
                    // An empty or cancelled answer leaves the name unchanged.
                    if (!string.IsNullOrEmpty(newName))
                        Configuration.Name = newName;
                }));
        }

        /// <summary>
        /// Команда удаления текущего набора конфигурации
        /// </summary>
        public ICommand RemoveConfigurationCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // The configuration before the removed one becomes current. With [A, B, C],
                // removing B selects A; removing A gives index -1, so the new first item, B, is
                // selected. The CanExecute condition keeps at least one configuration, so First
                // always finds one.
                var index = Configurations.IndexOf(Configuration) - 1;
                Configurations.Remove(Configuration);
                Configuration = index < 0 ? Configurations.First() : Configurations[index];
            }), _ => Configurations.Count > 1);
        }

        /// <summary>
        /// Количество отмеченных видов в текущей вкладке
        /// </summary>
        public int SelectedViewsCount
        {
            // Counts the checked and visible views of the selected tab by fully enumerating the
            // iterator, so each read walks the whole tree.
            get => GetCheckedViews(SelectedTabIndex).Count();
        }

        /// <summary>
        /// Количество отмеченных видов в избранном
        /// </summary>
        public int FavoriteViewsCount
        {
            // The favorites tab is fixed at index 2, whatever tab is selected.
            get => GetCheckedViews(2).Count();
        }

        /// <summary>
        /// Содержимое вкладки видовых планов, листов, спецификаций
        /// </summary>
        public ObservableCollection<BrowserGroup> ViewGroups { get; }

        /// <summary>
        /// Содержимое вкладки открытых видов, листов, спецификаций
        /// </summary>
        public ObservableCollection<BrowserGroup> OpenViews { get; }

        /// <summary>
        /// Содержимое вкладки избранных видов, листов, спецификаций
        /// </summary>
        public ObservableCollection<BrowserGroup> FavoriteViews { get; set; }

        /// <summary>
        /// Индекс выделенной вкладки
        /// </summary>
        public int SelectedTabIndex
        {
            get => _tabControlSelectedIndex;
            set
            {
                if (_tabControlSelectedIndex == value)
                    return;
                _tabControlSelectedIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
                OnPropertyChanged(nameof(SelectedViewsCount));
            }
        }

        /// <summary>
        /// Признак того, что поиск по спискам разрешен :)
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Оставлять окно открытым после выполнения команды
        /// </summary>
        public bool KeepWindowOpen
        {
            // Read from and written to the user config file on every access rather than held in a
            // field.
            get => _userConfigFileUtils.GetValue(false, "KeepWindowOpen");
            set => _userConfigFileUtils.SetValue(value, "KeepWindowOpen");
        }

        /// <summary>
        /// Строка поиска для вкладки открытых видов, спецификаций
        /// </summary>
        public string SearchStringOpenViews
        {
            get => _searchStringOpenViews;
            set
            {
                if (_searchStringOpenViews == value)
                    return;
                _searchStringOpenViews = value;
                OnPropertyChanged(nameof(SearchStringOpenViews));
                // Filters the tree right away and then raises both counts, because hiding an item
                // changes which checked items are counted.
                Search(OpenViews, value);
            }
        }

        /// <summary>
        /// Строка поиска для вкладки всех видов, спецификаций
        /// </summary>
        public string SearchStringViewGroups
        {
            get => _searchStringViewGroups;
            set
            {
                if (_searchStringViewGroups == value)
                    return;
                _searchStringViewGroups = value;
                OnPropertyChanged(nameof(SearchStringViewGroups));
                Search(ViewGroups, value);
            }
        }

        /// <summary>
        /// Команда проверки всех видов в выделенной вкладки
        /// </summary>
        public ICommand CheckAllCommand
        {
            // Enabled whenever the all-views tab has any group, even when another tab is selected.
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(true, SelectedTabIndex)), _ => ViewGroups.Any());
        }

        /// <summary>
        /// Команда снятия всех видов в выделенной вкладки
        /// </summary>
        public ICommand UncheckAllCommand
        {
            // Enabled only while the selected tab has at least one checked and visible view.
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(false, SelectedTabIndex)), _ => SelectedViewsCount > 0);
        }

        /// <summary>
        /// Команда отметить все в избранном
        /// </summary>
        public ICommand CheckFavoriteCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(true, 2)), _ => FavoriteViews.Any());
        }

        /// <summary>
        /// Команда снять все в избранном
        /// </summary>
        public ICommand UncheckFavoriteCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(false, 2)), _ => FavoriteViewsCount > 0);
        }

        /// <summary>
        /// Команда свернуть все группы в текущей вкладке
        /// </summary>
        public ICommand CollapseAllCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeExpandedStatus(false, SelectedTabIndex)));
        }

        /// <summary>
        /// Команда развернуть все группы в текущей вкладке
        /// </summary>
        public ICommand ExpandAllCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeExpandedStatus(true, SelectedTabIndex)));
        }

        /// <summary>
        /// Команда свернуть все группы в избранном
        /// </summary>
        public ICommand CollapseFavoriteCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeExpandedStatus(false, 2)));
        }

        /// <summary>
        /// Команда развернуть все группы в избранном
        /// </summary>
        public ICommand ExpandFavoriteCommand
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => ChangeExpandedStatus(true, 2)));
        }

        /// <summary>
        /// Команда очистить избранное
        /// </summary>
        public ICommand ClearFavoriteViews
        {
            // Enabled while the favorites tab has at least one top-level group.
            get => new RelayCommand(() => SafeExecute.Execute(ClearFavoriteViewsAll), _ => FavoriteViews.Count > 0);
        }

        /// <summary>
        /// Команда удаления вида из избранного
        /// </summary>
        public ICommand ClearFavoriteViewCheck { get; }

        /// <summary>
        /// Перейти к выделенным элементам во всех видах
        /// </summary>
        public ICommand SelectCheckViewsInAll
        {
            // Adds the checked views of the selected tab to the Revit selection; enabled only when
            // that tab has a checked visible view.
            get => new RelayCommand(() => SafeExecute.Execute(() => SelectCheckViewsVoid(SelectedTabIndex)), _ => SelectedViewsCount > 0);
        }

        /// <summary>
        /// Перейти к выделенным элементам в избранном
        /// </summary>
        public ICommand SelectCheckViewsInFavorite
        {
            get => new RelayCommand(() => SafeExecute.Execute(() => SelectCheckViewsVoid(2)), _ => FavoriteViewsCount > 0);
        }

        /// <summary>
        /// Добавить в избранное выбранные виды
        /// </summary>
        public ICommand AddToFavoriteViews
        {
            // Enabled by the count of the selected tab, including the favorites tab, but
            // AddToFavoriteView adds nothing from index 2 and only re-reads favorites.
            get => new RelayCommand(() => SafeExecute.Execute(() => AddToFavoriteView(SelectedTabIndex)), _ => SelectedViewsCount > 0);
        }

        /// <summary>
        /// Открыть виды из избранного
        /// </summary>
        public ICommand OpenFavoriteViews
        {
            // IsViewsCheck looks only at the top-level favorite groups, so a checked or partly
            // checked folder enables opening.
            get => new RelayCommand(() => SafeExecute.Execute(OpenListFavoriteViews),
                _ => IsViewsCheck(FavoriteViews));
        }

        /// <summary>
        /// Закрыть виды из избранного
        /// </summary>
        public ICommand CloseFavoriteViews
        {
            // Same condition as opening: some top-level favorites folder is checked or partly
            // checked.
            get => new RelayCommand(() => SafeExecute.Execute(CloseListFavoriteViews),
                _ => IsViewsCheck(FavoriteViews));
        }

        /// <summary>
        /// Команда изменения отметки элемента браузера
        /// </summary>
        public ICommand BrowserItemCheckStatusChangedCommand
        {
            // Values[0] is the item whose check box changed and values[1] is the list of items
            // selected in the tree.
            get => new RelayCommand<MultiBindingValues>(objects =>
            {
                var values = objects.Values;
                if (values[0] is BrowserGroup browserGroup)
                {
                    ICollection<BrowserGroup> groups = new List<BrowserGroup> { browserGroup };
                    // A null IsChecked (partly checked group) is not pushed down; a definite value
                    // is applied to every visible item inside the group, and hidden items are
                    // unchecked.
                    if (browserGroup.IsChecked.HasValue)
                        ChangeCheckStatus(groups, browserGroup.IsChecked.Value);
                }
                else if (values[0] is BrowserView browserView)
                {
                    // When the clicked view is part of a multi-selection, its new check state is
                    // copied to the other selected views so they all toggle together.
                    var selectedViews = ((IList<object>)values[1]).OfType<BrowserView>().ToList();
                    if (selectedViews.Contains(browserView))
                    {
                        foreach (var view in selectedViews.Where(i => !ReferenceEquals(i, browserView)))
                            view.IsChecked = browserView.IsChecked;
                    }
                }
            });
        }

        /// <summary>
        /// Команда сохранения настроек
        /// </summary>
        public void SaveSettings()
        {
            _userSettingsService.SetToFile(Path.Combine(Constants.UserDataDirectory, "FavoriteViews", _doc.Title + ".xml"), Configurations, "Configurations");
            // Remembers the current configuration by name; ReadData looks it up again by that
            // name.
            _userConfigFileUtils.SetValue(Configuration.Name, nameof(Configuration));
        }

        /// <summary>
        /// Чтение данных документа
        /// </summary>
        /// <param name="preSelected">Коллекция вкл, отмеченных в момент запуска команды</param>
        public void ReadData(ICollection<ElementId> preSelected)
        {
            try
            {
                // The order of these calls sets the order of the top-level groups in the all-views
                // tab: views, legends, schedules, sheets, assemblies.
                ReadViews(preSelected);
                ReadLegends(preSelected);
                ReadSchedules(preSelected);
                ReadSheets(preSelected);
                ReadAssemblies(preSelected);

                // The open tab is built in the same category order, and each group is added only
                // when it has at least one open view.
                ReadOpenViews();
                ReadOpenLegends();
                ReadOpenSchedules();
                ReadOpenSheets();
                ReadOpenAssemblies();

                // Empty categories stay in ViewGroups but are hidden, so the hidden-group branches
                // of ChangeCheckStatus keep them unchecked.
                foreach (BrowserGroup group in ViewGroups)
                {
                    if (group.SubItems.Count == 0)
                        group.IsVisible = false;
                }

                // Configurations saved for this document title are appended to the collection.
                var configurations = _userSettingsService.GetFromFile<List<Configuration>>(Path.Combine(Constants.UserDataDirectory, "FavoriteViews", _doc.Title + ".xml"), "Configurations");
                foreach (var configuration in configurations)
                {
                    Configurations.Add(configuration);
                }

                // A document with no saved configurations gets one empty default named with the
                // localized "configuration" word and the number 1.
                if (Configurations.Count == 0)
                {
                    Configurations?.Add(new Configuration
                    {
                        Name = Language.GetCommonItem("configuration") + " 1",
                        ViewIds = new HashSet<long>()
                    });
                }

                var savedName = _userConfigFileUtils.GetValue(nameof(Configuration));

                if (Configurations != null)
                {
                    // Restores the last used configuration by name and falls back to the first one
                    // when that name is missing; this assignment triggers the favorites rebuild.
                    var configuration = Configurations.FirstOrDefault(c => c.Name == savedName) ??
                                        Configurations.First();
                    Configuration = configuration;
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading is shown in the exception box and stops the remaining
                // steps, so later groups or configurations may be missing.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Fills the model views group: every non-template view with a category that is not a
        /// sheet, schedule, legend or assembly view, arranged by the current browser organization
        /// for views. Nothing is added when the document has no such organization.
        /// </summary>
        private void ReadViews(ICollection<ElementId> preSelected)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h2"));
            var enumerableViews = new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Category != null && !v.IsTemplate && v is not ViewSheet && v is not ViewSchedule &&
                            v.ViewType != ViewType.Legend && v.AssociatedAssemblyInstanceId == ElementId.InvalidElementId);

            // Views filtered out by the browser organization are dropped inside
            // FillGroupByBrowserOrganization, not here.
            FillGroupByBrowserOrganization(browserSheetGroup, enumerableViews, browserOrganization, preSelected);
            AddTopGroup(browserSheetGroup);
            ViewGroups.Add(browserSheetGroup);
        }

        /// <summary>
        /// Applies the same filter as ReadViews to the views open in the UI, keeping ids in step
        /// with the views list.
        /// </summary>
        private void ReadOpenViews()
        {
            BrowserOrganization browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h2"));

            IList<UIView> openUiViews = _uIApplication.ActiveUIDocument.GetOpenUIViews();

            var views = new List<View>();
            var ids = new List<ElementId>();
            foreach (UIView uiView in openUiViews)
            {
                var elementId = uiView.ViewId;
                if (_doc.GetElement(elementId) is View view && view.Category != null && !view.IsTemplate && view is not ViewSheet && view is not ViewSchedule &&
                    view.ViewType != ViewType.Legend && view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    views.Add(view);
                    ids.Add(elementId);
                }
            }

            if (ids.Count > 0)
            {
                // The open view ids serve as the pre-selection, so every open view starts checked
                // and its folders start expanded.
                FillGroupByBrowserOrganization(browserSheetGroup, views, browserOrganization, ids);
                AddTopGroup(browserSheetGroup);
                OpenViews.Add(browserSheetGroup);
            }
        }

        /// <summary>
        /// Legends are listed flat, sorted by name, and are not grouped by a browser organization.
        /// The group is added even when empty, and ReadData later hides it.
        /// </summary>
        private void ReadLegends(ICollection<ElementId> preSelected)
        {
            var legends = new FilteredElementCollector(_doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => !v.IsTemplate && v.ViewType == ViewType.Legend &&
                            v.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                .ToList();

            var groupLegends = new BrowserGroup(Language.GetItem("h15"));
            FillLegendGroup(groupLegends, legends, preSelected);

            ViewGroups.Add(groupLegends);
        }

        private void ReadOpenLegends()
        {
            var legends = new FilteredElementCollector(_doc)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => !v.IsTemplate && v.ViewType == ViewType.Legend &&
                            v.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                .ToList();

            // A hash set gives constant-time membership tests while filtering legends against the
            // open tabs.
            var openIds = new HashSet<ElementId>(_uIApplication.ActiveUIDocument.GetOpenUIViews().Select(v => v.ViewId));
            var openLegends = legends.Where(v => openIds.Contains(v.Id)).ToList();
            if (openLegends.Count > 0)
            {
                var groupLegends = new BrowserGroup(Language.GetItem("h15"));
                // Passing the open ids as the pre-selection checks every listed legend.
                FillLegendGroup(groupLegends, openLegends, openIds);
                OpenViews.Add(groupLegends);
            }
        }

        /// <summary>
        /// Fills the schedules group from schedules that pass IsBrowserSchedule, arranged by the
        /// schedule browser organization.
        /// </summary>
        private void ReadSchedules(ICollection<ElementId> preSelected)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(_doc);
            if (browserOrganization is null)
                return;

            var browserScheduleGroup = new BrowserGroup(Language.GetItem("h3"));

            var enumerableViews = new FilteredElementCollector(_doc)
                .OfClass(typeof(ViewSchedule))
                .OfType<ViewSchedule>()
                .Where(IsBrowserSchedule);

            FillGroupByBrowserOrganization(browserScheduleGroup, enumerableViews, browserOrganization, preSelected);
            AddTopGroup(browserScheduleGroup);
            ViewGroups.Add(browserScheduleGroup);
        }

        private void ReadOpenSchedules()
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h3"));

            IList<UIView> openUiViews = _uIApplication.ActiveUIDocument.GetOpenUIViews();
            var views = new List<View>();
            var ids = new List<ElementId>();
            foreach (UIView uiView in openUiViews)
            {
                var elementId = uiView.ViewId;
                if (_doc.GetElement(elementId) is ViewSchedule schedule && IsBrowserSchedule(schedule))
                {
                    views.Add(schedule);
                    ids.Add(elementId);
                }
            }

            if (views.Count > 0)
            {
                FillGroupByBrowserOrganization(browserSheetGroup, views, browserOrganization, ids);
                AddTopGroup(browserSheetGroup);
                OpenViews.Add(browserSheetGroup);
            }
        }

        /// <summary>
        /// Fills the sheets group with non-template, non-assembly sheets arranged by the sheet
        /// browser organization.
        /// </summary>
        private void ReadSheets(ICollection<ElementId> preSelected)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h4"));

            var enumerableViews = new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Category != null && !v.IsTemplate && v is ViewSheet &&
                            v.AssociatedAssemblyInstanceId == ElementId.InvalidElementId);

            FillGroupByBrowserOrganization(browserSheetGroup, enumerableViews, browserOrganization, preSelected);
            AddTopGroup(browserSheetGroup);
            ViewGroups.Add(browserSheetGroup);
        }

        /// <summary>
        /// Lists the open sheets, checked by default, under the sheet browser organization.
        /// </summary>
        private void ReadOpenSheets()
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h4"));

            IList<UIView> openUiViews = _uIApplication.ActiveUIDocument.GetOpenUIViews();
            var views = new List<View>();
            var ids = new List<ElementId>();
            foreach (UIView uiView in openUiViews)
            {
                var elementId = uiView.ViewId;
                if (_doc.GetElement(elementId) is ViewSheet sheet && sheet.Category != null && !sheet.IsTemplate && sheet.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    views.Add(sheet);
                    ids.Add(elementId);
                }
            }

            if (views.Count > 0)
            {
                FillGroupByBrowserOrganization(browserSheetGroup, views, browserOrganization, ids);
                AddTopGroup(browserSheetGroup);
                OpenViews.Add(browserSheetGroup);
            }
        }

        /// <summary>
        /// Fills the assemblies group with every non-template view tied to an assembly instance,
        /// whatever its view type. The view browser organization is only checked for null here; the
        /// grouping is by assembly name.
        /// </summary>
        private void ReadAssemblies(ICollection<ElementId> preSelected)
        {
            BrowserOrganization browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h5"));

            var views = new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Category != null && !v.IsTemplate && v.AssociatedAssemblyInstanceId != ElementId.InvalidElementId);

            FillGroupByAssemblies(browserSheetGroup, views, preSelected);
            AddTopGroup(browserSheetGroup);
            ViewGroups.Add(browserSheetGroup);
        }

        /// <summary>
        /// Lists the open assembly views, all checked, grouped by assembly name.
        /// </summary>
        private void ReadOpenAssemblies()
        {
            BrowserOrganization browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
            if (browserOrganization is null)
                return;

            var browserSheetGroup = new BrowserGroup(Language.GetItem("h5"));

            IList<UIView> openUiViews = _uIApplication.ActiveUIDocument.GetOpenUIViews();
            var views = new List<View>();
            var ids = new List<ElementId>();
            foreach (UIView uiView in openUiViews)
            {
                var elementId = uiView.ViewId;
                if (_doc.GetElement(elementId) is View view && view.Category != null && !view.IsTemplate && view.AssociatedAssemblyInstanceId != ElementId.InvalidElementId)
                {
                    views.Add(view);
                    ids.Add(elementId);
                }
            }

            if (views.Count > 0)
            {
                FillGroupByAssemblies(browserSheetGroup, views, ids);
                AddTopGroup(browserSheetGroup);
                OpenViews.Add(browserSheetGroup);
            }
        }

        /// <summary>
        /// Splits the stored ids into five categories and rebuilds one favorites folder per
        /// non-empty category. Ids whose element is not a View, or not in any category, are
        /// skipped. Every item ends up expanded and checked.
        /// </summary>
        private void ReadFavoriteViews(HashSet<long> ids)
        {
            var views = new List<View>();
            var legends = new List<View>();
            var schedules = new List<View>();
            var sheets = new List<View>();
            var assemblies = new List<View>();

            // An empty set leaves the tab as it is; callers clear it first when needed.
            if (!ids.Any())
                return;

            foreach (var id in ids)
            {
                // The stored long id is narrowed to int for the ElementId constructor.
                var elementId = new ElementId((int)id);
                if (_doc.GetElement(elementId) is not View view)
                {
                    continue;
                }

                // The order of the branches decides the category. A legend tied to an assembly
                // fails the first two branches and lands in assemblies. A schedule tied to an
                // assembly fails IsBrowserSchedule and also lands there. A schedule that fails
                // IsBrowserSchedule without an assembly matches no branch and is dropped.
                if (view.ViewType == ViewType.Legend && view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    legends.Add(view);
                }
                else if (view is not ViewSheet && view is not ViewSchedule && view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    views.Add(view);
                }
                else if (view is ViewSchedule schedule && IsBrowserSchedule(schedule))
                {
                    schedules.Add(schedule);
                }
                else if (view is ViewSheet sheet && view.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    sheets.Add(sheet);
                }
                else if (view.AssociatedAssemblyInstanceId != ElementId.InvalidElementId)
                {
                    assemblies.Add(view);
                }
            }

            if (views.Any())
            {
                var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
                if (browserOrganization is not null)
                {
                    // An existing folder with the same localized name is reused and emptied, so
                    // calls from AddToFavoriteView rebuild favorites without duplicating folders.
                    var folder = FavoriteViews.FirstOrDefault(g => g.Name == Language.GetItem("h2")) ??
                                 new BrowserGroup(Language.GetItem("h2"));
                    folder.SubItems.Clear();
                    FillGroupByBrowserOrganization(folder, views, browserOrganization, new List<ElementId>());
                    AddTopGroup(folder);
                    // Removing and re-adding moves the folder to the end, so the folders end up
                    // ordered views, legends, schedules, sheets, assemblies.
                    FavoriteViews.Remove(folder);
                    FavoriteViews.Add(folder);
                }
            }

            if (legends.Any())
            {
                var folder = FavoriteViews.FirstOrDefault(g => g.Name == Language.GetItem("h15")) ??
                             new BrowserGroup(Language.GetItem("h15"));
                folder.SubItems.Clear();
                FillLegendGroup(folder, legends, new List<ElementId>());
                FavoriteViews.Remove(folder);
                FavoriteViews.Add(folder);
            }

            if (schedules.Any())
            {
                var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(_doc);
                if (browserOrganization is not null)
                {
                    var folder = FavoriteViews.FirstOrDefault(g => g.Name == Language.GetItem("h3")) ??
                                 new BrowserGroup(Language.GetItem("h3"));
                    folder.SubItems.Clear();
                    FillGroupByBrowserOrganization(folder, schedules, browserOrganization, new List<ElementId>());
                    AddTopGroup(folder);
                    FavoriteViews.Remove(folder);
                    FavoriteViews.Add(folder);
                }
            }

            if (sheets.Any())
            {
                var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(_doc);
                if (browserOrganization is not null)
                {
                    var folder = FavoriteViews.FirstOrDefault(g => g.Name == Language.GetItem("h4")) ??
                                 new BrowserGroup(Language.GetItem("h4"));
                    folder.SubItems.Clear();
                    FillGroupByBrowserOrganization(folder, sheets, browserOrganization, new List<ElementId>());
                    AddTopGroup(folder);
                    FavoriteViews.Remove(folder);
                    FavoriteViews.Add(folder);
                }
            }

            if (assemblies.Any())
            {
                var folder = FavoriteViews.FirstOrDefault(g => g.Name == Language.GetItem("h5")) ??
                    new BrowserGroup(Language.GetItem("h5"));
                folder.SubItems.Clear();
                FillGroupByAssemblies(folder, assemblies, new List<ElementId>());
                AddTopGroup(folder);
                FavoriteViews.Remove(folder);
                FavoriteViews.Add(folder);
            }

            // Favorites are always shown fully expanded and checked after a rebuild, so Open and
            // Close act on all of them until the user unchecks some.
            ChangeExpandedStatus(true, 2);
            ChangeCheckStatus(true, 2);
            OnPropertyChanged(nameof(FavoriteViewsCount));
        }

        /// <summary>
        /// Заполнение группы видов в соответствие с установленным порядком сортировки на вид.
        /// </summary>
        /// <param name="topGroup">The top group.</param>
        /// <param name="enumerableViews">The enumerable views.</param>
        /// <param name="browserOrganization">The browser organization.</param>
        /// <param name="preSelected">The pre selected.</param>
        private void FillGroupByBrowserOrganization(
            BrowserGroup topGroup,
            IEnumerable<View> enumerableViews,
            BrowserOrganization browserOrganization,
            ICollection<ElementId> preSelected)
        {
            // Builds a folder tree under topGroup from each view's browser folder path. Folders
            // are shared through a key, so views with the same path land in the same folder. The
            // tree is sorted once at the end.
            var sorting = new BrowserOrganizationSorting(browserOrganization);

            // The key combines the parent folder, the grouping parameter ids joined by "/" and the
            // folder name. Two folders with the same name under the same parent stay apart when
            // they come from different grouping paths.
            var groupsByPath = new Dictionary<(BrowserGroup, string, string), BrowserGroup>();

            var views = new List<View>();
            var primaryViewIds = new List<long>();
            var dependantViewIds = new List<long>();

            // Only views that satisfy the browser organization's filters are kept; the primary and
            // dependent lookups below are built from this filtered set.
            var sourceViews = enumerableViews
                .Where(v => browserOrganization.AreFiltersSatisfied(v.Id))
                .ToList();

            foreach (View view in sourceViews)
            {
                // GetPrimaryViewId returns InvalidElementId for a view that is not a dependent, so
                // the list named dependantViewIds receives independent views, while views and
                // primaryViewIds receive dependent views.
                if (view.GetPrimaryViewId() == ElementId.InvalidElementId)
                    dependantViewIds.Add(view.Id.IntegerValue);
                else
                {
                    views.Add(view);
                    primaryViewIds.Add(view.Id.IntegerValue);
                }
            }

            foreach (var view in sourceViews)
            {
                // The FolderItemInfo objects are disposable and are released in the finally block,
                // even when building a branch throws.
                IList<FolderItemInfo> folderItems = browserOrganization.GetFolderItems(view.Id);
                try
                {
                    BrowserGroup group = topGroup;

                    // Walks one level per folder item, creating missing folders and descending, so
                    // group ends at the innermost folder of the view.
                    for (int i = 0; i < folderItems.Count; i++)
                    {
                        FolderItemInfo folderItem = folderItems[i];

                        IList<ElementId> groupingPath = BrowserOrganizationSorting.GetGroupingPath(folderItem);
                        var key = (group, string.Join("/", groupingPath), folderItem.Name);

                        if (!groupsByPath.TryGetValue(key, out var child))
                        {
                            // The loop index is passed as the folder's depth level, and the new
                            // folder is registered with the sorter before it joins its parent.
                            child = new BrowserGroup(folderItem.Name, group, i);
                            groupsByPath.Add(key, child);
                            sorting.RegisterGroup(child, view, groupingPath);
                            group.SubItems.Add(child);
                        }

                        group = child;
                    }

                    // The two id lists are passed in swapped positions: inside FillBrowserGroup,
                    // primaryViewIds holds the independent view ids and dependantViewIds the
                    // dependent ones. The title flag is set only for a non-sheet, non-schedule
                    // view that has no folders.
                    FillBrowserGroup(
                        view,
                        dependantViewIds,
                        primaryViewIds,
                        views,
                        topGroup,
                        group,
                        preSelected,
                        showTitle: folderItems.Count == 0 &&
                                   view is not ViewSheet &&
                                   view is not ViewSchedule);
                }
                finally
                {
                    foreach (FolderItemInfo folderItem in folderItems)
                        folderItem.Dispose();
                }
            }

            // Sorting runs once after the whole tree exists, using the folders registered during
            // the walk.
            sorting.Sort(topGroup);
        }

        private void FillLegendGroup(
            BrowserGroup topGroup,
            IEnumerable<View> legends,
            ICollection<ElementId> preSelected)
        {
            // Legends are ordered by NamingUtils.CompareNames rather than plain string order.
            var comparer = Comparer<string>.Create(NamingUtils.CompareNames);

            foreach (var legend in legends.OrderBy(v => v.Name, comparer))
            {
                var browserSheet = new BrowserView(legend, topGroup);
                browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
                topGroup.SubItems.Add(browserSheet);

                // A pre-selected legend is checked and the legends group expanded so it is visible
                // when the window opens.
                if (preSelected.Contains(legend.Id))
                {
                    browserSheet.IsChecked = true;
                    topGroup.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Groups views into one folder per assembly instance name and sorts the folders by name
        /// and the views inside each folder. Instances that share a name share a folder.
        /// </summary>
        private void FillGroupByAssemblies(BrowserGroup topGroup, IEnumerable<View> views,
            ICollection<ElementId> preSelected)
        {
            // Every folder is stored under key 0, so the dictionary acts as a single list.
            var viewGroups = new Dictionary<int, List<BrowserGroup>>();
            foreach (var view in views)
            {
                var assemblyInstanceId = view.AssociatedAssemblyInstanceId;
                var assemblyInstance = _doc.GetElement(assemblyInstanceId);
                BrowserGroup viewGroup = null;
                // viewGroup is still null in the lambda, so the match needs a folder with that
                // name and no parent; new folders get a parent only through AddTopGroup, after
                // this method.
                if (viewGroups.TryGetValue(0, out var ag))
                    viewGroup = ag.FirstOrDefault(g => g.Name == assemblyInstance.Name && g.ParentGroup == viewGroup);
                if (viewGroup == null)
                {
                    viewGroup = new BrowserGroup(assemblyInstance.Name);
                    if (viewGroups.ContainsKey(0))
                        viewGroups[0].Add(viewGroup);
                    else
                        viewGroups.Add(0, new List<BrowserGroup> { viewGroup });
                }

                // The view entry belongs to the assembly folder, not to topGroup directly.
                var browserAssembly = new BrowserView(view, viewGroup);

                browserAssembly.PropertyChanged += BrowserSheetOnPropertyChanged;
                viewGroup.SubItems.Add(browserAssembly);

                if (preSelected.Contains(view.Id))
                {
                    browserAssembly.IsChecked = true;
                    // The assembly folder is attached to topGroup only after the loop, so topGroup
                    // is expanded directly as well.
                    browserAssembly.ExpandParents();
                    topGroup.IsExpanded = true;
                }
            }

            if (viewGroups.Any())
            {
                // The comparer treats null names as empty strings before comparing.
                var comparerString = Comparer<string>.Create((a, b) =>
                    NamingUtils.CompareNames(a ?? string.Empty, b ?? string.Empty));
                var groups = viewGroups[0].OrderBy(g => g.Name, comparerString).ToList();
                foreach (var group in groups)
                    group.SortViews(SortOrder.Ascending);
                foreach (var group in groups)
                {
                    topGroup.SubItems.Add(group);
                }
            }
        }

        private void FillBrowserGroup(
            View view,
            List<long> primaryViewIds, List<long> dependantViewIds,
            List<View> dependantViews, BrowserGroup topGroup, BrowserGroup parentGroup,
            ICollection<ElementId> preSelected,
            bool showTitle)
        {
            // Adds one view entry to parentGroup and nests its dependent views below it. A
            // dependent view whose primary is also in the set is skipped here, because it appears
            // under its primary. Example: plan 10 with dependent 11 gives entry 10 with child 11,
            // and the later call for view 11 returns at once.
            var primaryViewId = view.GetPrimaryViewId().IntegerValue;
            if (dependantViews.Contains(view) && primaryViewIds.Contains(primaryViewId))
                return;

            var browserSheet = new BrowserView(view, parentGroup, showTitle);

            // Only dependents that passed the browser filters are nested. Each one is created with
            // the primary's folder as parent and the primary's title flag.
            var dependantIds = view.GetDependentViewIds();
            foreach (var id in dependantIds)
            {
                var id1 = id.IntegerValue;
                if (dependantViewIds.Contains(id1))
                {
                    // Skips ids that no longer resolve to a view, or resolve to a view that is not
                    // a dependent.
                    if (!(_doc.GetElement(id) is View dependantView) || dependantView.GetPrimaryViewId() == ElementId.InvalidElementId)
                    {
                        continue;
                    }

                    var dependantBrowserSheet = new BrowserView(dependantView, parentGroup, showTitle);

                    browserSheet.SubItems.Add(dependantBrowserSheet);

                    // A pre-selected dependent checks itself and expands its primary, the folders
                    // above it and the top group.
                    if (preSelected.Contains(id))
                    {
                        dependantBrowserSheet.IsChecked = true;
                        browserSheet.IsExpanded = true;
                        dependantBrowserSheet.ExpandParents();
                        dependantBrowserSheet.IsExpanded = true;
                        topGroup.IsExpanded = true;
                    }
                }
            }

            // The count handler is attached to the primary entry; nested dependents are created
            // without it.
            browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
            parentGroup.SubItems.Add(browserSheet);

            // A pre-selected view is checked and its folder chain and the top group expanded so
            // the check is visible at start.
            if (preSelected.Contains(view.Id))
            {
                browserSheet.IsChecked = true;
                browserSheet.ExpandParents();
                browserSheet.IsExpanded = true;
                topGroup.IsExpanded = true;
            }
        }

        /// <summary>
        /// A schedule is listed only if it is not a template, internal keynote schedule or title
        /// block revision schedule, and is tied to neither an owner view nor an assembly.
        /// </summary>
        private static bool IsBrowserSchedule(ViewSchedule schedule)
        {
            return !schedule.IsTemplate &&
                   !schedule.IsInternalKeynoteSchedule &&
                   !schedule.IsTitleblockRevisionSchedule &&
                   schedule.OwnerViewId == ElementId.InvalidElementId &&
                   schedule.AssociatedAssemblyInstanceId == ElementId.InvalidElementId;
        }

        /// <summary>
        /// Sets only the direct child folders' ParentGroup to topGroup; deeper folders keep the
        /// parent given when they were created.
        /// </summary>
        private void AddTopGroup(BrowserGroup topGroup)
        {
            foreach (var item in topGroup.SubItems)
            {
                if (item is BrowserGroup group)
                {
                    group.ParentGroup = topGroup;
                }
            }
        }

        /// <summary>
        /// Each top-level group is both the item searched and the group expanded on a match.
        /// </summary>
        private void Search(ICollection<BrowserGroup> groups, string searchString)
        {
            foreach (var group in groups)
                SearchInGroup(browserGroup: group, topGroup: group, searchString);
            OnPropertyChanged(nameof(SelectedViewsCount));
            OnPropertyChanged(nameof(FavoriteViewsCount));
        }

        /// <summary>
        /// Shows matching views, the primaries of matching dependents and their folders. Inside
        /// each subfolder the visible views become checked and hidden ones unchecked.
        /// </summary>
        private void SearchInGroup(BrowserGroup browserGroup, BrowserGroup topGroup, string searchString)
        {
            // An empty query restores the unfiltered tree: everything below the group becomes
            // visible and is collapsed.
            if (string.IsNullOrEmpty(searchString))
            {
                ChangeExpandedStatus(browserGroup, expandedStatus: false);
                VisibleAll(browserGroup);
                return;
            }
            
            foreach (var item in browserGroup.SubItems)
            {
                switch (item)
                {
                    case BrowserGroup group:
                        SearchInGroup(group, topGroup, searchString);
                        // After filtering a subfolder, every visible item in it is checked and
                        // every hidden one unchecked, so a search also decides which views the
                        // commands act on.
                        ChangeCheckStatus(group, checkStatus: true);
                        break;
                    case BrowserView browserView:
                    {
                        // Dependents are matched first so a primary that does not match stays
                        // visible when one of its dependents matches. Example: searching "level"
                        // keeps "Plan" visible because its child "Plan - Level 1" matches.
                        var hasVisibleSubView = false;
                        foreach (var subView in browserView.SubItems.OfType<BrowserView>())
                        {
                            ChangeSheetVisibilityBySearch(subView, topGroup, searchString);
                            hasVisibleSubView |= subView.IsVisible;
                        }

                        ChangeSheetVisibilityBySearch(browserView, topGroup, searchString);

                        // Forcing the primary visible overrides its own failed match.
                        if (hasVisibleSubView) 
                            browserView.IsVisible = true;

                        // The dependents are evaluated again now that the primary's visibility is
                        // settled.
                        foreach (var subView in browserView.SubItems.OfType<BrowserView>()) 
                            ChangeSheetVisibilityBySearch(subView, topGroup, searchString);
                        // Visible entries are expanded and their parents opened; hidden entries
                        // are collapsed.
                        browserView.IsExpanded = browserView.IsVisible;
                        if (browserView.IsVisible) 
                            browserView.ExpandParents();
                        break;
                    }
                }
            }
        }

        private void ChangeSheetVisibilityBySearch(BrowserView browserView, BrowserGroup browserGroup, string searchString)
        {
            // Case-insensitive substring match. A whitespace-only query matches every name, so
            // everything becomes visible and expanded.
            browserView.IsVisible = string.IsNullOrWhiteSpace(searchString) || browserView.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
            if (browserView.IsVisible)
            {
                browserView.ExpandParents();
                // Any match expands the top-level group passed in as browserGroup.
                browserGroup.IsExpanded = true;
            }
        }

        /// <summary>
        /// Counts are recomputed on every check change of a subscribed view entry.
        /// </summary>
        private void BrowserSheetOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                OnPropertyChanged(nameof(SelectedViewsCount));
                OnPropertyChanged(nameof(FavoriteViewsCount));
            }
        }

        /// <summary>
        /// Any index other than 0, 1 or 2 leaves every tree unchanged.
        /// </summary>
        private void ChangeCheckStatus(bool checkStatus, int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    ChangeCheckStatus(OpenViews, checkStatus);
                    break;
                case 1:
                    ChangeCheckStatus(ViewGroups, checkStatus);
                    break;
                case 2:
                    ChangeCheckStatus(FavoriteViews, checkStatus);
                    break;
            }
        }

        private void ChangeCheckStatus(ICollection<BrowserGroup> browserGroups, bool checkStatus)
        {
            foreach (BrowserGroup browserGroup in browserGroups)
            {
                // Hidden top-level groups and their contents are always unchecked, whatever status
                // was requested.
                if (browserGroup.IsVisible)
                {
                    browserGroup.IsChecked = checkStatus;
                    ChangeCheckStatus(browserGroup, checkStatus);
                }
                else
                {
                    browserGroup.IsChecked = false;
                    ChangeCheckStatus(browserGroup, checkStatus: false);
                }
            }
        }

        /// <summary>
        /// Visible folders and views take the requested status, recursively. Dependents of a
        /// visible view take it too, even when hidden. Hidden items and all their contents are
        /// unchecked.
        /// </summary>
        private static void ChangeCheckStatus(BrowserGroup browserGroup, bool checkStatus)
        {
            foreach (IBrowserItem item in browserGroup.SubItems)
            {
                if (item.IsVisible)
                {
                    switch (item)
                    {
                        case BrowserGroup group:
                            group.IsChecked = checkStatus;
                            ChangeCheckStatus(group, checkStatus);
                            break;
                        case BrowserView sheet:
                        {
                            sheet.IsChecked = checkStatus;
                            foreach (IBrowserItem subItem in sheet.SubItems)
                            {
                                if (subItem is BrowserView subView)
                                    subView.IsChecked = checkStatus;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    switch (item)
                    {
                        case BrowserGroup group:
                            group.IsChecked = false;
                            ChangeCheckStatus(group, checkStatus: false);
                            break;
                        case BrowserView sheet:
                        {
                            sheet.IsChecked = false;
                            foreach (IBrowserItem subItem in sheet.SubItems)
                            {
                                if (subItem is BrowserView subView)
                                    subView.IsChecked = false;
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only visible top-level groups are expanded or collapsed; hidden groups keep their state.
        /// </summary>
        private void ChangeExpandedStatus(bool expandedStatus, int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    foreach (BrowserGroup group in OpenViews.Where(i => i.IsVisible))
                        ChangeExpandedStatus(group, expandedStatus);
                    break;
                case 1:
                    foreach (BrowserGroup group in ViewGroups.Where(i => i.IsVisible))
                        ChangeExpandedStatus(group, expandedStatus);
                    break;
                case 2:
                    foreach (BrowserGroup group in FavoriteViews.Where(i => i.IsVisible))
                        ChangeExpandedStatus(group, expandedStatus);
                    break;
            }
        }

        /// <summary>
        /// Sets the state on the folder, every nested folder, every view and each view's direct
        /// dependents.
        /// </summary>
        private void ChangeExpandedStatus(BrowserGroup browserGroup, bool expandedStatus)
        {
            browserGroup.IsExpanded = expandedStatus;

            foreach (IBrowserItem item in browserGroup.SubItems)
            {
                switch (item)
                {
                    case BrowserGroup group:
                        ChangeExpandedStatus(group, expandedStatus);
                        break;
                    case BrowserView browserView:
                    {
                        browserView.IsExpanded = expandedStatus;
                        foreach (IBrowserItem subItem in browserView.SubItems)
                        {
                            if (subItem is BrowserView subView)
                                subView.IsExpanded = expandedStatus;
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Makes every item below the group visible; the group's own visibility is left unchanged.
        /// </summary>
        private static void VisibleAll(BrowserGroup browserGroup)
        {
            foreach (var item in browserGroup.SubItems)
            {
                switch (item)
                {
                    case BrowserGroup group:
                        group.IsVisible = true;
                        VisibleAll(group);
                        break;
                    case BrowserView browserView:
                        browserView.IsVisible = true;
                        foreach (var subView in browserView.SubItems.OfType<BrowserView>())
                            subView.IsVisible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Collects ids from the open tab or the all tab into the current configuration. The
        /// favorites tree is then rebuilt in place from the grown id set, so new folders appear
        /// without clearing the existing ones.
        /// </summary>
        private void AddToFavoriteView(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    foreach (var sourceView in OpenViews)
                        AddToFavoriteView(sourceView);
                    break;
                case 1:
                    foreach (var sourceView in ViewGroups)
                        AddToFavoriteView(sourceView);
                    break;
            }

            OnPropertyChanged(nameof(FavoriteViewsCount));

            ReadFavoriteViews(Configuration.ViewIds);
        }

        /// <summary>
        /// Walks a visible folder that is checked or partly checked, adding checked visible views
        /// and their checked visible dependents. A hidden or fully unchecked folder is skipped with
        /// everything inside it.
        /// </summary>
        private void AddToFavoriteView(BrowserGroup sourceGroup)
        {
            // The condition passes only when the group is visible and IsChecked is true or null.
            if ((sourceGroup.IsVisible &&
                 (sourceGroup.IsChecked == false)) ||
                !sourceGroup.IsVisible)
                return;
            foreach (var browserItem in sourceGroup.SubItems)
            {
                switch (browserItem)
                {
                    case BrowserView browserView:
                        UpdateFavoriteViews(browserView);

                        foreach (var subBrowserItem in browserView.SubItems)
                        {
                            if (subBrowserItem is BrowserView subBrowserView)
                                UpdateFavoriteViews(subBrowserView);
                        }

                        break;
                    case BrowserGroup subGroup:
                        AddToFavoriteView(subGroup);
                        break;
                }
            }
        }

        /// <summary>
        /// True when any top-level folder is checked or partly checked (IsChecked true or null).
        /// </summary>
        private bool IsViewsCheck(ICollection<BrowserGroup> collection)
        {
            foreach (var item in collection)
                if (item.IsChecked != false)
                    return true;
            return false;
        }

        /// <summary>
        /// Empties both the tree and the stored ids; the change reaches disk only through
        /// SaveSettings.
        /// </summary>
        private void ClearFavoriteViewsAll()
        {
            FavoriteViews.Clear();
            Configuration.ViewIds = new HashSet<long>();
        }

        /// <summary>
        /// Opens or activates each checked favorite view, unless that would push the number of open
        /// view tabs past 100; then refreshes the open tab or closes the window.
        /// </summary>
        private void OpenListFavoriteViews()
        {
            var uiDoc = _uIApplication.ActiveUIDocument;
            var viewsInGui = new HashSet<ElementId>(uiDoc.GetOpenUIViews().Select(v => v.ViewId));
            // Both checked hidden and visible favorites are collected, because only IsChecked is
            // tested.
            int viewTabCount = viewsInGui.Count;

            var addedViews = new List<long>();
            foreach (var group in FavoriteViews)
            {
                var browserSheetsInBrowserGroup = group.GetAllBrowserViews();
                foreach (var browserSheet in browserSheetsInBrowserGroup)
                {
                    if (browserSheet.IsChecked == false) continue;
                    addedViews.Add(browserSheet.ViewId);
                }
            }

            // The limit counts duplicates and views already open. Example: 95 open tabs and 6
            // checked favorites give 101, so nothing opens even if some of the 6 are already open.
            if (viewTabCount + addedViews.Count > 100)
            {
                MessageBox.Show(Language.GetItem("h16"));
                return;
            }

            foreach (var cur in addedViews.Distinct())
            {
                var idView = new ElementId((int)cur);
                // Already open views are skipped unless the id equals the last collected id, so
                // the last favorite is brought to the front.
                if (viewsInGui.Contains(idView) && cur != addedViews.Last())
                    continue;

                // The active view is skipped because assigning it again has nothing to do.
                if (Equals(uiDoc.ActiveView.Id, idView))
                    continue;

                // Assigning ActiveView opens the view when it is closed and switches to it when it
                // is open.
                if (_doc.GetElement(idView) is View v)
                    uiDoc.ActiveView = v;
            }

            // With the window kept open, only the open-views tab is rebuilt, from scratch, to
            // match the new set of open tabs.
            if (KeepWindowOpen)
            {
                OpenViews.Clear();
                ReadOpenViews();
                ReadOpenLegends();
                ReadOpenSchedules();
                ReadOpenSheets();
                ReadOpenAssemblies();
                return;
            }

            _mainWindow.Close();
        }

        /// <summary>
        /// Closes every open UI view whose id belongs to a checked favorite, then refreshes the
        /// open tab or closes the window.
        /// </summary>
        private void CloseListFavoriteViews()
        {
            // The list of open views is taken once, before any closing, and is reused for every
            // lookup.
            IList<UIView> openUiViews = _uIApplication.ActiveUIDocument.GetOpenUIViews();

            var viewIdsToClose = new List<long>();
            foreach (BrowserGroup group in FavoriteViews)
            {
                IEnumerable<BrowserView> browserViewsInBrowserGroup = group.GetAllBrowserViews();

                foreach (BrowserView browserView in browserViewsInBrowserGroup)
                {
                    if (browserView.IsChecked == false) continue;
                    viewIdsToClose.Add(browserView.ViewId);
                }
            }

            foreach (var id in viewIdsToClose)
            {
                // Ids of favorites that are not open find no UIView and are skipped by the
                // null-conditional call.
                var uiView = openUiViews.FirstOrDefault(openUiView => openUiView.ViewId.IntegerValue == id);

                try
                {
                    uiView?.Close();
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // A Revit InvalidOperationException from Close closes the window unless
                    // KeepWindowOpen is set, and the loop goes on with the remaining ids.
                    if (!KeepWindowOpen)
                        _mainWindow.Close();
                }
            }

            if (KeepWindowOpen)
            {
                OpenViews.Clear();
                ReadOpenViews();
                ReadOpenLegends();
                ReadOpenSchedules();
                ReadOpenSheets();
                ReadOpenAssemblies();
                return;
            }

            _mainWindow.Close();
        }

        /// <summary>
        /// Adds the checked visible views of the given tab to the current Revit selection.
        /// </summary>
        private void SelectCheckViewsVoid(int tabIndex)
        {
            var selectedElementsId = new List<ElementId>();
            switch (tabIndex)
            {
                case 0:
                    foreach (var openView in OpenViews)
                    {
                        foreach (var browserView in GetCheckedViews(openView))
                        {
                            if (browserView is { IsChecked: true, IsVisible: true })
                                selectedElementsId.Add(new ElementId((int)browserView.ViewId));
                        }
                    }
                    break;
                case 1:
                    foreach (var viewGroup in ViewGroups)
                    {
                        foreach (var browserView in GetCheckedViews(viewGroup))
                        {
                            if (browserView is { IsChecked: true, IsVisible: true })
                                selectedElementsId.Add(new ElementId((int)browserView.ViewId));
                        }
                    }
                    break;
                case 2:
                    foreach (var favoriteView in FavoriteViews)
                    {
                        foreach (var browserView in GetCheckedViews(favoriteView))
                        {
                            if (browserView is { IsChecked: true, IsVisible: true })
                                selectedElementsId.Add(new ElementId((int)browserView.ViewId));
                        }
                    }
                    break;
            }

            // With nothing checked, the selection and the window stay as they are.
            if (!selectedElementsId.Any()) 
                return;

            var uiDoc = _uIApplication.ActiveUIDocument;
            // Union keeps the existing selection and removes ids collected twice.
            var newSelection = uiDoc.Selection.GetElementIds().Union(selectedElementsId).ToList();
            uiDoc.Selection.SetElementIds(newSelection);
            
            // When kept open, the window hides and sets ReopenAfterAction, leaving MainWindow to
            // bring it back after the selection.
            if (KeepWindowOpen)
            {
                _mainWindow.ReopenAfterAction = true;
                _mainWindow.Hide();
            }
            else
            {
                _mainWindow.Close();
            }
        }

        /// <summary>
        /// Adds the view's id to the configuration only when the entry is visible, checked and not
        /// yet stored.
        /// </summary>
        private void UpdateFavoriteViews(BrowserView browserView)
        {
            if (!browserView.IsVisible || browserView.IsChecked != true)
                return;
            if (Configuration.ViewIds.Contains(browserView.ViewId))
                return;
            if (browserView.IsChecked)
            {
                Configuration.ViewIds.Add(browserView.ViewId);
            }
        }

        /// <summary>
        /// Lazy iterator over checked and visible views of one tab, taken from GetAllBrowserViews
        /// of each top-level group; other indexes yield nothing.
        /// </summary>
        private IEnumerable<BrowserView> GetCheckedViews(int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    foreach (var group in OpenViews)
                    {
                        foreach (var view in group.GetAllBrowserViews().Where(i => i.IsChecked && i.IsVisible))
                            yield return view;
                    }

                    break;
                case 1:
                    foreach (var group in ViewGroups)
                    {
                        foreach (var view in group.GetAllBrowserViews().Where(i => i.IsChecked && i.IsVisible))
                            yield return view;
                    }

                    break;
                case 2:
                    foreach (var group in FavoriteViews)
                    {
                        foreach (var view in group.GetAllBrowserViews().Where(i => i.IsChecked && i.IsVisible))
                            yield return view;
                    }

                    break;
            }
        }

        /// <summary>
        /// Descends only into visible folders that are checked or partly checked. It yields checked
        /// visible views and their checked visible dependents, so a view under an unchecked folder
        /// is never yielded.
        /// </summary>
        private static IEnumerable<BrowserView> GetCheckedViews(BrowserGroup browserSheetGroup)
        {
            foreach (var item in browserSheetGroup.SubItems)
            {
                switch (item)
                {
                    case BrowserGroup group:
                        if (group.IsChecked != false && group.IsVisible)
                        {
                            foreach (var view in GetCheckedViews(group))
                                yield return view;
                        }

                        break;
                    case BrowserView view:
                        if (view.IsChecked && view.IsVisible)
                            yield return view;
                        foreach (var subItem in view.SubItems)
                        {
                            if (subItem is BrowserView subView && subView.IsChecked && subView.IsVisible)
                                yield return subView;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Gathers every view id in the trees, checked or not, in tree order; duplicates are kept.
        /// </summary>
        private List<long> GetAllViewIds(ICollection<BrowserGroup> groups)
        {
            var viewIds = new List<long>();
            foreach (var group in groups)
                viewIds.AddRange(GetAllViewIds(group));
            return viewIds;
        }

        private List<long> GetAllViewIds(BrowserGroup browserGroup)
        {
            return browserGroup.GetAllBrowserViews().Select(v => v.ViewId).ToList();
        }

        /// <summary>
        /// Removes the first match for target, searching from the last top-level group. A matched
        /// group is removed whole. A group emptied by the removal is dropped.
        /// </summary>
        private void RemoveFromFavoriteViews(ObservableCollection<BrowserGroup> favoriteViews, IBrowserItem target)
        {
            for (int i = favoriteViews.Count - 1; i >= 0; i--)
            {
                BrowserGroup group = favoriteViews[i];

                if (ReferenceEquals(group, target))
                {
                    favoriteViews.RemoveAt(i);
                    return;
                }
                
                if (FindAndRemoveItemRecursive(group.SubItems, target))
                {
                    if (group.SubItems.Count == 0)
                    {
                        favoriteViews.RemoveAt(i);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Searches the list from the end and removes the item that is target by reference. Returns
        /// true once something is removed, so only one occurrence goes.
        /// </summary>
        private static bool FindAndRemoveItemRecursive(IList<IBrowserItem> items, IBrowserItem target)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                IBrowserItem item = items[i];
                
                if (ReferenceEquals(item, target))
                {
                    // Dependents of a removed view move up into its place in the same order.
                    // Example: [X, T, Y] where T has [d1, d2] becomes [X, d1, d2, Y].
                    if (item is BrowserView { SubItems: { Count: > 0 } } browserView)
                    {
                        foreach (IBrowserItem subItem in browserView.SubItems.Reverse())
                        {
                            items.Insert(i + 1, subItem);
                        }
                    }

                    items.RemoveAt(i);
                    return true;
                }

                switch (item)
                {
                    case BrowserGroup group:
                        // A folder emptied by the removal is removed from its own list as well.
                        if (!FindAndRemoveItemRecursive(group.SubItems, target)) continue;

                        if (group.SubItems.Count == 0)
                            items.RemoveAt(i);

                        return true;

                    // A view whose dependents all get removed stays in place as an entry without
                    // children.
                    case BrowserView { SubItems: not null } browserView:
                        if (!FindAndRemoveItemRecursive(browserView.SubItems, target)) continue;
                        
                        return true;
                }
            }
            
            return false;
        }
    }
}
