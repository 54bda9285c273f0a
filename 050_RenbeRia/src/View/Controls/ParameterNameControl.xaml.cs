/*
 * A WPF control for picking a parameter name from a popup that lists categories and their instance
 * and type parameters. Assigning CategoryParameterNamesItems runs PropertyChangedCallback, which
 * enables the popup button, sorts the categories and, when there is more than one, puts first an
 * entry holding the parameters that all categories share. Selecting a category fills the instance
 * and type lists with cloned parameters, adds the extra entries switched on by the Include flags,
 * and reapplies the search filters. Picking a parameter raises Selected, writes its name or key
 * into ParameterName, closes the popup and clears the list selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;
using Action = System.Action;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Interaction logic for ParameterNameControl.xaml
    /// </summary>
    public partial class ParameterNameControl
    {
        /// <summary>
        /// Список групп параметров для выбора
        /// </summary>
        public static readonly DependencyProperty CategoryParameterNamesItemsProperty = DependencyProperty.Register(
            nameof(CategoryParameterNamesItems), typeof(List<CategoryParameterNamesItem>), typeof(ParameterNameControl), new PropertyMetadata(default(List<CategoryParameterNamesItem>), PropertyChangedCallback));
        
        /// <summary>
        /// Параметр для редактирования
        /// </summary>
        public static readonly DependencyProperty ParameterNameProperty = DependencyProperty.Register(
            nameof(ParameterName), typeof(string), typeof(ParameterNameControl), new PropertyMetadata(default(string)));
        
        /// <summary>
        /// Использовать кнопку вместо выпадающего меню
        /// </summary>
        public static readonly DependencyProperty AsButtonProperty = DependencyProperty.Register(
            nameof(AsButton), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Иконка для кнопки
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(object), typeof(ParameterNameControl), new PropertyMetadata(default(object)));
        
        /// <summary>
        /// Подсказка для кнопки
        /// </summary>
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
            nameof(Hint), typeof(object), typeof(ParameterNameControl), new PropertyMetadata(default(object)));

        /// <summary>
        /// Для видов включить параметр ID
        /// </summary>
        public static readonly DependencyProperty IncludeIdAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeIdAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Включить Z
        /// </summary>
        public static readonly DependencyProperty IncludeZAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeZAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Включить Parent/Group/Assembly
        /// </summary>
        public static readonly DependencyProperty IncludeParentGroupAndAssemblyAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeParentGroupAndAssemblyAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Включить Curtain/Nested/Parent для витражей
        /// </summary>
        public static readonly DependencyProperty IncludeCurtainWallAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeCurtainWallAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Для мебели включить параметр NestedFamily
        /// </summary>
        public static readonly DependencyProperty IncludeNestedFamilyAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeNestedFamilyAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Для мебели включить параметр ParentFamily
        /// </summary>
        public static readonly DependencyProperty IncludeParentFamilyAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeParentFamilyAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Для помещений включить параметр AreaScheme
        /// </summary>
        public static readonly DependencyProperty IncludeAreaSchemeAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeAreaSchemeAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));
        
        /// <summary>
        /// Для соединительных элементов включить параметр InMEPSystem
        /// </summary>
        public static readonly DependencyProperty IncludeInMEPSystemAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeInMEPSystemAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));
        
        /// <summary>
        /// Добавить параметр InRebarSystem
        /// </summary>
        public static readonly DependencyProperty IncludeInRebarSystemAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeInRebarSystemAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Добавить параметр DocumentTitle
        /// </summary>
        public static readonly DependencyProperty IncludeDocumentTitleAsParameterProperty = DependencyProperty.Register(
            nameof(IncludeDocumentTitleAsParameter), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Разрешить выбрать GUID параметра
        /// </summary>
        public static readonly DependencyProperty CanSelectParameterKeyProperty = DependencyProperty.Register(
            nameof(CanSelectParameterKey), typeof(bool), typeof(ParameterNameControl), new PropertyMetadata(default(bool)));


        /// <summary>
        /// Raised through RaiseParameterSelected when the user picks a parameter by list selection
        /// or by the name or key button in a list item. The arguments carry the name, the key,
        /// whether it came from the instance list and whether the key rather than the name was
        /// chosen.
        /// </summary>
        public event EventHandler<SelectedParameterInfo> Selected;
        
        /// <summary>Initializes a new instance of the <see cref="ParameterNameControl"/> class.</summary>
        public ParameterNameControl()
        {
            InitializeComponent();
            // Styling and the two language dictionaries are applied to this control's own
            // Resources, so the popup text and look depend on them being set after
            // InitializeComponent has loaded the XAML resources.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangRevitDlls");
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // The control starts inert: the input button is hidden and the popup cannot open until
            // PropertyChangedCallback sees at least one category.
            BtInputFieldButton.Visibility = Visibility.Collapsed;
            BtOpenClosePopup.IsEnabled = false;
        }
        
        /// <summary>
        /// Setting this runs PropertyChangedCallback, which rebuilds the category list in the
        /// popup. Adding to or removing from the same list object does not rerun it, since the
        /// callback fires only when a different value is assigned.
        /// </summary>
        public ICollection<CategoryParameterNamesItem> CategoryParameterNamesItems
        {
            get => (List<CategoryParameterNamesItem>)GetValue(CategoryParameterNamesItemsProperty);
            set => SetValue(CategoryParameterNamesItemsProperty, value);
        }
        
        /// <summary>
        /// Receives the chosen parameter's Name, or its Key when the key button is used, so
        /// bindings on this property see the last choice.
        /// </summary>
        public string ParameterName
        {
            get => (string)GetValue(ParameterNameProperty);
            set => SetValue(ParameterNameProperty, value);
        }
        
        public bool AsButton
        {
            get => (bool)GetValue(AsButtonProperty);
            set => SetValue(AsButtonProperty, value);
        }
        
        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
        
        public object Hint
        {
            get => GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }
        
        /// <summary>
        /// This and the other Include flags are read only in
        /// LbCategoryParameters_OnSelectionChanged, so changing one takes effect the next time a
        /// category is selected.
        /// </summary>
        public bool IncludeIdAsParameter
        {
            get => (bool)GetValue(IncludeIdAsParameterProperty);
            set => SetValue(IncludeIdAsParameterProperty, value);
        }
        
        /// <summary>
        /// When true, two instance entries are added, TopZ above which BottomZ is placed.
        /// </summary>
        public bool IncludeZAsParameter
        {
            get => (bool)GetValue(IncludeZAsParameterProperty);
            set => SetValue(IncludeZAsParameterProperty, value);
        }
        
        public bool IncludeParentGroupAndAssemblyAsParameter
        {
            get => (bool)GetValue(IncludeParentGroupAndAssemblyAsParameterProperty);
            set => SetValue(IncludeParentGroupAndAssemblyAsParameterProperty, value);
        }
        
        /// <summary>
        /// When true, three instance entries are added: Curtain, Parent and Nested, in that order
        /// from the top.
        /// </summary>
        public bool IncludeCurtainWallAsParameter
        {
            get => (bool)GetValue(IncludeCurtainWallAsParameterProperty);
            set => SetValue(IncludeCurtainWallAsParameterProperty, value);
        }
        
        public bool IncludeNestedFamilyAsParameter
        {
            get => (bool)GetValue(IncludeNestedFamilyAsParameterProperty);
            set => SetValue(IncludeNestedFamilyAsParameterProperty, value);
        }
        
        public bool IncludeParentFamilyAsParameter
        {
            get => (bool)GetValue(IncludeParentFamilyAsParameterProperty);
            set => SetValue(IncludeParentFamilyAsParameterProperty, value);
        }
        
        public bool IncludeAreaSchemeAsParameter
        {
            get => (bool)GetValue(IncludeAreaSchemeAsParameterProperty);
            set => SetValue(IncludeAreaSchemeAsParameterProperty, value);
        }
        
        public bool IncludeInMEPSystemAsParameter
        {
            get => (bool)GetValue(IncludeInMEPSystemAsParameterProperty);
            set => SetValue(IncludeInMEPSystemAsParameterProperty, value);
        }
        
        public bool IncludeInRebarSystemAsParameter
        {
            get => (bool)GetValue(IncludeInRebarSystemAsParameterProperty);
            set => SetValue(IncludeInRebarSystemAsParameterProperty, value);
        }
        
        public bool IncludeDocumentTitleAsParameter
        {
            get => (bool)GetValue(IncludeDocumentTitleAsParameterProperty);
            set => SetValue(IncludeDocumentTitleAsParameterProperty, value);
        }
        
        /// <summary>
        /// Copied onto every cloned category parameter each time a category is selected; the extra
        /// entries added by the Include flags are created afterwards and are not given this value.
        /// </summary>
        public bool CanSelectParameterKey
        {
            get => (bool)GetValue(CanSelectParameterKeyProperty);
            set => SetValue(CanSelectParameterKeyProperty, value);
        }

        /// <summary>
        /// Wraps the four values in SelectedParameterInfo and invokes Selected; with no subscribers
        /// nothing happens.
        /// </summary>
        internal void RaiseParameterSelected(string name, string key, bool isInstance, bool isKeySelected)
        {
            Selected?.Invoke(this, new SelectedParameterInfo(name, key, isInstance, isKeySelected));
        }

        /// <summary>
        /// Runs inside SafeExecute.Execute whenever CategoryParameterNamesItems changes. With items
        /// present it enables the popup, sorts by DisplayName with OrdinalStringComparer and binds
        /// the result to LbCategoryParameters. For example, categories C, A, B become [common, A,
        /// B, C]; a single category A becomes just [A] at index zero.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (!(d is ParameterNameControl control)) return;
                // A null or empty collection takes the else branch, which hides the button and
                // disables the popup again.
                if (control.CategoryParameterNamesItems != null && control.CategoryParameterNamesItems.Count > 0)
                {
                    control.BtInputFieldButton.Visibility = Visibility.Visible;
                    control.BtOpenClosePopup.IsEnabled = true;
                    var categoryParameterNamesItems = control.CategoryParameterNamesItems
                        .OrderBy(i => i.DisplayName, new OrdinalStringComparer())
                        .ToList();
                    // if only one item - this item index must be zero
                    // ReSharper disable once InvertIf
                    if (categoryParameterNamesItems.Count > 1)
                    {
                        // add common items as first
                        var commonInstanceParams = FindCommon(control.CategoryParameterNamesItems.Select(p => p.InstanceParameters ?? new List<DisplayParameter>()));
                        // Null parameter lists count as empty, so a category with no instance list
                        // leaves the common instance list empty. The common entry is built with a
                        // null first argument and inserted at index 0, ahead of the sorted
                        // categories.
                        var commonTypeParams = FindCommon(control.CategoryParameterNamesItems.Select(p => p.TypeParameters ?? new List<DisplayParameter>()));
                        categoryParameterNamesItems.Insert(0, new CategoryParameterNamesItem(null, commonInstanceParams, commonTypeParams));
                    }

                    // Setting SelectedIndex to 0 after binding raises SelectionChanged, which
                    // fills the instance and type lists from the first entry: the common entry
                    // when there are several categories, otherwise the only category.
                    control.LbCategoryParameters.ItemsSource = categoryParameterNamesItems;
                    control.LbCategoryParameters.SelectedIndex = 0;
                }
                else
                {
                    control.BtInputFieldButton.Visibility = Visibility.Collapsed;
                    control.BtOpenClosePopup.IsEnabled = false;
                }
            });
        }

        /// <summary>
        /// Counts each parameter across all lists by the composite string Name + "|" + Key and
        /// returns clones of those whose count equals the number of lists. Example: lists {Width,
        /// Height} and {Height} give Height a count of 2 against 2 lists, so the result is
        /// [Height]. With no lists at all the result is empty.
        /// </summary>
        private static List<DisplayParameter> FindCommon(
            IEnumerable<List<DisplayParameter>> parameterLists)
        {
            var parameterCountByKey = new Dictionary<string, int>();
            var totalLists = 0;
            // Holds one stored parameter object per distinct value, used later to turn a matching
            // composite string back into a DisplayParameter to clone.
            var parametersByKey = new HashSet<DisplayParameter>();

            foreach (var list in parameterLists)
            {
                totalLists++;

                foreach (var parameter in list)
                {
                    parametersByKey.Add(parameter);

                    // Counting is per occurrence, not per list, so a parameter repeated within one
                    // list adds to its count each time it appears.
                    if (!parameterCountByKey.TryGetValue(parameter.Name + "|" + parameter.Key, out var count))
                        count = 0;

                    count++;
                    parameterCountByKey[parameter.Name + "|" + parameter.Key] = count;
                }
            }

            var common = new List<DisplayParameter>();

            foreach (var kvp in parameterCountByKey)
            {
                // Only an exact match with the number of lists makes a parameter common; First
                // then picks the stored object whose Name and Key build the same string.
                if (kvp.Value == totalLists)
                    common.Add(
                        parametersByKey.First(p => p.Name + "|" + p.Key == kvp.Key)
                            .Clone());
            }

            return common;
        }

        /// <summary>
        /// Toggles the popup; the button is enabled only while categories exist.
        /// </summary>
        private void BtOpenClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            PopupParameterNames.IsOpen = !PopupParameterNames.IsOpen;
        }

        /// <summary>
        /// Clearing the category selection on close lets picking the same category next time raise
        /// SelectionChanged again and rebuild its lists; an empty selection adds no items, so the
        /// handler makes no changes.
        /// </summary>
        private void PopupParameterNames_OnClosed(object sender, EventArgs e)
        {
            LbCategoryParameters.SelectedIndex = -1;
        }

        /// <summary>
        /// Only a newly added CategoryParameterNamesItem is handled, so the deselection done on
        /// popup close is ignored. An empty instance list hides its tab and switches to the type
        /// tab, and the type branch does the reverse; when both are empty, both tabs are hidden and
        /// the instance tab ends up selected.
        /// </summary>
        private void LbCategoryParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is CategoryParameterNamesItem item)
            {
                if (item.InstanceParameters == null || !item.InstanceParameters.Any())
                {
                    TiInstanceParameters.Visibility = Visibility.Collapsed;
                    TiTypeParameters.IsSelected = true;
                }
                else
                {
                    TiInstanceParameters.Visibility = Visibility.Visible;
                    
                    // The list is rebuilt from Clone() results each time, with the control's
                    // CanSelectParameterKey written onto each before the extra entries are
                    // inserted.
                    var parameters = item.InstanceParameters.Select(p => p.Clone()).ToList();
                    foreach (var p in parameters)
                        p.CanSelectParameterKey = CanSelectParameterKey;
                    // Add extra parameters
                    if (IncludeDocumentTitleAsParameter)
                        parameters.Insert(0, new DisplayParameter("DocumentTitle", "DocumentTitle"));
                    // Every extra entry is inserted at index 0, so later insertions end up higher.
                    // With all flags on, the top of the list reads ID, Group, Assembly, Curtain,
                    // Parent, Nested, AreaScheme, BottomZ, TopZ, InRebarSystem, InMEPSystem,
                    // DocumentTitle, followed by the category's parameters. These entries appear
                    // only when the category has instance parameters.
                    if (IncludeInMEPSystemAsParameter)
                        parameters.Insert(0, new DisplayParameter("InMEPSystem", "InMEPSystem"));
                    if (IncludeInRebarSystemAsParameter)
                        parameters.Insert(0, new DisplayParameter("InRebarSystem", "InRebarSystem"));
                    if (IncludeZAsParameter)
                    {
                        parameters.Insert(0, new DisplayParameter("TopZ", "TopZ"));
                        parameters.Insert(0, new DisplayParameter("BottomZ", "BottomZ"));
                    }
                    if (IncludeAreaSchemeAsParameter)
                        parameters.Insert(0, new DisplayParameter("AreaScheme", "AreaScheme"));
                    if (IncludeCurtainWallAsParameter)
                        parameters.Insert(0, new DisplayParameter("Nested", "Nested"));
                    if (IncludeCurtainWallAsParameter)
                        parameters.Insert(0, new DisplayParameter("Parent", "Parent"));
                    if (IncludeCurtainWallAsParameter)
                        parameters.Insert(0, new DisplayParameter("Curtain", "Curtain"));
                    if (IncludeParentGroupAndAssemblyAsParameter)
                    {
                        parameters.Insert(0, new DisplayParameter("Assembly", "Assembly"));
                        parameters.Insert(0, new DisplayParameter("Group", "Group"));
                    }
                    if (IncludeIdAsParameter)
                        parameters.Insert(0, new DisplayParameter("ID", "ID"));
                    LbInstanceParameters.ItemsSource = parameters;
                }

                if (item.TypeParameters == null || !item.TypeParameters.Any())
                {
                    TiTypeParameters.Visibility = Visibility.Collapsed;
                    TiInstanceParameters.IsSelected = true;
                }
                else
                {
                    TiTypeParameters.Visibility = Visibility.Visible;
                    // Type parameters are rebuilt the same way; IncludeIdAsParameter adds TypeID
                    // here, alongside the ID it adds to the instance list.
                    var parameters = item.TypeParameters.Select(p => p.Clone()).ToList();
                    foreach (var p in parameters)
                        p.CanSelectParameterKey = CanSelectParameterKey;
                    if (IncludeIdAsParameter)
                        parameters.Insert(0, new DisplayParameter("TypeID", "TypeID"));
                    LbTypeParameters.ItemsSource = parameters;
                }

                // refresh search results
                SearchInstanceParameter();
                // Rerunning both searches applies the current search text to the new items, which
                // were built without regard to the filter.
                SearchTypeParameter();
            }
        }

        /// <summary>
        /// Reports an instance parameter chosen by name, writes the name to ParameterName and
        /// closes the popup. The handler is detached while the selection is reset to -1, so the
        /// reset does not re-enter this method, and the same row can be picked again later.
        /// </summary>
        private void LbInstanceParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var val = (DisplayParameter)e.AddedItems[0];
                RaiseParameterSelected(val.Name, val.Key, true, false);
                ParameterName = val.Name;
            }

            PopupParameterNames.IsOpen = false;

            LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
            LbInstanceParameters.SelectedIndex = -1;
            LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
        }

        /// <summary>
        /// Same steps as the instance handler, but it reports isInstance as false and resets
        /// LbTypeParameters.
        /// </summary>
        private void LbTypeParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var val = (DisplayParameter)e.AddedItems[0];
                RaiseParameterSelected(val.Name, val.Key, false, false);
                ParameterName = val.Name;
            }

            PopupParameterNames.IsOpen = false;

            LbTypeParameters.SelectionChanged -= LbTypeParameters_OnSelectionChanged;
            LbTypeParameters.SelectedIndex = -1;
            LbTypeParameters.SelectionChanged += LbTypeParameters_OnSelectionChanged;
        }

        private void TbInstanceParameterSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchInstanceParameter();
        }

        private void TbTypeParameterSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchTypeParameter();
        }

        /// <summary>
        /// Case-insensitive substring filter: the search text is upper-cased and compared with each
        /// item's NameUpper, and Visible is set on each item. For example, typing "wid" becomes
        /// "WID", which matches NameUpper "WIDTH". Empty text makes every item visible.
        /// </summary>
        private void SearchInstanceParameter()
        {
            var search = TbInstanceParameterSearch.Text.ToUpper();
            if (string.IsNullOrEmpty(search))
            {
                // show all
                foreach (var item in LbInstanceParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = true;
                }
            }
            else
            {
                // show if matches
                foreach (var item in LbInstanceParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = item.NameUpper.Contains(search);
                }
            }
        }
        
        /// <summary>
        /// Same filter as SearchInstanceParameter, applied to the type list with its own search
        /// box.
        /// </summary>
        private void SearchTypeParameter()
        {
            var search = TbTypeParameterSearch.Text.ToUpper();
            if (string.IsNullOrEmpty(search))
            {
                // show all
                foreach (var item in LbTypeParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = true;
                }
            }
            else
            {
                // show if matches
                foreach (var item in LbTypeParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = item.NameUpper.Contains(search);
                }
            }
        }
        
        /// <summary>
        /// Handles the key button inside a list row: TryFindParent finds the enclosing ListBox and
        /// ListBoxItem, and the container is mapped back to its DisplayParameter. The instance flag
        /// is true only for a list box whose name contains "Instance", which here is
        /// LbInstanceParameters. ParameterName receives the Key, and the event is raised with
        /// isKeySelected set to true.
        /// </summary>
        private void ParameterKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button &&
                button.TryFindParent<ListBox>() is { } lb &&
                button.TryFindParent<ListBoxItem>() is { } li &&
                lb.ItemContainerGenerator.ItemFromContainer(li) is DisplayParameter parameter)
            {
                RaiseParameterSelected(parameter.Name, parameter.Key, lb.Name.Contains("Instance"), true);
                ParameterName = parameter.Key;
                PopupParameterNames.IsOpen = false;

                LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
                LbInstanceParameters.SelectedIndex = -1;
                LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
            }
        }

        /// <summary>
        /// Same lookup as the key button, but it reports the parameter by name: isKeySelected is
        /// false and ParameterName receives Name.
        /// </summary>
        private void ParameterNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button &&
                button.TryFindParent<ListBox>() is { } lb &&
                button.TryFindParent<ListBoxItem>() is { } li &&
                lb.ItemContainerGenerator.ItemFromContainer(li) is DisplayParameter parameter)
            {
                RaiseParameterSelected(parameter.Name, parameter.Key, lb.Name.Contains("Instance"), false);
                ParameterName = parameter.Name;
                PopupParameterNames.IsOpen = false;

                LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
                LbInstanceParameters.SelectedIndex = -1;
                LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
            }
        }
    }
}
