/*
 * Backs the window that copies Revit sheets. ReadData walks the document's sheet browser into a
 * tree of groups and sheets. It also fills the title block, view template and parameter lists that
 * the Configuration setter looks up, so ReadData must run before any configuration is selected.
 * Configuration commands create, duplicate, rename, import, export and remove the saved option
 * sets. Search, check and find-and-replace commands change sheet visibility, check state and new
 * names in the tree. Proceed passes the checked, visible sheets to CopyService, which shares with
 * this class the map of existing sheet numbers that ReadSheetBrowser fills.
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
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using mprSheetCopy.Model;
using mprSheetCopy.Models;
using mprSheetCopy.Services;
using mprSheetCopy.Utils;
using Constants = mprSheetCopy.Utils.Constants;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls.Dialogs;

namespace mprSheetCopy
{
    /// <summary>
    /// Модель представления для главного окна
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Active configuration. It stays null until ReadData selects one, and the
        /// SelectedTitleBlock setter, Proceed, SaveSettings and FillSheetCollectionNames
        /// dereference it without a null check, so they depend on ReadData having run.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// Document whose sheets are read and copied, taken from the active UI document at
        /// construction and shared with CopyService.
        /// </summary>
        private readonly Document _doc;
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Stores only the name of the last active configuration under the key "Configuration". The
        /// configuration list itself is kept by _userSettingsService.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        /// <summary>
        /// Holds the whole configuration list under "Configurations" and reads and writes single
        /// configurations as XML files for export and import.
        /// </summary>
        private readonly ModPlusAPI.Services.UserSettingsService _userSettingsService;
        /// <summary>
        /// Copies the sheets. ReadSheetBrowser fills its ExistSheetNumbers map, AbortCommand sets
        /// its Abort flag, and Proceed reads its NewSheets afterwards.
        /// </summary>
        private readonly CopyService _copyService;

        private string _searchString;
        private TitleBlock _selectedTitleBlock;
        /// <summary>
        /// Initial progress bar maximum, kept until Proceed sets it to the total number of copies.
        /// </summary>
        private int _progressMaximum = 1;
        /// <summary>
        /// Proceed sets this to false while copying and sets it back to true only when the window
        /// stays open afterwards.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Конфигурации
        /// </summary>
        public ObservableCollection<Configuration> Configurations { get; } = new ObservableCollection<Configuration>();

        /// <summary>
        /// Группы листов
        /// </summary>
        public ObservableCollection<BrowserGroup> SheetGroups { get; private set; } = new ObservableCollection<BrowserGroup>();

        /// <summary>
        /// Надписи основной надписи
        /// </summary>
        public ObservableCollection<TitleBlock> TitleBlocks { get; } = new ObservableCollection<TitleBlock>();

        /// <summary>
        /// Список шаблонов видов
        /// </summary>
        public ObservableCollection<string> ViewTemplates { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Параметры листов
        /// </summary>
        public List<ViewParameter> SheetParameters { get; } = new List<ViewParameter>();

        /// <summary>
        /// Параметры видов
        /// </summary>
        public List<ViewParameter> ViewParameters { get; } = new List<ViewParameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="uiApplication"><see cref="UIApplication"/></param>
        /// <param name="parentWindow"><see cref="MainWindow"/></param>
        public MainViewModel(UIApplication uiApplication, MainWindow parentWindow)
        {
            // The same document instance goes to CopyService below, so the sheet numbers gathered
            // while reading the browser and the copies made later refer to one model.
            _doc = uiApplication.ActiveUIDocument.Document;
            _parentWindow = parentWindow;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            _userSettingsService = new ModPlusAPI.Services.UserSettingsService(ModPlusConnector.Instance.Name);
            _copyService = new CopyService(parentWindow, _doc);
        }

        /// <summary>
        /// Max value for progressbar
        /// </summary>
        public int ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                // The equality guard stops bindings from getting change notifications when the
                // value has not changed.
                if (_progressMaximum == value)
                    return;
                _progressMaximum = value;
                OnPropertyChanged(nameof(ProgressMaximum));
            }
        }

        /// <summary>
        /// Активная конфигурация
        /// </summary>
        public Configuration Configuration
        {
            get => _configuration;
            set
            {
                // The setter resolves its lookups against TitleBlocks, ViewTemplates,
                // SheetParameters and ViewParameters. Those lists must already be filled, because
                // an empty TitleBlocks or ViewTemplates makes First() throw
                // InvalidOperationException.
                if (_configuration == value)
                    return;
                _configuration = value;
                if (_configuration != null)
                {
                    // Each configuration that becomes active gets the window reference, so a
                    // configuration loaded from settings or a file receives it only here.
                    _configuration.MainWindow = _parentWindow;
                    // "CURRENT" is the stored marker for the entry FillTitleBlocks adds with
                    // Current set to true. Any other stored name is matched by name, with the
                    // first entry as fallback. For example, a saved name that no longer exists in
                    // the document resolves to the first entry, which is that same current entry
                    // because FillTitleBlocks inserts it first. Assigning SelectedTitleBlock
                    // writes the resolved choice back into the configuration.
                    SelectedTitleBlock = _configuration.SelectedTitleBlockName == "CURRENT"
                        ? TitleBlocks.First(t => t.Current)
                        : TitleBlocks.FirstOrDefault(t => t.Name == _configuration.SelectedTitleBlockName) ??
                          TitleBlocks.First();
                    // A saved template that is missing from the document is replaced by the first
                    // list item, which is the localized item FillViewTemplates puts at index 0.
                    if (!ViewTemplates.Contains(_configuration.SelectedViewTemplate))
                        _configuration.SelectedViewTemplate = ViewTemplates.First();
                    // Links every saved parameter item to a ViewParameter object from the
                    // document. Sheet items resolve against SheetParameters. View, schedule and
                    // legend items all resolve against ViewParameters, which are read from a
                    // single floor plan.
                    AssignParameters(SheetParameters, _configuration.SheetParameterFindAndReplaceParameterItems);
                    AssignParameters(SheetParameters, _configuration.SheetParameterIncrementParameterItems);
                    AssignParameters(SheetParameters, _configuration.SheetParameterClearParameterValueItems);
                    AssignParameters(ViewParameters, _configuration.ViewParameterFindAndReplaceParameterItems);
                    AssignParameters(ViewParameters, _configuration.ViewParameterIncrementParameterItems);
                    AssignParameters(ViewParameters, _configuration.ViewParameterClearParameterValueItems);
                    AssignParameters(ViewParameters,
                        _configuration.ScheduleParameterFindAndReplaceParameterItems);
                    AssignParameters(ViewParameters,
                        _configuration.ScheduleParameterIncrementParameterItems);
                    AssignParameters(ViewParameters,
                        _configuration.ScheduleParameterClearParameterValueItems);
                    AssignParameters(ViewParameters,
                        _configuration.LegendParameterFindAndReplaceParameterItems);
                    AssignParameters(ViewParameters,
                        _configuration.LegendParameterIncrementParameterItems);
                    AssignParameters(ViewParameters,
                        _configuration.LegendParameterClearParameterValueItems);
                    // Rebuilds the configuration's list of sheet collection names from the current
                    // document.
                    FillSheetCollectionNames();
                }

                // The notification is raised even when the new value is null, which skips all the
                // linking above.
                OnPropertyChanged(nameof(Configuration));
            }
        }

        #region Commands

        /// <summary>
        /// Новая конфгурация
        /// </summary>
        public ICommand CreateNewConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.Execute(() =>
                    {
                        // The name is the localized base word followed by the lowest free number
                        // starting at 1. If "<base> 1" and "<base> 2" exist the loop yields
                        // "<base> 3". If only "<base> 2" exists it yields "<base> 1".
                        var name = Language.GetCommonItem("configuration");
                        var i = 1;
                        var newName = $"{name} {i}";
                        while (Configurations.Any(c => c.Name == newName))
                        {
                            i++;
                            newName = $"{name} {i}";
                        }

                        var newConfiguration = new Configuration { Name = newName };
                        Configurations.Add(newConfiguration);
                        // Sorting is done by copying to a sorted list, clearing, and adding back.
                        // This keeps the same ObservableCollection instance bound in the UI while
                        // it ends up in ordinal name order. The duplicate and import commands use
                        // the same pattern.
                        var list = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                        Configurations.Clear();
                        foreach (var c in list)
                        {
                            Configurations.Add(c);
                        }

                        // Assigning through the property runs the setter, which links title block,
                        // template and parameters for the new configuration.
                        Configuration = newConfiguration;
                    }));
            }
        }

        /// <summary>
        /// Дублировать конфигурацию
        /// </summary>
        public ICommand DuplicateConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.Execute(() =>
                    {
                        // The active configuration is cloned and the clone's name gets the suffix
                        // " copy" before it is added and selected.
                        var newConfiguration = Configuration.Clone();
                        newConfiguration.Name += " copy";
                        Configurations.Add(newConfiguration);
                        var list = Configurations.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
                        Configurations.Clear();
                        foreach (var c in list)
                        {
                            Configurations.Add(c);
                        }

                        Configuration = newConfiguration;
                    }));
            }
        }

        /// <summary>
        /// Переименовать конфигурацию
        /// </summary>
        public ICommand RenameConfigurationCommand
        {
            get
            {
                // The command parameter is the window that hosts the input dialog.
                return new RelayCommand<MainWindow>(win =>
                    SafeExecute.ExecuteAsync(async () =>
                    {
                        var newName = await DialogManager.ShowInputAsync(
                            win,
                            Language.GetCommonItem("configurationEnterNewName"),
                            null,
                            new MetroDialogSettings
                            {
                                DefaultText = Configuration.Name,
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        // A null or empty result, such as from cancelling, keeps the old name. The
                        // list is not re-sorted after a rename.
                        if (!string.IsNullOrEmpty(newName))
                            Configuration.Name = newName;
                    }));
            }
        }

        /// <summary>
        /// Экспорт конфигурации
        /// </summary>
        public ICommand ExportConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.Execute(() =>
                    {
                        // The configuration name is suggested as the file name, and the dialog
                        // asks before overwriting an existing file.
                        var sfd = new Microsoft.Win32.SaveFileDialog
                        {
                            OverwritePrompt = true,
                            Filter = @"xml|*.xml",
                            AddExtension = true,
                            FileName = Configuration.Name + ".xml"
                        };
                        if (sfd.ShowDialog() == true)
                        {
                            // The configuration is written under the key nameof(Configuration),
                            // the same key ImportConfigurationCommand reads, so exported files can
                            // be imported again. Explorer then opens with the new file selected.
                            _userSettingsService.SetToFile(sfd.FileName, Configuration, nameof(Configuration));
                            FileSystemHelper.OpenExplorerAndSelectFile(sfd.FileName);
                        }
                    }),
                    _ => Configuration != null);
            }
        }

        /// <summary>
        /// Импорт конфигурации
        /// </summary>
        public ICommand ImportConfigurationCommand
        {
            get
            {
                return new RelayCommand(() =>
                    SafeExecute.Execute(() =>
                    {
                        var ofd = new Microsoft.Win32.OpenFileDialog
                        {
                            Multiselect = false, AddExtension = true, Filter = @"xml|*.xml"
                        };
                        if (ofd.ShowDialog() == true)
                        {
                            // Reads the file with the same key the export writes.
                            var c = _userSettingsService.GetFromFile<Configuration>(ofd.FileName,
                                nameof(Configuration));
                            // On a name clash the suffix is appended to the original name each
                            // time, not stacked. Importing "Base" when "Base" and "Base_1" exist
                            // tries "Base_1" (taken) and then "Base_2", which is free.
                            var i = 1;
                            var name = c.Name;
                            while (Configurations.Any(cn => cn.Name == name))
                            {
                                name = $"{c.Name}_{i}";
                                i++;
                            }

                            c.Name = name;
                            Configurations.Add(c);
                            var list = Configurations.OrderBy(x => x.Name, new OrdinalStringComparer()).ToList();
                            Configurations.Clear();
                            foreach (var x in list)
                            {
                                Configurations.Add(x);
                            }

                            // Selecting the imported configuration runs the setter, which links it
                            // to this document's title blocks, templates and parameters.
                            Configuration = c;
                        }
                    }));
            }
        }

        /// <summary>
        /// Удаление конфигурации
        /// </summary>
        public ICommand RemoveConfigurationCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                    {
                        // The configuration before the removed one is selected next. For [A, B,
                        // C], removing C selects B. Removing index 0 gives -1, so the first
                        // remaining item is chosen instead.
                        var ic = Configurations.IndexOf(Configuration);
                        ic--;

                        Configurations.Remove(Configuration);
                        Configuration = ic < 0 ? Configurations.First() : Configurations[ic];
                    }),
                    _ => Configurations.Count > 1);
            }
        }

        /// <summary>
        /// Видимость чекбоксов для копирования растровых изображений
        /// </summary>
        public Visibility DuplicateRasterImagesVisibility => Visibility.Visible;

        /// <summary>
        /// Недопустимые символы для нумерации листов
        /// </summary>
        public string[] SheetNumberProhibitedSymbols => Constants.ProhibitedSymbols;

        /// <summary>
        /// Доступно взаимодействие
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
                // Invoking an empty action at Render priority on the window dispatcher blocks
                // until pending work at that priority has been processed. This lets the disabled
                // state be drawn before the synchronous copy in Proceed holds the UI thread.
                _parentWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(() => { }));
            }
        }

        /// <summary>
        /// Строка поиска по листам
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged(nameof(SearchString));
                // Every change to the text re-filters the tree at once, so the selected count can
                // change while typing.
                Search();
            }
        }

        /// <summary>
        /// Количество выбранных листов
        /// </summary>
        public int SelectedSheetsCount => GetCheckedSheets().Count();

        /// <summary>
        /// Выбранная надпись
        /// </summary>
        public TitleBlock SelectedTitleBlock
        {
            get => _selectedTitleBlock;
            set
            {
                if (_selectedTitleBlock == value)
                    return;
                _selectedTitleBlock = value;
                // Writes the choice back as the "CURRENT" marker or the symbol name. A
                // configuration must be active and the value non-null, otherwise this line throws
                // NullReferenceException.
                Configuration.SelectedTitleBlockName = value.Current ? "CURRENT" : value.Name;
                OnPropertyChanged(nameof(SelectedTitleBlock));
            }
        }

        /// <summary>
        /// Доступна-ли возможность заменять значения в параметрах
        /// </summary>
        public bool IsEnabledFindAndReplaceInParameters => Command.IsFullVersion;

        /// <summary>
        /// Выбрать все
        /// </summary>
        public ICommand CheckAllCommand =>
            new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(true)),
                _ => SheetGroups.Any());

        /// <summary>
        /// Сбросить все
        /// </summary>
        public ICommand UncheckAllCommand
        {
            get
            {
                // Enabled only while at least one sheet is both checked and visible.
                return new RelayCommand(() => SafeExecute.Execute(() => ChangeCheckStatus(false)),
                    _ => SelectedSheetsCount > 0);
            }
        }

        /// <summary>
        /// Поиск и замена в именах листов
        /// </summary>
        public ICommand SearchAndReplaceInSheetNamesCommand => new RelayCommand(SearchAndReplaceInSheetNames);

        /// <summary>
        /// Создать копии листов
        /// </summary>
        public ICommand ProceedCommand => new RelayCommand(Proceed);

        /// <summary>
        /// Прекратить процесс копирования
        /// </summary>
        public ICommand AbortCommand => new RelayCommand(() => _copyService.Abort = true);

        /// <summary>
        /// Добавление элемента в коллекцию
        /// </summary>
        public ICommand AddCollectionItemCommand
        {
            get
            {
                // The parameter is the bound collection, and its exact runtime type decides which
                // new item is added. A collection of any other type is ignored without error.
                return new RelayCommand<object>(collection =>
                {
                    switch (collection)
                    {
                        case ObservableCollection<FindAndReplace> lst1:
                            lst1.Add(new FindAndReplace());
                            break;
                        case ObservableCollection<FindAndReplaceParameter> lst2:
                            lst2.Add(new FindAndReplaceParameter());
                            break;
                        case ObservableCollection<IncrementParameter> lst3:
                            lst3.Add(new IncrementParameter());
                            break;
                        case ObservableCollection<ClearParameter> lst4:
                            lst4.Add(new ClearParameter());
                            break;
                        case ObservableCollection<ScheduleFilterIncrementData> lst5:
                            lst5.Add(new ScheduleFilterIncrementData());
                            break;
                        case ObservableCollection<StringIncrementData> lst6:
                            lst6.Add(new StringIncrementData());
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Удаление элемента из коллекции
        /// </summary>
        public ICommand RemoveCollectionItemCommand
        {
            get
            {
                // The parameter carries both the target collection and the item to remove from it.
                return new RelayCommand<CollectionCommandParameter>(param => param.Collection.Remove(param.Item));
            }
        }

        #endregion

        /// <summary>
        /// Called once with the ids of sheets to preselect. The order matters: the sheet tree comes
        /// first, then the lists the Configuration setter needs, and only then are configurations
        /// loaded and one made active.
        /// </summary>
        public void ReadData(IList<ElementId> preSelected)
        {
            SafeExecute.Execute(() =>
            {
                ReadSheetBrowser(preSelected);
                // Preselected sheets were checked while the tree was built, so the count binding
                // is refreshed only when there could be any.
                if (preSelected.Any())
                    OnPropertyChanged(nameof(SelectedSheetsCount));
                FillTitleBlocks();
                FillViewTemplates();
                FillSheetParameters();
                FillViewParameters();

                // Saved configurations are added in ordinal name order.
                foreach (var c in _userSettingsService.Get<List<Configuration>>("Configurations")
                             .OrderBy(c => c.Name, new OrdinalStringComparer()))
                {
                    Configurations.Add(c);
                }

                // With nothing saved, a default is created with the same name
                // CreateNewConfigurationCommand would give first: the base word plus " 1".
                if (Configurations.Count == 0)
                    Configurations.Add(new Configuration { Name = Language.GetCommonItem("configuration") + " 1" });

                // The last active configuration is restored by name. If it is not found, the first
                // one in sorted order is used.
                var savedName = _userConfigFileUtils.GetValue("Configuration");
                var config = Configurations.FirstOrDefault(c => c.Name == savedName) ?? Configurations.First();
                Configuration = config;
            });
        }

        public void SaveSettings()
        {
            // Each configuration runs RestoreRestrictedModeOptions before the list is serialized.
            foreach (var configuration in Configurations) configuration.RestoreRestrictedModeOptions();
            // The list and the active configuration's name are stored under separate keys, the
            // same two that ReadData reads back.
            _userSettingsService.Set(Configurations, nameof(Configurations));
            _userConfigFileUtils.SetValue(Configuration.Name, nameof(Configuration));
        }

        /// <summary>
        /// A group matches one level of a sheet's folder path only when it has the same parent
        /// object, the same name, and either no sheet collection id on both sides or equal valid
        /// ids on both. So two folders called "Level 1" under different parents stay separate
        /// groups.
        /// </summary>
        private static bool IsMatchGroup(BrowserGroup group, FolderItemWrapper folderItem, BrowserGroup parentGroup)
        {
            if (group.ParentGroup != parentGroup || group.Name != folderItem.Name)
                return false;
            // Null and InvalidElementId both count as having no collection, so a group with no
            // collection still matches a folder item with no collection.
            var isIdValid = IsValidId(group.SheetCollectionId);
            var isFolderItemIdValid = IsValidId(folderItem.SheetCollectionId);
            if (isIdValid != isFolderItemIdValid)
                return false;
            return !isIdValid || group.SheetCollectionId.Equals(folderItem.SheetCollectionId);
        }

        private static bool IsValidId(ElementId id)
        {
            // Treats both null and InvalidElementId as no id.
            return id != null && id != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Заполняет лист <see cref="SheetGroups"/> которые доступны в Sheet Browser-е.
        /// </summary>
        /// <param name="preSelected">Листы, которые должны быть выделены в Sheet Browser-е</param>
        private void ReadSheetBrowser(ICollection<ElementId> preSelected)
        {
            // Сортировка листов Sheet Browser-а
            var browserOrganization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(_doc);
            // The browser's sorting order is applied at the end to the sheets inside each root
            // group.
            var sortingOrder = browserOrganization.SortingOrder;
            // Temp dictionary for specify group to right sub group
            var sheetBrowserGroups = new Dictionary<int, List<BrowserGroup>>();
            // Groups made from assemblies are kept apart from sheetBrowserGroups. In
            // sheetBrowserGroups the key is the folder depth (0 = root), and each list holds every
            // group at that depth whatever its parent, which is why IsMatchGroup also compares
            // parents.
            var sheetBrowserGroupsFromAssemblies = new List<BrowserGroup>();

            // Schedule placements are collected once and handed to every BrowserSheet, so sheets
            // do not each query the document.
            var scheduleSheetInstances = new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ScheduleSheetInstance))
                .OfType<ScheduleSheetInstance>().ToList();
            var sheetsIds = new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ViewSheet))
                .ToElementIds().ToList();
            // Sheet collections become depth-0 groups before any sheet is placed, so sheets that
            // belong to a collection can later be nested under it.
            var sheetCollections = new FilteredElementCollector(_doc)
                .OfCategory(BuiltInCategory.OST_SheetCollections)
                .OfClass(typeof(SheetCollection))
                .OfType<SheetCollection>().ToList();
            // Sheet collections
            if (sheetCollections.Any())
            {
                // add sheet collection itself
                sheetBrowserGroups.Add(0, new List<BrowserGroup>());
                foreach (var sheetCollection in sheetCollections)
                {
                    sheetBrowserGroups[0].Add(new BrowserGroup(sheetCollection.Name, null, 0)
                    {
                        SheetCollectionId = sheetCollection.Id
                    });
                }
            }

            // Сбор уже имеющихся номеров листов, для того чтобы при копировании получить свободный номер
            foreach (var sheetId in sheetsIds)
            {
                // First pass: record existing sheet numbers per scope so CopyService can choose
                // free numbers. A sheet with a valid collection id is recorded under that id. The
                // separate assembly test then records it under the assembly id, or else under
                // InvalidElementId. So a sheet in a collection with no assembly appears under both
                // its collection id and InvalidElementId.
                if (!(_doc.GetElement(sheetId) is ViewSheet sheet))
                    continue;
                // Sheet collection
                if (sheet.SheetCollectionId != null && sheet.SheetCollectionId != ElementId.InvalidElementId)
                {
                    // Lists are created on first use. Two sheets "A101" and "A102" in collection C
                    // give ExistSheetNumbers[C] = {"A101", "A102"}.
                    if (_copyService.ExistSheetNumbers.TryGetValue(sheet.SheetCollectionId, out var list))
                        list.Add(sheet.SheetNumber);
                    else
                        _copyService.ExistSheetNumbers.Add(sheet.SheetCollectionId,
                            new List<string> { sheet.SheetNumber });
                }

                // Assembly
                if (sheet.AssociatedAssemblyInstanceId != null &&
                    sheet.AssociatedAssemblyInstanceId != ElementId.InvalidElementId)
                {
                    if (_copyService.ExistSheetNumbers.TryGetValue(sheet.AssociatedAssemblyInstanceId, out var list))
                        list.Add(sheet.SheetNumber);
                    else
                        _copyService.ExistSheetNumbers.Add(sheet.AssociatedAssemblyInstanceId,
                            new List<string> { sheet.SheetNumber });
                }
                // Not organized
                else
                {
                    if (_copyService.ExistSheetNumbers.TryGetValue(ElementId.InvalidElementId, out var list))
                        list.Add(sheet.SheetNumber);
                    else
                        _copyService.ExistSheetNumbers.Add(ElementId.InvalidElementId,
                            new List<string> { sheet.SheetNumber });
                }
            }

            var sheetsToPass = new List<ElementId>();

            foreach (var sheetId in sheetsIds)
            {
                var sheet = (ViewSheet)_doc.GetElement(sheetId);

                // The sheet's browser folder path, which the loop below treats in list order from
                // root to leaf.
                var folderItems = browserOrganization.GetFolderItems(sheetId)
                    .Select(f => new FolderItemWrapper(f))
                    .ToList();
                // When the sheet's collection exists as a depth-0 group, the collection is
                // prepended as the outermost level. A sheet in collection "Arch" with browser
                // folder "Plans" gets the path [Arch, Plans].
                if (IsValidId(sheet.SheetCollectionId) &&
                    sheetBrowserGroups.TryGetValue(0, out var list))
                {
                    var sc = list.FirstOrDefault(g => g.SheetCollectionId == sheet.SheetCollectionId);
                    if (sc != null)
                    {
                        folderItems.Insert(0, new FolderItemWrapper(sc.Name, sc.SheetCollectionId));
                    }
                }

                // Если имеется верхний фильтр
                if (folderItems.Any() &&
                    sheet.AssociatedAssemblyInstanceId == ElementId.InvalidElementId)
                {
                    // Only sheets with at least one path level and no assembly go into the folder
                    // tree. All others are deferred to sheetsToPass.
                    BrowserGroup parentGroup = null;
                    // Each level reuses a matching group at depth i or creates one, then becomes
                    // the parent for the next level. For the path [A, B], depth 0 finds or creates
                    // A, depth 1 finds or creates B under A, and the sheet is added to B.
                    for (var i = 0; i < folderItems.Count; i++)
                    {
                        var folderItem = folderItems[i];
                        BrowserGroup group = null;
                        if (sheetBrowserGroups.TryGetValue(i, out var groups))
                            group = groups.FirstOrDefault(g => IsMatchGroup(g, folderItem, parentGroup));
                        // Если уровень не актуальный, то создается новый уровень
                        if (group == null)
                        {
                            // A new group is registered in the dictionary at its depth so later
                            // sheets with the same path reuse it rather than creating a duplicate.
                            group = new BrowserGroup(folderItem.Name, parentGroup, i)
                            {
                                SheetCollectionId = folderItem.SheetCollectionId
                            };
                            if (sheetBrowserGroups.TryGetValue(i, out groups))
                                groups.Add(group);
                            else
                                sheetBrowserGroups.Add(i, new List<BrowserGroup> { group });
                            // Root groups have no parent, so only deeper groups are attached as
                            // children. Roots are reached later through sheetBrowserGroups[0].
                            parentGroup?.SubItems.Add(group);
                        }

                        parentGroup = group;
                        // The sheet is attached only at the deepest level of its path.
                        if (i == folderItems.Count - 1)
                        {
                            var browserSheet = new BrowserSheet(sheet, parentGroup, scheduleSheetInstances);
                            // Subscribing keeps SelectedSheetsCount in step when the user toggles
                            // this sheet.
                            browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
                            parentGroup.SubItems.Add(browserSheet);
                            if (preSelected.Contains(sheetId))
                            {
                                // Preselected sheets start checked, and their ancestor groups are
                                // expanded so they are visible.
                                browserSheet.IsChecked = true;
                                browserSheet.ExpandParents();
                            }
                        }
                    }
                }
                // Если с фильтрами имеются проблемы, собираем в список проблемных
                else
                {
                    // Sheets without any folder level, or with an associated assembly, are handled
                    // by the assembly and not-organized passes below.
                    sheetsToPass.Add(sheetId);
                }
            }

            // Группировка по сборкам
            if (sheetsToPass.Any())
            {
                // One root group is made per assembly instance. Groups that receive no sheets are
                // dropped when the root list is assembled.
                var assemblies = new FilteredElementCollector(_doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(AssemblyInstance))
                    .OfType<AssemblyInstance>().ToList();

                foreach (var assembly in assemblies)
                {
                    sheetBrowserGroupsFromAssemblies.Add(new BrowserGroup(assembly.Name, null, 0)
                    {
                        AssemblyId = assembly.Id
                    });
                }

                // The loop runs backwards so RemoveAt(i) does not shift the entries still to be
                // visited. Sheets placed under an assembly are removed, and whatever remains goes
                // to the not-organized group.
                for (var i = sheetsToPass.Count - 1; i >= 0; i--)
                {
                    var sheetId = sheetsToPass[i];
                    var sheet = (ViewSheet)_doc.GetElement(sheetId);
                    var group = sheetBrowserGroupsFromAssemblies.FirstOrDefault(g =>
                        g.AssemblyId == sheet.AssociatedAssemblyInstanceId);
                    if (group != null)
                    {
                        var browserSheet =
                            new BrowserSheet(sheet, group, scheduleSheetInstances)
                            {
                                AssemblyId = sheet.AssociatedAssemblyInstanceId
                            };
                        browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
                        group.SubItems.Add(browserSheet);
                        if (preSelected.Contains(sheetId))
                        {
                            browserSheet.IsChecked = true;
                            browserSheet.ExpandParents();
                        }

                        sheetsToPass.RemoveAt(i);
                    }
                }
            }

            // Не упорядоченные листы
            if (sheetsToPass.Any())
            {
                // Makes sure the depth-0 list exists even when the document has no sheet
                // collections and no foldered sheets.
                if (!sheetBrowserGroups.ContainsKey(0))
                    sheetBrowserGroups.Add(0, new List<BrowserGroup>());
                // Uses the localized group name, with a literal fallback when the item is missing.
                var notOrganized = Language.GetItem("notOrganized");
                if (string.IsNullOrEmpty(notOrganized))
                    notOrganized = "!Not organized";
                var notOrganizedGroup = new BrowserGroup(notOrganized, null, 0);
                foreach (var sheetId in sheetsToPass)
                {
                    var sheet = (ViewSheet)_doc.GetElement(sheetId);
                    var browserSheet =
                        new BrowserSheet(sheet, notOrganizedGroup, scheduleSheetInstances);
                    browserSheet.PropertyChanged += BrowserSheetOnPropertyChanged;
                    notOrganizedGroup.SubItems.Add(browserSheet);
                    if (preSelected.Contains(sheetId))
                    {
                        browserSheet.IsChecked = true;
                        browserSheet.ExpandParents();
                    }
                }

                // The not-organized group joins the other root groups and is sorted with them by
                // name.
                sheetBrowserGroups[0].Add(notOrganizedGroup);
            }

            // 3. Add groups to collection
            if (sheetBrowserGroups.Any() || sheetBrowserGroupsFromAssemblies.Any())
            {
                // Root order: sheet collection groups first (ordering by !IsSheetCollection puts
                // false first), then the other depth-0 groups by ordinal name, then non-empty
                // assembly groups by name.
                var groupsList = new List<BrowserGroup>();
                // Any entry in sheetBrowserGroups means key 0 exists, because collection groups,
                // folder paths and the not-organized group all start at depth 0.
                if (sheetBrowserGroups.Any())
                {
                    foreach (var group in sheetBrowserGroups[0].OrderBy(g => !g.IsSheetCollection)
                                 .ThenBy(g => g.Name, new OrdinalStringComparer()))
                    {
                        groupsList.Add(group);
                    }
                }

                foreach (var group in sheetBrowserGroupsFromAssemblies.Where(g => g.SubItems.Any())
                             .OrderBy(g => g.Name, new OrdinalStringComparer()))
                {
                    groupsList.Add(group);
                }

                // Both branches sort each root group's sheets in the browser's order and replace
                // SheetGroups with a new collection. When neither source produced a group, the
                // previous collection is kept.
                if (sortingOrder == SortingOrder.Ascending)
                {
                    foreach (var group in groupsList)
                        group.SortSheets(SortOrder.Ascending);
                    SheetGroups = new ObservableCollection<BrowserGroup>(groupsList);
                }
                else
                {
                    foreach (var group in groupsList)
                        group.SortSheets(SortOrder.Descending);
                    SheetGroups = new ObservableCollection<BrowserGroup>(groupsList);
                }
            }

            // The notification is needed because SheetGroups is replaced rather than modified, so
            // bindings to the old instance would not see the change.
            OnPropertyChanged(nameof(SheetGroups));
        }

        private void BrowserSheetOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only check-state changes affect the count, so other sheet properties are ignored.
            if (e.PropertyName == nameof(BrowserSheet.IsChecked))
                OnPropertyChanged(nameof(SelectedSheetsCount));
        }

        /// <summary>
        /// Заполняет список надписей
        /// </summary>
        private void FillTitleBlocks()
        {
            SafeExecute.Execute(() =>
            {
                var titleBlockSymbols = new FilteredElementCollector(_doc)
                    .OfClass(typeof(FamilySymbol))
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .Cast<FamilySymbol>();
                // The first entry is the "current" item, with Current set to true, no symbol and a
                // localized label. The Configuration setter depends on it both for the "CURRENT"
                // marker and as the First() fallback.
                TitleBlocks.Add(new TitleBlock(true, null, Language.GetItem("h33")));
                foreach (var familySymbol in titleBlockSymbols)
                {
                    TitleBlocks.Add(new TitleBlock(false, familySymbol, null));
                }
            });
        }

        private void FillViewTemplates()
        {
            SafeExecute.Execute(() =>
            {
                var viewTemplates = new FilteredElementCollector(_doc)
                    .OfClass(typeof(View))
                    .OfType<View>()
                    .Where(v => v.IsTemplate)
                    .Select(v => v.Name);
                // A localized item is placed before the real templates, which follow in ordinal
                // order. It is the fallback the Configuration setter uses for unknown saved
                // templates.
                ViewTemplates.Add(Language.GetItem("h34"));
                foreach (var viewTemplate in viewTemplates.OrderBy(s => s, new OrdinalStringComparer()))
                {
                    ViewTemplates.Add(viewTemplate);
                }
            });
        }

        private void FillSheetParameters()
        {
            SafeExecute.Execute(() =>
            {
                // Reading parameters needs a sheet instance. If the document has none, a temporary
                // sheet is created inside a transaction that is rolled back after reading, so the
                // document keeps no trace of it.
                var viewSheet = new FilteredElementCollector(_doc)
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Sheets)
                    .OfClass(typeof(ViewSheet))
                    .OfType<ViewSheet>()
                    .FirstOrDefault();
                if (viewSheet == null)
                {
                    using (var tr = new Transaction(_doc, "Create temp sheet"))
                    {
                        tr.Start();
                        viewSheet = ViewSheet.Create(_doc, ElementId.InvalidElementId);
                        FillSheetParameters(viewSheet);
                        tr.RollBack();
                    }
                }
                else
                {
                    FillSheetParameters(viewSheet);
                }

                OnPropertyChanged(nameof(SheetParameters));
            });
        }

        private void FillViewParameters()
        {
            SafeExecute.Execute(() =>
            {
                // Reading parameters needs a non-template floor plan. If none exists, one is
                // created from the first floor plan view type and the first level inside a
                // transaction that is rolled back after reading. Schedule and legend items are
                // also matched against this list.
                var viewSheet = new FilteredElementCollector(_doc)
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Views)
                    .OfClass(typeof(View))
                    .OfType<View>()
                    .Where(v => !v.IsTemplate)
                    .FirstOrDefault(v => v.ViewType == ViewType.FloorPlan);
                if (viewSheet == null)
                {
                    using (var tr = new Transaction(_doc, "Create temp view"))
                    {
                        tr.Start();
                        var viewFamilyTypeId = new FilteredElementCollector(_doc)
                            .WhereElementIsElementType()
                            .OfClass(typeof(ViewFamilyType))
                            .OfType<ViewFamilyType>()
                            .FirstOrDefault(t => t.ViewFamily == ViewFamily.FloorPlan)?.Id;
                        var levelId = new FilteredElementCollector(_doc)
                            .WhereElementIsNotElementType()
                            .OfCategory(BuiltInCategory.OST_Levels)
                            .OfClass(typeof(Level))
                            .FirstElementId();
                        viewSheet = ViewPlan.Create(_doc, viewFamilyTypeId, levelId);
                        FillViewParameters(viewSheet);
                        tr.RollBack();
                    }
                }
                else
                {
                    FillViewParameters(viewSheet);
                }

                OnPropertyChanged(nameof(ViewParameters));
            });
        }

        private void FillSheetParameters(ViewSheet viewSheet)
        {
            // Keeps writable string parameters in ordinal name order and skips the two
            // current-revision parameters.
            foreach (var p in viewSheet.Parameters.OfType<Parameter>().OrderBy(p => p.Definition.Name,
                         new OrdinalStringComparer()))
            {
                if (p.IsReadOnly || p.StorageType != StorageType.String ||
                    ((InternalDefinition)p.Definition).BuiltInParameter is BuiltInParameter.SHEET_CURRENT_REVISION or
                        BuiltInParameter.SHEET_CURRENT_REVISION_DATE)
                    continue;
                // Exists = true marks parameters found on a real element. AssignParameters adds
                // Exists = false entries for saved names it cannot find.
                SheetParameters.Add(new ViewParameter(p) { Exists = true });
            }
        }

        private void FillViewParameters(View view)
        {
            foreach (var p in view.Parameters.OfType<Parameter>().OrderBy(p => p.Definition.Name,
                         new OrdinalStringComparer()))
            {
                // Unlike the sheet list, read-only parameters are kept here. Only non-string
                // parameters and the current-modifiers-on-sheets parameter are skipped.
                if (p.StorageType != StorageType.String || ((InternalDefinition)p.Definition).BuiltInParameter ==
                    BuiltInParameter.VIEW_CURRENT_MODIFIERS_ON_SHEETS)
                    continue;
                ViewParameters.Add(new ViewParameter(p) { Exists = true });
            }
        }

        private void Proceed()
        {
            // GetCheckedSheets already returns only checked, visible sheets, so the message
            // appears when that result is empty.
            var sheets = GetCheckedSheets().ToList();
            if (!sheets.Any(x => x.IsChecked))
            {
                // The message dialog is not awaited, so Proceed returns right after showing it.
                DialogManager.ShowMessageAsync(_parentWindow, Language.GetItem("h36"), null,
                    MessageDialogStyle.Affirmative);
            }
            else
            {
                try
                {
                    _copyService.Abort = false;
                    IsEnabled = false;
                    // The progress maximum is the total number of copies. Three sheets with
                    // CopyCount 2 give 6.
                    ProgressMaximum = sheets.Sum(item => item.CopyCount);
                    _copyService.DuplicateSheets(sheets, Configuration, SelectedTitleBlock, ViewTemplates);
                    // When enabled, a view change is requested for each sheet that CopyService
                    // created.
                    if (_configuration.OpenNewSheets)
                        foreach (var sheet in _copyService.NewSheets)
                            ModPlus.UiApplication.ActiveUIDocument.RequestViewChange(sheet);

                    if (_configuration.LeaveWindowOpen)
                    {
                        // To keep the window open, the tree state is saved, the tree is rebuilt
                        // from the document so the new sheets appear, the state is restored,
                        // collection names are refreshed, and interaction is enabled again.
                        var cache = new BrowserCache(SheetGroups);
                        ReadSheetBrowser(new List<ElementId>());
                        cache.RestoreState(SheetGroups);
                        FillSheetCollectionNames();
                        IsEnabled = true;
                    }
                    else
                    {
                        _parentWindow.Close();
                    }
                }
                catch (Exception exception)
                {
                    // On failure the window is closed before the exception is shown, so IsEnabled
                    // is not restored on this path.
                    _parentWindow.Close();
                    ExceptionBox.Show(exception);
                }
            }
        }

        /// <summary>
        /// Поиск
        /// </summary>
        private void Search()
        {
            foreach (var sheetGroup in SheetGroups)
            {
                SearchInGroup(sheetGroup);
            }

            // Hiding sheets can remove them from the checked set, so the count is refreshed after
            // every search.
            OnPropertyChanged(nameof(SelectedSheetsCount));
        }

        private void SearchInGroup(BrowserGroup browserGroup)
        {
            foreach (var item in browserGroup.SubItems)
            {
                if (item is BrowserGroup group)
                    SearchInGroup(group);
                if (item is BrowserSheet browserSheet)
                    ChangeSheetVisibilityBySearch(browserSheet);
            }
        }

        private void ChangeSheetVisibilityBySearch(BrowserSheet browserSheet)
        {
            // An empty or whitespace search shows every sheet. Otherwise the match is an ordinal,
            // case-sensitive substring test, so "A1" shows "A101 - Plan". Hidden sheets are left
            // out of GetCheckedSheets and so are neither counted nor copied.
            browserSheet.IsVisible = string.IsNullOrWhiteSpace(SearchString) || browserSheet.FullName.Contains(SearchString);
        }

        /// <summary>
        /// Shows the replace dialog. Its callback hides the dialog without awaiting and applies the
        /// replacement unless cancelled, and exceptions raised inside the callback are shown rather
        /// than propagated.
        /// </summary>
        private async void SearchAndReplaceInSheetNames()
        {
            var customDialog = new CustomDialog(_parentWindow);
            customDialog.Title = Language.GetItem("h56");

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
                    ExceptionBox.Show(exception);
                }
            });

            customDialog.Content = new SearchAndReplaceControl { DataContext = searchAndReplaceViewModel };

            await DialogManager.ShowMetroDialogAsync(_parentWindow, customDialog);
        }

        private void SearchAndReplace(string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            foreach (var sheetGroup in SheetGroups)
            {
                SearchAndReplaceInGroup(sheetGroup, toFind, replaceBy, onlyChecked, caseSensitive);
            }
        }

        /// <summary>
        /// Recurses through nested groups, so replacement reaches sheets at every depth.
        /// </summary>
        private static void SearchAndReplaceInGroup(BrowserGroup browserGroup, string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            foreach (var item in browserGroup.SubItems)
            {
                if (item is BrowserGroup group)
                    SearchAndReplaceInGroup(group, toFind, replaceBy, onlyChecked, caseSensitive);
                if (item is BrowserSheet browserSheet)
                    SearchAndReplaceInSheet(browserSheet, toFind, replaceBy, onlyChecked, caseSensitive);
            }
        }

        /// <summary>
        /// toFind is used as a regular expression, so metacharacters keep their meaning and an
        /// invalid pattern throws, which the dialog callback catches. A match in the original
        /// SheetName rebuilds NewName from that original. Otherwise a match in the current NewName
        /// is edited in place. Example: "Plan 1" with "Plan" to "Layout" gives "Layout 1". A later
        /// "1" to "2" matches the original and gives "Plan 2", discarding "Layout".
        /// </summary>
        private static void SearchAndReplaceInSheet(BrowserSheet browserSheet, string toFind, string replaceBy, bool onlyChecked, bool caseSensitive)
        {
            if (onlyChecked && !browserSheet.IsChecked)
                return;
            if (caseSensitive)
            {
                if (Regex.IsMatch(browserSheet.SheetName, toFind))
                {
                    browserSheet.NewName = Regex.Replace(browserSheet.SheetName, toFind, replaceBy);
                }
                else if (Regex.IsMatch(browserSheet.NewName, toFind))
                {
                    browserSheet.NewName = Regex.Replace(browserSheet.NewName, toFind, replaceBy);
                }
            }
            else
            {
                // Same rule as the branch above, with IgnoreCase applied to both the test and the
                // replacement.
                if (Regex.IsMatch(browserSheet.SheetName, toFind, RegexOptions.IgnoreCase))
                {
                    browserSheet.NewName = Regex.Replace(browserSheet.SheetName, toFind, replaceBy, RegexOptions.IgnoreCase);
                }
                else if (Regex.IsMatch(browserSheet.NewName, toFind, RegexOptions.IgnoreCase))
                {
                    browserSheet.NewName = Regex.Replace(browserSheet.NewName, toFind, replaceBy, RegexOptions.IgnoreCase);
                }
            }
        }

        /// <summary>
        /// Изменение состояния отметки на листах. Все листы
        /// </summary>
        private void ChangeCheckStatus(bool checkStatus)
        {
            // Only groups, root and nested, are assigned the state here. Sheets are not assigned
            // directly.
            foreach (var sheetGroup in SheetGroups)
            {
                sheetGroup.IsChecked = checkStatus;
                ChangeCheckStatus(sheetGroup, checkStatus);
            }
        }

        private static void ChangeCheckStatus(BrowserGroup browserGroup, bool checkStatus)
        {
            foreach (var item in browserGroup.SubItems.OfType<BrowserGroup>())
            {
                item.IsChecked = checkStatus;
                ChangeCheckStatus(item, checkStatus);
            }
        }

        /// <summary>
        /// Yields checked, visible sheets lazily in tree order, so each call walks the whole tree
        /// again. The helper applies the same filter, so the result matches a single check.
        /// </summary>
        private IEnumerable<BrowserSheet> GetCheckedSheets()
        {
            foreach (var browserSheetGroup in SheetGroups)
            {
                foreach (var browserSheet in GetCheckedSheets(browserSheetGroup))
                {
                    if (browserSheet.IsChecked && browserSheet.IsVisible)
                        yield return browserSheet;
                }
            }
        }

        /// <summary>
        /// Recurses into subgroups, so sheets at any folder depth are found.
        /// </summary>
        private static IEnumerable<BrowserSheet> GetCheckedSheets(BrowserGroup browserGroup)
        {
            foreach (var browserItem in browserGroup.SubItems)
            {
                if (browserItem is BrowserSheet browserSheet)
                {
                    if (browserSheet.IsChecked && browserSheet.IsVisible)
                        yield return browserSheet;
                }

                if (browserItem is BrowserGroup subGroup)
                {
                    foreach (var sheet in GetCheckedSheets(subGroup))
                    {
                        if (sheet.IsChecked && sheet.IsVisible)
                            yield return sheet;
                    }
                }
            }
        }

        /// <summary>
        /// Обновление списка имен наборов листов
        /// </summary>
        private void FillSheetCollectionNames()
        {
            // Collects the names of all sheet collections in the document. A selected name that is
            // not among them is inserted at the front so the selection remains one of the offered
            // values.
            var names = new ObservableCollection<string>(new FilteredElementCollector(_doc)
                .OfCategory(BuiltInCategory.OST_SheetCollections)
                .Select(e => e.Name)
                .ToList());
            if (!names.Contains(Configuration.SelectedSheetCollectionName))
            {
                names.Insert(0, Configuration.SelectedSheetCollectionName);
            }

            // The selected name is saved and assigned again after the list is replaced, so the
            // selection survives even if replacing the list changes it.
            var old = Configuration.SelectedSheetCollectionName;
            Configuration.SheetCollectionNames = names;
            Configuration.SelectedSheetCollectionName = old;
        }

        /// <summary>
        /// Resolves each saved item first by parameter key, then by name among placeholder entries
        /// (Exists false). If neither matches, a placeholder is created and added, so later items
        /// with the same name share it. A saved "Stage" missing from the document creates one
        /// placeholder that a second "Stage" item reuses. An item with no key match and an empty
        /// name gets a null Parameter.
        /// </summary>
        internal static void AssignParameters(List<ViewParameter> viewParameters,
            IEnumerable<ParameterBase> parameterBases)
        {
            foreach (var parameterBase in parameterBases)
            {
                var vp = viewParameters.FirstOrDefault(p => p.Key == parameterBase.ParameterKey);
                if (vp == null && !string.IsNullOrEmpty(parameterBase.ParameterName))
                    vp = viewParameters.FirstOrDefault(p => !p.Exists && p.Name == parameterBase.ParameterName);
                if (vp == null && !string.IsNullOrEmpty(parameterBase.ParameterName))
                {
                    vp = new ViewParameter { Exists = false, Name = parameterBase.ParameterName };
                    viewParameters.Add(vp);
                }

                parameterBase.Parameter = vp;
            }
        }
    }
}
