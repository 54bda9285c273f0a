/*
 * A templated WPF control that shows a combo box whose own drop-down is replaced by a popup
 * holding a search text box and a list box. Both selectors bind to the same SourceCollection and
 * SelectedItem. OnApplyTemplate fetches the template parts and wires these bindings, so IsOpen
 * only works once it has assigned _popup. Typing updates SearchString through a two-way binding,
 * and Search then sets each item's IsVisible from its Title and IsNotFound flag. Closing the popup
 * clears the search and raises PopupClosedAndSelectionChanged, while window handlers attached on
 * Loaded close or reposition the popup.
 */
using renreRa.Models;

namespace renreRa.Views.Controls;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ModPlusStyle.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

/// <summary>
/// Control with search function
/// </summary>
public class ComboBoxSearchControl : System.Windows.Controls.Control, INotifyPropertyChanged
{
    /// <summary>
    /// Backing field for SearchString. It stays null until the text box writes to it or the popup
    /// closes and sets it to string.Empty, and Search treats null and empty alike.
    /// </summary>
    private string _searchString;
    private ComboBox _comboBox;
    private ListBox _listBox;
    private Popup _popup;
    private System.Windows.Controls.TextBox _textBox;

    /// <summary>
    /// Window handlers are attached on Loaded because Window.GetWindow can only find a window once
    /// the control is in that window's tree.
    /// </summary>
    public ComboBoxSearchControl()
    {
        this.Loaded += this.OnLoaded;
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Forwards only the inner combo box's event, with its arguments; a pick in the list box
    /// reaches the combo box through the shared SelectedItem binding.
    /// </summary>
    public event EventHandler<System.Windows.Controls.SelectionChangedEventArgs> SelectionChanged;
    /// <summary>
    /// Raised each time the popup closes, without checking whether the selection actually changed.
    /// </summary>
    public event EventHandler PopupClosedAndSelectionChanged;

    /// <summary>
    /// IsOpen Popup
    /// </summary>
    public bool IsOpen
    {
        get => this._popup.IsOpen;
        set => this._popup.IsOpen = value;
    }

    /// <summary>
    /// Строка поиска
    /// </summary>
    public string SearchString
    {
        get => this._searchString;
        set
        {
            // Stops Search and PropertyChanged from running again when the two-way binding writes
            // back an unchanged value.
            if (this._searchString == value)
                return;

            this._searchString = value;
            // Filtering runs before the notification, so listeners already see the updated
            // IsVisible flags.
            this.Search();
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Выбранный элемент
    /// </summary>
    public ISearchableItem SelectedItem
    {
        get => (ISearchableItem)this.GetValue(SelectedItemProperty);
        set => this.SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// Коллекция объектов исходных
    /// </summary>
    public IEnumerable<ISearchableItem> SourceCollection
    {
        get => (IEnumerable<ISearchableItem>)this.GetValue(SourceCollectionProperty);
        set => this.SetValue(SourceCollectionProperty, value);
    }

    /// <summary>
    /// Подписть в строке поиска
    /// </summary>
    public string SearchBoxHint
    {
        get => (string)this.GetValue(SearchBoxHintProperty);
        set => this.SetValue(SearchBoxHintProperty, value);
    }

    /// <summary>
    /// The source collection property
    /// </summary>
    public static readonly DependencyProperty SourceCollectionProperty = DependencyProperty.Register(
        nameof(SourceCollection),
        typeof(IEnumerable<ISearchableItem>),
        typeof(ComboBoxSearchControl),
        new PropertyMetadata(null, SourceCollectionPropertyChangedCallback));

    /// <summary>
    /// The selected item property
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem),
        typeof(ISearchableItem),
        typeof(ComboBoxSearchControl),
        new PropertyMetadata(null));

    /// <summary>
    /// The search box hint property
    /// </summary>
    public static readonly DependencyProperty SearchBoxHintProperty = DependencyProperty.Register(
        nameof(SearchBoxHint),
        typeof(string),
        typeof(ComboBoxSearchControl),
        new PropertyMetadata(null));

    /// <inheritdoc />
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // One binding object serves as ItemsSource for both the combo box and the list box, so
        // they show the same items.
        var sourceCollectionBinding = new Binding(nameof(SourceCollection)) { Source = this };
        var selectedItemBinding = new Binding(nameof(SelectedItem));
        selectedItemBinding.Source = this;
        // TwoWay with the PropertyChanged trigger makes a pick in either selector write
        // SelectedItem at once, which then moves the other selector to the same item.
        selectedItemBinding.Mode = BindingMode.TwoWay;
        selectedItemBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        var searchStringBinding = new Binding(nameof(SearchString));
        searchStringBinding.Source = this;
        searchStringBinding.Mode = BindingMode.TwoWay;
        searchStringBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

        // The direct casts require parts of these exact types; a missing part gives null, and the
        // following SetBinding call then throws.
        this._comboBox = (ComboBox)this.GetTemplateChild("PART_ComboBox");
        this._comboBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
        this._comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
        this._comboBox.DropDownOpened += this.PART_ComboBox_OnDropDownOpened;
        this._comboBox.PreviewMouseWheel += this.PART_ComboBox_OnPreviewMouseWheel;
        this._comboBox.SelectionChanged += this.PART_ComboBox_OnSelectionChanged;

        this._listBox = (ListBox)this.GetTemplateChild("PART_ListBox");
        this._listBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
        this._listBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
        this._listBox.SelectionChanged += this.PART_ListBox_OnSelectionChanged;

        this._popup = (Popup)this.GetTemplateChild("PART_Popup");
        this._popup.Closed += this.PopupOnClosed;

        this._textBox = (System.Windows.Controls.TextBox)this.GetTemplateChild("PART_TextBox");
        this._textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, searchStringBinding);
        this._textBox.SetBinding(HintAssist.HintProperty, new Binding(nameof(SearchBoxHint)) { Source = this });
    }

    private void PopupOnClosed(object sender, EventArgs e)
    {
        // Clearing the search runs Search with an empty string, so every item not flagged
        // IsNotFound is visible again for the next opening.
        this.SearchString = string.Empty;
        this.PopupClosedAndSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        var win = System.Windows.Window.GetWindow(this);
        // A control with no hosting Window gets none of the close or reposition handlers.
        if (win is null) return;

        // Закрыть popup при потере активности окна
        win.Deactivated += (_, _) =>
        {
            // SetCurrentValue changes IsOpen without replacing any binding the template may have
            // on it.
            if (this._popup is not null)
                this._popup.SetCurrentValue(Popup.IsOpenProperty, false);
        };

        // Закрыть popup при клике вне его
        win.PreviewMouseLeftButtonDown += (_, _) =>
        {
            // A left click anywhere in the window closes the popup unless the pointer is over the
            // popup.
            if (this._popup is { IsMouseOver: false })
                this._popup.SetCurrentValue(Popup.IsOpenProperty, false);
        };
        // Перепозиционировать popup при изменении размера/смещении окна
        win.LocationChanged += (_, _) =>
        {
            this.RefreshPopupPosition();
        };
        win.SizeChanged += (_, _) =>
        {
            this.RefreshPopupPosition();
        };
    }

    private void PART_ComboBox_OnDropDownOpened(object sender, EventArgs e)
    {
        // The native drop-down is shut the moment it opens and the custom popup opens in its
        // place, so the combo box serves only as trigger and selection display.
        this._comboBox.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
        this._popup.SetCurrentValue(Popup.IsOpenProperty, true);
    }

    /// <summary>
    /// Closing the popup here also runs PopupOnClosed, so picking an item clears the search and
    /// raises PopupClosedAndSelectionChanged.
    /// </summary>
    private void PART_ListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Close popup on selection change
        this._popup.SetCurrentValue(Popup.IsOpenProperty, false);
    }

    private void Search()
    {
        if (this.SourceCollection is null)
            return;

        if (string.IsNullOrEmpty(this.SearchString))
        {
            // A null SourceCollection has already returned above.
            foreach (var parameter in this.SourceCollection)
            {
                // With no search text, visibility depends only on IsNotFound, so items flagged not
                // found stay hidden whatever is typed.
                parameter.IsVisible = !parameter.IsNotFound;
            }
        }
        else
        {
            foreach (var parameter in this.SourceCollection)
            {
                // A case-insensitive substring match; for example, the search "wall" matches the
                // titles "Wall Height" and "DRYWALL" but not "Floor".
                parameter.IsVisible = !parameter.IsNotFound &&
                                      parameter.Title.IndexOf(this.SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }

    private static void SourceCollectionPropertyChangedCallback(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // Reapplies the current search to a newly assigned collection so its items' IsVisible
        // matches the existing text; assigning null does nothing.
        if (d is ComboBoxSearchControl cbsc && cbsc.SourceCollection is not null)
        {
            cbsc.Search();
        }
    }

    private void PART_ComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.SelectionChanged?.Invoke(this, e);
    }

    private void PART_ComboBox_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Once the template has been applied, the mouse wheel over the combo box is swallowed,
        // even with the popup closed, so scrolling cannot change the selection.
        if (this._popup is not null)
        {
            e.Handled = true;
        }
    }

    private void RefreshPopupPosition()
    {
        if (this._popup is null)
            return;

        // Принудительно обновить положение: трюк с Offset
        var ho = this._popup.HorizontalOffset;
        // Writing the same offset back would not change the property, so shifting by one and back
        // forces the popup to recompute its placement after the window moves or resizes.
        this._popup.HorizontalOffset = ho + 1;
        this._popup.HorizontalOffset = ho;
    }

    // INotifyPropertyChanged
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Only SearchString raises this; the dependency properties notify through the WPF property
        // system instead.
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
