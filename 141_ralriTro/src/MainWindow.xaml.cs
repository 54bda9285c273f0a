/*
 * Runs the plugin window: the title is the localized plugin name, with a restricted-mode suffix
 * when Command.IsFullVersion is false. The constructor binds the progress bar's and progress
 * text's SetValue to delegates, which SetProgressValue and SetProgressText send through the
 * Dispatcher. On Loaded, selected corners of the offset value box and the sign combo box are
 * squared off. Typed input in name fields is checked against Constants.ProhibitedSymbols, and
 * clicking Start turns off closing by Escape.
 */
namespace ralriTro
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Controls = ModPlusStyle.Controls;

    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Bound once in the constructor and reused on every progress update, so no new delegate is
        /// built per call.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            if (!Command.IsFullVersion)
                Title += " [" + Language.GetCommonItem("restrictedMode") + "]";
            // Method group conversion works because DependencyObject.SetValue(DependencyProperty,
            // object) matches the delegate signature exactly.
            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;
            Loaded += (_, _) =>
            {
                // CornerRadius is a struct, so GetValue returns a copy; editing it changes nothing
                // until the changed copy is written back with SetValue.
                var cornerRadius = (CornerRadius)NbViewRangeOffsetValue.GetValue(Controls.ControlsAssist.CornerRadiusProperty);
                cornerRadius.BottomLeft = 0;
                cornerRadius.TopLeft = 0;
                NbViewRangeOffsetValue.SetValue(Controls.ControlsAssist.CornerRadiusProperty, cornerRadius);
                // The value box loses its left corners and the sign combo box loses its right
                // corners.
                cornerRadius = (CornerRadius)CbViewRangeOrDepthOffsetSign.GetValue(Controls.ControlsAssist.CornerRadiusProperty);
                cornerRadius.BottomRight = 0;
                cornerRadius.TopRight = 0;
                CbViewRangeOrDepthOffsetSign.SetValue(Controls.ControlsAssist.CornerRadiusProperty, cornerRadius);
            };
        }

        /// <summary>
        /// Обновление значения полосы загрузки
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetProgressValue(double value)
        {
            // Invoke blocks until the dispatcher has run SetValue(ValueProperty, value). At
            // Background priority, queued work of higher priority, such as rendering, is processed
            // before it.
            Dispatcher.Invoke(
                _updatePbDelegate,
                DispatcherPriority.Background,
                RangeBase.ValueProperty,
                value);
        }

        /// <summary>
        /// Обновление текста полосы загрузки
        /// </summary>
        /// <param name="value">Значение</param>
        public void SetProgressText(string value)
        {
            // Same pattern as SetProgressValue, but writes the TextBlock's Text property.
            Dispatcher.Invoke(
                _updatePtDelegate,
                DispatcherPriority.Background,
                TextBlock.TextProperty,
                value);
        }

        /// <summary>
        /// Запрет запрещенных в названиях файлов символов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Name_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text is matched whole against each entry. For example, typing ":" equals the ":"
            // entry, and Handled = true stops the character from reaching the box.
            if (Utils.Constants.ProhibitedSymbols.Contains(e.Text))
                e.Handled = true;
        }

        private void BtAbort_OnClick(object sender, RoutedEventArgs e)
        {
            // Disabling the button shows that the abort was asked for; the button's AbortCommand
            // sets the flag that the copy loop polls.
            BtAbort.IsEnabled = false;
        }

        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            // From this point, pressing Escape no longer closes the window.
            CloseByEscape = false;
        }

        /// <summary>
        /// The signature mirrors DependencyObject.SetValue so the delegate can be passed to
        /// Dispatcher.Invoke with the property and value as arguments.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);
    }
}
