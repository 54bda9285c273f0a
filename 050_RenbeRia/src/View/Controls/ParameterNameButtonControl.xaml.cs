/*
 * A WPF control whose button opens a popup for choosing a parameter name from category-grouped
 * instance and type lists. Assigning CategoryParameterNamesItems enables the button and fills a
 * category list; when there is more than one category, a combined entry holding only the
 * parameters every category shares is put first. Choosing a category fills the instance and type
 * lists with copies of its parameters and with any extra entries the Include... flags ask for. The
 * current search texts then filter both lists. Picking a name, or its key button, raises Selected
 * with the name, the key, whether it came from the instance list and whether the key was chosen,
 * and then closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Interaction logic for ParameterNameButtonControl.xaml
    /// </summary>
    [Obsolete("Use ParameterNameControl")]
    public partial class ParameterNameButtonControl
    {
        /// <summary>
        /// Event on selecting a parameter name
        /// </summary>
        public event EventHandler<SelectedParameterInfo> Selected;

        /// <summary>
        /// DependencyProperty for <see cref="CategoryParameterNamesItems"/>
        /// </summary>
        public static readonly DependencyProperty CategoryParameterNamesItemsProperty =
            DependencyProperty.Register(
                "CategoryParameterNamesItems",
                typeof(List<CategoryParameterNamesItem>),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    null,
                    PropertyChangedCallback));

        /// <summary>
        /// Category and parameters
        /// </summary>
        public ICollection<CategoryParameterNamesItem> CategoryParameterNamesItems
        {
            get => (List<CategoryParameterNamesItem>)GetValue(CategoryParameterNamesItemsProperty);
            // Assigning a new value runs PropertyChangedCallback, which rebuilds the category list
            // or disables the button.
            set => SetValue(CategoryParameterNamesItemsProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="Icon"/>
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                "Icon",
                typeof(object),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    null));

        /// <summary>
        /// Element icons
        /// </summary>
        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeIdAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeIdAsParameterProperty =
            DependencyProperty.Register(
                "IncludeIdAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add ID to parameter list as parameter
        /// </summary>
        public bool IncludeIdAsParameter
        {
            // Like the other Include... flags, this is read only when a category is selected, so a
            // change shows up at the next category selection.
            get => (bool)GetValue(IncludeIdAsParameterProperty);
            set => SetValue(IncludeIdAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeZAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeZAsParameterProperty =
            DependencyProperty.Register(
                "IncludeZAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add TopZ and BottomZ to parameter list as parameter
        /// </summary>
        public bool IncludeZAsParameter
        {
            get => (bool)GetValue(IncludeZAsParameterProperty);
            set => SetValue(IncludeZAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeParentGroupAndAssemblyAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeParentGroupAndAssemblyAsParameterProperty =
            DependencyProperty.Register(
                "IncludeParentGroupAndAssemblyAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Parent group and assembly ID to parameter list as parameter
        /// </summary>
        public bool IncludeParentGroupAndAssemblyAsParameter
        {
            get => (bool)GetValue(IncludeParentGroupAndAssemblyAsParameterProperty);
            set => SetValue(IncludeParentGroupAndAssemblyAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeCurtainWallAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeCurtainWallAsParameterProperty =
            DependencyProperty.Register(
                "IncludeCurtainWallAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Curtain wall ID to parameter list as parameter
        /// </summary>
        public bool IncludeCurtainWallAsParameter
        {
            get => (bool)GetValue(IncludeCurtainWallAsParameterProperty);
            set => SetValue(IncludeCurtainWallAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeNestedFamilyAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeNestedFamilyAsParameterProperty =
            DependencyProperty.Register(
                "IncludeNestedFamilyAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Nested family ID to parameter list as parameter
        /// </summary>
        public bool IncludeNestedFamilyAsParameter
        {
            get => (bool)GetValue(IncludeNestedFamilyAsParameterProperty);
            set => SetValue(IncludeNestedFamilyAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeParentFamilyAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeParentFamilyAsParameterProperty =
            DependencyProperty.Register(
                "IncludeParentFamilyAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Parent family ID to parameter list as parameter
        /// </summary>
        public bool IncludeParentFamilyAsParameter
        {
            get => (bool)GetValue(IncludeParentFamilyAsParameterProperty);
            set => SetValue(IncludeParentFamilyAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeAreaSchemeAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeAreaSchemeAsParameterProperty =
            DependencyProperty.Register(
                "IncludeAreaSchemeAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Area scheme to parameter list as parameter
        /// </summary>
        public bool IncludeAreaSchemeAsParameter
        {
            get => (bool)GetValue(IncludeAreaSchemeAsParameterProperty);
            set => SetValue(IncludeAreaSchemeAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeInMEPSystemAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeInMEPSystemAsParameterProperty =
            DependencyProperty.Register(
                "IncludeInMEPSystemAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add value in MEP system to parameter list as parameter
        /// </summary>
        public bool IncludeInMEPSystemAsParameter
        {
            get => (bool)GetValue(IncludeInMEPSystemAsParameterProperty);
            set => SetValue(IncludeInMEPSystemAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeInRebarSystemAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeInRebarSystemAsParameterProperty =
            DependencyProperty.Register(
                "IncludeInRebarSystemAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add value in rebar system to parameter list as parameter
        /// </summary>
        public bool IncludeInRebarSystemAsParameter
        {
            get => (bool)GetValue(IncludeInRebarSystemAsParameterProperty);
            set => SetValue(IncludeInRebarSystemAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="IncludeDocumentTitleAsParameter"/>
        /// </summary>
        public static readonly DependencyProperty IncludeDocumentTitleAsParameterProperty =
            DependencyProperty.Register(
                "IncludeDocumentTitleAsParameter",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Add Document title to parameter list as parameter
        /// </summary>
        public bool IncludeDocumentTitleAsParameter
        {
            get => (bool)GetValue(IncludeDocumentTitleAsParameterProperty);
            set => SetValue(IncludeDocumentTitleAsParameterProperty, value);
        }

        /// <summary>
        /// DependencyProperty for <see cref="CanSelectParameterKey"/>
        /// </summary>
        public static readonly DependencyProperty CanSelectParameterKeyProperty =
            DependencyProperty.Register(
                "CanSelectParameterKey",
                typeof(bool),
                typeof(ParameterNameButtonControl),
                new PropertyMetadata(
                    false));

        /// <summary>
        /// Enable the select <see cref="DisplayParameter.Key"/>
        /// </summary>
        public bool CanSelectParameterKey
        {
            // Copied onto every cloned parameter when a category is selected, so setting it
            // afterwards does not touch the lists already shown.
            get => (bool)GetValue(CanSelectParameterKeyProperty);
            set => SetValue(CanSelectParameterKeyProperty, value);
        }

        public ParameterNameButtonControl()
        {
            // The open/close button stays disabled until PropertyChangedCallback receives a
            // non-empty collection.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");

            BtOpenClosePopup.IsEnabled = false;
        }

        /// <summary>
        /// Shared by the list-selection and button-click handlers; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        internal void RaiseParameterSelected(string name, string key, bool isInstance, bool isKeySelected)
        {
            Selected?.Invoke(this, new SelectedParameterInfo(name, key, isInstance, isKeySelected));
        }

        /// <summary>
        /// Runs each time CategoryParameterNamesItems is assigned; a null or empty collection only
        /// disables the button and leaves the previous ItemsSource in place.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SafeExecute.Execute(
                () =>
                {
                    if (d is not ParameterNameButtonControl c)
                        return;
                    var collection = c.CategoryParameterNamesItems;

                    // The property pattern is false for null as well as for zero items, so both of
                    // those cases reach the else branch.
                    if (collection is { Count: > 0 })
                    {
                        c.BtOpenClosePopup.IsEnabled = true;
                        // The categories are sorted by DisplayName with OrdinalStringComparer
                        // before display; the combined entry added below is not part of that sort.
                        var itemsForList = c.CategoryParameterNamesItems
                            .OrderBy(i => i.DisplayName, new OrdinalStringComparer())
                            .ToList();
                        // With a single category there is nothing to combine, so only that
                        // category is listed.
                        if (itemsForList.Count > 1)
                        {
                            // A category with null parameter lists is passed as an empty list, so
                            // it still counts toward the total in FindCommon and nothing can be
                            // common to all categories.
                            var commonInstanceParameter = FindCommon(c.CategoryParameterNamesItems
                                .Select(p => p.InstanceParameters ?? new List<DisplayParameter>()));
                            var commonTypeParameter = FindCommon(c.CategoryParameterNamesItems
                                .Select(p => p.TypeParameters ?? new List<DisplayParameter>()));
                            // The combined entry has null as its first argument and goes at index
                            // 0, so it is listed ahead of the sorted categories.
                            itemsForList.Insert(0, new CategoryParameterNamesItem(
                                null, commonInstanceParameter, commonTypeParameter));
                        }

                        c.LbCategoryParameters.ItemsSource = itemsForList;
                        // Selecting index 0 raises LbCategoryParameters_OnSelectionChanged, which
                        // fills the parameter lists with the combined entry or with the only
                        // category.
                        c.LbCategoryParameters.SelectedIndex = 0;
                    }
                    else
                    {
                        c.BtOpenClosePopup.IsEnabled = false;
                    }
                });
        }

        /// <summary>
        /// Counts how often each Name plus "|" plus Key appears across all lists and keeps the keys
        /// whose count equals the number of lists. For example, with three lists where Width|W
        /// appears in each and Mark|M in two, Width reaches 3 of 3 and is kept, while Mark stops at
        /// 2 and is dropped. A key repeated inside one list adds to the count each time. With no
        /// lists at all, total is 0, the dictionary is empty and the result is empty.
        /// </summary>
        private static List<DisplayParameter> FindCommon(IEnumerable<List<DisplayParameter>> parameterLists)
        {
            var dict = new Dictionary<string, int>();
            var total = 0;
            // Keeps the parameter objects so that each kept key can be mapped back to a parameter
            // to clone.
            var allUnique = new HashSet<DisplayParameter>();

            foreach (var list in parameterLists)
            {
                total++;
                foreach (var param in list)
                {
                    allUnique.Add(param);
                    if (!dict.TryGetValue(param.Name + "|" + param.Key, out var count))
                        count = 0;
                    count++;
                    dict[param.Name + "|" + param.Key] = count;
                }
            }

            var common = new List<DisplayParameter>();
            foreach (var kvp in dict)
            {
                if (kvp.Value == total)
                    common.Add(
                        allUnique.First(p => p.Name + "|" + p.Key == kvp.Key).Clone());
            }

            return common;
        }

        private void BtOpenClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            PopupParameterNames.IsOpen = !PopupParameterNames.IsOpen;
        }

        /// <summary>
        /// Clearing the category selection means that selecting a category again later raises
        /// SelectionChanged and rebuilds the parameter lists.
        /// </summary>
        private void PopupParameterNames_OnClosed(object sender, EventArgs e)
        {
            LbCategoryParameters.SelectedIndex = -1;
        }

        /// <summary>
        /// Ignores deselection, where AddedItems is empty, such as the reset made when the popup
        /// closes.
        /// </summary>
        private void LbCategoryParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is CategoryParameterNamesItem item)
            {
                if (item.InstanceParameters is not null &&
                    item.InstanceParameters.Any())
                {
                    TiInstanceParameters.Visibility = Visibility.Visible;
                    // The flag and later the search visibility are set on what Clone returns, so
                    // each category selection starts from fresh copies of the source parameters.
                    var list = item.InstanceParameters.Select(p => p.Clone()).ToList();
                    foreach (var param in list)
                        param.CanSelectParameterKey = CanSelectParameterKey;

                    // Each extra entry is inserted at index 0, so the one inserted last comes
                    // first. With every flag on, the list starts ID, Group, Assembly, Curtain,
                    // Parent, Nested, AreaScheme, BottomZ, TopZ, InRebarSystem, InMEPSystem,
                    // DocumentTitle, followed by the category's parameters.
                    if (IncludeDocumentTitleAsParameter)
                        list.Insert(0, new DisplayParameter("DocumentTitle", "DocumentTitle"));
                    if (IncludeInMEPSystemAsParameter)
                        list.Insert(0, new DisplayParameter("InMEPSystem", "InMEPSystem"));
                    if (IncludeInRebarSystemAsParameter)
                        list.Insert(0, new DisplayParameter("InRebarSystem", "InRebarSystem"));
                    if (IncludeZAsParameter)
                    {
                        list.Insert(0, new DisplayParameter("TopZ", "TopZ"));
                        list.Insert(0, new DisplayParameter("BottomZ", "BottomZ"));
                    }

                    if (IncludeAreaSchemeAsParameter)
                        list.Insert(0, new DisplayParameter("AreaScheme", "AreaScheme"));
                    if (IncludeNestedFamilyAsParameter)
                        list.Insert(0, new DisplayParameter("Nested", "Nested"));
                    if (IncludeParentFamilyAsParameter)
                        list.Insert(0, new DisplayParameter("Parent", "Parent"));
                    if (IncludeCurtainWallAsParameter)
                        list.Insert(0, new DisplayParameter("Curtain", "Curtain"));
                    if (IncludeParentGroupAndAssemblyAsParameter)
                    {
                        list.Insert(0, new DisplayParameter("Assembly", "Assembly"));
                        list.Insert(0, new DisplayParameter("Group", "Group"));
                    }

                    if (IncludeIdAsParameter)
                        list.Insert(0, new DisplayParameter("ID", "ID"));

                    LbInstanceParameters.ItemsSource = list;
                }
                else
                {
                    // With no instance parameters, the instance tab is hidden and the type tab is
                    // brought forward. If both lists are empty, the type branch below runs last
                    // and selects the instance tab.
                    TiInstanceParameters.Visibility = Visibility.Collapsed;
                    TiTypeParameters.IsSelected = true;
                }

                if (item.TypeParameters is not null &&
                    item.TypeParameters.Any())
                {
                    TiTypeParameters.Visibility = Visibility.Visible;
                    var list = item.TypeParameters.Select(p => p.Clone()).ToList();
                    foreach (var param in list)
                        param.CanSelectParameterKey = CanSelectParameterKey;
                    // The type list gets only one extra entry, TypeID, and it is controlled by the
                    // same IncludeIdAsParameter flag as ID in the instance list.
                    if (IncludeIdAsParameter)
                        list.Insert(0, new DisplayParameter("TypeID", "TypeID"));

                    LbTypeParameters.ItemsSource = list;
                }
                else
                {
                    TiTypeParameters.Visibility = Visibility.Collapsed;
                    TiInstanceParameters.IsSelected = true;
                }

                // Runs the current search texts again so that the newly assigned items get the
                // right Visible state.
                SearchInstanceParameter();
                SearchTypeParameter();
            }
        }

        private void LbInstanceParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 &&
                e.AddedItems[0] is DisplayParameter parameter)
            {
                // isInstance is true and isKeySelected is false because this handler belongs to
                // the instance list's own selection.
                RaiseParameterSelected(parameter.Name, parameter.Key, true, false);
            }

            PopupParameterNames.IsOpen = false;
            // Setting SelectedIndex to -1 raises SelectionChanged again, so the handler is
            // detached while resetting to keep the reset from running this method a second time.
            LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
            // With the selection cleared, clicking the same parameter next time counts as a new
            // selection.
            LbInstanceParameters.SelectedIndex = -1;
            LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
        }

        private void LbTypeParameters_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 &&
                e.AddedItems[0] is DisplayParameter parameter)
            {
                // Same as the instance handler, but with isInstance false for the type list.
                RaiseParameterSelected(parameter.Name, parameter.Key, false, false);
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
        /// The search text and NameUpper are compared with a case-sensitive Contains after the text
        /// is upper-cased. For example, typing "wid" becomes "WID", which matches a NameUpper of
        /// "WIDTH". Empty text makes every item visible.
        /// </summary>
        private void SearchInstanceParameter()
        {
            var search = TbInstanceParameterSearch.Text.ToUpper();
            if (string.IsNullOrEmpty(search))
            {
                // Items are filtered by setting Visible on each DisplayParameter rather than by
                // replacing ItemsSource.
                foreach (var item in LbInstanceParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = true;
                }
            }
            else
            {
                foreach (var item in LbInstanceParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = item.NameUpper.Contains(search);
                }
            }
        }

        /// <summary>
        /// Works the same way as SearchInstanceParameter, but for the type list and its own search
        /// box.
        /// </summary>
        private void SearchTypeParameter()
        {
            var search = TbTypeParameterSearch.Text.ToUpper();
            if (string.IsNullOrEmpty(search))
            {
                foreach (var item in LbTypeParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = true;
                }
            }
            else
            {
                foreach (var item in LbTypeParameters.Items.OfType<DisplayParameter>())
                {
                    item.Visible = item.NameUpper.Contains(search);
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked button to its ListBox and ListBoxItem, then
        /// maps the container back to its DisplayParameter. The list is treated as the instance
        /// list when its name contains "Instance", which LbInstanceParameters does and
        /// LbTypeParameters does not.
        /// </summary>
        private void ParameterKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button &&
                VisualTreeHelpers.TryFindParent<ListBox>(button) is { } listBox &&
                VisualTreeHelpers.TryFindParent<ListBoxItem>(button) is { } listBoxItem &&
                listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem) is DisplayParameter parameter)
            {
                // isKeySelected is true here; this is the only path that reports a key choice.
                RaiseParameterSelected(parameter.Name, parameter.Key, listBox.Name.Contains("Instance"), true);
                PopupParameterNames.IsOpen = false;
                LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
                LbInstanceParameters.SelectedIndex = -1;
                LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
            }
        }

        /// <summary>
        /// Uses the same visual-tree lookup as ParameterKeyButton_OnClick, but reports a name
        /// choice, with isKeySelected false.
        /// </summary>
        private void ParameterNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button &&
                VisualTreeHelpers.TryFindParent<ListBox>(button) is { } listBox &&
                VisualTreeHelpers.TryFindParent<ListBoxItem>(button) is { } listBoxItem &&
                listBox.ItemContainerGenerator.ItemFromContainer(listBoxItem) is DisplayParameter parameter)
            {
                RaiseParameterSelected(parameter.Name, parameter.Key, listBox.Name.Contains("Instance"), false);
                // Closing the popup also raises PopupParameterNames_OnClosed, which clears the
                // category selection.
                PopupParameterNames.IsOpen = false;
                LbInstanceParameters.SelectionChanged -= LbInstanceParameters_OnSelectionChanged;
                LbInstanceParameters.SelectedIndex = -1;
                LbInstanceParameters.SelectionChanged += LbInstanceParameters_OnSelectionChanged;
            }
        }
    }

}
