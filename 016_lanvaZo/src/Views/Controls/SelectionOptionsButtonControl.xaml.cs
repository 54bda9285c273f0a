/*
 * Drop-down button control for selection options. It exposes a command, the button text and two
 * flags for the active-view entries as dependency properties so that its XAML can bind to them.
 * Clicking the main button toggles the popup, and the close handler always shuts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace lanvaZo.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для SelectionOptionsButtonControl.xaml
    /// </summary>
    public partial class SelectionOptionsButtonControl
    {
        /// <summary>
        /// Defaults to a null command until the host binds one.
        /// </summary>
        public static readonly DependencyProperty ExecuteCommandProperty = DependencyProperty.Register(
            nameof(ExecuteCommand), typeof(ICommand), typeof(SelectionOptionsButtonControl), new PropertyMetadata(default(ICommand)));

        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            nameof(ButtonText), typeof(string), typeof(SelectionOptionsButtonControl), new PropertyMetadata(default(string)));

        /// <summary>
        /// The registered name matches the CLR property ShowActiveViewCurDocButton, not the field
        /// name. Bindings use the registered name, so the string and the property must stay in
        /// step.
        /// </summary>
        public static readonly DependencyProperty ShowActiveViewButtonCurDocProperty = DependencyProperty.Register(
            "ShowActiveViewCurDocButton", typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Registered under the CLR property name ShowActiveViewLinkDocButton, like the property
        /// above, and false by default.
        /// </summary>
        public static readonly DependencyProperty ShowActiveViewButtonLinkDocProperty = DependencyProperty.Register(
             "ShowActiveViewLinkDocButton", typeof(bool), typeof(SelectionOptionsButtonControl), new PropertyMetadata(default(bool)));

        public SelectionOptionsButtonControl()
        {
            // This call loads Resources from XAML, so the style and language calls that act on
            // Resources must come after it.
            InitializeComponent();
            // Стили контролла
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            // Язык для ResourceDictionary данного контролла
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }

        /// <summary>
        /// Команда, выполняемая по клику на пункт
        /// </summary>
        public ICommand ExecuteCommand
        {
            get => (ICommand)GetValue(ExecuteCommandProperty);
            set => SetValue(ExecuteCommandProperty, value);
        }

        /// <summary>
        /// Показать кнопку выбора элемента из активного вида (текущий документ)
        /// </summary>
        public bool ShowActiveViewCurDocButton
        {
            get => (bool)GetValue(ShowActiveViewButtonCurDocProperty);
            set => SetValue(ShowActiveViewButtonCurDocProperty, value);
        }

        /// <summary>
        /// Показать кнопку выбора элемента из активного вида (документ связи)
        /// </summary>
        public bool ShowActiveViewLinkDocButton
        {
            get => (bool)GetValue(ShowActiveViewButtonLinkDocProperty);
            set => SetValue(ShowActiveViewButtonLinkDocProperty, value);
        }

        /// <summary>
        /// Текст кнопки
        /// </summary>
        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        private void Button_OnClick(object sender, RoutedEventArgs e)
        {
            // Toggling lets a second click on the same button close the popup.
            Popup.IsOpen = !Popup.IsOpen;
        }

        private void ClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            // Sets the popup closed even when it is already closed.
            Popup.IsOpen = false;
        }
    }
}
