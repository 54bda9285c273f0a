/*
 * A WPF control for entering an attribute name, with an optional popup for picking one from the
 * properties, parameters and quantities of one or more entity types. Assigning
 * EntityTypeAttributesItems shows the popup button and fills the type list, sorted. When there are
 * several types, a combined entry holding only the attributes common to all of them is put first.
 * Choosing a type fills three tabs with copies of its attributes, and the search boxes filter
 * those copies by toggling their Visible flag. Picking an attribute raises Selected, stores the
 * name in AttributeName, closes the popup and clears the list selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ModPlus.Enums;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;

namespace ModPlus.Controls
{
    /// <summary>
    /// Interaction logic for AttributeNameControl.xaml
    /// </summary>
    public partial class AttributeNameControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AttributeNameControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            // Starts without the popup button and without right padding, because no entity types
            // are known until EntityTypeAttributesItems is set.
            BtOpenClosePopup.Visibility = Visibility.Collapsed;
            TbAttributeName.Padding = new Thickness(0);
        }

        /// <summary>
        /// Raised through RaiseParameterSelected each time an attribute is picked from the
        /// properties, parameters or quantities list.
        /// </summary>
        public event EventHandler<SelectedAttributeInfo> Selected;

        /// <summary>
        /// Registered with type List, and the getter casts to List, so any value set through the
        /// ICollection-typed wrapper must be a List. Each change runs PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty EntityTypeAttributesItemsProperty =
            DependencyProperty.Register(
                nameof(EntityTypeAttributesItems),
                typeof(List<EntityTypeAttributesItem>),
                typeof(AttributeNameControl),
                new PropertyMetadata(
                    null,
                    PropertyChangedCallback));

        public ICollection<EntityTypeAttributesItem> EntityTypeAttributesItems
        {
            get => (List<EntityTypeAttributesItem>)GetValue(EntityTypeAttributesItemsProperty);
            set => SetValue(EntityTypeAttributesItemsProperty, value);
        }

        /// <summary>
        /// Set to the picked attribute's name after Selected has been raised; it is null by
        /// default.
        /// </summary>
        public static readonly DependencyProperty AttributeNameProperty =
            DependencyProperty.Register(
                nameof(AttributeName),
                typeof(string),
                typeof(AttributeNameControl),
                new PropertyMetadata(null));

        public string AttributeName
        {
            get => (string)GetValue(AttributeNameProperty);
            set => SetValue(AttributeNameProperty, value);
        }

        public static readonly DependencyProperty HintProperty =
            DependencyProperty.Register(
                nameof(Hint),
                typeof(string),
                typeof(AttributeNameControl),
                new PropertyMetadata(null));

        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        internal void RaiseParameterSelected(string name, AttributeType attributeType)
        {
            // Does nothing when no handler is attached.
            Selected?.Invoke(this, new SelectedAttributeInfo(name, attributeType));
        }

        private static void PropertyChangedCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Runs on every change of EntityTypeAttributesItems, including a change to null.
            SafeExecute.Execute(() =>
            {
                if (!(d is AttributeNameControl control)) return;
                // The property pattern is false for both null and an empty collection, which sends
                // both cases to the else branch that hides the button.
                if (control.EntityTypeAttributesItems is { Count: > 0 })
                {
                    control.BtOpenClosePopup.Visibility = Visibility.Visible;
                    control.TbAttributeName.Padding = new Thickness(0, 0, 10, 0);
                    // Sorting by DisplayName with the ordinal comparer produces a new list, so the
                    // Insert below never changes the collection the caller assigned.
                    var items = control.EntityTypeAttributesItems.OrderBy(i => i.DisplayName, new OrdinalStringComparer()).ToList();
                    // The combined entry appears only with two or more types. For example, types
                    // with properties {X, Y} and {Y, Z} give a combined entry whose properties are
                    // {Y}.
                    if (items.Count > 1)
                    {
                        var properties = FindCommon(control.EntityTypeAttributesItems?.Select(p => p.Properties ?? new List<DisplayAttribute>()));
                        var parameters = FindCommon(control.EntityTypeAttributesItems?.Select(p => p.Parameters ?? new List<DisplayAttribute>()));
                        var quantities = FindCommon(control.EntityTypeAttributesItems?.Select(p => p.Quantities ?? new List<DisplayAttribute>()));
                        // A null entity type makes DisplayName fall back to the localized label.
                        // Inserting at index 0 makes this the entry selected next.
                        items.Insert(0, new EntityTypeAttributesItem(null, properties, parameters, quantities));
                    }

                    control.LbTypes.ItemsSource = items;
                    // Selecting the first entry raises LbTypes_OnSelectionChanged, which fills the
                    // three tabs.
                    control.LbTypes.SelectedIndex = 0;
                }
                else
                {
                    control.BtOpenClosePopup.Visibility = Visibility.Collapsed;
                    control.TbAttributeName.Padding = new Thickness(0);
                }
            });
        }

        /// <summary>
        /// Counts, per attribute name, how many of the given lists contain it, and keeps the names
        /// whose count equals the number of lists. For [A,B], [B,C] and [B], only B reaches 3 and
        /// is returned. An empty sequence yields an empty list.
        /// </summary>
        private static List<DisplayAttribute> FindCommon(IEnumerable<List<DisplayAttribute>> attributeLists)
        {
            Dictionary<string, int> counter = new Dictionary<string, int>();
            int fileCount = 0;
            // DisplayAttribute equality uses Name only, so the set keeps the first instance seen
            // for each name, and First below finds that instance.
            HashSet<DisplayAttribute> set = new HashSet<DisplayAttribute>();
            foreach (List<DisplayAttribute> attributes in attributeLists)
            {
                fileCount++;
                foreach (DisplayAttribute attribute in attributes)
                {
                    set.Add(attribute);
                    if (!counter.TryGetValue(attribute.Name, out var count))
                        count = 0;
                    count++;
                    counter[attribute.Name] = count;
                }
            }

            List<DisplayAttribute> commonAttributes = new List<DisplayAttribute>();
            foreach (KeyValuePair<string, int> kvp in counter)
            {
                if (kvp.Value == fileCount)
                    commonAttributes.Add(set.First(p => p.Name == kvp.Key).Clone());
            }

            return commonAttributes;
        }

        private void BtOpenClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            PopupParameterNames.IsOpen = !PopupParameterNames.IsOpen;
        }

        private void PopupParameterNames_OnClosed(object sender, EventArgs e)
        {
            // Clearing the selection raises LbTypes_OnSelectionChanged with no added items, which
            // leaves the tabs unchanged.
            LbTypes.SelectedIndex = -1;
        }

        private void LbTypes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection events carry no added item and are ignored.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is EntityTypeAttributesItem item)
            {
                // properties
                if (item.Properties == null || item.Properties.Count == 0)
                {
                    // An empty list replaces the previous type's attributes, so a hidden tab never
                    // keeps stale entries.
                    TiProperties.Visibility = Visibility.Collapsed;
                    LbProperties.ItemsSource = new List<DisplayAttribute>();
                }
                else
                {
                    TiProperties.Visibility = Visibility.Visible;
                    // Search toggles Visible on these copies, so the source item's attributes keep
                    // their own flags.
                    LbProperties.ItemsSource = item.Properties.Select(p => p.Clone()).ToList();
                }

                // parameters
                if (item.Parameters == null || item.Parameters.Count == 0)
                {
                    TiParameters.Visibility = Visibility.Collapsed;
                    LbParameters.ItemsSource = new List<DisplayAttribute>();
                }
                else
                {
                    TiParameters.Visibility = Visibility.Visible;
                    LbParameters.ItemsSource = item.Parameters.Select(p => p.Clone()).ToList();
                }

                // quantities
                if (item.Quantities == null || item.Quantities.Count == 0)
                {
                    TiQuantities.Visibility = Visibility.Collapsed;
                    LbQuantities.ItemsSource = new List<DisplayAttribute>();
                }
                else
                {
                    TiQuantities.Visibility = Visibility.Visible;
                    LbQuantities.ItemsSource = item.Quantities.Select(p => p.Clone()).ToList();
                }

                if (TiProperties.Visibility == Visibility.Collapsed &&
                    TiParameters.Visibility == Visibility.Collapsed &&
                    TiQuantities.Visibility == Visibility.Collapsed)
                {
                    // With all three groups empty, no tab is selected and no search is applied.
                    return;
                }
                else
                {
                    // Selects the first visible tab, checked in the order properties, parameters,
                    // quantities.
                    if (TiProperties.Visibility == Visibility.Visible) TiProperties.IsSelected = true;
                    else if (TiParameters.Visibility == Visibility.Visible) TiParameters.IsSelected = true;
                    else TiQuantities.IsSelected = true;
                }

                // Applies the current search texts to the freshly loaded lists.
                SearchProperty();
                SearchParameter();
                SearchQuantity();
            }
        }

        private void LbPropertiesOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayAttribute item = (DisplayAttribute)e.AddedItems[0];
                // Selected is raised before AttributeName changes, so handlers still see the
                // previous AttributeName.
                RaiseParameterSelected(item.Name, AttributeType.Property);
                AttributeName = item.Name;
            }

            PopupParameterNames.IsOpen = false;
            // The handler is detached while the selection is reset, so resetting does not re-enter
            // it. The cleared selection allows the same item to be picked again and still raise
            // SelectionChanged.
            LbProperties.SelectionChanged -= LbPropertiesOnSelectionChanged;
            LbProperties.SelectedIndex = -1;
            LbProperties.SelectionChanged += LbPropertiesOnSelectionChanged;
        }

        private void LbParametersOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayAttribute item = (DisplayAttribute)e.AddedItems[0];
                // Same sequence as for properties, tagged as a parameter.
                RaiseParameterSelected(item.Name, AttributeType.Parameter);
                AttributeName = item.Name;
            }

            PopupParameterNames.IsOpen = false;
            LbParameters.SelectionChanged -= LbParametersOnSelectionChanged;
            LbParameters.SelectedIndex = -1;
            LbParameters.SelectionChanged += LbParametersOnSelectionChanged;
        }

        private void LbQuantitiesOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DisplayAttribute item = (DisplayAttribute)e.AddedItems[0];
                // Same sequence as for properties, tagged as a quantity.
                RaiseParameterSelected(item.Name, AttributeType.Quantity);
                AttributeName = item.Name;
            }

            PopupParameterNames.IsOpen = false;
            LbQuantities.SelectionChanged -= LbQuantitiesOnSelectionChanged;
            LbQuantities.SelectedIndex = -1;
            LbQuantities.SelectionChanged += LbQuantitiesOnSelectionChanged;
        }

        private void TbPropertySearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The list is filtered again on every text change.
            SearchProperty();
        }

        private void TbParameterSearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchParameter();
        }

        private void TbQuantitySearch_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SearchQuantity();
        }

        private void SearchProperty()
        {
            // Both the query and NameUpper are upper-cased, which makes the match
            // case-insensitive. For example, "wid" becomes "WID" and matches the name "Width",
            // whose NameUpper is "WIDTH".
            var searchResult = TbPropertySearch.Text.ToUpper();
            if (string.IsNullOrEmpty(searchResult))
            {
                // An empty query makes every entry visible again.
                foreach (DisplayAttribute da in LbProperties.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = true;
                }
            }
            else
            {
                foreach (DisplayAttribute da in LbProperties.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = da.NameUpper.Contains(searchResult);
                }
            }
        }

        private void SearchParameter()
        {
            // Same filtering as SearchProperty, applied to the parameters list.
            var searchResult = TbParameterSearch.Text.ToUpper();
            if (string.IsNullOrEmpty(searchResult))
            {
                foreach (DisplayAttribute da in LbParameters.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = true;
                }
            }
            else
            {
                foreach (DisplayAttribute da in LbParameters.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = da.NameUpper.Contains(searchResult);
                }
            }
        }

        private void SearchQuantity()
        {
            // Same filtering as SearchProperty, applied to the quantities list.
            var searchResult = TbQuantitySearch.Text.ToUpper();
            if (string.IsNullOrEmpty(searchResult))
            {
                foreach (DisplayAttribute da in LbQuantities.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = true;
                }
            }
            else
            {
                foreach (DisplayAttribute da in LbQuantities.Items.OfType<DisplayAttribute>())
                {
                    da.Visible = da.NameUpper.Contains(searchResult);
                }
            }
        }
    }
}
