/*
 * Provides a combo box whose own drop-down is replaced by a popup holding a search text box and a
 * list box. The combo box and list box share one source collection binding and a two-way
 * SelectedItem binding, so they always agree on the chosen item. Typing sets SearchString, which
 * runs Search to switch each item's IsVisible by a case-insensitive title match. Closing the popup
 * clears the search and raises PopupClosedAndSelectionChanged. Window handlers attached on Loaded
 * close the popup on deactivation or outside clicks and re-place it when the window moves or
 * resizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using renreRa.Models;
using ModPlusStyle.Controls;

namespace renreRa.Views.Controls
{
    /// <summary>
    /// Контрол "выбор с поиском"
    /// </summary>
    public class ComboBoxSearchControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as null; Search treats null and empty alike, so every item not marked IsNotFound
        /// shows.
        /// </summary>
        private string _searchString;
        private ComboBox _comboBox;
        private ListBox _listBox;
        private Popup _popup;
        private TextBox _textBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComboBoxSearchControl"/> class.
        /// </summary>
        public ComboBoxSearchControl()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when the selection of a <see cref="ComboBox"/> changes.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Событие закрытия выпадающего списка
        /// </summary>
        public event EventHandler PopupClosedAndSelectionChanged;

        /// <summary>
        /// Gets or sets a value indicating whether is open
        /// </summary>
        public bool IsOpen
        {
            // Reads and writes the template popup directly, so OnApplyTemplate must have run first
            // or _popup is still null.
            get => _popup.IsOpen;
            set => _popup.IsOpen = value;
        }

        /// <summary>
        /// Gets or sets a searchable string expression in the collection
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                // The equality check stops the two-way text box binding from running Search and
                // raising PropertyChanged again for an unchanged value.
                if (_searchString == value) return;
                _searchString = value;
                // Filtering runs before the notification, so listeners already see updated
                // IsVisible flags.
                Search();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets selected item
        /// </summary>
        public ISearchableItem SelectedItem
        {
            get => (ISearchableItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// The change callback re-runs Search, so items of a newly assigned collection get
        /// IsVisible set for the current SearchString.
        /// </summary>
        public static readonly DependencyProperty SourceCollectionProperty = DependencyProperty.Register(
            nameof(SourceCollection),
            typeof(IEnumerable<ISearchableItem>),
            typeof(ComboBoxSearchControl),
            new PropertyMetadata(default(IEnumerable<ISearchableItem>), SourceCollectionPropertyChangedCallback));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem),
            typeof(ISearchableItem),
            typeof(ComboBoxSearchControl),
            new PropertyMetadata(default(ISearchableItem)));

        public static readonly DependencyProperty SearchBoxHintProperty = DependencyProperty.Register(
            nameof(SearchBoxHint),
            typeof(string),
            typeof(ComboBoxSearchControl),
            new PropertyMetadata(default(string)));

        /// <summary>
        /// Gets or sets collection with searchable items
        /// </summary>
        public IEnumerable<ISearchableItem> SourceCollection
        {
            get => (IEnumerable<ISearchableItem>)GetValue(SourceCollectionProperty);
            set => SetValue(SourceCollectionProperty, value);
        }

        /// <summary>
        /// Gets or sets search hint
        /// </summary>
        public string SearchBoxHint
        {
            get => (string)GetValue(SearchBoxHintProperty);
            set => SetValue(SearchBoxHintProperty, value);
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The same binding objects feed both the combo box and the list box, so a pick in the
            // list box sets SelectedItem, which the combo box then displays.
            var sourceCollectionBinding = new Binding(nameof(SourceCollection)) { Source = this };
            var selectedItemProperty = new Binding(nameof(SelectedItem))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            var searchStringBinding = new Binding(nameof(SearchString))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            
            // The template must supply all four named parts with these types; a missing part
            // leaves the cast result null and the next call on it fails.
            _comboBox = (ComboBox)GetTemplateChild("PART_ComboBox");
            _comboBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
            _comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemProperty);
            // Opening the combo box is redirected to the search popup.
            _comboBox.DropDownOpened += PART_ComboBox_OnDropDownOpened;
            _comboBox.PreviewMouseWheel += PART_ComboBox_OnPreviewMouseWheel;
            _comboBox.SelectionChanged += PART_ComboBox_OnSelectionChanged;

            _listBox = (ListBox)GetTemplateChild("PART_ListBox");
            _listBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
            _listBox.SetBinding(Selector.SelectedItemProperty, selectedItemProperty);
            _listBox.SelectionChanged += PART_ListBox_OnSelectionChanged;

            _popup = (Popup)GetTemplateChild("PART_Popup");
            _popup.Closed += PopupOnClosed;

            _textBox = (TextBox)GetTemplateChild("PART_TextBox");
            _textBox.SetBinding(TextBox.TextProperty, searchStringBinding);
            _textBox.SetBinding(HintAssist.HintProperty, new Binding(nameof(SearchBoxHint)) { Source = this });
        }

        private void PopupOnClosed(object sender, EventArgs e)
        {
            // Clearing the text runs Search with an empty string, so the next opening starts
            // unfiltered.
            SearchString = string.Empty;
            // Raised on every close, whether or not the selection changed.
            PopupClosedAndSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Outside a Window no handlers are attached, and the popup then closes only through a
            // list selection or IsOpen.
            if (window == null) return;
            window.Deactivated += (_, _) =>
            {
                // SetCurrentValue changes IsOpen without replacing any binding set on that
                // property.
                _popup?.SetCurrentValue(Popup.IsOpenProperty, false);
            };
            window.PreviewMouseLeftButtonDown += (_, _) =>
            {
                // Clicks inside the popup leave it open; a left click anywhere else in the window
                // closes it.
                if (_popup != null && _popup.IsMouseOver is false)
                    _popup.SetCurrentValue(Popup.IsOpenProperty, false);
            };
            window.LocationChanged += (_, _) =>
            {
                RefreshPopupPosition();
            };
            window.SizeChanged += (_, _) =>
            {
                RefreshPopupPosition();
            };
        }

        private void PART_ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            // The native drop-down is shut at once so only the popup is ever shown.
            _comboBox.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            _popup.SetCurrentValue(Popup.IsOpenProperty, true);
        }

        private void PART_ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any list selection closes the popup, which through PopupOnClosed also clears the
            // search text.
            _popup.SetCurrentValue(Popup.IsOpenProperty, false);
        }

        private void Search()
        {
            if (SourceCollection == null)
                return;

            if (string.IsNullOrEmpty(SearchString))
            {
                foreach (var searchable in SourceCollection)
                {
                    // Items flagged IsNotFound stay hidden in both branches, whatever the search
                    // text.
                    searchable.IsVisible = searchable.IsNotFound is false;
                }
            }
            else
            {
                foreach (var searchable in SourceCollection)
                {
                    // Example: with SearchString "ab", titles "Slab" and "AB-1" stay visible,
                    // while "Wall" is hidden.
                    searchable.IsVisible =
                        searchable.IsNotFound is false &&
                        searchable.Title.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
                }
            }
        }

        private static void SourceCollectionPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Search also returns on a null collection; this check just skips the call.
            if (d is ComboBoxSearchControl searchControl && searchControl.SourceCollection != null)
            {
                searchControl.Search();
            }
        }

        private void PART_ComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // List box picks also arrive here, because they update the shared SelectedItem, which
            // changes the combo box selection.
            SelectionChanged?.Invoke(this, e);
        }

        private void PART_ComboBox_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel changes are blocked once the template popup exists, so the value changes only
            // through the popup list.
            if (_popup != null)
                // Для того, чтобы пользователю не могли скроллом мыши менять значение
                e.Handled = true;
        }

        private void RefreshPopupPosition()
        {
            if (_popup == null) return;
            // Moving the offset and restoring it, for example 10 to 11 and back to 10, makes the
            // popup recompute its place after the window moves.
            var horizontalOffset = _popup.HorizontalOffset;
            _popup.HorizontalOffset = horizontalOffset + 1;
            _popup.HorizontalOffset = horizontalOffset;
        }

        /// <summary>
        /// Notifies listeners that a property value has changed
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // SearchString calls this without an argument, so the caller's property name is filled
            // in.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
