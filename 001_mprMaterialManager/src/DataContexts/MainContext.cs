/*
 * Serves as the view model for a Revit material manager window. UpdateData loads materials, class
 * names and fill patterns through a new RevitService into AllMaterials. FilterMaterials then
 * derives FilteredMaterials from AllMaterials using the Revit selection, the used-only flag, the
 * class filter and the search text, and FilterChangeMaterials builds the candidate list for the
 * replacement popup. Edits stay in MaterialWrapper objects flagged IsChanged until AcceptCommand
 * writes them in one transaction, or until CancelCommand rejects them. The constructor subscribes
 * to view activation and selection events, and OnClosingCommand saves UserConfig and removes both
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RenbeRia;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.Annotations;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprMaterialManager.Models;
using mprMaterialManager.Models.Presets;
using mprMaterialManager.Services;
using mprMaterialManager.Utils;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using ListBox = System.Windows.Controls.ListBox;
using Material = Autodesk.Revit.DB.Material;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace mprMaterialManager.DataContexts
{
    /// <summary>
    /// Контекст изменения параметров типоразмера
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// Taken from ModPlus at construction and kept so that OnClosingCommand can remove the
        /// ViewActivated handler from the same object it was added to.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Created once and passed to every RevitService built by UpdateData, so it is shared
        /// across reloads while the service itself is replaced.
        /// </summary>
        private readonly PatternStorage _patternStorage;
        /// <summary>
        /// Handles saving and loading presets; SavePresetCommand and ApplyPresetCommand delegate to
        /// it.
        /// </summary>
        private readonly PresetsContext _presetsContext = new PresetsContext();
        /// <summary>
        /// Hash of the document whose data is loaded. UiApplicationOnViewActivated compares the
        /// activated document's hash with it, so switching views inside one document causes no
        /// reload.
        /// </summary>
        private int _docHash;
        private bool _isFamilyDocument;
        /// <summary>
        /// Null until the first UpdateData runs and replaced on every reload; the create,
        /// duplicate, select and preset paths read its PatternElements and helpers.
        /// </summary>
        private RevitService _revitService;
        /// <summary>
        /// Unfiltered list of all wrappers; filters, Accept and Cancel all scan it, and create,
        /// duplicate and delete change it in place.
        /// </summary>
        private List<MaterialWrapper> _allMaterials = new List<MaterialWrapper>();
        private List<string> _materialClassNames;
        private ObservableCollection<MaterialWrapper> _selectedMaterials;
        private ObservableCollection<FillPatternElementWrapper> _fillPatterns;
        private ObservableCollection<MaterialWrapper> _filteredMaterials = new ObservableCollection<MaterialWrapper>();
        private MaterialWrapper _selectMaterial;
        private bool _isVisibleMaterials;
        private string _searchTextFiltersMaterials;
        private int _countSelectedMaterials;
        private readonly UserSettingsService _userSettingsService;
        /// <summary>
        /// Materials whose usages the replacement popup will swap; set by PrepareChangeMaterials
        /// and excluded from the popup's candidate list.
        /// </summary>
        private List<MaterialWrapper> MaterialsToChange { get; set; } = new List<MaterialWrapper>();
        private string _searchTextFiltersChangeMaterials;
        private ObservableCollection<MaterialWrapper> _filteredChangeMaterials;
        private bool _isPopupOpen;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainContext"/>.
        /// </summary>
        public MainContext()
        {
            _uiApplication = ModPlus.UiApplication;
            _patternStorage = new PatternStorage();
            // Capturing the hash now means the first ViewActivated event for the same document
            // does not start a second load on top of LoadedWindowCommand.
            _docHash = _uiApplication.ActiveUIDocument.Document.GetHashCode();
            _uiApplication.ViewActivated += UiApplicationOnViewActivated;
            // Both subscriptions stay active until OnClosingCommand removes them.
            ModPlus.SelectionMonitor.OnSelectionChanged += SelectionChanged;

            // Both child contexts receive this instance; SelectedMaterials calls EditProperties,
            // and FilterMaterials calls MaterialClassFilter.
            EditProperties = new EditPropertiesContext(this);
            MaterialClassFilter = new MaterialClassFilterContext(this);
            _userSettingsService = new UserSettingsService(new ModPlusConnector().Name);
            // Settings are read under the plugin's name and written back under the same service
            // when the window closes.
            UserConfig = _userSettingsService.Get<UserConfig>();
        }

        /// <summary>
        /// Настройки плагина
        /// </summary>
        public UserConfig UserConfig { get; }

        /// <summary>
        /// Все материалы в проекте
        /// </summary>
        /// <remarks>not null</remarks>
        public List<MaterialWrapper> AllMaterials
        {
            get => _allMaterials;
            set
            {
                // For a List, Equals compares references, so only assigning a different list
                // raises notifications; in-place Add, Remove and Clear raise none, which is why
                // FilterMaterials raises CountMaterials itself.
                if (Equals(value, _allMaterials))
                    return;
                _allMaterials = value;
                OnPropertyChanged(nameof(AllMaterials));
                // CountMaterials is computed from this list, so it must be announced together with
                // it.
                OnPropertyChanged(nameof(CountMaterials));
            }
        }

        /// <summary>
        /// Текст из поля "Поиск" материала
        /// </summary>
        [CanBeNull]
        public string SearchTextFiltersMaterials
        {
            get => _searchTextFiltersMaterials;
            set
            {
                // The setter only stores the text; the list is refiltered when
                // FilteredMaterialsCommand runs FilterMaterials.
                if (value == _searchTextFiltersMaterials)
                    return;
                _searchTextFiltersMaterials = value;
                OnPropertyChanged(nameof(SearchTextFiltersMaterials));
            }
        }

        /// <summary>
        /// Текст из поля "Поиск" материала
        /// </summary>
        [CanBeNull]
        public string SearchTextFiltersChangeMaterials
        {
            get => _searchTextFiltersChangeMaterials;
            set
            {
                // Used only by FilterChangeMaterials, which FilteredChangeMaterialsCommand runs;
                // setting the text alone does not refilter.
                if (value == _searchTextFiltersChangeMaterials)
                    return;
                _searchTextFiltersChangeMaterials = value;
                OnPropertyChanged(nameof(SearchTextFiltersChangeMaterials));
            }
        }

        /// <summary>
        /// Показывать только используемые материалы
        /// </summary>
        public bool IsOnlyUsedMaterials { get; set; }

        /// <summary>
        /// Материалы в списке выбора
        /// </summary>
        /// <remarks>not null</remarks>
        public ObservableCollection<MaterialWrapper> FilteredMaterials
        {
            get => _filteredMaterials;
            set
            {
                // FilterMaterials always assigns a freshly built collection, so every filter pass
                // passes this reference check and notifies the view.
                if (Equals(value, _filteredMaterials))
                    return;
                _filteredMaterials = value;
                OnPropertyChanged(nameof(FilteredMaterials));
            }
        }

        /// <summary>
        /// Видимость элементов Окна главного его интерфейса
        /// </summary>
        public bool IsVisibleMaterials
        {
            get => _isVisibleMaterials;
            set
            {
                // UpdateData sets this to false while loading and to true afterward;
                // CreateMaterialCommand is enabled only while it is true.
                if (_isVisibleMaterials == value)
                    return;
                _isVisibleMaterials = value;
                OnPropertyChanged(nameof(IsVisibleMaterials));
            }
        }

        /// <summary>
        /// Материалы в списке выбора
        /// </summary>
        /// <remarks>not null</remarks>
        public ObservableCollection<MaterialWrapper> FilteredChangeMaterials
        {
            get => _filteredChangeMaterials;
            set
            {
                if (Equals(value, _filteredChangeMaterials))
                    return;
                _filteredChangeMaterials = value;
                OnPropertyChanged(nameof(FilteredChangeMaterials));
            }
        }

        /// <summary>
        /// Выбранные элементы
        /// </summary>
        public ObservableCollection<MaterialWrapper> SelectedMaterials
        {
            get => _selectedMaterials;
            set
            {
                if (Equals(value, _selectedMaterials))
                    return;
                _selectedMaterials = value;
                OnPropertyChanged(nameof(SelectedMaterials));
                // Assigning a new collection refreshes the properties editor at once. In-place
                // changes such as Clear in DeleteMaterialsCommand bypass this setter.
                EditProperties.UpdateSelectedProperties();
            }
        }

        /// <summary>
        /// Выделенный материал
        /// </summary>
        /// <remarks>not null</remarks>
        public MaterialWrapper SelectMaterial
        {
            get => _selectMaterial;
            set
            {
                // Resolves the given wrapper to the instance with the same Id in AllMaterials, so
                // a wrapper kept from before a reload maps onto the new object. If no Id matches,
                // the selection becomes null. The value itself must not be null, because its Id is
                // read.
                _selectMaterial = AllMaterials.FirstOrDefault(t => t.Id == value.Id);
                OnPropertyChanged(nameof(SelectMaterial));
            }
        }

        /// <summary>
        /// Имена классов материалов
        /// </summary>
        public List<string> MaterialClassNames
        {
            get => _materialClassNames;
            set
            {
                if (Equals(value, _materialClassNames))
                    return;
                _materialClassNames = value;
                OnPropertyChanged(nameof(MaterialClassNames));
            }
        }

        /// <summary>
        /// Признак того, что текущий документ - семейство
        /// </summary>
        public bool IsFamilyDocument
        {
            get => _isFamilyDocument;
            set
            {
                if (value == _isFamilyDocument)
                    return;
                _isFamilyDocument = value;
                OnPropertyChanged(nameof(IsFamilyDocument));
            }
        }

        /// <summary>
        /// Признак открытия окна выбора материала в форме замены для выбранного материала
        /// </summary>
        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                // Closed by ChangeMaterialInElementsCommand before the replacement runs.
                if (value == _isPopupOpen)
                    return;
                _isPopupOpen = value;
                OnPropertyChanged(nameof(IsPopupOpen));
            }
        }

        /// <summary>
        /// Выбранный материал в форме замены для выбранного материала
        /// </summary>
        public object SelectedNewMaterial { get; set; }

        /// <summary>
        /// Признак того, что у имя есть выбранные материалы
        /// </summary>
        public bool IsSelectMaterial
        {
            get
            {
                var a = SelectedMaterials;
                // True only when the collection exists and holds at least one item. Because the
                // value is computed, ProcessSelectionChange raises its notification.
                return a != null && a.Count > 0;
            }
        }

        /// <summary>
        /// Ассоциации штриховок для материалов
        /// </summary>
        public ObservableCollection<FillPatternElementWrapper> FillPatterns
        {
            get => _fillPatterns;
            set
            {
                // Rebuilt by UpdateData from the current RevitService's pattern elements on every
                // load.
                if (Equals(value, _fillPatterns))
                    return;
                _fillPatterns = value;
                OnPropertyChanged(nameof(FillPatterns));
            }
        }

        /// <summary>
        /// Количество материалов
        /// </summary>
        public int CountMaterials => AllMaterials?.Count ?? 0;

        /// <summary>
        /// Количество материалов по фильтру
        /// </summary>
        public int CountMaterialsByFilter => FilteredMaterials?.Count ?? 0;

        /// <summary>
        /// Количество выбранных материалов
        /// </summary>
        public int CountSelectedMaterials
        {
            // ProcessSelectionChange sets this from the raw selected objects, so it can differ
            // from SelectedMaterials.Count if items other than MaterialWrapper are selected.
            get => _countSelectedMaterials;
            set
            {
                if (value == _countSelectedMaterials)
                    return;
                _countSelectedMaterials = value;
                OnPropertyChanged(nameof(CountSelectedMaterials));
            }
        }

        /// <summary>
        /// Редактирование свойств материалов
        /// </summary>
        public EditPropertiesContext EditProperties { get; }

        /// <summary>
        /// Фильтр для материалов по заданному классу
        /// </summary>
        public MaterialClassFilterContext MaterialClassFilter { get; }

        /// <summary>
        /// Принять значения
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                // Enabled only while at least one material in AllMaterials has IsChanged set.
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        // Collects messages from every SetValue call and shows them once after the
                        // commit.
                        var message = new ResultService();
                        using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document))
                        {
                            t.Start("Material");

                            // Only changed wrappers are written: first their appearance asset
                            // values, then their parameters, all in one transaction. If an
                            // exception occurs before Commit, disposing the started transaction
                            // rolls it back in Revit.
                            foreach (var material in AllMaterials
                                         .Where(m => m.IsChanged))
                            {
                                material.SetAppearanceAssetValues();
                                material.SetValue(message);
                            }

                            t.Commit();

                            // After the commit, every wrapper, not only the changed ones, syncs
                            // its appearance asset values with the model.
                            foreach (var material in AllMaterials)
                            {
                                material.SyncAppearanceAssetValues();
                            }

                            // Refreshes the editor so that it shows the values now stored in the
                            // model.
                            EditProperties.UpdateSelectedProperties();

                            message.Show(Command.Window);
                        }
                    })),
                    _ => CanRevertOrAcceptValues());
            }
        }

        /// <summary>
        /// Удалить материалы
        /// </summary>
        /// <remarks>not null</remarks>
        public ICommand DeleteMaterialsCommand
        {
            get
            {
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        // A "No" answer leaves the model and all lists unchanged.
                        var res = MessageBox.ShowYesNo(Language.GetItem("msg2"), MessageBoxIcon.Alert);
                        if (res)
                        {
                            using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document))
                            {
                                t.Start(Language.GetPluginLocalName(ModPlusConnector.Instance.Name));
                                // Each selected wrapper deletes its element and is removed from
                                // AllMaterials in the same transaction, so the full list never
                                // keeps a deleted material.
                                foreach (var selectedMaterial in SelectedMaterials)
                                {
                                    selectedMaterial.Delete();
                                    AllMaterials.Remove(selectedMaterial);
                                }

                                t.Commit();
                            }

                            // Clearing in place skips the SelectedMaterials setter, so the editor
                            // is not refreshed here. FilterMaterials then rebuilds the visible
                            // list without the deleted materials.
                            SelectedMaterials.Clear();
                            FilterMaterials();
                        }
                    })),
                    _ => IsSelectMaterial);
            }
        }

        /// <summary>
        /// Создать материал
        /// </summary>
        /// <remarks>not null</remarks>
        public ICommand CreateMaterialCommand
        {
            get
            {
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
                        MaterialWrapper newMaterialWrapper;
                        using (var t = new Transaction(doc))
                        {
                            t.Start(Language.GetPluginLocalName(ModPlusConnector.Instance.Name));

                            // The base name comes from a localized resource; NewNameMaterial
                            // appends "(1)", "(2)" and so on if that name is already taken in
                            // AllMaterials.
                            var newName = NewNameMaterial(Language.GetItem("t45"));
                            var id = Material.Create(doc, newName);

                            var newMat = doc.GetElement(id) as Material;

                            // The default appearance asset is assigned inside the same transaction
                            // that creates the material.
                            _revitService.SetDefaultAppearanceAsset(newMat, newName);

                            // The wrapper is built before the commit, using the pattern elements
                            // of the currently loaded RevitService.
                            newMaterialWrapper = new MaterialWrapper(newMat, _revitService.PatternElements);

                            t.Commit();
                        }

                        // The new wrapper is added after the commit, and the list is refiltered.
                        // SelectMaterial then finds the wrapper by Id in AllMaterials, because it
                        // has just been added there.
                        AllMaterials.Add(newMaterialWrapper);
                        FilterMaterials();
                        SelectMaterial = newMaterialWrapper;
                    })),
                    _ => IsVisibleMaterials);
            }
        }

        /// <summary>
        /// Скопировать текущие материал
        /// </summary>
        /// <remarks>not null</remarks>
        public ICommand DuplicateMaterialCommand
        {
            get
            {
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document))
                        {
                            t.Start(Language.GetPluginLocalName(ModPlusConnector.Instance.Name));

                            // Every selected material is duplicated in one transaction, so the
                            // copies are committed together.
                            foreach (var material in SelectedMaterials)
                            {
                                // Each new wrapper is added to AllMaterials inside this loop, so a
                                // second copy in the same run already sees the first copy's name
                                // when NewNameMaterial checks for duplicates.
                                var newName = NewNameMaterial(material.Name);

                                // Свойства для идентификации
                                var newMat = material.MaterialRevit.Duplicate(newName);

                                // Copies writable parameter values from the source material onto
                                // its duplicate.
                                CopyValueParameters(material.MaterialRevit, newMat);

                                // Классический вариант - дублировать ассет и назначить ассет материалу
                                // На загрузке записывается в лог ошибка
                                // Для свойств
                                _revitService.DuplicateAppearanceAsset(newMat, newName);
                                AllMaterials.Add(new MaterialWrapper(newMat, _revitService.PatternElements));
                            }

                            t.Commit();
                        }

                        // Refiltering happens after the commit, so the copies appear in the list
                        // only once they exist in the model.
                        FilterMaterials();
                    })),
                    _ => IsSelectMaterial);
            }
        }

        /// <summary>
        /// Enabled only when exactly one material is selected; the preset is built from that
        /// material.
        /// </summary>
        public ICommand SavePresetCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => _presetsContext.SavePreset(new MaterialPreset(SelectedMaterials[0]))),
                    _ => SelectedMaterials is { Count: 1 });
            }
        }

        /// <summary>
        /// The presets context loads a preset and passes it to ApplyPresetToSelectedMaterials.
        /// </summary>
        public ICommand ApplyPresetCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() => _presetsContext.LoadPreset(ApplyPresetToSelectedMaterials)),
                    _ => IsSelectMaterial);
            }
        }

        /// <summary>
        /// Return changed materials
        /// </summary>
        private int CountEditedMaterials => AllMaterials
            .Count(t => t.IsChanged);

        /// <summary>
        /// Отмена
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Shares the enable condition with AcceptCommand: at least one wrapper must have
                // pending changes.
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(Undo)),
                    _ => CanRevertOrAcceptValues());
            }
        }

        /// <summary>
        /// Фильтрация
        /// </summary>
        public ICommand FilteredMaterialsCommand
        {
            get
            {
                // Has no CanExecute condition; it refilters whenever it is invoked, for example
                // after the search text changes.
                return new RelayCommand(
                    () => SafeExecute.Execute(FilterMaterials));
            }
        }

        /// <summary>
        /// Фильтрация
        /// </summary>
        public ICommand FilteredChangeMaterialsCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(FilterChangeMaterials));
            }
        }

        /// <summary>
        /// Обработчик выбора в таблице класса изменения значений параметров
        /// </summary>
        public ICommand SelectionChangedTableTypesCommand
        {
            get
            {
                // Receives the table's selected items as an untyped list; ProcessSelectionChange
                // keeps only the MaterialWrapper items.
                return new RelayCommand<IList<object>>(
                    objects => SafeExecute.Execute(() => ProcessSelectionChange(objects)));
            }
        }

        /// <summary>
        /// Выделить выбранные материалы
        /// </summary>
        /// <remarks>not null</remarks>
        public ICommand SelectMaterialsCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        // Passes the selected wrappers to RevitService so that they are selected
                        // in Revit.
                        _revitService.SetSelected(SelectedMaterials);
                    }),
                    _ => IsSelectMaterial);
            }
        }

        /// <summary>
        /// Обновить все данные
        /// </summary>
        public ICommand UpdateAllCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.Execute(() =>
                    {
                        AllMaterials.Clear();
                        // The list is cleared at once and then rebuilt asynchronously, so the
                        // window stays responsive during the reload.
                        SafeExecute.ExecuteAsync(UpdateData);
                    }));
            }
        }

        /// <summary>
        /// Выбор экземпляров
        /// </summary>
        /// <remarks>not null</remarks>
        public ICommand SelectAllInstanceCommand
        {
            get
            {
                // The parameter is a list of element ids that RevitService shows in the model.
                return new RelayCommand<List<ElementId>>(
                    instances => SafeExecute.Execute(() => { _revitService.ShowElements(instances); }));
            }
        }

        /// <summary>
        /// Performs the first load of the window's data when the window is loaded.
        /// </summary>
        public ICommand LoadedWindowCommand
        {
            get
            {
                return new RelayCommand(
                    () => SafeExecute.ExecuteAsync(UpdateData));
            }
        }

        /// <summary>
        /// Saves the user settings, then removes the two handlers added in the constructor. Without
        /// removal, the application and the selection monitor would still hold and call this
        /// context after the window closes.
        /// </summary>
        public ICommand OnClosingCommand
        {
            get
            {
                return new RelayCommand(
                    () => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        _userSettingsService.Set(UserConfig);

                        // Отписываемся от событий
                        _uiApplication.ViewActivated -= UiApplicationOnViewActivated;
                        ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionChanged;
                    })));
            }
        }

        /// <summary>
        /// Команда замены материала в элементах, менять нужно на выбранный в списке
        /// </summary>
        public ICommand ChangeMaterialInElementsCommand =>
            new RelayCommand<MaterialWrapper>(
                newMaterial => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
                {
                    // Nothing happens unless the popup has a selection and the command receives a
                    // target material.
                    if (SelectedNewMaterial == null || newMaterial == null)
                        return;

                    IsPopupOpen = false;

                    // The target is removed from the set, so a material is never replaced by
                    // itself. For example, replacing {A, B} with B changes only A. If nothing
                    // remains, the method returns with the popup already closed.
                    var materialsToChange = MaterialsToChange.Where(m => m.Id != newMaterial.Id).ToList();
                    if (materialsToChange.Count == 0)
                        return;

                    var changeMaterialService = new ChangeMaterialService();
                    changeMaterialService.ChangeMaterialInElements(
                        ModPlus.UiApplication.ActiveUIDocument.Document,
                        materialsToChange,
                        newMaterial);
                    // Starts a reload so that usage counts reflect the replacement, then shows the
                    // service's results over the Revit window.
                    SafeExecute.ExecuteAsync(UpdateData);
                    changeMaterialService.ResultService.Show(ModPlus.GetRevitWindowHandle());
                })));

        /// <summary>
        /// Wrapper для выбранного материала в верхнем списке
        /// </summary>
        private MaterialWrapper SelectedMaterialWrapper { get; set; }

        /// <summary>
        /// Обработчик закртытия выпадающего списка для замены материалов
        /// </summary>
        public void PrepareChangeMaterials(MaterialWrapper material)
        {
            // If the material the popup was opened for is not part of the current selection, only
            // that material is replaced. Otherwise the whole selection is replaced. For example,
            // with {A, B} selected, opening on C gives {C}, and opening on A gives {A, B}.
            if (material != null && SelectedMaterials?.Contains(material) != true)
            {
                MaterialsToChange = new List<MaterialWrapper>(1) { material };
            }
            else
            {
                MaterialsToChange = SelectedMaterials != null
                    ? SelectedMaterials.ToList()
                    : new List<MaterialWrapper>();
            }

            // Rebuilds the candidate list so that the materials being replaced are not offered as
            // targets.
            FilterChangeMaterials();
        }

        /// <summary>
        /// Фильтр для материалов в списке замены значений
        /// </summary>
        public void FilterChangeMaterials()
        {
            // A set of Ids makes the exclusion check constant time for each material.
            var materialIdsToChange = new HashSet<ElementId>(MaterialsToChange.Select(m => m.Id));

            // Candidates are all materials except those in MaterialsToChange; an empty
            // MaterialsToChange excludes nothing.
            var filteredByMaterials =
                AllMaterials.Where(t => !materialIdsToChange.Contains(t.Id))
                    .ToList();

            // Фильтруем только по поиску
            if (!string.IsNullOrWhiteSpace(SearchTextFiltersChangeMaterials))
                filteredByMaterials =
                    filteredByMaterials.Where(t =>
                            t.Name.IndexOf(SearchTextFiltersChangeMaterials, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToList();

            // Sorted by name with OrdinalStringComparer into a new collection, so the setter
            // always sees a new reference and notifies the view.
            var collection = new ObservableCollection<MaterialWrapper>();
            foreach (var item in filteredByMaterials.OrderBy(
                         m => m.Name,
                         new OrdinalStringComparer()))
            {
                collection.Add(item);
            }

            FilteredChangeMaterials = collection;
        }

        private void ApplyPresetToSelectedMaterials(MaterialPreset preset)
        {
            // One ResultService gathers messages for all selected materials and shows them
            // together at the end.
            var result = new ResultService();
            foreach (var selectedMaterial in SelectedMaterials)
            {
                // Each selected wrapper gets the preset with the current pattern elements. Changes
                // land in the wrappers and reach the model only through AcceptCommand.
                preset.ApplyTo(selectedMaterial, _revitService.PatternElements, result);
            }

            // Refreshes the editor so that it shows the values the preset applied.
            EditProperties.UpdateSelectedProperties();
            result.Show(Command.Window);
        }

        /// <summary>
        /// Копируем параметры для копии
        /// </summary>
        private void CopyValueParameters(Material oldMaterial, Material newMaterial)
        {
            // Walks the source material's parameters and skips read-only ones; a parameter that is
            // missing or read-only on the duplicate is skipped as well.
            foreach (var parameter in oldMaterial.Parameters.OfType<Parameter>())
            {
                if (parameter.IsReadOnly)
                    continue;
                // Parameters are matched by definition, not by name.
                var newParameter = newMaterial.get_Parameter(parameter.Definition);
                if (newParameter is { IsReadOnly: false })
                {
                    switch (parameter.StorageType)
                    {
                        // Parameters with no storage type hold no value, so there is nothing to
                        // copy.
                        case StorageType.None:
                            break;
                        case StorageType.Double:
                            // Doubles are compared by their display strings, so a difference
                            // hidden by display precision is not written. When they differ, the
                            // raw internal value is copied.
                            if (parameter.AsValueString() != newParameter.AsValueString())
                                newParameter.Set(parameter.AsDouble());
                            break;
                        // ElementId, integer and string values are written only when they differ,
                        // which avoids needless Set calls on the duplicate.
                        case StorageType.ElementId:
                            if (parameter.AsElementId() != newParameter.AsElementId())
                                newParameter.Set(parameter.AsElementId());
                            break;
                        case StorageType.Integer:
                            if (!(parameter.AsInteger() == newParameter.AsInteger()))
                                newParameter.Set(parameter.AsInteger());
                            break;
                        case StorageType.String:
                            if (parameter.AsString() != newParameter.AsString())
                                newParameter.Set(parameter.AsString());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Новое имя для копии типоразмера
        /// </summary>
        /// <param name="newName">Старое имя типоразмера</param>
        private string NewNameMaterial(string newName)
        {
            // Example: with "Concrete", "Concrete(1)" and "Concrete(2)" taken, "Concrete" becomes
            // "Concrete(1)". The loop then turns it into "Concrete(2)", then "Concrete(3)", which
            // is free and returned. A name that is free at the start is returned unchanged.
            if (AllMaterials.Exists(m => m.Name == newName))
            {
                newName += "(1)";
            }

            if (AllMaterials.Exists(m => m.Name == newName))
            {
                var p = 2;
                while (AllMaterials.Exists(m => m.Name == newName))
                {
                    newName = newName.Replace($"({p - 1})", $"({p})");
                    p++;
                }
            }

            return newName;
        }

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                // Switching views in the same document leaves the hash unchanged and causes no
                // reload. Activating a view of another document stores the new hash and reloads
                // all data for it.
                var docHash = e.Document.GetHashCode();
                if (_docHash == docHash)
                    return;
                _docHash = docHash;
                SafeExecute.ExecuteAsync(UpdateData);
            });
        }

        public void FilterMaterials()
        {
            // The class filter items are refreshed from the full list before filtering, so the
            // class choices cover all materials and not only the visible ones.
            MaterialClassFilter.UpdateItems(AllMaterials);

            // Starts from the full list; each step below narrows it.
            var filteredByMaterials = AllMaterials;

            // По фильтру только для выделенных элементов
            if (UserConfig.IsGetMaterialsFromElements)
            {
                // In selection mode, the current Revit selection decides which materials are
                // shown, and each wrapper's element ids are limited to the selected elements.
                // IsOnlyUsedMaterials is not applied in this branch.
                var selectedElementIds = ModPlus.UiApplication.ActiveUIDocument.Selection.GetElementIds();
                filteredByMaterials = GetMaterialsFromElements(selectedElementIds);
            }
            else
            {
                // Reset ElementIds
                foreach (var material in AllMaterials)
                    material.LimitElementIds(null);

                // По фильтру только используемых 
                if (IsOnlyUsedMaterials)
                    filteredByMaterials = AllMaterials.Where(t => t.CountInstance > 0).ToList();
            }

            // По классу
            filteredByMaterials = filteredByMaterials.Where(MaterialClassFilter.IsAccepted).ToList();

            // Фильтруем только по поиску
            if (!string.IsNullOrWhiteSpace(SearchTextFiltersMaterials))
                filteredByMaterials =
                    filteredByMaterials
                        .Where(t => t.Name.IndexOf(SearchTextFiltersMaterials, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToList();

            // Sorted by name into a new collection, so the FilteredMaterials setter always
            // notifies.
            var collection = new ObservableCollection<MaterialWrapper>();
            foreach (var item in filteredByMaterials.OrderBy(
                         m => m.Name,
                         new OrdinalStringComparer()))
            {
                collection.Add(item);
            }

            FilteredMaterials = collection;

            // Both counts are computed values. CountMaterials is announced here as well, because
            // create, duplicate and delete change AllMaterials in place without notifications.
            OnPropertyChanged(nameof(CountMaterialsByFilter));
            OnPropertyChanged(nameof(CountMaterials));
        }

        private async Task UpdateData()
        {
            // Hides the lists and disables creation while the data is replaced.
            IsVisibleMaterials = false;

            // Awaiting a short delay yields to the caller before the synchronous load, giving the
            // UI a chance to apply the hidden state.
            await Task.Delay(10);

            // A new service is built for each load, reading the active document and reusing the
            // shared pattern storage.
            _revitService = new RevitService(_patternStorage);

            // The service's list is a new reference, so the setter notifies and the counts update.
            AllMaterials = _revitService.Materials;

            MaterialClassNames = _revitService.GetMaterialClassNames;

            // Patterns are copied into a new observable collection for binding.
            var collection = new ObservableCollection<FillPatternElementWrapper>();
            foreach (var fillPatternWrapper in _revitService.PatternElements)
                collection.Add(fillPatternWrapper);

            FillPatterns = collection;
            // Both lists must be rebuilt after AllMaterials is replaced; otherwise they would
            // still hold wrappers from the previous load.
            FilterMaterials();
            FilterChangeMaterials();

            await Task.Delay(10);
            IsVisibleMaterials = true;

            // Restores the last selected material by Id among the newly loaded wrappers.
            if (SelectedMaterialWrapper != null)
                SelectMaterial = SelectedMaterialWrapper;
        }

        private void SelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // Selection changes matter only when materials are taken from the selected elements.
            if (!UserConfig.IsGetMaterialsFromElements)
                return;

            // Ids of the elements now selected in Revit; they are checked against the material Ids
            // before refiltering.
            var selectedElementIds = e.SelectedElementIds;

            // Проверка - если выбраны сами материалы - фильтр не нужен
            if (AllMaterials.Any(m => selectedElementIds.Contains(m.Id)))
                return;

            // Any other selection change, including an empty one, recomputes the list. In this
            // mode an empty selection yields an empty list, because no usages are found.
            FilterMaterials();
        }

        private List<MaterialWrapper> GetMaterialsFromElements(IEnumerable<ElementId> selectedElementIds)
        {
            // Maps each material id to the set of selected element ids that use it. The sets
            // ignore duplicate pairs.
            var materialUsageMap = new Dictionary<ElementId, HashSet<ElementId>>();
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;

            foreach (var elementId in selectedElementIds)
            {
                var element = doc.GetElement(elementId);
                // Ids that no longer resolve to an element are skipped.
                if (element == null)
                    continue;

                // Example: walls W1 and W2 both use Concrete, and W2 also uses Steel. The map
                // becomes Concrete → {W1, W2} and Steel → {W2}.
                foreach (var (materialId, usedByElementId) in GetMaterialUsages(element))
                {
                    if (!materialUsageMap.TryGetValue(materialId, out var ids))
                    {
                        ids = new HashSet<ElementId>();
                        materialUsageMap.Add(materialId, ids);
                    }

                    ids.Add(usedByElementId);
                }
            }

            var res = new List<MaterialWrapper>();

            // The result follows AllMaterials, so materials found in elements but missing from
            // AllMaterials are ignored. Every other wrapper has its element limit cleared.
            foreach (var material in AllMaterials)
            {
                if (materialUsageMap.TryGetValue(material.Id, out var ids))
                {
                    material.LimitElementIds(ids);
                    res.Add(material);
                }
                else
                {
                    material.LimitElementIds(null);
                }
            }

            return res;
        }

        /// <summary>
        /// A lazy iterator that pairs material ids with the element id they belong to.
        /// </summary>
        private IEnumerable<(ElementId, ElementId)> GetMaterialUsages(Element element)
        {
            // Materials reported for the element itself are each paired with that element's id.
            foreach (var materialId in MaterialUtils.GetAllMaterialIds(element))
            {
                yield return (materialId, element.Id);
            }

            // Pairs from the service's system materials are passed through as returned. If no
            // service has been loaded yet, this part yields nothing.
            foreach (var systemMaterial in _revitService?.GetSystemMaterials(element) ?? [])
            {
                yield return systemMaterial;
            }
        }

        /// <summary>
        /// Рассчёт количество выделенных материалов
        /// </summary>
        private void ProcessSelectionChange(IList<object> objects)
        {
            // Counts all selected objects, not only material wrappers.
            CountSelectedMaterials = objects.Count;
            // Assigning a new collection goes through the setter, which refreshes the properties
            // editor.
            SelectedMaterials = new ObservableCollection<MaterialWrapper>(objects.OfType<MaterialWrapper>());
            // Remembers the first selected wrapper so that UpdateData can reselect it after a
            // reload. An empty selection keeps the previous value.
            if (SelectedMaterials.Count > 0)
            {
                SelectedMaterialWrapper = SelectedMaterials.FirstOrDefault();
            }

            // IsSelectMaterial is computed, so the commands that depend on it need this
            // notification to re-evaluate.
            OnPropertyChanged(nameof(IsSelectMaterial));
        }

        /// <summary>
        /// Отмена изменений
        /// </summary>
        private void Undo()
        {
            // Only wrappers with pending changes revert their values; no transaction is opened
            // here.
            foreach (var changed in AllMaterials.Where(e => e.IsChanged))
            {
                changed.RejectChanges();
            }

            // The changed flags are refreshed before the selected properties, so the editor shows
            // reverted values with current flags.
            EditProperties.UpdateChangedFlags();
            EditProperties.UpdateSelectedProperties();
        }

        /// <summary>
        /// Доступ к свойствам RevitMaterialsVM для изменения / сброса
        /// </summary>
        private bool CanRevertOrAcceptValues()
        {
            // Counts over every material on each call; AcceptCommand and CancelCommand use this as
            // their enable condition.
            return CountEditedMaterials > 0;
        }
    }
}
