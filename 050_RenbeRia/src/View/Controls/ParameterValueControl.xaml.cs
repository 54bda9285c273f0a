/*
 * Shows a popup listing the existing values of one Revit parameter for a set of categories,
 * gathered from the whole project, the active view or loaded links, and writes the chosen value
 * back into ParameterValue. Changes to Categories, ParameterIdentifier or
 * SupportSpecificParameters drop all cached value lists and re-evaluate which panel is shown.
 * Opening the popup refreshes that state, discards the active-view cache if the view changed,
 * rebuilds the link list and fills the category list. Any change of scope tab, category or link
 * then calls ChangeValuesAppearance, which collects values lazily through CollectItems
 * (CollectValues then CreateItems) and shows the entry for the selected category.
 */
#pragma warning disable CS8632

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Models.Internal;
using RenbeRia.Utils;
using RenbeRia.Utils.Internal;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using ElementType = Autodesk.Revit.DB.ElementType;
using FilterRule = Autodesk.Revit.DB.FilterRule;
using FilteredElementCollector = Autodesk.Revit.DB.FilteredElementCollector;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Списки для значений проверки обновляются перед открытием popup: после смены активного вида
    /// кеш сбрасывается и значения пересчитываются заново.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class ParameterValueControl
    {
        /// <summary>
        /// The collected values depend on this list, so its change callback clears every cache and
        /// re-evaluates the visible panel.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register(
            "Categories", typeof(List<RevitBuiltInCategory>), typeof(ParameterValueControl),
            new PropertyMetadata(default(List<RevitBuiltInCategory>), CategoriesChangedCallback));

        /// <summary>
        /// Also drives cache reset, because each cached value list belongs to one parameter.
        /// </summary>
        public static readonly DependencyProperty ParameterIdentifierProperty = DependencyProperty.Register(
            "ParameterIdentifier", typeof(string), typeof(ParameterValueControl),
            new PropertyMetadata(default(string), ParameterNameChangedCallback));

        public static readonly DependencyProperty ParameterValueProperty = DependencyProperty.Register(
            "ParameterValue", typeof(string), typeof(ParameterValueControl),
            new PropertyMetadata(default(string)));

        public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
            "Hint", typeof(object), typeof(ParameterValueControl),
            new PropertyMetadata(default(object)));

        /// <summary>
        /// Read only when a value is picked, so changing it does not touch any cached list.
        /// </summary>
        public static readonly DependencyProperty EscapeCommaProperty = DependencyProperty.Register(
            "EscapeComma", typeof(bool), typeof(ParameterValueControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Defaults to true; the callback runs only on an actual change, so the default leaves the
        /// button as the markup defines it.
        /// </summary>
        public static readonly DependencyProperty IsVisibleButtonProperty = DependencyProperty.Register(
            "IsVisibleButton", typeof(bool), typeof(ParameterValueControl),
            new PropertyMetadata(true, IsVisibleButtonChangedCallback));

        /// <summary>
        /// Toggling this can switch between the specific-parameter and regular collection paths, so
        /// the caches are cleared.
        /// </summary>
        public static readonly DependencyProperty SupportSpecificParametersProperty = DependencyProperty.Register(
            "SupportSpecificParameters", typeof(bool), typeof(ParameterValueControl),
            new PropertyMetadata(false, SupportSpecificParametersChangedCallback));

        /// <summary>
        /// Set as the last constructor step; handlers check it so that property callbacks or
        /// selection events raised while InitializeComponent is still building the elements do
        /// nothing.
        /// </summary>
        private readonly bool _isInitialized;
        /// <summary>
        /// Keyed by link type id; the linked document is stored with its items so that the cache is
        /// reused only while that same, still valid document is the one loaded.
        /// </summary>
        private readonly Dictionary<ElementId, (Document Document, List<CategoryParameterValuesItem> Items)> _linkItems = new();
        /// <summary>
        /// Null means not yet collected; it is filled on first need and reset by ResetCache.
        /// </summary>
        private List<CategoryParameterValuesItem> _projectItems;
        /// <summary>
        /// Valid only for the view recorded in _cachedActiveViewId; the popup-open handler nulls it
        /// when the view differs.
        /// </summary>
        private List<CategoryParameterValuesItem> _activeViewItems;
        private ElementId _cachedActiveViewId;
        /// <summary>
        /// When any loaded link exists, the first entry is the combined "all links" item; the list
        /// is empty when no link document can be obtained.
        /// </summary>
        private List<LinkSearchScopeItem> _linkScopeItems = [];
        /// <summary>
        /// Remembers the user's link choice across popup openings so RefreshLinks can restore it
        /// after rebuilding the list.
        /// </summary>
        private ElementId _selectedLinkTypeId;
        /// <summary>
        /// True while RefreshLinks reassigns the combo box source, so the selection events that
        /// causes are not taken as user choices.
        /// </summary>
        private bool _isLinksRefreshing;

        /// <summary>Initializes a new instance of the <see cref="ParameterValueControl"/> class.</summary>
        public ParameterValueControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangRevitDlls");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Set only after the resources are styled and localized, so the guards in the handlers
            // stay closed until the control is fully built.
            _isInitialized = true;
        }

        /// <summary>Выбор значения параметра из выпадающего списка</summary>
        public event EventHandler<string> Selected;

        /// <summary>Категории фильтра, которые могут содержать параметр</summary>
        public List<RevitBuiltInCategory> Categories
        {
            get => (List<RevitBuiltInCategory>)GetValue(CategoriesProperty);
            set => SetValue(CategoriesProperty, value);
        }

        /// <summary>Имя параметра</summary>
        public string ParameterIdentifier
        {
            get => (string)GetValue(ParameterIdentifierProperty);
            set => SetValue(ParameterIdentifierProperty, value);
        }

        /// <summary>Значение</summary>
        public string ParameterValue
        {
            get => (string)GetValue(ParameterValueProperty);
            set => SetValue(ParameterValueProperty, value);
        }

        /// <summary>Hint</summary>
        public object Hint
        {
            get => GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        /// <summary>Корректировать строку значения для поля проверки (экранировать запятые)</summary>
        public bool EscapeComma
        {
            get => (bool)GetValue(EscapeCommaProperty);
            set => SetValue(EscapeCommaProperty, value);
        }

        /// <summary>Доступен выбор параметра</summary>
        public bool IsVisibleButton
        {
            get => (bool)GetValue(IsVisibleButtonProperty);
            set => SetValue(IsVisibleButtonProperty, value);
        }

        /// <summary>Поддержка параметров Revit вне параметров экземпляра и типа</summary>
        public bool SupportSpecificParameters
        {
            get => (bool)GetValue(SupportSpecificParametersProperty);
            set => SetValue(SupportSpecificParametersProperty, value);
        }

        /// <summary>
        /// True only when support is enabled, the identifier is non-empty and the helper recognises
        /// it; CollectValues then reads values through SpecificParameterHelper instead of a
        /// parameter lookup.
        /// </summary>
        private bool IsSpecificParameter => SupportSpecificParameters && !string.IsNullOrEmpty(ParameterIdentifier)
                                                                      && SpecificParameterHelper.IsSpecificParameter(ParameterIdentifier);

        /// <summary>
        /// Compares the selected tab by reference; any other tab, including no selection, counts as
        /// Project.
        /// </summary>
        private SearchScope SelectedScope =>
            ReferenceEquals(TcSearchScope.SelectedItem, TiActiveView)
                ? SearchScope.ActiveView
                : ReferenceEquals(TcSearchScope.SelectedItem, TiLinks)
                    ? SearchScope.Links
                    : SearchScope.Project;

        /// <summary>
        /// Raised after ParameterValue has been set, so the handler receives the already escaped
        /// value.
        /// </summary>
        internal void RaiseParameterSelected(string value) => Selected?.Invoke(this, value);

        /// <summary>
        /// Any new value other than true, which can only be false for this bool property, collapses
        /// the button.
        /// </summary>
        private static void IsVisibleButtonChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ParameterValueControl control)
                control.BtInputFieldButton.Visibility = e.NewValue is true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Both steps are needed: ResetCache discards values for the old categories, and
        /// ChangeMainAppearance may switch to a no-data message when the list becomes empty.
        /// </summary>
        private static void CategoriesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ParameterValueControl control)
            {
                control.ResetCache();
                control.ChangeMainAppearance();
            }
        }

        private static void ParameterNameChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ParameterValueControl control)
            {
                control.ResetCache();
                control.ChangeMainAppearance();
            }
        }

        private static void SupportSpecificParametersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ParameterValueControl control)
            {
                control.ResetCache();
                control.ChangeMainAppearance();
            }
        }

        /// <summary>
        /// Toggles rather than opens, so a second click closes the popup; the Opened handler does
        /// the data loading.
        /// </summary>
        private void BtOpenClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            PopupParameterValues.IsOpen = !PopupParameterValues.IsOpen;
        }

        /// <summary>
        /// Leaves _cachedActiveViewId and the link scope list alone; the next popup opening
        /// rebuilds those anyway.
        /// </summary>
        private void ResetCache()
        {
            _projectItems = null;
            _activeViewItems = null;
            _linkItems.Clear();
        }

        /// <summary>
        /// Starts from the "no data" state and shows the lists only when every check passes. The
        /// checks run in order: a specific parameter whose values cannot be searched, then no
        /// categories, then an empty identifier. The specific check comes first so its own
        /// explanation wins even when categories are also missing.
        /// </summary>
        private void ChangeMainAppearance()
        {
            if (!_isInitialized)
                return;

            TbDescription.Visibility = Visibility.Collapsed;
            DescriptionBorder.Visibility = Visibility.Collapsed;
            GridLists.Visibility = Visibility.Collapsed;
            TbNoDataMessage.Visibility = Visibility.Visible;
            if (IsSpecificParameter && !SpecificParameterHelper.IsValueSearchSupported(ParameterIdentifier))
            {
                TbNoDataMessage.Text = SpecificParameterHelper.GetValueSearchUnavailableDescription(ParameterIdentifier);
            }
            else if (Categories is null || Categories.Count == 0)
            {
                TbNoDataMessage.Text = ModPlusAPI.Language.GetItem("RevitDlls", "h194");
            }
            else if (string.IsNullOrEmpty(ParameterIdentifier))
            {
                TbNoDataMessage.Text = ModPlusAPI.Language.GetItem("RevitDlls", "h193");
            }
            else
            {
                TbDescription.Visibility = Visibility.Visible;
                DescriptionBorder.Visibility = Visibility.Visible;
                GridLists.Visibility = Visibility.Visible;
                TbNoDataMessage.Visibility = Visibility.Collapsed;
                ChangeDescription();
            }
        }

        /// <summary>
        /// The message key depends on both the parameter kind and the scope, six keys in all;
        /// placeholder 0 is the identifier and, for specific parameters, placeholder 1 is the
        /// helper's description.
        /// </summary>
        private void ChangeDescription()
        {
            TbDescription.Text = IsSpecificParameter
                ? string.Format(
                    ModPlusAPI.Language.GetItem("RevitDlls", SelectedScope is SearchScope.ActiveView ? "h207" : SelectedScope is SearchScope.Links ? "h240" : "h208"),
                    ParameterIdentifier,
                    SpecificParameterHelper.GetDescription(ParameterIdentifier))
                : string.Format(
                    ModPlusAPI.Language.GetItem("RevitDlls", SelectedScope is SearchScope.ActiveView ? "h209" : SelectedScope is SearchScope.Links ? "h239" : "h192"),
                    ParameterIdentifier);
        }

        /// <summary>
        /// Wrapped in SafeExecute, like ChangeValuesAppearance, so an exception while reading the
        /// model is handled there rather than escaping the popup event.
        /// </summary>
        private void PopupParameterValues_OnOpened(object sender, EventArgs e) => SafeExecute.Execute(() =>
        {
            // Описание и выбранная область должны быть актуальны при каждом открытии popup
            ChangeMainAppearance();
            // When a no-data message is shown there is nothing to fill, and the caches stay
            // untouched.
            if (GridLists.Visibility != Visibility.Visible)
                return;

            // The static Equals also handles null on either side. For example, switching from one
            // view to another between openings discards the active-view values so they are
            // collected again for the new view.
            if (!Equals(_cachedActiveViewId, ModPlus.UiApplication.ActiveUIDocument?.ActiveView?.Id))
            {
                _cachedActiveViewId = ModPlus.UiApplication.ActiveUIDocument?.ActiveView?.Id;
                _activeViewItems = null;
            }

            // Runs before ChangeValuesAppearance so the link list and the combo box visibility
            // reflect the links currently loaded.
            RefreshLinks();
            // The project list also serves as the category list for every scope; values for other
            // scopes are looked up by category in their own lists.
            _projectItems ??= CollectItems(ModPlus.UiApplication.ActiveUIDocument.Document, null);
            LbCategories.ItemsSource = _projectItems;
            // With more than one category, index 0 is the combined entry whose category is null.
            if (_projectItems.Count > 0)
                LbCategories.SelectedIndex = 0;

            ChangeValuesAppearance();
        });

        /// <summary>
        /// Takes only link instances whose document can be obtained and groups them by link type,
        /// so each type appears once and is represented by its first instance. The items are sorted
        /// by display name with an ordinal comparer, and the "all" entry is prepended when at least
        /// one remains.
        /// </summary>
        private void RefreshLinks()
        {
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var linkScopeItems = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance))
                .OfType<RevitLinkInstance>()
                .Where(i => GetLinkDocument(i) is not null)
                .GroupBy(i => i.GetTypeId())
                .Select(g => doc.GetElement(g.Key) is RevitLinkType linkType
                    ? new LinkSearchScopeItem(linkType, g.First())
                    : null)
                .Where(i => i is not null)
                .OrderBy(i => i.DisplayName, new OrdinalStringComparer())
                .ToList();
            if (linkScopeItems.Count > 0)
                linkScopeItems.Insert(0, LinkSearchScopeItem.CreateAll());

            _linkScopeItems = linkScopeItems;

            // Drops cached values for link types that are gone or no longer loaded, so the cache
            // cannot grow with stale documents.
            var actualLinkTypeIds = new HashSet<ElementId>(linkScopeItems.Where(i => !i.IsAll).Select(i => i.LinkTypeId));
            foreach (var linkTypeId in _linkItems.Keys.Where(id => !actualLinkTypeIds.Contains(id)).ToList())
            {
                _linkItems.Remove(linkTypeId);
            }

            _isLinksRefreshing = true;
            try
            {
                CbLinks.ItemsSource = linkScopeItems;
                // Restores the previous choice by type id, or falls back to the first entry, which
                // is "all" whenever links exist; with an empty list the selection becomes null.
                CbLinks.SelectedItem = linkScopeItems.FirstOrDefault(i => Equals(i.LinkTypeId, _selectedLinkTypeId))
                                       ?? linkScopeItems.FirstOrDefault();
            }
            finally
            {
                _isLinksRefreshing = false;
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from the list boxes and the combo box inside the tabs, so
        /// only events raised by the tab control itself count as a scope change.
        /// </summary>
        private void TcSearchScope_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized || e.OriginalSource != TcSearchScope)
                return;

            ChangeDescription();
            ChangeValuesAppearance();
        }

        private void LbCategories_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized)
                return;

            ChangeValuesAppearance();
        }

        /// <summary>
        /// A null selection stores a null id, which RefreshLinks then cannot match, so it falls
        /// back to the first entry.
        /// </summary>
        private void CbLinks_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized || _isLinksRefreshing)
                return;

            _selectedLinkTypeId = (CbLinks.SelectedItem as LinkSearchScopeItem)?.LinkTypeId;
            ChangeValuesAppearance();
        }

        /// <summary>
        /// Each scope has its own list box and empty-message block; the ones for the current scope
        /// are chosen first and reset to "list visible" before any early return.
        /// </summary>
        private void ChangeValuesAppearance() => SafeExecute.Execute(() =>
        {
            if (!_isInitialized || GridLists.Visibility != Visibility.Visible)
                return;

            var scope = SelectedScope;
            var emptyMessageTextBlock = scope is SearchScope.ActiveView ? TbNoValuesActiveView :
                scope is SearchScope.Links ? TbNoValuesLinks : TbNoValuesProject;
            var valuesListBox = scope is SearchScope.ActiveView ? LbCategoryValuesActiveView :
                scope is SearchScope.Links ? LbCategoryValuesLinks : LbCategoryValuesProject;
            emptyMessageTextBlock.Visibility = Visibility.Collapsed;
            valuesListBox.Visibility = Visibility.Visible;
            CbLinks.Visibility = _linkScopeItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // With no category chosen the list is cleared, but the list box stays visible and no
            // message is shown.
            if (LbCategories.SelectedItem is not CategoryParameterValuesItem item)
            {
                valuesListBox.ItemsSource = null;
                return;
            }

            var document = ModPlus.UiApplication.ActiveUIDocument.Document;
            List<CategoryParameterValuesItem> sourceItems;
            if (scope is SearchScope.ActiveView)
            {
                var view = ModPlus.UiApplication.ActiveUIDocument?.ActiveView;
                // A missing view or a view template gets a message instead of values, and nothing
                // is cached for it.
                if (view is null || view.IsTemplate)
                {
                    valuesListBox.ItemsSource = null;
                    valuesListBox.Visibility = Visibility.Collapsed;
                    emptyMessageTextBlock.Visibility = Visibility.Visible;
                    emptyMessageTextBlock.Text = ModPlusAPI.Language.GetItem("RevitDlls", "h210");
                    return;
                }

                // The ??= caches the collection, so the view is scanned only once until a view
                // change or ResetCache clears it.
                sourceItems = _activeViewItems ??= CollectItems(document, view);
            }
            else if (scope is SearchScope.Links)
            {
                // The link tab can be selected even when no links are loaded; it then shows a
                // message instead of an empty list.
                if (_linkScopeItems.Count == 0)
                {
                    valuesListBox.ItemsSource = null;
                    valuesListBox.Visibility = Visibility.Collapsed;
                    emptyMessageTextBlock.Visibility = Visibility.Visible;
                    emptyMessageTextBlock.Text = ModPlusAPI.Language.GetItem("RevitDlls", "h242");
                    return;
                }

                // A null or "all" selection gathers values from every loaded link; per-link lists
                // are cached, but the merged result is rebuilt on each call.
                sourceItems = GetLinksItems(document, CbLinks.SelectedItem as LinkSearchScopeItem);
            }
            else
            {
                sourceItems = _projectItems ??= CollectItems(document, null);
            }

            // For the combined entry this finds the combined entry of the source list, since both
            // have a null category.
            var foundedItem = FindItemForCategory(sourceItems, item);
            var values = foundedItem?.Values ?? [];
            valuesListBox.ItemsSource = values;
            // The message appears only for a real category; an empty combined entry simply shows
            // an empty list.
            if (item.Category is not null && !values.Any())
            {
                valuesListBox.Visibility = Visibility.Collapsed;
                emptyMessageTextBlock.Visibility = Visibility.Visible;
                var messageKey = scope is SearchScope.ActiveView ? "h211" : scope is SearchScope.Links ? "h241" : "h195";
                emptyMessageTextBlock.Text = string.Format(
                    ModPlusAPI.Language.GetItem("RevitDlls", messageKey),
                    ParameterIdentifier,
                    item.Category.DisplayName);
            }
        });

        /// <summary>
        /// For one chosen link, its items are returned, or an empty item for every category if its
        /// document is unavailable. Otherwise the values of each category are merged across all
        /// links before CreateItems builds the list. For example, walls {"1","2"} in one link and
        /// {"2","3"} in another give walls {"1","2","3"}.
        /// </summary>
        private List<CategoryParameterValuesItem> GetLinksItems(Document doc, LinkSearchScopeItem linkScopeItem)
        {
            if (linkScopeItem is not null && !linkScopeItem.IsAll)
                return GetLinkItems(doc, linkScopeItem) ?? CreateItems(new Dictionary<BuiltInCategory, HashSet<string>>());

            var valuesByCategories = new Dictionary<BuiltInCategory, HashSet<string>>();
            foreach (var item in _linkScopeItems.Where(i => !i.IsAll))
            {
                var linkItems = GetLinkItems(doc, item);
                if (linkItems is null)
                    continue;

                foreach (var linkItem in linkItems.Where(i => i.Category is not null))
                {
                    if (!valuesByCategories.TryGetValue(linkItem.Category.SourceBuiltInCategory, out var values))
                    {
                        values = [];
                        valuesByCategories.Add(linkItem.Category.SourceBuiltInCategory, values);
                    }

                    values.UnionWith(linkItem.Values);
                }
            }

            return CreateItems(valuesByCategories);
        }

        /// <summary>
        /// Returns null when the instance no longer exists or its document cannot be obtained, and
        /// callers treat that as "no values from this link".
        /// </summary>
        private List<CategoryParameterValuesItem> GetLinkItems(Document doc, LinkSearchScopeItem linkScopeItem)
        {
            if (doc.GetElement(linkScopeItem.LinkInstanceId) is not RevitLinkInstance linkInstance
                || GetLinkDocument(linkInstance) is not { } linkedDocument)
                return null;

            // The cache is reused only if its document is still valid and is the one the instance
            // now returns; otherwise the link is scanned again and the entry replaced.
            if (_linkItems.TryGetValue(linkScopeItem.LinkTypeId, out var cache) && cache.Document.IsValidObject && cache.Document.Equals(linkedDocument))
                return cache.Items;

            var items = CollectItems(linkedDocument, null);
            _linkItems[linkScopeItem.LinkTypeId] = (linkedDocument, items);
            return items;
        }

        /// <summary>
        /// Any exception from GetLinkDocument is swallowed and mapped to null, so such a link is
        /// treated the same as an unloaded one.
        /// </summary>
        private static Document GetLinkDocument(RevitLinkInstance linkInstance)
        {
            try
            {
                return linkInstance.GetLinkDocument();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An entry with a null category matches only another null-category entry; real categories
        /// match on SourceBuiltInCategory, so distinct item objects from different lists line up.
        /// </summary>
        private static CategoryParameterValuesItem FindItemForCategory(IEnumerable<CategoryParameterValuesItem> items, CategoryParameterValuesItem item)
        {
            return items.FirstOrDefault(i => i.Category is null
                ? item.Category is null
                : item.Category is not null && i.Category.SourceBuiltInCategory == item.Category.SourceBuiltInCategory);
        }

        /// <summary>
        /// Shared by the three value list boxes. With EscapeComma on, "a,b" is stored as "a\,b".
        /// The handler is detached while the selection is reset to -1, so the reset does not
        /// re-enter it. The reset lets the same value be picked again next time, since reselecting
        /// a selected item raises no event.
        /// </summary>
        private void LbCategoryValues_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not ListBox listBox || e.AddedItems.Count == 0)
                return;

            ParameterValue = EscapeComma ? ((string)e.AddedItems[0]).Replace(",", "\\,") : (string)e.AddedItems[0];
            RaiseParameterSelected(this.ParameterValue);
            PopupParameterValues.IsOpen = false;
            listBox.SelectionChanged -= LbCategoryValues_OnSelectionChanged;
            listBox.SelectedIndex = -1;
            listBox.SelectionChanged += LbCategoryValues_OnSelectionChanged;
        }

        private List<CategoryParameterValuesItem> CollectItems(Document doc, Autodesk.Revit.DB.View view) =>
            CreateItems(CollectValues(doc, view));

        /// <summary>
        /// Uses one collector with a multicategory filter, optionally limited to the view, and
        /// groups the elements by built-in category. Categories without elements are left out of
        /// the result, and a second entry with the same SourceBuiltInCategory is skipped by the
        /// ContainsKey check. Specific parameters skip null values; regular parameter values are
        /// added as returned and filtered later in CreateItems.
        /// </summary>
        private Dictionary<BuiltInCategory, HashSet<string>> CollectValues(Document doc, Autodesk.Revit.DB.View view)
        {
            var result = new Dictionary<BuiltInCategory, HashSet<string>>();

            var isSpecificParameter = IsSpecificParameter;
            var fromView = view is not null;
            var multicategoryFilter = new ElementMulticategoryFilter(
                Categories.Select(c => c.SourceBuiltInCategory).ToArray());
            var collector = fromView
                ? new FilteredElementCollector(doc, view.Id)
                : new FilteredElementCollector(doc);
            // Elements without a category cannot be grouped and are dropped; the key is the
            // built-in category converted from the category id.
            var elementsByCategory = collector
                .WherePasses(multicategoryFilter)
                .Where(el => el.Category is not null)
                .GroupBy(el => el.Category.Id.ToBuiltInCategory())
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var category in Categories)
            {
                if (!elementsByCategory.TryGetValue(category.SourceBuiltInCategory, out var elements)
                    || result.ContainsKey(category.SourceBuiltInCategory))
                {
                    continue;
                }

                var categoryValues = new HashSet<string>();
                // Specific parameters are read from the collected elements only, while regular
                // parameters also search the element types, so type parameters contribute values.
                if (isSpecificParameter)
                {
                    foreach (var element in elements)
                    {
                        var value = SpecificParameterHelper.GetValue(element, ParameterIdentifier);
                        if (value is not null)
                            categoryValues.Add(value);
                    }
                }
                else
                {
                    foreach (var element in GetElementsWithTypes(doc, elements, fromView))
                    {
                        var parameter = element.GetParameterByIdentifier(ParameterIdentifier);
                        if (parameter is not null)
                            categoryValues.Add(GetParameterValue(parameter));
                    }
                }

                result.Add(category.SourceBuiltInCategory, categoryValues);
            }

            return result;
        }

        /// <summary>
        /// Builds one item per category in display-name order; a category missing from the
        /// dictionary gets an empty list. Values are stripped of blank or whitespace strings and
        /// sorted ordinally. With more than one category, an entry with a null category is inserted
        /// first, holding the values common to all lists. For example, walls {"A","B"} and doors
        /// {"B","C"} give {"B"}, and any empty category makes it empty.
        /// </summary>
        private List<CategoryParameterValuesItem> CreateItems(IReadOnlyDictionary<BuiltInCategory, HashSet<string>> valuesByCategories)
        {
            var items = new List<CategoryParameterValuesItem>();
            foreach (var category in Categories.OrderBy(c => c.DisplayName))
            {
                if (!valuesByCategories.TryGetValue(category.SourceBuiltInCategory, out var values))
                {
                    items.Add(new CategoryParameterValuesItem(category, []));
                    continue;
                }

                items.Add(new CategoryParameterValuesItem(category,
                    values.Where(v => !string.IsNullOrWhiteSpace(v)).OrderBy(v => v, new OrdinalStringComparer()).ToList()));
            }

            if (Categories.Count > 1)
            {
                items.Insert(0,
                    new CategoryParameterValuesItem(null, IntersectAll(items.Select(i => i.Values)).ToList()));
            }

            return items;
        }

        /// <summary>
        /// Yields the types first and then every non-type element. In view mode the types come from
        /// each element's type id; otherwise they are the ElementType elements already in the list.
        /// Because the sequence is lazy, it is evaluated only as the caller iterates.
        /// </summary>
        private static IEnumerable<Element> GetElementsWithTypes(Document doc, List<Element> elements, bool fromViewOnly)
        {
            if (fromViewOnly)
            {
                // Типы могут отсутствовать во временном фильтре вида (в зависимости от видимости их категорий),
                // поэтому разрешаем каждый используемый тип напрямую из документа
                var processedTypeIds = new HashSet<ElementId>();
                foreach (var element in elements)
                {
                    var typeId = element.GetTypeId();
                    // The HashSet ensures each type is yielded once; for example, 50 walls of 2
                    // types yield 2 type elements before the 50 walls.
                    if (typeId is not null && typeId != ElementId.InvalidElementId && processedTypeIds.Add(typeId)
                        && doc.GetElement(typeId) is { } typeElement)
                    {
                        yield return typeElement;
                    }
                }
            }
            else
            {
                // В других областях документ доступен целиком, все типы уже в списке элементов
                foreach (var element in elements.Where(el => el is ElementType))
                {
                    yield return element;
                }
            }

            foreach (var element in elements.Where(el => el is not ElementType))
            {
                yield return element;
            }
        }

        /// <summary>
        /// Strings are returned as stored, with null turned into an empty string. The workset
        /// parameter stores an integer id, which is turned into the workset name. Everything else
        /// uses AsValueString, the display-formatted text.
        /// </summary>
        private string GetParameterValue(Parameter parameter)
        {
            if (parameter.StorageType == StorageType.String)
                return parameter.AsString() ?? string.Empty;

            if (parameter.StorageType == StorageType.Integer
                && parameter.Definition is InternalDefinition { BuiltInParameter: BuiltInParameter.ELEM_PARTITION_PARAM })
            {
                var worksetId = new WorksetId(parameter.AsInteger());
                // Falls back to an empty string when the workset table or workset is not found;
                // CreateItems then filters that value out as blank.
                return parameter.Element.Document.GetWorksetTable()?.GetWorkset(worksetId)?.Name ?? string.Empty;
            }

            return parameter.AsValueString();
        }

        /// <summary>
        /// Copies the first collection into a set and intersects it with each following one,
        /// stopping early once the set is empty. An empty sequence of collections yields an empty
        /// array. For example, {"A","B"}, {"B","C"}, {"B"} gives {"B"}. The result is a set, so it
        /// carries no order from the inputs.
        /// </summary>
        private static IReadOnlyCollection<string> IntersectAll(IEnumerable<IEnumerable<string>> collections)
        {
            if (collections is null)
                throw new ArgumentNullException(nameof(collections));

            using var e = collections.GetEnumerator();
            if (!e.MoveNext())
                return Array.Empty<string>();

            var result = new HashSet<string>(e.Current);
            while (e.MoveNext())
            {
                result.IntersectWith(e.Current);
                if (result.Count == 0)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Mirrors the three tabs of the scope tab control; SelectedScope maps a tab to a value by
        /// reference.
        /// </summary>
        private enum SearchScope
        {
            Project,
            ActiveView,
            Links
        }
    }
}
