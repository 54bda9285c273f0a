/*
 * Shows the Revit element types of the active project in the main window. On load, or when a view
 * of another document is activated, it asks RevitServices for all types and builds category items
 * from them. It then filters the types by usage, search text and checked categories, and rebuilds
 * the parameter list offered as optional type columns. Selecting rows fills ParamStorage, and a
 * single selected type also shows its instances with one generated column per instance parameter.
 * Named configurations keep the chosen column names and category ids; _userColumns is the working
 * column set, copied into the current configuration before the whole list is written through
 * UserSettingsService. The ViewActivated subscription made in the constructor is removed in
 * OnClosingCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using mprTypeManager.Models;
using mprTypeManager.Services;
using mprTypeManager.Views;
using mprTypeManager.Views.Controls;
using static ModPlusAPI.SafeExecute;
using Binding = System.Windows.Data.Binding;
using Element = Autodesk.Revit.DB.Element;

namespace mprTypeManager.DataContexts
{
    /// <summary>
    /// DataContext основного окна
    /// </summary>
    public class MainContext : ObservableObject
    {
        #region Private fields

        /// <summary>
        /// Created anew by UpdateData for each project document and null until then. The instance,
        /// edit, accept and delete commands call it directly.
        /// </summary>
        private RevitServices _revitService;
        /// <summary>
        /// Result of FilterTypeItems, bound to the types grid. It is replaced as a whole, except in
        /// family documents, where it is emptied in place.
        /// </summary>
        private List<TypeItem> _filteredFamilyNameItems = new List<TypeItem>();
        private string _serchTextFiltersTypeItems;
        private ObservableCollection<InstanceItem> _selectedFamilyInstanceItems = new ObservableCollection<InstanceItem>();
        /// <summary>
        /// Columns added to InstanceDataGrid for the current type's instance parameters. They are
        /// tracked here so they can be removed before the next type's columns are added; columns
        /// defined in the window itself are never touched.
        /// </summary>
        private readonly List<DataGridColumn> _dynamicColumnsInstances = new List<DataGridColumn>();
        /// <summary>
        /// Generated type-grid columns keyed by parameter ElementId. UpdateDataGridTypesColumns
        /// treats a checked parameter as already shown only if a column has both its Id as key and
        /// its name as header text.
        /// </summary>
        private readonly Dictionary<ElementId, DataGridColumn> _dynamicColumnsTypes = new Dictionary<ElementId, DataGridColumn>();
        private readonly MainWindow _mainWindow;
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Always resolved from TypeItems by Id, so after a reload it points to the object in the
        /// new list, or to null if that Id is gone.
        /// </summary>
        private TypeItem _selectTypeItem;

        /// <summary>
        /// Хэш открытого документа
        /// </summary>
        private int _docHash;
        /// <summary>
        /// Set by UpdateData from the active document; in a family document no types are loaded.
        /// </summary>
        private bool _isFamilyDocument;
        /// <summary>
        /// Counts every selected row in the types grid, not only TypeItem rows.
        /// </summary>
        private int _countSelectedTypeItems;
        /// <summary>
        /// Starts as an empty list so the count properties work before the first load.
        /// </summary>
        private List<TypeItem> _typeItems = new List<TypeItem>();
        private readonly UserSettingsService _userSettingsService;
        /// <summary>
        /// Read only when no saved configurations exist; its Columns seed the working column set of
        /// the first configuration.
        /// </summary>
        private readonly UserConfig _userConfig;
        private List<string> _workSetsNames;
        /// <summary>
        /// Parameter names, not ids, chosen as type columns for the current configuration. A name
        /// matches every parameter that has it. After construction the set is only cleared and
        /// refilled in place.
        /// </summary>
        private readonly HashSet<string> _userColumns = new HashSet<string>();
        /// <summary>
        /// Null until UpdateData runs for a project document; the CurrentConfigurationItem setter
        /// checks this before touching categories.
        /// </summary>
        private List<CategoryItem> _categoryItems;
        private string _linkCategories;
        private bool _isPopupSelectCategoriesOpen;
        /// <summary>
        /// Categories shown in the selection popup, produced by ExecuteFilterCategories.
        /// </summary>
        private List<CategoryItem> _filteredCategoryItems = new List<CategoryItem>();
        private string _serchTextFiltersCategoryItems;
        /// <summary>
        /// Whether the popup shows the "without category" check box, set by ExecuteFilterCategories
        /// according to the search mode.
        /// </summary>
        private bool _isVisibilityUncategorizedChekBox;
        private ObservableCollection<ConfigurationItem> _configurations;
        private ConfigurationItem _currentConfigurationItem;
        /// <summary>
        /// Stores only the name of the current configuration, separately from the configuration
        /// list.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;

        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainContext"/>.
        /// </summary>
        /// <param name="window">Основное окно плагина</param>
        public MainContext(MainWindow window)
        {
            // Written through ref by TestPeriodIsOn; it stays 0 when the function is bought,
            // because TestPeriodIsOn is then never called.
            var daysLeft = 0;
            // A purchase is checked first, and the trial period is consulted only when nothing was
            // bought; if neither applies, the full version is off.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                IsFullVersion = true;
            }
            else if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, ref daysLeft))
            {
                IsFullVersion = true;
                TrialPeriodDaysLeft = daysLeft;
                IsVisibleTrialVersionMessage = true;
            }
            else
            {
                IsFullVersion = false;
            }

            TrialPeriodDaysLeft = daysLeft;

            _uiApplication = RenbeRia.ModPlus.UiApplication;
            // The hash of the active document is remembered so UiApplicationOnViewActivated can
            // tell a switch to another document from a view change within the same one.
            _docHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();
            // This handler stays attached until OnClosingCommand detaches it.
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;
            _mainWindow = window;
            _userSettingsService = new UserSettingsService(new ModPlusConnector().Name);
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);

            // The saved configurations are copied into an observable collection. They are read
            // under the key "Configurations", the same key SaveConfigurations and OnClosingCommand
            // write.
            var configs = new ObservableCollection<ConfigurationItem>();
            foreach (var ci in _userSettingsService.Get<List<ConfigurationItem>>("Configurations"))
                configs.Add(ci);
            Configurations = configs;

            // The saved name is matched against the configurations by Name. Example: with
            // [Config1, Config2], the saved name "Config2" selects Config2, while a name no longer
            // present selects Config1.
            var savedConfiguration = _userConfigFileUtils.GetValue("CurrentConfigurationItem");
            if (Configurations.Any())
            {
                // Assigning here runs the setter while CategoryItems is still null and ParamItems
                // is empty, so only the column set is loaded and the list is saved.
                CurrentConfigurationItem = Configurations.FirstOrDefault(c => c.Name == savedConfiguration) ??
                                           Configurations.FirstOrDefault();
                if (CurrentConfigurationItem != null)
                {
                    // A fresh set built from the chosen configuration's Columns becomes the
                    // working set, with the same names the setter already loaded.
                    var columns = new HashSet<string>();
                    foreach (var column in CurrentConfigurationItem.Columns)
                    {
                        columns.Add(column);
                    }

                    _userColumns = columns;
                }
                else
                {
                    CurrentConfigurationItem = new ConfigurationItem
                    {
                        Name = $"{Language.GetCommonItem("configuration")}1"
                    };
                }
            }
            else
            {
                // With no saved configurations, a first one is created from the localized
                // "configuration" word plus "1", added and made current. The add happens before
                // the CollectionChanged subscription below, so the handler does not see it.
                var newCi = new ConfigurationItem
                {
                    Name = $"{Language.GetCommonItem("configuration")}1"
                };
                Configurations.Add(newCi);
                CurrentConfigurationItem = newCi;

                // Column names come from UserConfig here. The new configuration has no Columns
                // yet, so the setter above left the working set empty; this replaces it.
                _userConfig = _userSettingsService.Get<UserConfig>();
                var columns = new HashSet<string>();
                foreach (var column in _userConfig.Columns)
                {
                    columns.Add(column);
                }


                // The configuration's Columns stay unset until the next SaveConfigurations copies
                // this set into it.
                _userColumns = columns;
            }

            // Holds the parameters of the currently selected types; UpdateParamStorage clears and
            // refills it.
            ParamStorage = new ParamStorage();

            // The subscriptions are made only after the initial collection is built. Later
            // additions and removals, and any property change of a configuration, then lead to
            // SaveConfigurations.
            Configurations.CollectionChanged += ConfigurationsOnCollectionChanged;
            foreach (var configurationItem in Configurations)
                configurationItem.PropertyChanged += ConfigurationItemOnPropertyChanged;
            if (CurrentConfigurationItem != null)
                CurrentConfigurationItem.PropertyChanged += ConfigurationItemOnPropertyChanged;
        }

        #region Overrides of Base

        /// <summary>
        /// Доступна ли полная версия
        /// </summary>
        public bool IsFullVersion { get; }

        /// <summary>
        /// Отображать сообщение версии на пробу
        /// </summary>
        public bool IsVisibleTrialVersionMessage { get; }

        /// <summary>
        /// Отображать разделитель сообщений при регистрации
        /// </summary>
        public bool IsVisibleLicenseMessagesSeparator => IsVisibleTrialVersionMessage;

        /// <summary>
        /// Количество дней до окночания пробного периода
        /// </summary>
        public int TrialPeriodDaysLeft { get; }

        /// <summary>
        /// Конфигурации
        /// </summary>
        public ObservableCollection<ConfigurationItem> Configurations
        {
            get => _configurations;
            set
            {
                // Equals compares references, so a new collection object always notifies.
                if (Equals(value, _configurations)) return;
                _configurations = value;
                OnPropertyChanged(nameof(Configurations));
            }
        }

        /// <summary>
        /// Текущая конфигурация
        /// </summary>
        public ConfigurationItem CurrentConfigurationItem
        {
            get => _currentConfigurationItem;
            set
            {
                // A switch runs in this order: the outgoing configuration takes the working
                // columns, the set is loaded from the new configuration, the name is stored,
                // column checks and category checks are reapplied, and the list is saved.
                if (Equals(value, _currentConfigurationItem)) return;
                // The working columns are written back into the outgoing configuration so its
                // choice survives the switch. Its change handler is detached here.
                if (_currentConfigurationItem != null)
                {
                    _currentConfigurationItem.Columns = _userColumns.ToList();
                    _currentConfigurationItem.PropertyChanged -= ConfigurationItemOnPropertyChanged;
                }

                _currentConfigurationItem = value;
                // The set is refilled in place; a configuration with null Columns leaves it empty.
                _userColumns.Clear();
                if (_currentConfigurationItem != null && _currentConfigurationItem.Columns != null)
                {
                    foreach (var column in _currentConfigurationItem.Columns)
                        _userColumns.Add(column);

                    _currentConfigurationItem.PropertyChanged += ConfigurationItemOnPropertyChanged;
                }

                // A null value stores an empty name.
                _userConfigFileUtils.SetValue(value?.Name ?? string.Empty, "CurrentConfigurationItem");

                OnPropertyChanged(nameof(CurrentConfigurationItem));
                // This checks the ParamItems whose names are in the new set and adds or removes
                // type-grid columns to match.
                AddColumnsFromUserConfig();
                // CategoryItems stays null until UpdateData has run, so during construction the
                // category step is skipped.
                if (CategoryItems != null)
                {
                    // Category checks are restored by Id from SelectedCategories, and a null list
                    // leaves every category unchecked. UpdateLinks then refreshes the label and
                    // reruns FilterTypeItems, which rebuilds ParamItems from the newly filtered
                    // types.
                    foreach (var categoryItem in CategoryItems)
                        categoryItem.IsSelected = _currentConfigurationItem?.SelectedCategories?.Contains(categoryItem.Id) == true;
                    UpdateLinks();
                }

                // The second pass is needed because FilterTypeItems rebuilt ParamItems. The saved
                // names have to be applied to the parameters of types that only now pass the
                // filter, or their columns would be dropped.
                AddColumnsFromUserConfig();
                SaveConfigurations();
            }
        }

        #endregion

        /// <summary>Параметры в хранилище</summary>
        public ParamStorage ParamStorage { get; }

        /// <summary>
        /// Проецци по заданному фильтру
        /// </summary>
        public List<TypeItem> FilteredFamilyNameItems
        {
            get => _filteredFamilyNameItems;
            set
            {
                if (Equals(value, _filteredFamilyNameItems)) return;
                _filteredFamilyNameItems = value;
                OnPropertyChanged(nameof(FilteredFamilyNameItems));
            }
        }

        /// <summary>
        /// Строка фильтра
        /// </summary>
        public string SerchTextFiltersTypeItems
        {
            get => _serchTextFiltersTypeItems;
            set
            {
                // Strings compare by value, so setting the same text again raises no notification.
                if (value == _serchTextFiltersTypeItems) return;
                _serchTextFiltersTypeItems = value;
                OnPropertyChanged(nameof(SerchTextFiltersTypeItems));
            }
        }

        /// <summary>
        /// Коллекция для выбранных экземпляров выбранного типа
        /// </summary>
        public ObservableCollection<InstanceItem> SelectedFamilyInstanceItems
        {
            get => _selectedFamilyInstanceItems;
            set
            {
                if (Equals(value, _selectedFamilyInstanceItems)) return;
                _selectedFamilyInstanceItems = value;
                OnPropertyChanged(nameof(SelectedFamilyInstanceItems));
            }
        }

        /// <summary>
        /// Отображать таблицу с экземплярами
        /// </summary>
        public bool ShowDataGridInstances { get; private set; }

        /// <summary>
        /// Выбранный тип
        /// </summary>
        public TypeItem SelectedTypeItem { get; set; }

        /// <summary>
        /// Выбранные типы
        /// </summary>
        public List<TypeItem> SelectedTypeItems { get; private set; } = new List<TypeItem>();

        /// <summary>
        /// Выбранный в таблице типов элемент
        /// </summary>
        public TypeItem SelectTypeItem
        {
            get => _selectTypeItem;
            set
            {
                // The passed item is only used for its Id; value must not be null. The stored item
                // is the one in TypeItems with that Id, or null when none matches.
                var result = TypeItems.FirstOrDefault(t => t.Id == value.Id);
                _selectTypeItem = result;
                OnPropertyChanged(nameof(SelectTypeItem));
            }
        }

        /// <summary>
        /// Distinct parameters of the filtered types, one per Id, sorted by name. FilterTypeItems
        /// rebuilds the list, and it raises no change notification.
        /// </summary>
        public List<ParamItem> ParamItems { get; private set; } = new List<ParamItem>();

        /// <summary>
        /// Recomputed on every access from the IsAddToColumnsCheked flags.
        /// </summary>
        public List<ParamItem> ChekedParamItems => ParamItems.Where(p => p.IsAddToColumnsCheked).ToList();

        /// <summary>
        /// Количество выбранных элементов в таблице типов
        /// </summary>
        public int CountSelectedTypeItems
        {
            get => _countSelectedTypeItems;
            set
            {
                if (value == _countSelectedTypeItems) return;
                _countSelectedTypeItems = value;
                OnPropertyChanged(nameof(CountSelectedTypeItems));
            }
        }

        /// <summary>
        /// Types with unsaved parameter edits; the accept and revert commands are enabled only
        /// while this is above zero.
        /// </summary>
        private int CountEditedTypeItems => TypeItems.Count(t => t.IsChanged);

        /// <summary>
        /// Количество типов
        /// </summary>
        public int CountTypeItems => TypeItems?.Count ?? 0;

        /// <summary>
        /// Количество используемых типов
        /// </summary>
        public int CountUsedTypeItems => TypeItems.Count(t => t.CountInstance > 0);

        /// <summary>
        /// Количество семейств, отображаемых с учетом фильтрации
        /// </summary>
        public int CountTypeItemsByFilter => FilteredFamilyNameItems.Count();

        /// <summary>
        /// Документ является семейством или нет
        /// </summary>
        public bool IsFamilyDocument
        {
            get => _isFamilyDocument;
            set
            {
                if (_isFamilyDocument == value) return;
                _isFamilyDocument = value;
                OnPropertyChanged(nameof(IsFamilyDocument));
            }
        }

        /// <summary>
        /// Коллекция для отображения типов семейств в документе
        /// </summary>
        public List<TypeItem> TypeItems
        {
            get => _typeItems;
            private set
            {
                // The counts derive from this list, so they are announced together with it.
                if (Equals(value, _typeItems)) return;
                _typeItems = value;
                OnPropertyChanged(nameof(TypeItems));
                OnPropertyChanged(nameof(CountTypeItems));
                OnPropertyChanged(nameof(CountUsedTypeItems));
            }
        }

        /// <summary>
        /// Доступные для выбора категории
        /// </summary>
        public List<CategoryItem> CategoryItems
        {
            get => _categoryItems;
            set
            {
                // Assigning a new list runs UpdateLinks, which also refilters the types.
                if (Equals(value, _categoryItems)) return;
                _categoryItems = value;
                OnPropertyChanged(nameof(CategoryItems));
                UpdateLinks();
            }
        }

        /// <summary>
        /// Содержит список выбранных категория, для отображения
        /// </summary>
        public string LinkCategories
        {
            get => _linkCategories;
            set
            {
                if (_linkCategories == value) return;
                _linkCategories = value;
                OnPropertyChanged(nameof(LinkCategories));
            }
        }

        /// <summary>
        /// Отображать всплывающее окно с выбором категории
        /// </summary>
        public bool IsPopupSelectCategoriesOpen
        {
            get => _isPopupSelectCategoriesOpen;
            set
            {
                // There is no equality check, so each assignment notifies. Closing the popup
                // (false) applies the category choice: the label and type filter are refreshed
                // first, then the checked ids are written into the current configuration.
                _isPopupSelectCategoriesOpen = value;
                OnPropertyChanged(nameof(IsPopupSelectCategoriesOpen));
                if (!_isPopupSelectCategoriesOpen)
                {
                    UpdateLinks();
                    UpdateSelectedCategory();
                }
            }
        }

        /// <summary>
        /// Строка фильтра для категории
        /// </summary>
        public string SerchTextFiltersCategoryItems
        {
            get => _serchTextFiltersCategoryItems;
            set
            {
                if (value == _serchTextFiltersCategoryItems) return;
                _serchTextFiltersCategoryItems = value;
                OnPropertyChanged(nameof(SerchTextFiltersCategoryItems));
            }
        }

        /// <summary>
        /// Проецци по заданному фильтру
        /// </summary>
        public List<CategoryItem> FilteredCategoryItems
        {
            get => _filteredCategoryItems;
            private set
            {
                if (Equals(value, _filteredCategoryItems)) return;
                _filteredCategoryItems = value;
                OnPropertyChanged(nameof(FilteredCategoryItems));
            }
        }

        /// <summary>
        /// Отображать чек-бокс для Без категории или нет
        /// </summary>
        public bool IsVisibilityUncategorizedChekBox
        {
            get => _isVisibilityUncategorizedChekBox;
            set
            {
                if (value == _isVisibilityUncategorizedChekBox) return;
                _isVisibilityUncategorizedChekBox = value;
                OnPropertyChanged(nameof(IsVisibilityUncategorizedChekBox));
            }
        }

        /// <summary>
        /// Все имена рабочих наборов в проекте
        /// </summary>
        public List<string> WorkSetsNames
        {
            get => _workSetsNames;
            private set
            {
                if (Equals(value, _workSetsNames)) return;
                _workSetsNames = value;
                OnPropertyChanged(nameof(WorkSetsNames));
            }
        }

        #region Commands

        /// <summary>
        /// Команда, которая выполняется при загрузке окна
        /// </summary>
        public ICommand LoadedWindowCommand => new RelayCommand(() =>
            Execute(UpdateData));

        /// <summary>
        /// Команда выполняется при изменении ListView для семейств
        /// </summary>
        public ICommand SelectionChangedTableTypesCommand => new RelayCommand<IList<object>>(objects =>
            Execute(() => ProcessSelectionChange(objects)));

        /// <summary>
        /// Команда выполняется при изменении ListView для экземпляров
        /// </summary>
        public ICommand SelectionChangedTableElementsCommand => new RelayCommand<IList<object>>(objects =>
            Execute(() => { _revitService.SetSelected(objects.OfType<InstanceItem>()); }));

        /// <summary>
        /// Выбрать категории для отображения в таблице
        /// </summary>
        public ICommand SelectCategoriesCommand => new RelayCommand(SelectCategories);

        /// <summary>
        /// Снять галки выбранных категорий
        /// </summary>
        public ICommand UnChekedCategoryItemsCommand => new RelayCommand(() =>
            Execute(() =>
            {
                // The checked items are copied to a list before each is unchecked.
                // SelectedCategories in the configuration changes only when the popup closes.
                CategoryItems.Where(p => p.IsSelected).ToList().ForEach(p => p.IsSelected = false);
                CurrentConfigurationItem.IsUncategorizedSelected = false;
            }));

        /// <summary>
        /// Отображает только выбранные категории
        /// </summary>
        public ICommand ShowChekedCategoryItemsCommand => new RelayCommand(() => Execute(() =>
        {
            // "*" is the mode ExecuteFilterCategories reads as "checked categories only", and this
            // toggles between it and empty text. Setting the text does not refilter by itself; the
            // list changes when ExecuteFilterCategories runs.
            SerchTextFiltersCategoryItems = _serchTextFiltersCategoryItems == "*" ? string.Empty : "*";
        }));

        /// <summary>
        /// Фильтрация для категорий
        /// </summary>
        public ICommand FiltredCategoryItemsCommand => new RelayCommand(() =>
            Execute(ExecuteFilterCategories));

        /// <summary>
        /// Выбрать семейства, отображаемые в элементе ListView
        /// </summary>
        public ICommand FiltredTypeItemsCommand => new RelayCommand(() =>
            Execute(FilterTypeItems));

        /// <summary>
        /// Команда выполняется при щелчке кнопки мыши на элементе в ListView для экземпляров.
        /// </summary>
        public ICommand ShowElement => new RelayCommand<ElementId>(id =>
            Execute(() => _revitService.ShowElement(id)));

        /// <summary>
        /// Команда выполняется при нажатии кнопки <Выбрать все> в таблице отображаемых экземпляров.
        /// </summary>
        public ICommand SelectAllInstanceCommand => new RelayCommand<ObservableCollection<InstanceItem>>(
            instances =>
                Execute(() => { _revitService.ShowElements(instances.Select(inst => inst.Id).ToList()); }));

        /// <summary>
        /// Редактировать параметры выбранных типов в диалоге Ревит
        /// </summary>
        public ICommand EditParametersFromRevitCommand => new RelayCommand<MainWindow>(win =>
            Execute(() =>
            {
                // Can-execute limits this to exactly one selected row, and SelectedTypeItem is set
                // only when that row is a TypeItem. A localized message appears when the service
                // returns true.
                if (_revitService.OpenEditParametersDialog(SelectedTypeItem.Id))
                {
                    DialogManager.ShowMessageAsync(win,
                        Language.GetItem("msg3"));
                }
            }), _ => CanEditParameters());

        /// <summary>
        /// Применить новые значения
        /// </summary>
        public ICommand AcceptValuesCommand => new RelayCommand(() =>
                Execute(() => { _revitService.SetValuesFromParameters(); }),
            _ => CanRevertOrAcceptValues());

        /// <summary>
        /// Отменить текущие значения
        /// </summary>
        public ICommand RevertValuesCommand => new RelayCommand(() => Execute(() =>
        {
            // Every changed parameter of the types returned by the service is reverted. The
            // parameters view is then refreshed so the bound grid shows the restored values.
            var changedParams = _revitService.GetTypesItems().SelectMany(t => t.ParamItems).Where(p => p.IsChanged);
            foreach (var changedParam in changedParams)
            {
                changedParam.RevertChanges();
            }

            ParamStorage.ParametersView.Refresh();
        }), _ => CanRevertOrAcceptValues());

        /// <summary>
        /// Обновить все данные
        /// </summary>
        public ICommand UpdateAllCommand => new RelayCommand(() =>
            Execute(() =>
            {
                // TypeItems is cleared before reloading. UpdateData assigns a new list, and the
                // old selection is re-resolved by Id through SelectTypeItem.
                TypeItems.Clear();
                // SelectedTypeItem still holds the object from the old list; assigning it to
                // SelectTypeItem finds the matching item in the new list by Id.
                UpdateData();
                if (SelectedTypeItem != null)
                    SelectTypeItem = SelectedTypeItem;
            }));

        /// <summary>
        /// Удалить выбранные типы
        /// </summary>
        public ICommand DeleteSelectedTypesCommand => new RelayCommand(() => Execute(() =>
        {
            // Nothing happens with an empty selection or when the user answers No.
            if (SelectedTypeItems.Count == 0)
                return;
            if (!ModPlusAPI.Windows.MessageBox.ShowYesNo(Language.GetItem("msg4")))
                return;
            // The callback passed to DeleteTypes clears and reloads the lists the same way
            // UpdateAllCommand does.
            _revitService.DeleteTypes(SelectedTypeItems, () =>
            {
                TypeItems.Clear();
                UpdateData();
            });
        }), _ => CanDeleteSelectedTypes());

        /// <summary>
        /// Выбрать столбцы
        /// </summary>
        public ICommand SelectTypeColumnsCommand => new RelayCommand<MainWindow>(win =>
            Execute(() =>
            {
                var dialog = new CustomDialog { Title = Language.GetItem("t2") };

                // The first callback accepts the dialog: it syncs the type-grid columns with the
                // IsAddToColumnsCheked flags of ParamItems and closes the dialog. The second
                // callback only closes it.
                var context = new SelectColumnsContext(_ =>
                    {
                        Execute(UpdateDataGridTypesColumns);
                        DialogManager.HideMetroDialogAsync(win, dialog);
                    }, () => DialogManager.HideMetroDialogAsync(win, dialog),
                    ParamItems);

                dialog.Content = new SelectColumnsControl { DataContext = context };
                DialogManager.ShowMetroDialogAsync(win, dialog,
                    new MetroDialogSettings { FullHeight = true });
            }));

        /// <summary>
        /// On window closing the view-activated handler is detached. The working columns and
        /// current name are then stored, and the whole configuration list is written.
        /// </summary>
        public ICommand OnClosingCommand => new RelayCommand(() =>
            RenbeRiaEvent.Run(() =>
                Execute(() =>
                {
                    _uiApplication.ViewActivated -= UiApplicationOnViewActivated;

                    if (CurrentConfigurationItem != null)
                    {
                        CurrentConfigurationItem.Columns = _userColumns.ToList();
                        _userConfigFileUtils.SetValue(CurrentConfigurationItem.Name, "CurrentConfigurationItem");
                    }

                    _userSettingsService.Set(Configurations.ToList(), "Configurations");
                })));

        /// <summary>
        /// Добавить конфигурацию
        /// </summary>
        public ICommand AddConfigurationCommand => new RelayCommand<ModPlusWindow>(window => ExecuteAsync(async () =>
        {
            var name = await DialogManager.ShowInputAsync(window,
                Language.GetCommonItem("configurationEnterName"),
                string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetCommonItem("accept"),
                    NegativeButtonText = Language.GetCommonItem("cancel")
                });

            // A cancelled or empty input creates nothing, so configuration names are never empty
            // through this command.
            if (string.IsNullOrEmpty(name)) return;

            var newConfiguration = new ConfigurationItem { Name = name };
            // The add raises CollectionChanged, which subscribes the new item and saves. Making it
            // current then hands the working columns to the previous configuration and loads the
            // new one's, which are initially empty.
            Configurations.Add(newConfiguration);
            CurrentConfigurationItem = newConfiguration;
        }));

        /// <summary>
        /// Клонировать конфигурацию и сразу сделать ее текущей
        /// </summary>
        public ICommand CloneCurrentConfigurationCommand => new RelayCommand(() => Execute(() =>
            {
                // The copy's name gets " copy" appended, so "Config1" becomes "Config1 copy", and
                // the copy becomes current.
                var newConfiguration = CurrentConfigurationItem.Clone();
                newConfiguration.Name += " copy";
                Configurations.Add(newConfiguration);
                CurrentConfigurationItem = newConfiguration;
            }),
            _ => CurrentConfigurationItem != null);

        /// <summary>
        /// Удалить конфигурацию
        /// </summary>
        public ICommand RemoveConfigurationCommand => new RelayCommand(() =>
                Execute(() =>
                {
                    // The selection stays at the same position. Removing B from [A, B, C] selects
                    // C, while removing B from [A, B] selects A. Can-execute requires at least two
                    // configurations, so the list never becomes empty.
                    var index = Configurations.IndexOf(CurrentConfigurationItem);
                    Configurations.Remove(CurrentConfigurationItem);
                    CurrentConfigurationItem = index < Configurations.Count
                        ? Configurations[index]
                        : Configurations.LastOrDefault();
                }),
            _ => CurrentConfigurationItem != null && Configurations.Count > 1);

        /// <summary>
        /// Переименовать конфигурацию
        /// </summary>
        public ICommand RenameConfigurationCommand => new RelayCommand<ModPlusWindow>(window => ExecuteAsync(async () =>
            {
                // The input is prefilled with the current name; a cancelled or empty answer keeps
                // the name unchanged.
                var name = await DialogManager.ShowInputAsync(window,
                    Language.GetCommonItem("configurationEnterNewName"),
                    string.Empty,
                    new MetroDialogSettings
                    {
                        DefaultText = CurrentConfigurationItem.Name,
                        AffirmativeButtonText = Language.GetCommonItem("accept"),
                        NegativeButtonText = Language.GetCommonItem("cancel")
                    });

                if (!string.IsNullOrEmpty(name))
                    CurrentConfigurationItem.Name = name;
            }),
            _ => CurrentConfigurationItem != null);
        #endregion

        #region Private methods

        /// <summary>
        /// Определяет состояние доступности редактирования параметров
        /// </summary>
        private bool CanEditParameters()
        {
            // Counts every selected row, so multi-selection disables editing in the Revit dialog.
            return CountSelectedTypeItems == 1;
        }

        /// <summary>
        /// Проверяет состояние доступности отмена или применения изменений
        /// </summary>
        private bool CanRevertOrAcceptValues()
        {
            return CountEditedTypeItems > 0;
        }

        /// <summary>
        /// Builds an instance-grid column whose binding indexes the row's ParamItemsDictionary by
        /// parameter id; for id 42 the path is "ParamItemsDictionary[42].Value". The cell style
        /// derives from the window's DataGridCell style, so the cells keep their look, and it adds
        /// a Copy context menu.
        /// </summary>
        private DataGridTextColumn CreateDataGridColumn(ParamForReadItem paramItem)
        {
            var binding = new Binding($"ParamItemsDictionary[{paramItem.Id}].Value");

            var result = new DataGridTextColumn
            {
                Header = new TextBlock { Text = paramItem.Name },
                Binding = binding
            };

            var dataGridCellStyle = _mainWindow.TryFindResource(typeof(DataGridCell)) as Style;
            var referencesCellStyle = new Style(typeof(DataGridCell), dataGridCellStyle);

            var contextMenu = new ContextMenu();

            var menuItemCopy = new MenuItem { Header = Language.GetCommonItem("copy") };

            // A ContextMenu is not in the cell's visual tree, so the binding finds the ContextMenu
            // ancestor and goes through its PlacementTarget, the cell, to reach the row item and
            // its copy command for this parameter.
            var bindingCommand = new Binding($"PlacementTarget.DataContext.ParamItemsDictionary[{paramItem.Id}].CopyValueToClipboardCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                    typeof(ContextMenu), 1)
            };
            menuItemCopy.SetBinding(MenuItem.CommandProperty, bindingCommand);

            contextMenu.Items.Add(menuItemCopy);

            referencesCellStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, contextMenu));

            result.CellStyle = referencesCellStyle;

            return result;
        }

        /// <summary>
        /// Type-grid variant with the same indexed binding but without the cell style or context
        /// menu.
        /// </summary>
        private DataGridTextColumn CreateDataGridColumn(ParamItem paramItem)
        {
            var binding = new Binding($"ParamItemsDictionary[{paramItem.Id}].Value");

            var result = new DataGridTextColumn
            {
                Header = new TextBlock { Text = paramItem.Name },
                Binding = binding
            };

            return result;
        }

        private void FilterTypeItems()
        {
            // Starts from the full list; usage, search text and category are then applied one
            // after another.
            var filteredTypes = TypeItems;
            // Used-only takes precedence over not-used-only through the else-if chain; when both
            // are off, no usage filter applies.
            if (CurrentConfigurationItem.IsOnlyUsedTypeItems)
            {
                filteredTypes = TypeItems.Where(t => t.IsUsedTypeItem).ToList();
            }
            else if (CurrentConfigurationItem.IsOnlyNotUsedTypeItems)
            {
                filteredTypes = TypeItems.Where(t => !t.IsUsedTypeItem).ToList();
            }

            if (!string.IsNullOrWhiteSpace(SerchTextFiltersTypeItems))
            {
                // The case-insensitive match is a substring search on the family or type name, so
                // "door" matches the family "Single-Door".
                var filterValue = SerchTextFiltersTypeItems.ToLower();
                filteredTypes = filteredTypes.Where(t => t.FamilyName.ToLower().Contains(filterValue) ||
                                                         t.TypeName.ToLower().Contains(filterValue)).ToList();
            }

            // CategoryItems must already be loaded here.
            var selectedItems = CategoryItems
                .Where(i => i.IsSelected)
                .Select(c => c.Name).ToList();

            // With no checked category and the uncategorized flag off, categories are not
            // filtered. Otherwise a type passes if its category name is checked, or if it has no
            // category name while the flag is on. Example: with Doors checked and the flag on,
            // door types plus types with an empty category remain.
            if ((selectedItems.Count == 0 && !CurrentConfigurationItem.IsUncategorizedSelected))
            {
                FilteredFamilyNameItems = filteredTypes;
            }
            else
            {
                FilteredFamilyNameItems =
                    filteredTypes.Where(t => selectedItems.Contains(t.CategoryName) || CurrentConfigurationItem.IsUncategorizedSelected && string.IsNullOrEmpty(t.CategoryName)).ToList();
            }

            // The checked parameters are snapshotted before ParamItems is replaced. A rebuilt item
            // with the same Id inherits the check, and a checked parameter no longer among the
            // filtered types is appended, so its column stays.
            var chekedParamItems = new List<ParamItem>(ChekedParamItems);
            // Parameters are grouped by Id and the first occurrence is kept, giving one entry per
            // parameter across all filtered types.
            ParamItems = FilteredFamilyNameItems.SelectMany(t => t.ParamItems).GroupBy(p => p.Id)
                .Select(g => g.First()).ToList();
            if (chekedParamItems.Count != 0)
            {
                foreach (var paramItem in chekedParamItems)
                {
                    var item = ParamItems.FirstOrDefault(p => p.Id == paramItem.Id);
                    if (item != null)
                    {
                        item.IsAddToColumnsCheked = true;
                    }
                    else
                    {
                        ParamItems.Add(paramItem);
                    }
                }
            }

            // Sorting uses OrdinalStringComparer on the names.
            ParamItems = ParamItems.OrderBy(p => p.Name, new OrdinalStringComparer()).ToList();

            // ParamItems itself raises no notification; only the filtered count is announced.
            OnPropertyChanged(nameof(CountTypeItemsByFilter));
        }

        private void ExecuteFilterCategories()
        {
            // Empty text lists every category and shows the "without category" box.
            if (string.IsNullOrWhiteSpace(_serchTextFiltersCategoryItems))
            {
                FilteredCategoryItems = CategoryItems.ToList();
                IsVisibilityUncategorizedChekBox = true;
            }
            else if (_serchTextFiltersCategoryItems == "*")
            {
                // The "*" mode lists only checked categories, and the "without category" box
                // appears only if that option is selected.
                FilteredCategoryItems = CategoryItems.Where(p => p.IsSelected).ToList();
                IsVisibilityUncategorizedChekBox = CurrentConfigurationItem.IsUncategorizedSelected;
            }
            else
            {
                // Any other text does a case-insensitive substring match. The "without category"
                // box stays visible when its localized label contains the text.
                FilteredCategoryItems = CategoryItems.Where(p => p.Name.ToLower().Contains(_serchTextFiltersCategoryItems.ToLower())).ToList();
                IsVisibilityUncategorizedChekBox = Language.GetItem("t14").ToLower()
                    .Contains(_serchTextFiltersCategoryItems.ToLower());
            }
        }

        private void ProcessSelectionChange(IList<object> objects)
        {
            // ParamStorage is refilled from the TypeItem rows among the selection; other row types
            // are ignored.
            UpdateParamStorage(objects);
            ShowDataGridInstances = false;
            CountSelectedTypeItems = objects.Count;
            SelectedTypeItems = objects.OfType<TypeItem>().ToList();

            OnPropertyChanged(nameof(SelectedTypeItems));
            // Only a single TypeItem selection updates SelectedTypeItem and the instance grid.
            // With several rows, SelectedTypeItem keeps the earlier single choice and the instance
            // grid stays hidden.
            if (IsSingleTypeItem(objects, out var typeItem))
            {
                SelectedTypeItem = typeItem;
                ShowDataGridInstances = typeItem.CountInstance > 0;
                UpdateDataGridInstancesColumns(typeItem);
            }

            OnPropertyChanged(nameof(ShowDataGridInstances));

            OnPropertyChanged(nameof(CountSelectedTypeItems));
        }

        /// <summary>
        /// Определяет наличие выбранных типов для удаления.
        /// </summary>
        /// <returns>
        /// Возвращает значение, указывающее, есть ли выбранные типы для удаления.
        /// </returns>
        private bool CanDeleteSelectedTypes()
        {
            // Can-execute for deletion: true while at least one selected row is a TypeItem.
            return SelectedTypeItems.Count > 0;
        }

        private void UpdateParamStorage(IList<object> objects)
        {
            // The storage is cleared first so parameters of the previous selection do not remain.
            ParamStorage.Clear();

            ParamStorage.Set(objects.OfType<TypeItem>());
        }

        private bool IsSingleTypeItem(IList<object> objects, out TypeItem typeItem)
        {
            typeItem = null;
            // True only when exactly one object is selected and it is a TypeItem.
            if (objects.Count == 1 && objects.First() is TypeItem t)
            {
                typeItem = t;
                return true;
            }

            return false;
        }

        private void UpdateDataGridInstancesColumns(TypeItem typeItem)
        {
            // Previous generated columns are removed before new ones are added. The columns come
            // from the first instance's parameters alone, and a type with no instances gets none.
            SelectedFamilyInstanceItems = typeItem.FamilyInstances;
            foreach (var column in _dynamicColumnsInstances)
            {
                _mainWindow.InstanceDataGrid.Columns.Remove(column);
            }

            _dynamicColumnsInstances.Clear();
            if (SelectedFamilyInstanceItems.Any())
            {
                var instanceItem = SelectedFamilyInstanceItems.First();
                foreach (var paramItem in instanceItem.ParamItems)
                {
                    var newColumn = CreateDataGridColumn(paramItem);

                    _mainWindow.InstanceDataGrid.Columns.Add(newColumn);
                    _dynamicColumnsInstances.Add(newColumn);
                }
            }
        }

        private void UpdateDataGridTypesColumns()
        {
            // A column is added for each checked parameter that has no existing column with both
            // its name and its parameter Id, and that name joins the working set.
            var list = ChekedParamItems.Where(p => _dynamicColumnsTypes.All(c =>
                ((TextBlock)c.Value.Header).Text != p.Name || p.Parameter.Id != c.Key)).ToList();
            foreach (var testGridColumnViewModel in list)
            {
                var newColumn = CreateDataGridColumn(testGridColumnViewModel);
                _mainWindow.TypeItemsDataGrid.Columns.Add(newColumn);

                _dynamicColumnsTypes.Add(testGridColumnViewModel.Parameter.Id, newColumn);

                _userColumns.Add(testGridColumnViewModel.Name);
            }

            // Any column whose name and Id match no checked parameter is removed, and its header
            // name leaves the working set. Example: unchecking Height removes its column and drops
            // "Height" from _userColumns.
            var columns = _dynamicColumnsTypes
                .Where(c => ChekedParamItems.All(p => ((TextBlock)c.Value.Header).Text != p.Name ||
                                                      c.Key != p.Parameter.Id)).ToArray();
            foreach (var column in columns)
            {
                _mainWindow.TypeItemsDataGrid.Columns.Remove(column.Value);
                _dynamicColumnsTypes.Remove(column.Key);
                _userColumns.Remove(((TextBlock)column.Value.Header).Text);
            }

            // The changed column choice is persisted at once.
            SaveConfigurations();
        }

        private void AddColumnsFromUserConfig()
        {
            var columnsFromUserConfig = _userColumns;
            if (columnsFromUserConfig == null) return;

            // All checks are cleared, then every parameter whose name is in the working set is
            // checked, so same-named parameters from different types are all checked. The grid is
            // synced afterwards.
            ParamItems.ForEach(p => p.IsAddToColumnsCheked = false);
            foreach (var paramItem in ParamItems.Where(paramItem =>
                         columnsFromUserConfig.Any(c => c == paramItem.Name)))
            {
                paramItem.IsAddToColumnsCheked = true;
            }

            UpdateDataGridTypesColumns();
        }

        private void SelectCategories()
        {
            // Toggles the popup; when this closes it, the setter applies the choice. The search is
            // reset so the full category list is shown.
            IsPopupSelectCategoriesOpen = !IsPopupSelectCategoriesOpen;
            SerchTextFiltersCategoryItems = string.Empty;
            ExecuteFilterCategories();
        }

        private void UpdateLinks()
        {
            var selectedValues = CategoryItems.Where(i => i.IsSelected).ToList();
            var selectedNames = new List<string>();
            // More than four checked categories show a count message. Otherwise the label joins
            // the "without category" label (when selected) with the checked names, for example
            // "<t14>, Doors, Walls", or shows a default text when nothing is chosen. Both branches
            // rerun the type filter.
            if (selectedValues.Count > 4)
            {
                LinkCategories = string.Format(Language.GetItem("t48"), selectedValues.Count);
                FilterTypeItems();
            }
            else
            {
                if (CurrentConfigurationItem.IsUncategorizedSelected)
                {
                    selectedNames.Add(Language.GetItem("t14"));
                }

                if (selectedValues.Any())
                {
                    selectedNames.Add(string.Join(", ", selectedValues.Select(i => i.Name)));
                }

                LinkCategories = selectedNames.Any() ? string.Join(", ", selectedNames) : Language.GetItem("t47");
                FilterTypeItems();
            }
        }

        /// <summary>
        /// Обновление данных при запуске плагина
        /// </summary>
        private void UpdateData()
        {
            // In a family document no types are loaded. The filtered list is emptied in place, and
            // TypeItems and the categories keep their previous values.
            if (RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
            {
                FilteredFamilyNameItems.Clear();
                IsFamilyDocument = true;
            }
            else
            {
                IsFamilyDocument = false;
                // поиск элементов во всем документе
                _revitService = new RevitServices();
                // все типы в проекте
                TypeItems = _revitService.GetTypesItems().ToList();

                // все имена рабочих наборов
                WorkSetsNames = _revitService.GetWorkSetsNames();

                OnPropertyChanged(nameof(CountTypeItems));
                OnPropertyChanged(nameof(CountUsedTypeItems));

                // One CategoryItem per distinct category name, built from the first Category in
                // each group and sorted ordinally. Types without a category are left out and
                // covered by the "without category" option. This assignment already runs
                // UpdateLinks before the saved checks are applied.
                CategoryItems = TypeItems.Select(item => item.Category)
                    .Where(c => c != null)
                    .GroupBy(c => c.Name)
                    .Select(g => new CategoryItem(g.First()))
                    .OrderBy(i => i.Name, new OrdinalStringComparer()).ToList();

                if (CurrentConfigurationItem != null)
                {
                    // Saved checks are restored by matching the category Id against the
                    // configuration's SelectedCategories.
                    CategoryItems.Where(c => CurrentConfigurationItem.SelectedCategories.Any(n => n == c.Id))
                        .ToList()
                        .ForEach(c => c.IsSelected = true);
                }

                // The filter reruns with the restored categories, then the saved column names are
                // applied to the rebuilt ParamItems and the grid is synced.
                UpdateLinks();

                AddColumnsFromUserConfig();
            }
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            Execute(() =>
            {
                // A view change inside the same document does nothing; only a different document
                // hash triggers a reload.
                var docHash = e.Document.GetHashCode();
                if (_docHash == docHash) return;
                _docHash = docHash;
                UpdateData();
            });
        }

        private void UpdateSelectedCategory()
        {
            if (CurrentConfigurationItem != null)
            {
                // Only the ids of checked categories are stored here; the "without category"
                // choice lives in its own configuration flag.
                CurrentConfigurationItem.SelectedCategories = CategoryItems
                    .Where(c => c.IsSelected).Select(c => c.Id).ToList();
                SaveConfigurations();
            }
        }

        /// <summary>
        /// Сохранение конфигураций
        /// </summary>
        private void SaveConfigurations()
        {
            // The working column set is copied into the current configuration before the whole
            // list is written under "Configurations".
            if (CurrentConfigurationItem != null)
                CurrentConfigurationItem.Columns = _userColumns.ToList();
            _userSettingsService.Set(Configurations.ToList(), "Configurations");
        }

        private void ConfigurationItemOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change of a subscribed configuration writes the whole list.
            SaveConfigurations();
        }

        private void ConfigurationsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Handlers are attached to added configurations and detached from removed ones, so
            // only configurations in the collection keep saving on change. The list is then saved.
            if (e.NewItems != null)
            {
                foreach (ConfigurationItem configurationItem in e.NewItems)
                    configurationItem.PropertyChanged += ConfigurationItemOnPropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (ConfigurationItem configurationItem in e.OldItems)
                    configurationItem.PropertyChanged -= ConfigurationItemOnPropertyChanged;
            }

            SaveConfigurations();
        }
        #endregion
    }
}
