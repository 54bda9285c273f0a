/*
 * A searchable drop-down built from named template parts: a combo box showing the selection, a
 * popup, a search text box, a category combo box and a list box, all bound back to this control's
 * own properties. Opening the combo box opens the popup instead. Typing a search string or
 * switching category runs Search, which sets IsVisible on every item in SourceCollection. Choosing
 * an item in the list box sets the shared SelectedItem and closes the popup. Closing the popup
 * clears the search string and raises PopupClosedAndSelectionChanged. Categories are collected
 * from SourceCollection when it is set, and Category follows the selected item.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using dalnoRex.Abstractions;
using ModPlusStyle.Controls;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Comboboox with search
    /// </summary>
    public class ComboBoxSearchControl : Control, INotifyPropertyChanged
    {
        /// <summary>Identifies the <see cref="SourceCollection"/></summary>
        public static readonly DependencyProperty SourceCollectionProperty =
            DependencyProperty.Register(
                "SourceCollection",
                typeof(System.Collections.Generic.IEnumerable<ISearchableItem>),
                typeof(ComboBoxSearchControl),
                new PropertyMetadata(null, SourceCollectionPropertyChangedCallback));

        /// <summary>Identifies the <see cref="SelectedItem"/></summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
                "SelectedItem",
                typeof(ISearchableItem),
                typeof(ComboBoxSearchControl),
                new PropertyMetadata(null, SelectedItemPropertyChangedCallback));

        /// <summary>Identifies the <see cref="SearchBoxHint"/></summary>
        public static readonly DependencyProperty SearchBoxHintProperty =
            DependencyProperty.Register(
                "SearchBoxHint",
                typeof(string),
                typeof(ComboBoxSearchControl),
                new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="CanChangeCategory"/></summary>
        public static readonly DependencyProperty CanChangeCategoryProperty =
            DependencyProperty.Register(
                "CanChangeCategory",
                typeof(bool),
                typeof(ComboBoxSearchControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Backing field for SearchString; a change reruns the item filter.
        /// </summary>
        private string _searchString;
        /// <summary>
        /// Current category; only items whose Category equals it can be visible. It is null until a
        /// source collection or a selected item sets it.
        /// </summary>
        private string _category;
        /// <summary>
        /// Template parts. They are null until OnApplyTemplate runs, which is why the selected-item
        /// callback and the window handlers check them before use.
        /// </summary>
        private ComboBox _comboBox;
        private ListBox _listBox;
        private Popup _popup;
        private TextBox _textBox;
        private ComboBox _categoryComboBox;

        /// <summary>
        /// Constructor
        /// </summary>
        public ComboBoxSearchControl()
        {
            // Categories is created once and never replaced, so the binding made in
            // OnApplyTemplate keeps pointing at the same collection that the source callback
            // fills.
            Categories = new ObservableCollection<string>();
            // Window-level handlers that close the popup can only be attached once the control is
            // in a visual tree.
            Loaded += OnLoaded;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Запускается при выборе элемента</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>При закрытии выпадающего списка, если выбран другой элемент</summary>
        public event EventHandler PopupClosedAndSelectionChanged;

        /// <summary>
        /// Строка для поиска
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Equal values return early, so a TwoWay text binding echoing the same text does
                // not rerun the filter.
                if (_searchString == value)
                    return;

                _searchString = value;
                // The text box binding updates on every keystroke, so each keystroke refilters the
                // items.
                Search();
            }
        }

        /// <summary>
        /// Выбранный элемент
        /// </summary>
        public ISearchableItem SelectedItem
        {
            get => (ISearchableItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Набор элементов
        /// </summary>
        public System.Collections.Generic.IEnumerable<ISearchableItem> SourceCollection
        {
            get => (System.Collections.Generic.IEnumerable<ISearchableItem>)GetValue(SourceCollectionProperty);
            set => SetValue(SourceCollectionProperty, value);
        }

        /// <summary>
        /// Хинт для строки поиска
        /// </summary>
        public string SearchBoxHint
        {
            get => (string)GetValue(SearchBoxHintProperty);
            set => SetValue(SearchBoxHintProperty, value);
        }

        /// <summary>
        /// Можно выбрать категорию
        /// </summary>
        public bool CanChangeCategory
        {
            get => (bool)GetValue(CanChangeCategoryProperty);
            set => SetValue(CanChangeCategoryProperty, value);
        }

        /// <summary>
        /// Набор категорий
        /// </summary>
        public ObservableCollection<string> Categories { get; }

        /// <summary>
        /// Выбранная категория
        /// </summary>
        public string Category
        {
            get => _category;
            set
            {
                // The equality guard stops the TwoWay category binding from ping-ponging
                // PropertyChanged.
                if (_category == value)
                    return;

                _category = value;
                // The notification moves the category combo box to the new value, and its
                // SelectionChanged handler then reruns Search.
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Every binding uses this control as its Source, so the template parts follow its
            // properties whatever the DataContext is.
            var sourceCollectionBinding = new Binding("SourceCollection") { Source = this };
            var categoriesBinding = new Binding("Categories") { Source = this };
            var selectedItemBinding = new Binding("SelectedItem")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            var searchStringBinding = new Binding("SearchString")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            var categoryBinding = new Binding("Category")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            // Each named part must exist in the template with exactly this type, because the casts
            // and the calls that follow depend on it.
            _comboBox = (ComboBox)GetTemplateChild("PART_ComboBox");
            _comboBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
            // The combo box and the list box share one TwoWay SelectedItem binding, so a pick in
            // the list box lands on SelectedItem and shows in the combo box.
            _comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
            // Opening the drop-down is redirected to the popup.
            _comboBox.DropDownOpened += PART_ComboBox_OnDropDownOpened;
            _comboBox.SelectionChanged += PART_ComboBox_OnSelectionChanged;

            _listBox = (ListBox)GetTemplateChild("PART_ListBox");
            _listBox.SetBinding(ItemsControl.ItemsSourceProperty, sourceCollectionBinding);
            _listBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
            _listBox.SelectionChanged += PART_ListBox_OnSelectionChanged;

            _popup = (Popup)GetTemplateChild("PART_Popup");
            _popup.Closed += PopupOnClosed;

            _textBox = (TextBox)GetTemplateChild("PART_TextBox");
            _textBox.SetBinding(TextBox.TextProperty, searchStringBinding);
            _textBox.SetBinding(HintAssist.HintProperty, new Binding("SearchBoxHint") { Source = this });

            _categoryComboBox = (ComboBox)GetTemplateChild("PART_CategoryComboBox");
            _categoryComboBox.SetBinding(ItemsControl.ItemsSourceProperty, categoriesBinding);
            // The handler is attached before SelectedItem is bound to Category, so an initial
            // category that matches an entry already triggers a Search.
            _categoryComboBox.SelectionChanged += CategoryComboBoxOnSelectionChanged;
            _categoryComboBox.SetBinding(Selector.SelectedItemProperty, categoryBinding);
            // Visibility is computed once, from the value CanChangeCategory has at template time.
            _categoryComboBox.Visibility = CanChangeCategory
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void CategoryComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A category switch refilters with the current search text still applied.
            Search();
        }

        private static void SourceCollectionPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ComboBoxSearchControl comboBoxSearchControl))
                return;

            // A null source leaves Categories and Category as they are.
            if (comboBoxSearchControl.SourceCollection == null)
                return;

            // Distinct keeps first-appearance order: items in categories A, B, A add A then B.
            foreach (var category in comboBoxSearchControl.SourceCollection
                         .Select(i => i.Category).Distinct())
            {
                comboBoxSearchControl.Categories.Add(category);
            }

            // The first collected category becomes current; an empty collection gives null.
            comboBoxSearchControl.Category = comboBoxSearchControl.Categories.FirstOrDefault();
        }

        private static void SelectedItemPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ComboBoxSearchControl comboBoxSearchControl))
                return;

            // Clearing the selection keeps the current category.
            if (comboBoxSearchControl.SelectedItem == null)
                return;

            // The category combo's handler is detached while Category follows the selected item,
            // so choosing an item does not rerun Search and hide the list around it. Before the
            // template is applied _categoryComboBox is null, so only Category is updated.
            if (comboBoxSearchControl._categoryComboBox == null)
            {
                comboBoxSearchControl.Category = comboBoxSearchControl.SelectedItem.Category;
                return;
            }

            comboBoxSearchControl._categoryComboBox.SelectionChanged -=
                comboBoxSearchControl.CategoryComboBoxOnSelectionChanged;
            comboBoxSearchControl.Category = comboBoxSearchControl.SelectedItem.Category;
            comboBoxSearchControl._categoryComboBox.SelectionChanged +=
                comboBoxSearchControl.CategoryComboBoxOnSelectionChanged;
        }

        private void PopupOnClosed(object sender, EventArgs e)
        {
            // At close a popup, if the hover item was selected
            SearchString = string.Empty;
            // Raised on every close, after the search text has been reset.
            PopupClosedAndSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A control not hosted in a window gets no close-on-outside-click behaviour.
            var window = Window.GetWindow(this);
            if (window == null)
                return;

            // Switching to another window closes the popup.
            window.Deactivated += (_, _) =>
            {
                if (_popup != null)
                    _popup.SetCurrentValue(Popup.IsOpenProperty, false);
            };
            // The Preview event sees clicks anywhere in the window before the clicked element
            // handles them, and a click outside the popup closes it.
            window.PreviewMouseLeftButtonDown += (_, _) =>
            {
                var popup = _popup;
                if (popup != null && !popup.IsMouseOver)
                    _popup.SetCurrentValue(Popup.IsOpenProperty, false);
            };
        }

        private void PART_ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            // The combo box's own drop-down is shut at once and the popup shown instead.
            // SetCurrentValue changes the values without replacing any bindings on these
            // properties.
            _comboBox.SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            _popup.SetCurrentValue(Popup.IsOpenProperty, true);
        }

        private void PART_ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking an item closes the popup, which in turn runs PopupOnClosed.
            _popup.SetCurrentValue(Popup.IsOpenProperty, false);
        }

        private void Search()
        {
            // The case-sensitivity setting is read on every search, so a change to it applies from
            // the next keystroke.
            var respectCase = Interop.CommonSettings.CaseSensetiveSearch;
            // Empty search text shows every item of the current category and hides all others.
            if (string.IsNullOrEmpty(SearchString))
            {
                foreach (var item in SourceCollection)
                {
                    item.IsVisible = item.Category == Category;
                }
            }
            else
            {
                foreach (var item in SourceCollection)
                {
                    // With category Walls and search text door, an item Door A in Walls is hidden
                    // when the search respects case (Ordinal IndexOf gives -1) and shown when it
                    // ignores case (index 0).
                    if (respectCase)
                    {
                        item.IsVisible = item.Category == Category && item.DisplayName
                            .IndexOf(SearchString, StringComparison.Ordinal) > -1;
                    }
                    else
                    {
                        item.IsVisible = item.Category == Category && item.DisplayName
                            .IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) > -1;
                    }
                }
            }
        }

        private void PART_ComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the combo box's selection changes are forwarded, with this control as the
            // sender and the original event args.
            SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, for example Category from its
            // setter, which is the name the category binding listens for.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
