/*
 * Provides a selection button whose popup offers four element-selection scopes: pre-selected,
 * selected, in active view and in model. Clicking the main button toggles the popup. Each option
 * handler closes the popup and writes a new ElementSelectionArgs into the Args dependency
 * property, built from the host window and the chosen scope. Every visible header is a computed
 * string that falls back to a localized text when its override is null or empty. Each override's
 * change callback raises PropertyChanged for its header, so bindings re-read it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using RenbeRia.Enums;
using RenbeRia.Models;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// SelectionOptionsButtonControl
    /// </summary>
    [System.Obsolete("Use ButtonWithOptionsControl from ModPlusAPI")]
    public partial class SelectionOptionsButtonControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Group name passed to ModPlusAPI.Language.GetItem for the four option headers; the keys
        /// sel1 to sel4 are looked up under it, so changing it changes which localized texts are
        /// found.
        /// </summary>
        private const string LangItem = "RevitDlls";

        /// <summary>
        /// Identifies the OverrideHeaderButton dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OverrideHeaderButtonProperty = System.Windows.DependencyProperty.Register(nameof(OverrideHeaderButton), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs _) =>
        {
            // ButtonHeader is a plain read-only property, not a dependency property, so WPF cannot
            // see when it changes. Raising PropertyChanged here makes bindings to it re-evaluate
            // whenever OverrideHeaderButton is set, including when it is cleared back to null or
            // empty to restore the localized "select" text.
            if (o is SelectionOptionsButtonControl element)
                element.OnPropertyChanged(nameof(ButtonHeader));
        }));

        /// <summary>
        /// Identifies the Command dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty CommandProperty = System.Windows.DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(SelectionOptionsButtonControl), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the IsVisiblePreSelectedOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsVisiblePreSelectedOptionProperty = System.Windows.DependencyProperty.Register(nameof(IsVisiblePreSelectedOption), typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IsVisibleSelectedOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsVisibleSelectedOptionProperty = System.Windows.DependencyProperty.Register(nameof(IsVisibleSelectedOption), typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IsVisibleInActiveViewOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsVisibleInActiveViewOptionProperty = System.Windows.DependencyProperty.Register(nameof(IsVisibleInActiveViewOption), typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the IsVisibleInModelOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsVisibleInModelOptionProperty = System.Windows.DependencyProperty.Register(nameof(IsVisibleInModelOption), typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the OverrideHeaderPreSelectedOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OverrideHeaderPreSelectedOptionProperty = System.Windows.DependencyProperty.Register(nameof(OverrideHeaderPreSelectedOption), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs _) =>
        {
            // Same pattern as the button header: a new override means PreSelectedOptionHeader may
            // now return a different string, so it is announced to its bindings.
            if (o is SelectionOptionsButtonControl element)
                element.OnPropertyChanged(nameof(PreSelectedOptionHeader));
        }));

        /// <summary>
        /// Identifies the OverrideHeaderSelectedOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OverrideHeaderSelectedOptionProperty = System.Windows.DependencyProperty.Register(nameof(OverrideHeaderSelectedOption), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs _) =>
        {
            // Announces SelectedOptionHeader, which picks between this override and the localized
            // sel2 text.
            if (o is SelectionOptionsButtonControl element)
                element.OnPropertyChanged(nameof(SelectedOptionHeader));
        }));

        /// <summary>
        /// Identifies the OverrideHeaderInActiveViewOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OverrideHeaderInActiveViewOptionProperty = System.Windows.DependencyProperty.Register(nameof(OverrideHeaderInActiveViewOption), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs _) =>
        {
            // Announces InActiveViewOptionHeader, which picks between this override and the
            // localized sel3 text.
            if (o is SelectionOptionsButtonControl element)
                element.OnPropertyChanged(nameof(InActiveViewOptionHeader));
        }));

        /// <summary>
        /// Identifies the OverrideHeaderInModelOption dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OverrideHeaderInModelOptionProperty = System.Windows.DependencyProperty.Register(nameof(OverrideHeaderInModelOption), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata((DependencyObject o, DependencyPropertyChangedEventArgs _) =>
        {
            // Announces InModelOptionHeader, which picks between this override and the localized
            // sel4 text.
            if (o is SelectionOptionsButtonControl element)
                element.OnPropertyChanged(nameof(InModelOptionHeader));
        }));

        /// <summary>
        /// Args
        /// </summary>
        internal static readonly System.Windows.DependencyProperty ArgsProperty = System.Windows.DependencyProperty.Register(nameof(Args), typeof(ElementSelectionArgs), typeof(SelectionOptionsButtonControl), new PropertyMetadata(default(ElementSelectionArgs)));

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionOptionsButtonControl"/> class.
        /// </summary>
        public SelectionOptionsButtonControl() {
            // InitializeComponent loads the XAML, including the entries of Resources, so the style
            // change must come after it; in the other order the style change would run before
            // those resources exist.
            this.InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
        }

        /// <summary>
        /// OverrideHeaderButton
        /// </summary>
        public string OverrideHeaderButton
        {
            // Writing through SetValue runs the registered callback that refreshes ButtonHeader.
            // Values set from XAML or by a binding take the same path. For example, null or ""
            // yields the common "select" text, while "Pick" is shown as "Pick". A string of spaces
            // counts as non-empty and is shown as is.
            get => (string)this.GetValue(OverrideHeaderButtonProperty);
            set => this.SetValue(OverrideHeaderButtonProperty, value);
        }

        /// <summary>
        /// Command
        /// </summary>
        public System.Windows.Input.ICommand Command
        {
            get => (System.Windows.Input.ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// IsVisiblePreSelectedOption
        /// </summary>
        public bool IsVisiblePreSelectedOption
        {
            // The four visibility flags default to true in their metadata, so a host only needs to
            // set to false the options it wants hidden.
            get => (bool)this.GetValue(IsVisiblePreSelectedOptionProperty);
            set => this.SetValue(IsVisiblePreSelectedOptionProperty, value);
        }

        /// <summary>
        /// IsVisibleSelectedOption
        /// </summary>
        public bool IsVisibleSelectedOption
        {
            get => (bool)this.GetValue(IsVisibleSelectedOptionProperty);
            set => this.SetValue(IsVisibleSelectedOptionProperty, value);
        }

        /// <summary>
        /// IsVisibleInActiveViewOption
        /// </summary>
        public bool IsVisibleInActiveViewOption
        {
            get => (bool)this.GetValue(IsVisibleInActiveViewOptionProperty);
            set => this.SetValue(IsVisibleInActiveViewOptionProperty, value);
        }

        /// <summary>
        /// IsVisibleInModelOption
        /// </summary>
        public bool IsVisibleInModelOption
        {
            get => (bool)this.GetValue(IsVisibleInModelOptionProperty);
            set => this.SetValue(IsVisibleInModelOptionProperty, value);
        }

        /// <summary>
        /// OverrideHeaderPreSelectedOption
        /// </summary>
        public string OverrideHeaderPreSelectedOption
        {
            get => (string)this.GetValue(OverrideHeaderPreSelectedOptionProperty);
            set => this.SetValue(OverrideHeaderPreSelectedOptionProperty, value);
        }

        /// <summary>
        /// OverrideHeaderSelectedOption
        /// </summary>
        public string OverrideHeaderSelectedOption
        {
            get => (string)this.GetValue(OverrideHeaderSelectedOptionProperty);
            set => this.SetValue(OverrideHeaderSelectedOptionProperty, value);
        }

        /// <summary>
        /// OverrideHeaderInActiveViewOption
        /// </summary>
        public string OverrideHeaderInActiveViewOption
        {
            get => (string)this.GetValue(OverrideHeaderInActiveViewOptionProperty);
            set => this.SetValue(OverrideHeaderInActiveViewOptionProperty, value);
        }

        /// <summary>
        /// OverrideHeaderInModelOption
        /// </summary>
        public string OverrideHeaderInModelOption
        {
            get => (string)this.GetValue(OverrideHeaderInModelOptionProperty);
            set => this.SetValue(OverrideHeaderInModelOptionProperty, value);
        }

        /// <summary>
        /// Args
        /// </summary>
        internal ElementSelectionArgs Args
        {
            // Internal, so only code in this assembly can read or set it from code. Each option
            // click replaces it with a new ElementSelectionArgs, so it holds the most recent
            // choice. Until the first click it keeps the metadata default.
            get => (ElementSelectionArgs)this.GetValue(ArgsProperty);
            set => this.SetValue(ArgsProperty, value);
        }

        /// <summary>
        /// ButtonHeader
        /// </summary>
        public string ButtonHeader => string.IsNullOrEmpty(this.OverrideHeaderButton) ? ModPlusAPI.Language.GetCommonItem("select") : this.OverrideHeaderButton;

        /// <summary>
        /// PreSelectedOptionHeader
        /// </summary>
        public string PreSelectedOptionHeader => string.IsNullOrEmpty(this.OverrideHeaderPreSelectedOption) ? ModPlusAPI.Language.GetItem(LangItem, "sel1") : this.OverrideHeaderPreSelectedOption;

        /// <summary>
        /// SelectedOptionHeader
        /// </summary>
        public string SelectedOptionHeader => string.IsNullOrEmpty(this.OverrideHeaderSelectedOption) ? ModPlusAPI.Language.GetItem(LangItem, "sel2") : this.OverrideHeaderSelectedOption;

        /// <summary>
        /// InActiveViewOptionHeader
        /// </summary>
        public string InActiveViewOptionHeader => string.IsNullOrEmpty(this.OverrideHeaderInActiveViewOption) ? ModPlusAPI.Language.GetItem(LangItem, "sel3") : this.OverrideHeaderInActiveViewOption;

        /// <summary>
        /// InModelOptionHeader
        /// </summary>
        public string InModelOptionHeader => string.IsNullOrEmpty(this.OverrideHeaderInModelOption) ? ModPlusAPI.Language.GetItem(LangItem, "sel4") : this.OverrideHeaderInModelOption;

        private void Button_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            // Toggles rather than opens, so a second click on the main button closes the popup
            // without choosing a scope.
            this.Popup.IsOpen = !this.Popup.IsOpen;
        }

        private void BtPreSelected_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            // The popup is closed before Args is set, so it is already shut by the time anything
            // reacting to the new Args runs.
            this.Popup.IsOpen = false;
            // Window.GetWindow returns the window that hosts this control; the direct cast
            // requires it to be a ModPlusWindow and throws InvalidCastException if it is some
            // other Window type.
            this.Args = new ElementSelectionArgs((ModPlusWindow)System.Windows.Window.GetWindow(this), ElementsSelectionScope.PreSelected);
        }

        private void BtSelected_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            // Same steps as the pre-selected option; only the scope differs, here Selected.
            this.Popup.IsOpen = false;
            // The same cast rule holds here and in the two handlers below: the host window must be
            // a ModPlusWindow.
            this.Args = new ElementSelectionArgs((ModPlusWindow)System.Windows.Window.GetWindow(this), ElementsSelectionScope.Selected);
        }

        private void BtInActiveView_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            // Same steps with the InActiveView scope.
            this.Popup.IsOpen = false;
            this.Args = new ElementSelectionArgs((ModPlusWindow)System.Windows.Window.GetWindow(this), ElementsSelectionScope.InActiveView);
        }

        private void BtInModel_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            // Same steps with the InModel scope.
            this.Popup.IsOpen = false;
            this.Args = new ElementSelectionArgs((ModPlusWindow)System.Windows.Window.GetWindow(this), ElementsSelectionScope.InModel);
        }

        /// <summary>
        /// The static callbacks above pass the property name explicitly; CallerMemberName fills it
        /// in only when a member calls this without an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // The null-conditional call skips raising when nothing has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised through OnPropertyChanged; in this class that happens when one of the five header
        /// override properties changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
