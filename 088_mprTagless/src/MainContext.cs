/*
 * View model for a Revit window that lists the elements in a view which no tag references, grouped
 * by category. Load reads the view's phase and collects tags: independent, spatial and
 * multi-reference annotations. It also collects candidate model elements plus revision clouds,
 * subtracts every tagged element, wraps the rest and groups them into CategoryWrapper nodes
 * filtered by the configuration. Commands act on these wrappers: checking, selecting and showing,
 * colorizing inside a transaction group, expanding and collapsing. The constructor loads once and
 * subscribes to its own property changes and to view activation, and CloseProcedure undoes those
 * subscriptions and, when RestoreOgs is set, removes colorization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using ModPlusStyle.Interfaces;
using mprTagless.Models;
using ModPlusAPI.Services;
using mprTagless.Interfaces;
using mprTagless.Views;
using RenbeRia;
using View = Autodesk.Revit.DB.View;

namespace mprTagless
{
    /// <summary>MainContext</summary>
    public partial class MainContext : ConfigurationsContextWithoutOrgSettings<Configuration>
    {
        /// <summary>
        /// Wrappers of every tag found in the view, cleared and refilled on each Load before the
        /// tagless scan.
        /// </summary>
        private readonly ObservableCollection<TagWrapper> _tagWrappers;
        /// <summary>
        /// Flat list of all tagless element wrappers from the last Load, including ones the
        /// configuration filter keeps out of the tree. Commands that work on checked elements read
        /// from this list.
        /// </summary>
        private readonly ObservableCollection<TaglessElementWrapper> _taglessElements;
        private readonly ResultService _resultService;
        private readonly MainWindow _window;
        private Document _document;
        private View _view;
        private ObservableCollection<CategoryWrapper> _categories;
        private bool _isSettingsOpen;
        private string _searchString;

        /// <summary>
        /// If Configuration is not set yet, Load returns at once, and the later Configuration
        /// change reaches Load through BaseContextPropertyChanged. The subscriptions come after
        /// Load, so the first load's notifications trigger no handler here.
        /// </summary>
        public MainContext(View view, ResultService resultService, MainWindow window)
            : base(ModPlusConnector.Instance, window, false, true)
        {
            Categories = new ObservableCollection<CategoryWrapper>();
            _tagWrappers = new ObservableCollection<TagWrapper>();
            _taglessElements = new ObservableCollection<TaglessElementWrapper>();
            _resultService = resultService;
            _window = window;
            _document = view.Document;
            _view = view;
            Load();
            
            PropertyChanged += BaseContextPropertyChanged;
            ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
        }

        #region Properties

        /// <summary>Категории элементов</summary>
        public ObservableCollection<CategoryWrapper> Categories
        {
            get => _categories;
            set
            {
                if (Equals(_categories, value))
                    return;
                _categories = value;
                OnPropertyChanged();
            }
        }

        /// <summary>True - если в представлении есть элементы, которые не используются в марках</summary>
        public bool HasTaglessElements => Categories.Any();

        /// <summary>Флаг, что выбранных элементов больше 0</summary>
        public bool IsAnyChecked => _taglessElements.Any(x => x.IsChecked == true);

        /// <summary>Открыто ли меню настроек</summary>
        public bool IsSettingsOpen
        {
            get => _isSettingsOpen;
            set
            {
                if (_isSettingsOpen == value)
                    return;
                _isSettingsOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Строка поиска</summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Typing alone does not filter. Only clearing the text resets the tree
                // immediately, while non-empty text waits for SearchCommand or the Enter key.
                if (_searchString == value)
                    return;
                _searchString = value;
                if (string.IsNullOrEmpty(value))
                    Search();
            }
        }

        #endregion

        #region Commands

        /// <summary>Открыть/закрыть панель настроек</summary>
        public ICommand OpenCloseSettingsCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(() => { IsSettingsOpen = !IsSettingsOpen; });
            });

        /// <summary>Поиск</summary>
        public ICommand SearchCommand => new RelayCommand(Search);

        /// <summary>Проверка нажатия кнопки из поля поиска</summary>
        public ICommand SearchKeyDownCommand => new RelayCommand<System.Windows.Input.KeyEventArgs>(
            e =>
            {
                // Keys other than Enter are ignored, so the search runs only on Enter.
                if (e.Key == System.Windows.Input.Key.Enter)
                    Search();
            });

        /// <summary>Обновить список</summary>
        public ICommand Refresh => new RelayCommand(() => SafeExecute.Execute(Load));

        /// <summary>Развернуть всё</summary>
        public ICommand ExpandCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Only category nodes change here, and the element nodes under them keep their own
            // state.
            foreach (CategoryWrapper category in Categories)
            {
                category.IsExpanded = true;
            }
        }));

        /// <summary>Свернуть всё</summary>
        public ICommand CollapseCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (CategoryWrapper category in Categories)
            {
                category.IsExpanded = false;
            }
        }));

        /// <summary>Выбрать все элементы</summary>
        public ICommand SelectAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Checks every tagless element, including ones hidden by the filter or by search,
            // which affects Show, Isolate and IsAnyChecked.
            foreach (TaglessElementWrapper wrapper in _taglessElements)
            {
                wrapper.IsChecked = true;
            }
        }));

        /// <summary>Снять выбор со всех элементов</summary>
        public ICommand UnselectAllCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            foreach (TaglessElementWrapper wrapper in _taglessElements)
            {
                wrapper.IsChecked = false;
            }
        }));

        /// <summary>Отобразить отмеченные элементы на текущем виде</summary>
        public ICommand Show => new RelayCommand(ShowElementsOnCurrentView);

        /// <summary>Изолировать отмеченные элементы на текущем виде</summary>
        public ICommand Isolate => new RelayCommand(IsolateElementsOnCurrentView);

        /// <summary>Результат</summary>
        public ICommand Result => new RelayCommand(GenerateResult);

        /// <summary>Событие изменения состояния check-бокса</summary>
        public ICommand TreeItemCheckStatusChangedCommand => new RelayCommand<MultiBindingValues>(
            objects => SafeExecute.Execute(() =>
            {
                // Values[0] is the node whose box changed and Values[1] is the current
                // multi-selection. When the node is part of the selection, every other selected
                // node of the same type copies its check state. For example, with three elements
                // selected, ticking one ticks the other two.
                switch (objects.Values[0])
                {
                    case TaglessElementWrapper taglessElementWrapper:
                        List<TaglessElementWrapper> taglessElementWrappers =
                            ((IList<object>)objects.Values[1]).OfType<TaglessElementWrapper>().ToList();
                        if (taglessElementWrappers.Contains(taglessElementWrapper))
                        {
                            foreach (TaglessElementWrapper tagged in taglessElementWrappers
                                .Where(i => i != taglessElementWrapper))
                            {
                                tagged.IsChecked = taglessElementWrapper.IsChecked;
                            }
                        }

                        break;
                    // Same rule as for elements, applied to selected category nodes only.
                    case CategoryWrapper categoryWrapper:
                        List<CategoryWrapper> taglessCategoryWrappers =
                            ((IList<object>)objects.Values[1]).OfType<CategoryWrapper>().ToList();
                        if (taglessCategoryWrappers.Contains(categoryWrapper))
                        {
                            foreach (CategoryWrapper category in taglessCategoryWrappers
                                .Where(i => i != categoryWrapper))
                            {
                                category.IsChecked = categoryWrapper.IsChecked;
                            }
                        }

                        break;
                }
            }));

        /// <summary>Выбор экземпляра в модели</summary>
        public ICommand SelectInstanceInModelCommand => new RelayCommand<MultiBindingValues>(
            objects => SafeExecute.Execute(() =>
            {
                // Collects ids from the clicked node, plus those of all other selected nodes of
                // the same type when the clicked node belongs to the selection.
                List<ElementId> ids = new List<ElementId>();
                switch (objects.Values[0])
                {
                    case TaglessElementWrapper taglessElementWrapper:
                        // Wrappers whose IsValidObject is false are left out, both the clicked one
                        // and those from the selection.
                        if (taglessElementWrapper.IsValidObject)
                            ids.Add(taglessElementWrapper.Id);
                        List<TaglessElementWrapper> taglessElementWrappers = ((IList<object>)objects.Values[1])
                            .OfType<TaglessElementWrapper>().Where(e => e.IsValidObject).ToList();
                        if (taglessElementWrappers.Contains(taglessElementWrapper))
                            ids.AddRange(taglessElementWrappers
                                .Where(i => i != taglessElementWrapper)
                                .Select(i => i.Id));
                        break;
                    case CategoryWrapper categoryWrapper:
                        // A category contributes whatever ids its GetElementIds returns, and so do
                        // other selected categories.
                        ids.AddRange(categoryWrapper.GetElementIds());
                        List<CategoryWrapper> taglessCategoryWrappers =
                            ((IList<object>)objects.Values[1]).OfType<CategoryWrapper>().ToList();
                        if (taglessCategoryWrappers.Contains(categoryWrapper))
                        {
                            ids.AddRange(
                                taglessCategoryWrappers
                                    .Where(i => i != categoryWrapper)
                                    .SelectMany(w => w.GetElementIds()));
                        }

                        break;
                }

                // With no ids the Revit selection is left unchanged. Otherwise the selection is
                // set first and the elements are then shown.
                if (ids.Count > 0)
                {
                    Autodesk.Revit.UI.UIDocument activeUiDocument = ModPlus.UiApplication.ActiveUIDocument;
                    activeUiDocument.Selection.SetElementIds(ids);
                    activeUiDocument.ShowElements(ids);
                }
            }));

        /// <summary>Переключение окраски элементов</summary>
        public ICommand ToggleColorizeCommand => new RelayCommand<MultiBindingValues>(
            objects => SafeExecute.Execute(() =>
            {
                switch (objects.Values[0])
                {
                    case TaglessElementWrapper taglessElementWrapper:
                        // The list starts with the clicked element, so it is never empty and the
                        // Count check below is always met.
                        List<TaglessElementWrapper> taglessElements = new List<TaglessElementWrapper>
                        {
                            taglessElementWrapper
                        };
                        List<TaglessElementWrapper> taglessElementWrappers =
                            ((IList<object>)objects.Values[1]).OfType<TaglessElementWrapper>().ToList();
                        if (taglessElementWrappers.Contains(taglessElementWrapper))
                        {
                            foreach (TaglessElementWrapper tagged in taglessElementWrappers
                                .Where(i => i != taglessElementWrapper))
                            {
                                taglessElements.Add(tagged);
                            }
                        }

                        if (taglessElements.Count > 0)
                            RenbeRiaEvent.Run(
                                () =>
                                {
                                    // The transaction group merges whatever transactions
                                    // ToggleColorize commits into one undo step, named by the "t2"
                                    // text, through Assimilate.
                                    using (TransactionGroup tg = new TransactionGroup(
                                        ModPlus.UiApplication.ActiveUIDocument.Document,
                                        Language.GetItem("t2")))
                                    {
                                        tg.Start();
                                        foreach (TaglessElementWrapper wrapper in taglessElements)
                                        {
                                            wrapper.ToggleColorize();
                                        }

                                        tg.Assimilate();
                                    }
                                });
                        break;
                    case CategoryWrapper categoryWrapper:
                        List<CategoryWrapper> taglessCategories = new List<CategoryWrapper>
                        {
                            categoryWrapper
                        };
                        List<CategoryWrapper> taglessCategoryWrappers =
                            ((IList<object>)objects.Values[1]).OfType<CategoryWrapper>().ToList();
                        if (taglessCategoryWrappers.Contains(categoryWrapper))
                        {
                            foreach (CategoryWrapper category in taglessCategoryWrappers
                                .Where(i => i != categoryWrapper))
                            {
                                taglessCategories.Add(category);
                            }
                        }

                        if (taglessCategories.Count > 0)
                            RenbeRiaEvent.Run(
                                () =>
                                {
                                    // Same grouping as for elements, applied to each chosen
                                    // category's ToggleColorize.
                                    using (TransactionGroup tg = new TransactionGroup(
                                        ModPlus.UiApplication.ActiveUIDocument.Document,
                                        Language.GetItem("t2")))
                                    {
                                        tg.Start();
                                        foreach (CategoryWrapper wrapper in taglessCategories)
                                        {
                                            wrapper.ToggleColorize();
                                        }

                                        tg.Assimilate();
                                    }
                                });
                        break;
                }
            }));

        #endregion

        /// <summary>
        /// These base-class hooks are overridden with empty bodies, so they do nothing here.
        /// </summary>
        public override void OnLoaded()
        {
        }

        public override void OnClosed()
        {
        }

        public override void PrepareConfiguration(Configuration configuration)
        {
        }

        public override void OnConfigurationsLoaded()
        {
        }

        public override void OnConfigurationsSaving()
        {
        }

        /// <summary>Вызывается перед закрытием окна</summary>
        public void CloseProcedure()
        {
            // Unsubscribes first, so activating another document below does not route
            // ViewActivated back into this context and reload it.
            PropertyChanged -= BaseContextPropertyChanged;
            ModPlus.UiApplication.ViewActivated -= UiApplicationOnViewActivated;

            // All restoring is skipped when _view is no longer a valid object.
            if (_view.IsValidObject)
            {
                // Reopens and activates the original document only when it has a path, the file
                // exists, it is not detached and it is not the active document. This step comes
                // before the transaction group opened on _document.
                if (!string.IsNullOrEmpty(_document.PathName) &&
                    !Equals(ModPlus.UiApplication.ActiveUIDocument.Document, _document) &&
                    System.IO.File.Exists(_document.PathName) &&
                    !_document.IsDetached)
                {
                    ModPlus.UiApplication.OpenAndActivateDocument(_document.PathName);
                }

                using (TransactionGroup tg = new TransactionGroup(_document))
                {
                    tg.Start();

                    // Colorization is removed only when RestoreOgs is true. The group is still
                    // started and assimilated when nothing is changed.
                    if (Configuration?.RestoreOgs == true)
                    {
                        foreach (TaglessElementWrapper wrapper in _taglessElements.Where(x => x.IsColorized))
                        {
                            wrapper.DeColorize();
                        }
                    }

                    tg.Assimilate();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree. Nothing is cleared when there is no configuration or the view
        /// does not allow graphics overrides, because both checks return before any change.
        /// </summary>
        private void Load()
        {
            if (Configuration == null)
                return;

            if (!_view.AreGraphicsOverridesAllowed())
                return;

            // for current phase 
            Phase viewPhase = null;
            // A view's phase limits the elements to those created in that phase. A missing
            // parameter or an invalid id leaves viewPhase null and keeps every phase.
            Parameter viewPhaseParameter = _view.get_Parameter(BuiltInParameter.VIEW_PHASE);
            if (viewPhaseParameter != null && viewPhaseParameter.AsElementId() != ElementId.InvalidElementId)
            {
                viewPhase = _document.GetElement(viewPhaseParameter.AsElementId()) as Phase;
            }

            // сохраняем состояние развернутых категорий
            HashSet<string> expanded = GetExpandedCategories();

            // Expanded category names were captured before clearing. They are matched by name
            // afterwards because every CategoryWrapper is recreated.
            Categories.Clear();
            _taglessElements.Clear();
            _tagWrappers.Clear();

            // Tags must be gathered before ScanTaglessElements, which subtracts the elements they
            // reference.
            FillTagWrappers(_document, _view);

            // The filter below is created inverted, so cameras and room separation lines are the
            // categories excluded rather than kept.
            List<BuiltInCategory> taggedBicList = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Cameras,
                BuiltInCategory.OST_RoomSeparationLines
            };
            // Only model categories are kept. Nested family members are dropped unless the setting
            // is on. Revision clouds are annotation, so a separate collector adds them after this.
            using (ElementMulticategoryFilter taggedFilter = new ElementMulticategoryFilter(taggedBicList, true))
            {
                // The collector is scoped to the view, so only elements present in _view are
                // candidates.
                List<Element> allElements = new FilteredElementCollector(_document, _view.Id)
                    .WhereElementIsNotElementType()
                    .WherePasses(taggedFilter)
                    .Where(x => x.Category?.CategoryType == CategoryType.Model)
                    .Where(x => Configuration.ShowNestedElements || IsParentFamily(x))
                    .Where(x => CheckElementPhase(x, viewPhase))
                    .ToList();

                // Revision clouds get only the phase check, not the model-category or
                // nested-family checks.
                List<Element> curves = new FilteredElementCollector(_document, _view.Id)
                    .OfCategory(BuiltInCategory.OST_RevisionClouds)
                    .WhereElementIsNotElementType()
                    .Where(x => CheckElementPhase(x, viewPhase))
                    .ToList();
                allElements.AddRange(curves);

                // For example, candidates A, B and C with one tag referencing B leave A and C.
                IEnumerable<ElementId> taglessElements = ScanTaglessElements(_tagWrappers, allElements);

                foreach (ElementId id in taglessElements)
                {
                    // Any property change on a wrapper re-announces IsAnyChecked, which keeps
                    // check-dependent bindings current.
                    TaglessElementWrapper wrapper = new TaglessElementWrapper(_document.GetElement(id), Configuration);
                    _taglessElements.Add(wrapper);
                    wrapper.PropertyChanged += NewTaglessElemOnPropertyChanged;
                }

                FillWrappers();
            }

            // возвращаем состояние развернутых категорий
            RestoreExpandedCategories(expanded);
            // Filter may already have replaced Categories through its setter. These notifications
            // refresh the bindings even when it did not.
            OnPropertyChanged(nameof(Categories));
            OnPropertyChanged(nameof(HasTaglessElements));
        }

        private void FillTagWrappers(Document doc, View view)
        {
            // Independent tags and spatial element tags are each wrapped as TagWrapper.
            foreach (IndependentTag tag in new FilteredElementCollector(doc, view.Id)
                .WhereElementIsNotElementType()
                .OfType<IndependentTag>()
                .ToList())
            {
                _tagWrappers.Add(new TagWrapper(tag));
            }

            foreach (SpatialElementTag tag in new FilteredElementCollector(doc, view.Id)
                .WhereElementIsNotElementType()
                .OfType<SpatialElementTag>()
                .ToList())
            {
                _tagWrappers.Add(new TagWrapper(tag));
            }

            // Multi-reference annotations count only when their TagId is set and valid.
            foreach (MultiReferenceAnnotation ra in new FilteredElementCollector(doc, view.Id)
                .WhereElementIsNotElementType()
                .OfType<MultiReferenceAnnotation>()
                .Where(x => x.TagId != null && x.TagId != ElementId.InvalidElementId))
            {
                _tagWrappers.Add(new TagWrapper(ra));
            }
        }

        private static bool IsParentFamily(Element element)
        {
            // A family instance nested inside another has a SuperComponent and fails. Elements
            // that are not family instances always pass.
            if (element is FamilyInstance fi)
            {
                return fi.SuperComponent == null;
            }

            return true;
        }

        private static bool CheckElementPhase(Element element, Phase viewPhase)
        {
            // Elements pass when the view has no phase, when they lack PHASE_CREATED, or when that
            // parameter is empty. For example, with view phase P, an element created in P passes
            // and one created in another phase is dropped.
            if (viewPhase == null)
                return true;
            Parameter phaseParameter = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
            if (phaseParameter == null)
                return true;
            ElementId phaseId = phaseParameter.AsElementId();
            return phaseId == viewPhase.Id || phaseId == ElementId.InvalidElementId;
        }

        private static IEnumerable<ElementId> ScanTaglessElements(IEnumerable<TagWrapper> tagWrappers,
            IList<Element> elements)
        {
            // Starts from every candidate id and removes each tagged one. The HashSet collapses
            // duplicate ids, and removing an id that is not present does nothing.
            HashSet<ElementId> taglessElementIds = new HashSet<ElementId>(elements.Select(x => x.Id));
            foreach (TagWrapper tag in tagWrappers)
            {
                foreach (Element element in tag.TaggedElements)
                {
                    taglessElementIds.Remove(element.Id);
                }
            }

            return taglessElementIds;
        }

        private void NewTaglessElemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsAnyChecked));
        }

        private void FillWrappers()
        {
            // Maps each category id to its node, so each category gets exactly one
            // CategoryWrapper, created when its first element is met.
            Dictionary<ElementId, CategoryWrapper> wrappersAssociation = new Dictionary<ElementId, CategoryWrapper>();

            foreach (TaglessElementWrapper elemWrapper in _taglessElements)
            {
                if (!wrappersAssociation.TryGetValue(elemWrapper.Category.Id, out CategoryWrapper categoryWrapper))
                {
                    CategoryWrapper wrapper = new CategoryWrapper(elemWrapper.Category);
                    categoryWrapper = wrapper;
                    wrappersAssociation[elemWrapper.Category.Id] = categoryWrapper;
                    Categories.Add(wrapper);
                }

                categoryWrapper.AllItems.Add(elemWrapper);
                // ParentItem links the element to its category, which SetIsExpandedUp uses to
                // climb the tree.
                elemWrapper.ParentItem = categoryWrapper;
            }

            Filter();
        }

        private void Filter()
        {
            Configuration configuration = Configuration;
            foreach (CategoryWrapper category in Categories)
            {
                category.DisplayItems.Clear();
                foreach (ITreeViewItem item in category.AllItems)
                    if (item is TaglessElementWrapper twr)
                    {
                        // With no configuration nothing matches, and InvertFilter flips the test.
                        // For example, matched false with InvertFilter true gives check true, so
                        // the element is displayed.
                        bool matched = configuration?.Filter.IsMatch(twr.Element) ?? false;
                        bool check = configuration?.InvertFilter != true ? matched : !matched;
                        if (check)
                            category.DisplayItems.Add(twr);
                    }
            }

            // Categories with nothing to display are dropped and the rest are sorted by name with
            // OrdinalStringComparer. The new collection replaces Categories through its setter,
            // which raises the change.
            Categories = new ObservableCollection<CategoryWrapper>(
                Categories.Where(x => x.DisplayItems.Any())
                    .OrderBy(x => x.Name, new OrdinalStringComparer()));
        }

        /// <summary>
        /// Records the names of expanded categories so Load can reapply them after rebuilding.
        /// </summary>
        private HashSet<string> GetExpandedCategories()
        {
            HashSet<string> expanded = new HashSet<string>();
            foreach (CategoryWrapper wrapper in Categories)
            {
                if (wrapper.IsExpanded)
                {
                    expanded.Add(wrapper.Name);
                }
            }

            return expanded;
        }

        private void RestoreExpandedCategories(HashSet<string> expanded)
        {
            foreach (CategoryWrapper wrapper in Categories)
            {
                // Only names that still exist after the reload are expanded, and the other
                // categories stay collapsed.
                if (expanded.Contains(wrapper.Name))
                {
                    wrapper.IsExpanded = true;
                }
            }
        }
    }
}
