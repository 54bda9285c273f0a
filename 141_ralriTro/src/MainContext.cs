/*
 * Drives a WPF window that duplicates Revit views and schedules. ReadData builds a tree of
 * BrowserGroup and BrowserView items that mirrors the project browser organization, fills the
 * template names and string view parameters, then loads the saved configurations and selects one.
 * The Configuration setter links each configuration's parameter items to entries of ViewParameters
 * and ViewTemplates, so both must be filled before any configuration is assigned. Commands edit
 * the configuration list, while the check, search and rename routines walk the tree recursively.
 * Proceed passes the checked, visible views to CopyService, then either rebuilds the tree or
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ralriTro.Models;
using ralriTro.Services;
using ralriTro.Utils;
using ModPlusStyle.Controls.Dialogs;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using DragDropEffects = System.Windows.DragDropEffects;
using ListBox = System.Windows.Controls.ListBox;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;

namespace ralriTro
{
    /// <summary>
    /// View model bound to MainWindow; it holds the browser tree, the configuration list and the
    /// progress and enabled state used during copying.
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Backing field for the selected configuration; Proceed reads it directly after copying
        /// instead of going through the property.
        /// </summary>
        private Configuration _configuration;
        private readonly Document _doc;
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Starts at 1 rather than 0 until Proceed sets it to the total number of copies requested.
        /// </summary>
        private int _progressMaximum = 1;
        /// <summary>
        /// Null until the user types; a null or whitespace value makes every view visible again in
        /// ChangeSheetVisibilityBySearch.
        /// </summary>
        private string _searchString;
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private readonly UserSettingsService _userSettingsService;
        private readonly CopyService _copyService;
        /// <summary>
        /// True while the window accepts input; Proceed sets it to false for the duration of a copy
        /// run.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Only wires up services; no data is read here, so ReadData must be called before the
        /// window is used. An active UI document must exist, because its Document is taken on the
        /// first line.
        /// </summary>
        public MainContext(UIApplication uiApplication, MainWindow parentWindow)
        {
            this._doc = uiApplication.ActiveUIDocument.Document;
            this._parentWindow = parentWindow;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            this._userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);
            // CopyService gets the same window and document, so copies go into the document shown
            // to the user.
            this._copyService = new CopyService(parentWindow, _doc);
        }

        public ObservableCollection<Configuration> Configurations { get; } = new ObservableCollection<Configuration>();
        public ObservableCollection<BrowserGroup> ViewGroups { get; } = new ObservableCollection<BrowserGroup>();
        public ObservableCollection<string> ViewTemplates { get; } = new ObservableCollection<string>();
        /// <summary>
        /// A plain List rather than an observable collection, so FillViewParameters raises the
        /// change notification once filling is done; GetViewParameter can later append placeholder
        /// entries to it.
        /// </summary>
        public List<ViewParameter> ViewParameters { get; } = new List<ViewParameter>();

        public int ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                if (_progressMaximum == value)
                    return;
                _progressMaximum = value;
                OnPropertyChanged(nameof(ProgressMaximum));
            }
        }

        public Configuration Configuration
        {
            get => _configuration;
            set
            {
                // Reference comparison, so assigning the same instance again skips the relinking
                // below.
                if (_configuration == value)
                    return;
                _configuration = value;
                if (_configuration != null)
                {
                    // The configuration gets a reference to the parent window.
                    _configuration.MainWindow = _parentWindow;

                    // A template name saved in another document may not exist here; it falls back
                    // to index 0, the localized entry that FillViewTemplates adds before the real
                    // template names. ViewTemplates must be non-empty at this point or First
                    // throws.
                    if (!ViewTemplates.Contains(_configuration.SelectedViewTemplate))
                        _configuration.SelectedViewTemplate = ViewTemplates.First();

                    // parameters
                    foreach (var parameterViewItem in _configuration.ViewParameterFindAndReplaceParameterItems)
                    {
                        // Each assignment relinks stored items to ViewParameter instances of this
                        // document, matched by key. Items restored from settings or imported from
                        // a file therefore end up pointing at entries of ViewParameters.
                        parameterViewItem.Parameter = GetViewParameter(parameterViewItem);
                    }

                    foreach (var parameterViewItem in _configuration.ViewParameterClearParameterValueItems)
                    {
                        parameterViewItem.Parameter = GetViewParameter(parameterViewItem);
                    }

                    // legend parameters
                    foreach (var parameterViewItem in _configuration.LegendParameterFindAndReplaceParameterItems)
                    {
                        // Legend items are resolved against the same ViewParameters list as the
                        // view items.
                        parameterViewItem.Parameter = GetViewParameter(parameterViewItem);
                    }
                }

                OnPropertyChanged(nameof(Configuration));
            }
        }

        /// <summary>
        /// Looks up a parameter by ParameterKey. When none matches but the item carries a saved
        /// name, a placeholder with Exists set to false is appended so the item still shows that
        /// name. When the key is unmatched and the name is null or empty, null is returned and the
        /// item is left without a parameter.
        /// </summary>
        private ViewParameter GetViewParameter(FindAndReplaceParameter findAndReplaceParameter)
        {
            var result = ViewParameters.FirstOrDefault(p => p.Key == findAndReplaceParameter.ParameterKey);
            if (result == null && !string.IsNullOrEmpty(findAndReplaceParameter.ParameterName))
            {
                result = new ViewParameter
                {
                    Exists = false,
                    Name = findAndReplaceParameter.ParameterName
                };
                ViewParameters.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Each getter call returns a new RelayCommand; the command is rebuilt on every binding
        /// read and keeps no state.
        /// </summary>
        public ICommand CreateNewConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // Finds the lowest free numbered name; for example, with "<base> 1" and
                        // "<base> 2" already present, i climbs to 3 and the new configuration is
                        // named "<base> 3".
                        var baseName = Language.GetCommonItem("configuration");
                        var i = 1;
                        var name = $"{baseName} {i}";
                        while (Configurations.Any(c => c.Name == name))
                        {
                            i++;
                            name = $"{baseName} {i}";
                        }

                        var newConfiguration = new Configuration { Name = name };
                        Configurations.Add(newConfiguration);
                        // ObservableCollection has no in-place sort, so the list is copied in
                        // ordinal name order, cleared and refilled; bindings see a reset followed
                        // by adds. The same pattern is used by duplicate and import.
                        var bufConfigurations = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                        Configurations.Clear();
                        foreach (var bufConfiguration in bufConfigurations)
                        {
                            Configurations.Add(bufConfiguration);
                        }

                        // Selecting the new configuration runs the setter, which links its
                        // template and parameter items.
                        Configuration = newConfiguration;
                    }));
            }
        }

        public ICommand DuplicateConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // Clones the selected configuration and appends " copy" to its name; the
                        // clone is then sorted in and selected like a new one.
                        var newConfiguration = Configuration.Clone();
                        newConfiguration.Name += " copy";
                        Configurations.Add(newConfiguration);
                        var bufConfigurations = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                        Configurations.Clear();
                        foreach (var bufConfiguration in bufConfigurations)
                        {
                            Configurations.Add(bufConfiguration);
                        }

                        Configuration = newConfiguration;
                    }));
            }
        }

        public ICommand RenameConfigurationCommand
        {
            get
            {
                // The window arrives as the command parameter so the input dialog is shown over
                // it. A null or empty result, as from the negative button, leaves the name
                // unchanged.
                return new RelayCommand<MainWindow>(
                    win => SafeExecute.ExecuteAsync(async () =>
                    {
                        var newName = await DialogManager.ShowInputAsync(win,
                            Language.GetCommonItem("configurationEnterNewName"),
                            null,
                            new MetroDialogSettings
                            {
                                DefaultText = Configuration.Name,
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        if (!string.IsNullOrEmpty(newName))
                            Configuration.Name = newName;
                    }));
            }
        }

        public ICommand ExportConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // The default file name is the configuration name; OverwritePrompt asks
                        // before an existing file is replaced.
                        var sfd = new Microsoft.Win32.SaveFileDialog { OverwritePrompt = true };
                        sfd.Filter = @"xml|*.xml";
                        sfd.AddExtension = true;
                        sfd.FileName = Configuration.Name + ".xml";
                        if (sfd.ShowDialog() == true)
                        {
                            // The root key "Configuration" is the same key
                            // ImportConfigurationCommand passes to GetFromFile, so exported files
                            // can be read back. Explorer then opens with the saved file selected.
                            _userSettingsService.SetToFile(sfd.FileName, Configuration, @"Configuration");
                            FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                        }
                    }),
                    _ => Configuration != null);
            }
        }

        public ICommand ImportConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        var ofd = new Microsoft.Win32.OpenFileDialog { Multiselect = false };
                        ofd.AddExtension = true;
                        ofd.Filter = @"xml|*.xml";
                        if (ofd.ShowDialog() == true)
                        {
                            // Read from the chosen file under the same "Configuration" key used on
                            // export.
                            var configuration = _userSettingsService.GetFromFile<Configuration>(ofd.FileName, @"Configuration");
                            var j = 1;
                            // Deduplicates the name by appending a counter to the original name,
                            // not to the previous attempt: with "A" and "A_1" present, an imported
                            // "A" tries "A_1" and then becomes "A_2".
                            var nName = configuration.Name;
                            while (Configurations.Any(c => c.Name == nName))
                            {
                                nName = $@"{configuration.Name}_{j}";
                                j++;
                            }

                            configuration.Name = nName;
                            Configurations.Add(configuration);
                            var bufConfigurations = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                            Configurations.Clear();
                            foreach (var bufConfiguration in bufConfigurations)
                            {
                                Configurations.Add(bufConfiguration);
                            }

                            // Assigning through the property links the imported parameter items to
                            // this document's ViewParameters.
                            Configuration = configuration;
                        }
                    }));
            }
        }

        public ICommand RemoveConfigurationCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // The index of the preceding item is taken before removal. Removing the
                        // item at index 2 selects the one at index 1; removing index 0 gives -1,
                        // and the new first item is selected instead.
                        var ci = Configurations.IndexOf(Configuration) - 1;
                        Configurations.Remove(Configuration);
                        Configuration = ci < 0 ? Configurations.First() : Configurations[ci];
                    }), _ => Configurations.Count > 1);
            }
        }

        /// <summary>
        /// Recomputed by walking the whole tree on every read; it is never cached, so callers raise
        /// its change notification by hand after checks or visibility change.
        /// </summary>
        public int SelectedViewsCount => GetCheckedViews().Count();

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                // A synchronous Invoke of an empty action at Render priority blocks until queued
                // work at that priority and above has run. The window can then redraw its enabled
                // state before a long synchronous copy holds the UI thread.
                _parentWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
                // Filtering runs on every change to the text, not on a separate command.
                Search();
            }
        }

        public ICommand CheckAllCommand
        {
            // Check-all is available once any group exists; uncheck-all only while at least one
            // checked, visible view exists.
            get => new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() => ChangeCheckStatus(true));
                },
                _ => ViewGroups.Any());
        }

        public ICommand UncheckAllCommand
        {
            get => new RelayCommand(
                () =>
                {
                    SafeExecute.Execute(() => ChangeCheckStatus(false));
                },
                _ => SelectedViewsCount > 0);
        }

        public bool IsFullVersion => Command.IsFullVersion;

        public ICommand SearchAndReplaceInViewNamesCommand => new RelayCommand(SearchAndReplaceInViewNames);
        public ICommand ProceedCommand => new RelayCommand(Proceed);

        /// <summary>
        /// Only sets the flag; Proceed resets it to false before each run.
        /// </summary>
        public ICommand AbortCommand => new RelayCommand(() => _copyService.Abort = true);

        /// <summary>
        /// The order matters: the tree comes first, then FillViewTemplates and FillViewParameters,
        /// and only then the Configuration assignment, whose setter depends on both lists.
        /// Preselected ids are only honored in the full version; otherwise an empty list is passed.
        /// Any exception is shown in an exception box, and the remaining steps are skipped.
        /// </summary>
        public void ReadData(ICollection<ElementId> preSelected)
        {
            try
            {
                ReadSheetBrowser(IsFullVersion ? preSelected : new List<ElementId>());
                ReadSchedules(IsFullVersion ? preSelected : new List<ElementId>());
                ReadViewTemplates();

                // Checking preselected items at build time goes through
                // BrowserSheetOnPropertyChanged, but the count is announced once more here.
                if (IsFullVersion && preSelected.Any())
                    OnPropertyChanged(nameof(SelectedViewsCount));

                FillViewTemplates();
                FillViewParameters();

                foreach (var configuration in _userSettingsService.Get<List<Configuration>>(@"Configurations")
                    .OrderBy(c => c.Name, new OrdinalStringComparer()))
                {
                    Configurations.Add(configuration);
                }

                // Guarantees at least one configuration, which the First calls below and in
                // RemoveConfigurationCommand rely on.
                if (Configurations.Count == 0)
                    Configurations.Add(new Configuration { Name = $"{Language.GetCommonItem(@"configuration")} 1" });

                var savedName = _userConfigFileUtils.GetValue(@"Configuration");
                // Falls back to the first configuration when the saved name is null or no longer
                // present.
                var config = Configurations.FirstOrDefault(c => c.Name == savedName) ?? Configurations.First();
                Configuration = config;
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
            }
        }

        /// <summary>
        /// Writes the whole list plus the selected name; Configuration must be non-null here
        /// because its Name is read.
        /// </summary>
        public void SaveSettings()
        {
            _userSettingsService.Set(Configurations, @"Configurations");
            _userConfigFileUtils.SetValue(Configuration.Name, @"Configuration");
        }

        /// <summary>
        /// Collects non-template views that have a category, leaving out sheets and schedules, and
        /// groups them by the current view browser organization.
        /// </summary>
        private void ReadSheetBrowser(ICollection<ElementId> preSelected)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForViews(_doc);
            var topGroup = new BrowserGroup(Language.GetItem("h7"));
            var sheetViews = new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.Category != null && !v.IsTemplate && !(v is ViewSheet) && !(v is ViewSchedule));
            FillGroupByBrowserOrganization(topGroup, sheetViews, browserOrganization, preSelected);
            ViewGroups.Add(topGroup);
        }

        private void ReadSchedules(ICollection<ElementId> preSelected)
        {
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(_doc);
            var topGroup = new BrowserGroup(Language.GetItem("h6"));
            // Keeps only schedules with no owner view (OwnerViewId is InvalidElementId) that the
            // API reports as duplicable with ViewDuplicateOption.Duplicate.
            var schedules = new FilteredElementCollector(_doc).OfCategory(BuiltInCategory.OST_Schedules)
                .OfType<ViewSchedule>()
                .Where(s => s.OwnerViewId == ElementId.InvalidElementId && s.CanViewBeDuplicated(ViewDuplicateOption.Duplicate));
            FillGroupByBrowserOrganization(topGroup, schedules, browserOrganization, preSelected);
            ViewGroups.Add(topGroup);
        }

        /// <summary>
        /// Sorts every view template into one of six level-1 subgroups by ViewType. Subgroups that
        /// stay empty are dropped, and the remaining ones are added in ordinal name order. These
        /// items get no PropertyChanged handler here, unlike views built by
        /// FillGroupByBrowserOrganization.
        /// </summary>
        private void ReadViewTemplates()
        {
            var allTemplate = new BrowserGroup(Language.GetItem(@"h14"));
            var templates = new FilteredElementCollector(this._doc).OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View)).OfType<View>().Where(v => v.IsTemplate).ToList();

            var threeDViewTemplate = new BrowserGroup(Language.GetItem(@"vtf1"), allTemplate, 1);
            var ceilingPlanTemplate = new BrowserGroup(Language.GetItem(@"vtf2"), allTemplate, 1);
            var elevationsTemplate = new BrowserGroup(Language.GetItem(@"vtf3"), allTemplate, 1);
            var floorPlansTemplate = new BrowserGroup(Language.GetItem(@"vtf4"), allTemplate, 1);
            var draftingTemplate = new BrowserGroup(Language.GetItem(@"vtf5"), allTemplate, 1);
            var otherTemplate = new BrowserGroup(@"Other", allTemplate, 1);
            foreach (var view in templates)
            {
                // ThreeD and Walkthrough share one group, and Elevation, Section and Detail share
                // another; any type not matched below lands in the "Other" group.
                if (view.ViewType is ViewType.ThreeD or ViewType.Walkthrough)
                    threeDViewTemplate.SubItems.Add(new BrowserView(view, threeDViewTemplate));
                else if (view.ViewType == ViewType.CeilingPlan)
                    ceilingPlanTemplate.SubItems.Add(new BrowserView(view, ceilingPlanTemplate));
                else if (view.ViewType is ViewType.Elevation or ViewType.Section or ViewType.Detail)
                    elevationsTemplate.SubItems.Add(new BrowserView(view, elevationsTemplate));
                else if (view.ViewType is ViewType.FloorPlan or ViewType.EngineeringPlan or ViewType.AreaPlan)
                    floorPlansTemplate.SubItems.Add(new BrowserView(view, floorPlansTemplate));
                else if (view.ViewType is ViewType.DraftingView or ViewType.Legend or ViewType.Rendering)
                    draftingTemplate.SubItems.Add(new BrowserView(view, draftingTemplate));
                else
                    otherTemplate.SubItems.Add(new BrowserView(view, otherTemplate));
            }

            var subGroups = new List<BrowserGroup>
            {
                threeDViewTemplate,
                ceilingPlanTemplate,
                elevationsTemplate,
                floorPlansTemplate,
                draftingTemplate,
                otherTemplate
            };
            var ssg = subGroups.Where(g => g.SubItems.Any());
            foreach (var subGroup in ssg.OrderBy(g => g.Name, new OrdinalStringComparer()))
            {
                allTemplate.SubItems.Add(subGroup);
            }

            ViewGroups.Add(allTemplate);
        }

        /// <summary>
        /// Builds nested groups from the folder path that GetFolderItems returns for each view.
        /// keyValuePairs indexes every created group by depth so later views can reuse it. For
        /// example, path ["Plans", "Level 1"] creates "Plans" at level 0, creates "Level 1" under
        /// it at level 1 and puts the view in "Level 1"; a second view with the same path reuses
        /// both groups. Only the level-0 groups are attached to topGroup, at the end.
        /// </summary>
        private void FillGroupByBrowserOrganization(BrowserGroup topGroup,
            IEnumerable<View> views, BrowserOrganization browserOrganization, ICollection<ElementId> preSelected)
        {
            // сортировка по организации в обозревателе проекта
            var sortingOrder = browserOrganization.SortingOrder;

            // части структуры в обозревателе проекта
            var keyValuePairs = new Dictionary<int, List<BrowserGroup>>();

            // виды, не попавшие в организацию - будут добавлены в отдельную группу
            var notOrganized = new List<View>();

            // ********* непосредственное заполнение
            foreach (var view in views)
            {
                // Items are taken outermost folder first, and the loop index is used as the group
                // depth.
                var folderItems = browserOrganization.GetFolderItems(view.Id);
                if (folderItems.Any())
                {
                    BrowserGroup parentGroup = null;

                    // заполнение групп и подгрупп, если есть папки организации
                    for (var level = 0; level < folderItems.Count; level++)
                    {
                        var folderItem = folderItems[level];
                        BrowserGroup bg = null;
                        // A match needs the same name and the same parent, so equally named
                        // folders under different parents stay separate groups.
                        if (keyValuePairs.ContainsKey(level))
                            bg = keyValuePairs[level].FirstOrDefault(g => g.Name == folderItem.Name && g.ParentGroup == parentGroup);
                        if (bg == null)
                        {
                            bg = new BrowserGroup(folderItem.Name, parentGroup, level);
                            if (keyValuePairs.ContainsKey(level))
                                keyValuePairs[level].Add(bg);
                            else keyValuePairs.Add(level, new List<BrowserGroup> { bg });

                            // parentGroup is null at level 0, so top-level groups are not attached
                            // here; they are added to topGroup in the sorting step below.
                            parentGroup?.SubItems.Add(bg);
                        }

                        parentGroup = bg;

                        // после перебора всех папок - заполняем вид в самую внутреннюю группу
                        if (level != folderItems.Count - 1) continue;
                        var sheetBrowser = new BrowserView(view, parentGroup);
                        sheetBrowser.PropertyChanged += BrowserSheetOnPropertyChanged;
                        parentGroup.SubItems.Add(sheetBrowser);

                        // A preselected view is checked and its ancestors and topGroup are
                        // expanded, so it is visible when the window opens.
                        if (preSelected.Contains(view.Id))
                        {
                            sheetBrowser.IsChecked = true;
                            sheetBrowser.ExpandParents();
                            topGroup.IsExpanded = true;
                        }
                    }
                }
                else
                {
                    // вид не попал в организацию обозревателя проекта
                    notOrganized.Add(view);
                }
            }

            // видов, не попавших в организацию
            if (notOrganized.Any())
            {
                // Ensures level 0 exists so the unorganized group is sorted together with the
                // top-level folders.
                if (!keyValuePairs.ContainsKey(0))
                    keyValuePairs.Add(0, new List<BrowserGroup>());

                var notOrganizedName = Language.GetItem(@"notOrganized");
                // Fallback name when the localized item is missing. In ordinal ascending order "!"
                // sorts before digits and letters, so this group comes first.
                if (string.IsNullOrEmpty(notOrganizedName))
                    notOrganizedName = @"!Not organized";
                var otherGroup = new BrowserGroup(notOrganizedName);

                foreach (var view in notOrganized)
                {
                    var sheetBrowser = new BrowserView(view, otherGroup);
                    sheetBrowser.PropertyChanged += BrowserSheetOnPropertyChanged;
                    otherGroup.SubItems.Add(sheetBrowser);
                    if (preSelected.Contains(view.Id))
                    {
                        sheetBrowser.IsChecked = true;
                        sheetBrowser.ExpandParents();
                        topGroup.IsExpanded = true;
                    }
                }

                keyValuePairs[0].Add(otherGroup);
            }

            // сортировка заполненных групп
            if (keyValuePairs.Any())
            {
                var nameComparer = new OrdinalStringComparer();

                // Top-level groups follow the browser's sort direction, compared ordinally by
                // name, and SortViews gets the matching direction for each of them.
                if (sortingOrder == SortingOrder.Ascending)
                {
                    var t = keyValuePairs[0].OrderBy(g => g.Name, nameComparer).ToList();
                    foreach (var browserSheetGroup in t)
                        browserSheetGroup.SortViews(SortOrder.Ascending);
                    foreach (var browserSheetGroup in t)
                    {
                        topGroup.SubItems.Add(browserSheetGroup);
                    }
                }
                else
                {
                    var t = keyValuePairs[0].OrderByDescending(g => g.Name, nameComparer).ToList();
                    foreach (var browserSheetGroup in t)
                        browserSheetGroup.SortViews(SortOrder.Descending);
                    foreach (var browserSheetGroup in t)
                    {
                        topGroup.SubItems.Add(browserSheetGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Index 0 is always the localized entry added before the real names, which the
        /// Configuration setter uses as its fallback. Template names follow in ordinal order, and
        /// duplicate names are kept as they are.
        /// </summary>
        private void FillViewTemplates() => SafeExecute.Execute(() =>
        {
            var templates = new FilteredElementCollector(this._doc).OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.IsTemplate)
                .Select(v => v.Name);
            ViewTemplates.Add(Language.GetItem("h34"));
            foreach (var template in templates.OrderBy(s => s, new OrdinalStringComparer()))
            {
                ViewTemplates.Add(template);
            }
        });

        /// <summary>
        /// Заполняет список возможных параметров для свойств "Найти/Заменить значения в параметрах видов"
        /// и "Очистить значения указанных параметров (в любом случае будут очищены значения пользовательских параметров)"
        /// </summary>
        private void FillViewParameters() => SafeExecute.Execute(() =>
        {
            // Any non-template floor plan serves as a sample for reading the parameter set that
            // views carry.
            var viewPlan = new FilteredElementCollector(_doc).WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Views)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => !v.IsTemplate)
                .FirstOrDefault(v => v.ViewType == ViewType.FloorPlan);
            if (viewPlan == null)
            {
                // When the document has no floor plan, a temporary one is created from the first
                // floor-plan view family type and the first level. Its parameters are read, and
                // the transaction is rolled back so the document is left unchanged.
                using var t = new Transaction(_doc, @"Create temp view");
                t.Start();
                var viewFamilyTypeId = new FilteredElementCollector(_doc).WhereElementIsElementType()
                    .OfClass(typeof(ViewFamilyType))
                    .OfType<ViewFamilyType>()
                    .FirstOrDefault(t => t.ViewFamily == ViewFamily.FloorPlan)?.Id;
                var levelId = new FilteredElementCollector(_doc)
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Levels)
                    .OfClass(typeof(Level))
                    .FirstElementId();
                viewPlan = ViewPlan.Create(_doc, viewFamilyTypeId, levelId);
                FillViewParameters(viewPlan);
                t.RollBack();
            }
            else
            {
                FillViewParameters(viewPlan);
            }

            // ViewParameters is a plain List, so the binding is refreshed by hand.
            OnPropertyChanged(nameof(ViewParameters));
        });

        private void FillViewParameters(View view)
        {
            // Keeps only string-valued parameters, in ordinal order of definition name, and skips
            // the built-in view name. The cast assumes every definition is an InternalDefinition.
            foreach (var parameter in view.Parameters.OfType<Parameter>()
                .OrderBy(p => p.Definition.Name, new OrdinalStringComparer()))
            {
                if (parameter.StorageType != StorageType.String
                    || ((InternalDefinition)parameter.Definition).BuiltInParameter == BuiltInParameter.VIEW_NAME)
                    continue;

                ViewParameters.Add(new ViewParameter(parameter) { Exists = true });
            }
        }

        /// <summary>
        /// When nothing is checked and visible, a message is shown and no state changes. Otherwise
        /// the UI is disabled, the progress maximum is set, and CopyService duplicates the views
        /// with the current configuration and template list.
        /// </summary>
        private void Proceed()
        {
            var viewsToCopy = GetCheckedViews().ToList();
            if (!viewsToCopy.Any())
            {
                DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("h36"), null);
                return;
            }

            try
            {
                _copyService.Abort = false;
                IsEnabled = false;
                // Total of the copies requested per view; for example, two views with CopyCount 3
                // and 2 give a maximum of 5.
                ProgressMaximum = viewsToCopy.Sum(item => item.CopyCount);
                _copyService.DuplicateViews(viewsToCopy, Configuration, ViewTemplates);
                if (_configuration.IsCheckedOpenNewViews)
                {
                    foreach (var newView in _copyService.NewViews)
                    {
                        // Each new view is requested through the UI application held by
                        // RenbeRia.ModPlus.
                        RenbeRia.ModPlus.UiApplication.ActiveUIDocument.RequestViewChange(newView);
                    }
                }

                if (_configuration.LeaveWindowOpen)
                {
                    // The current expansion and check state is captured before the tree is
                    // cleared, then restored onto the rebuilt tree, which now includes the new
                    // views. ViewTemplates and ViewParameters are not refilled.
                    var browserCache = new BrowserCache(this.ViewGroups);
                    ViewGroups.Clear();
                    ReadSheetBrowser(new List<ElementId>());
                    ReadSchedules(new List<ElementId>());
                    ReadViewTemplates();
                    browserCache.RestoreState(ViewGroups);
                    // Input is re-enabled only on this branch; on the other branch the window
                    // closes instead.
                    IsEnabled = true;
                }
                else
                {
                    _parentWindow.Close();
                }
            }
            catch (Exception exception)
            {
                // On failure the window is closed before the exception is shown.
                _parentWindow.Close();
                exception.Show();
            }
        }

        /// <summary>
        /// Only BrowserView items change visibility; groups are walked but never hidden. The count
        /// is announced again because GetCheckedViews skips hidden views.
        /// </summary>
        private void Search()
        {
            foreach (var browserSheetGroup in ViewGroups)
            {
                SearchInGroup(browserSheetGroup);
            }

            OnPropertyChanged(nameof(SelectedViewsCount));
        }

        private void SearchInGroup(BrowserGroup browserSheetGroup)
        {
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserGroup subGroup)
                    SearchInGroup(subGroup);
                if (browserItem is BrowserView browserSheet)
                    ChangeSheetVisibilityBySearch(browserSheet);
            }
        }

        private void ChangeSheetVisibilityBySearch(BrowserView browserView)
        {
            // A plain string Contains, so the match is case-sensitive and ordinal; "plan" does not
            // match "Floor Plan".
            browserView.IsVisible = string.IsNullOrWhiteSpace(SearchString) || browserView.Name.Contains(SearchString);
        }

        /// <summary>
        /// Attached to every view built by FillGroupByBrowserOrganization. Outside the full
        /// version, a check that pushes the count above 3 is undone at once. With 3 checked,
        /// checking a fourth gives a count of 4, so it is unchecked; that raises this handler
        /// again, and the count is back to 3.
        /// </summary>
        private void BrowserSheetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BrowserView.IsChecked))
            {
                OnPropertyChanged(nameof(SelectedViewsCount));
                if (!IsFullVersion && SelectedViewsCount > 3)
                    ((BrowserView)sender).IsChecked = false;
            }
        }

        // начало операций с поиском и заменой значений имен листов
        #region работа с поиском и заменой значений имен листов

        private async void SearchAndReplaceInViewNames()
        {
            // The view model's callback hides the dialog first and, unless the model was canceled,
            // applies the replacement. Exceptions thrown there are shown rather than propagated.
            var customDialog = new CustomDialog(_parentWindow) { Title = Language.GetItem(@"h56") };
            var searchAndReplaceViewModel = new SearchAndReplaceViewModel(model =>
            {
                try
                {
                    DialogManager.HideMetroDialogAsync(_parentWindow, customDialog);

                    if (!model.IsCanceled)
                        SearchAndReplace(model.ToFind, model.ReplaceBy, model.OnlyCheckedSheets, model.CaseSensitive);
                }
                catch (Exception exception)
                {
                    exception.Show();
                }
            });

            customDialog.Content = new SearchAndReplaceControl { DataContext = searchAndReplaceViewModel };
            await DialogManager.ShowMetroDialogAsync(_parentWindow, customDialog);
        }

        /// <summary>
        /// Runs over every top group, the template group included.
        /// </summary>
        private void SearchAndReplace(string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            foreach (var browserSheetGroup in ViewGroups)
            {
                SearchAndReplaceInGroup(browserSheetGroup, toFind, replaceBy, onlyChecked, caseSensitive);
            }
        }

        private static void SearchAndReplaceInGroup(BrowserGroup browserGroup, string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            foreach (var browserItem in browserGroup.SubItems)
            {
                if (browserItem is BrowserGroup subGroup)
                    SearchAndReplaceInGroup(subGroup, toFind, replaceBy, onlyChecked, caseSensitive);
                if (browserItem is BrowserView browserView)
                    SearchAndReplaceInSheet(browserView, toFind, replaceBy, onlyChecked, caseSensitive);
            }
        }

        /// <summary>
        /// toFind is used as a regular expression pattern. When the original Name matches, NewName
        /// is rebuilt from Name and earlier edits are discarded; otherwise a match in the current
        /// NewName is applied on top of it. For example, with Name "Level 1", replacing "Level" by
        /// "L" gives "L 1"; replacing "1" by "2" next matches Name again and gives "Level 2", not
        /// "L 2".
        /// </summary>
        private static void SearchAndReplaceInSheet(BrowserView browserView, string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            if (onlyChecked && !browserView.IsChecked)
                return;
            if (caseSensitive)
            {
                if (Regex.IsMatch(browserView.Name, toFind))
                {
                    browserView.NewName = Regex.Replace(browserView.Name, toFind, replaceBy);
                }
                else if (Regex.IsMatch(browserView.NewName, toFind))
                {
                    browserView.NewName = Regex.Replace(browserView.NewName, toFind, replaceBy);
                }
            }
            else
            {
                if (Regex.IsMatch(browserView.Name, toFind, RegexOptions.IgnoreCase))
                {
                    browserView.NewName = Regex.Replace(browserView.Name, toFind, replaceBy, RegexOptions.IgnoreCase);
                }
                else if (Regex.IsMatch(browserView.NewName, toFind, RegexOptions.IgnoreCase))
                {
                    browserView.NewName = Regex.Replace(browserView.NewName, toFind, replaceBy, RegexOptions.IgnoreCase);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets IsChecked on every group at every depth, top groups included; BrowserView items are
        /// not assigned in this method.
        /// </summary>
        private void ChangeCheckStatus(bool checkStatus)
        {
            foreach (var browserSheetGroup in ViewGroups)
            {
                browserSheetGroup.IsChecked = checkStatus;
                ChangeCheckStatus(browserSheetGroup, checkStatus);
            }
        }

        private static void ChangeCheckStatus(BrowserGroup browserSheetGroup, bool checkStatus)
        {
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserGroup subGroup)
                {
                    subGroup.IsChecked = checkStatus;
                    ChangeCheckStatus(subGroup, checkStatus);
                }
            }
        }

        /// <summary>
        /// A lazy iterator that yields only views that are both checked and visible.
        /// SelectedViewsCount and Proceed both use it, so a view hidden by the search is neither
        /// counted nor copied.
        /// </summary>
        private IEnumerable<BrowserView> GetCheckedViews()
        {
            foreach (var browserSheetGroup in ViewGroups)
            {
                foreach (var browserSheet in GetCheckedViews(browserSheetGroup))
                {
                    if (browserSheet.IsChecked && browserSheet.IsVisible)
                        yield return browserSheet;
                }
            }
        }

        /// <summary>
        /// Recurses depth-first through nested groups and yields matching views in tree order.
        /// </summary>
        private static IEnumerable<BrowserView> GetCheckedViews(BrowserGroup browserSheetGroup)
        {
            foreach (var browserItem in browserSheetGroup.SubItems)
            {
                if (browserItem is BrowserView browserView)
                    if (browserView.IsChecked && browserView.IsVisible)
                        yield return browserView;

                if (browserItem is BrowserGroup subGroup)
                    foreach (var sheet in GetCheckedViews(subGroup))
                    {
                        if (sheet.IsChecked && sheet.IsVisible)
                            yield return sheet;
                    }
            }
        }
    }
}
