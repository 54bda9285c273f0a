/*
 * Code-behind for a control that edits a ParameterNamePattern, with four dependency properties for
 * binding the pattern, a hint, whether the parameter list is enabled, and a sample element. A
 * button opens a popup that lists parameter names, and picking one copies its text into the
 * pattern and clears the list selection. A second popup sets the name match type, and each change
 * there swaps the match-type button icon between two resources and closes the popup.
 */
namespace mprCopyParameterValues.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;
    using ViewModels.Patterns;

    /// <summary>
    /// Interaction logic for ParameterNamePatternControl.xaml
    /// </summary>
    public partial class ParameterNamePatternControl
    {
        /// <summary>
        /// The <see cref="DependencyProperty"/> of <see cref="ParameterNamePattern"/>
        /// </summary>
        public static readonly DependencyProperty ParameterNamePatternProperty = DependencyProperty.Register(
            nameof(ParameterNamePattern), typeof(ParameterNamePattern), typeof(ParameterNamePatternControl),
            new PropertyMetadata(default(ParameterNamePattern)));

        /// <summary>The <see cref="DependencyProperty"/> of <see cref="Hint"/></summary>
        public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
            nameof(Hint), typeof(string), typeof(ParameterNamePatternControl), new PropertyMetadata(default(string)));

        /// <summary>
        /// The <see cref="DependencyProperty"/> of <see cref="IsEnabledParametersList"/>
        /// </summary>
        public static readonly DependencyProperty IsEnabledParametersListProperty = DependencyProperty.Register(
            nameof(IsEnabledParametersList), typeof(bool), typeof(ParameterNamePatternControl),
            new PropertyMetadata(default(bool)));

        /// <summary>
        /// The <see cref="DependencyProperty"/> of <see cref="SampleElement"/>
        /// </summary>
        public static readonly DependencyProperty SampleElementProperty = DependencyProperty.Register(
            nameof(SampleElement), typeof(ViewModels.RevitElementWrapper), typeof(ParameterNamePatternControl),
            new PropertyMetadata(default(ViewModels.RevitElementWrapper)));

        /// <inheritdoc />
        public ParameterNamePatternControl()
        {
            // The resource calls follow InitializeComponent because the control's Resources are
            // filled when the XAML loads.
            InitializeComponent();
            this.Resources.ChangeStyleForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        }

        /// <summary>
        /// Шаблон
        /// </summary>
        public ParameterNamePattern ParameterNamePattern
        {
            // The default is null, and the selection handlers below dereference this property, so
            // a pattern must be bound before the popups are used.
            get => (ParameterNamePattern)GetValue(ParameterNamePatternProperty);
            set => SetValue(ParameterNamePatternProperty, value);
        }

        /// <summary>
        /// Хинт
        /// </summary>
        public string Hint
        {
            get => (string)GetValue(HintProperty);
            set => SetValue(HintProperty, value);
        }

        /// <summary>
        /// Включен список параметров
        /// </summary>
        public bool IsEnabledParametersList
        {
            get => (bool)GetValue(IsEnabledParametersListProperty);
            set => SetValue(IsEnabledParametersListProperty, value);
        }

        /// <summary>
        /// Образец элемента для выбора значений параметров и тестового превью
        /// </summary>
        public ViewModels.RevitElementWrapper SampleElement
        {
            get => (ViewModels.RevitElementWrapper)GetValue(SampleElementProperty);
            set => SetValue(SampleElementProperty, value);
        }

        /// <summary>
        /// Opening the popup is the only step here, and the list inside it raises the selection
        /// handler below.
        /// </summary>
        private void BtParametersNames_OnClick(object sender, RoutedEventArgs e)
        {
            PopupParameters.IsOpen = true;
        }

        private void LbParametersNames_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                // This assumes ParameterNamePattern is set and an item is selected, and the item's
                // ToString text becomes the new pattern.
                ParameterNamePattern.Pattern = listBox.SelectedItem.ToString();
                // Setting SelectedIndex to -1 raises SelectionChanged again, so the handler is
                // detached first; otherwise the re-entered call would read a null SelectedItem.
                listBox.SelectionChanged -= LbParametersNames_OnSelectionChanged;
                // Clearing the selection lets the same name be picked again later, because
                // SelectionChanged fires only when the selection actually changes.
                listBox.SelectedIndex = -1;
                listBox.SelectionChanged += LbParametersNames_OnSelectionChanged;
            }

            // The popup closes even when the sender is not a ListBox.
            PopupParameters.IsOpen = false;
        }

        private void BtNameMatchType_OnClick(object sender, RoutedEventArgs e)
        {
            PopupNameMatchType.IsOpen = true;
        }

        private void SetNameMatchTypeButtonIcon()
        {
            // Any match type other than Equal gets the approximately-equal icon.
            if (ParameterNamePattern.NameMatchType == Enums.NameMatchType.Equal)
                BtNameMatchType.Content = this.Resources["EqualButtonIcon"];
            else
                BtNameMatchType.Content = this.Resources["ApproximatelyEqualButtonIcon"];
        }

        private void LbNameMatchType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The icon is read from the pattern's current NameMatchType, and then the popup
            // closes.
            SetNameMatchTypeButtonIcon();
            PopupNameMatchType.IsOpen = false;
        }
    }
}
