/*
 * Code-behind for the main window: it builds the title from the plugin's localized name, offers
 * setters for a progress bar and a progress text, filters typed symbols in name fields and reacts
 * to the start and abort buttons. Progress updates go through Dispatcher.Invoke with stored
 * SetValue delegates, so they run on the window's dispatcher whichever thread calls them.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace mprSheetCopy
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// These hold ProgressBar.SetValue and ProgressText.SetValue as delegates, so
        /// Dispatcher.Invoke can call them with a dependency property and a value.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        /// <summary>
        /// Экземпляр главного окна
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

            // Outside the full version, the title gets a localized restricted-mode suffix in
            // square brackets.
            if (!Command.IsFullVersion)
                Title += $" [{ModPlusAPI.Language.GetCommonItem("restrictedMode")}]";
            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;

            Loaded += (_, _) =>
            {
                // Чтобы число и +/- стеснялись друг друга и выглядели как одно целое
                var nbCornerRadius = (CornerRadius)NbViewRangeOffsetValue.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                // Zeroing the left corners of the number box and the right corners of the sign
                // combo gives their shared edge square corners.
                nbCornerRadius.BottomLeft = 0;
                nbCornerRadius.TopLeft = 0;
                NbViewRangeOffsetValue.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, nbCornerRadius);
                var cbCornerRadius = (CornerRadius)CbViewRangeOrDepthOffsetSign.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cbCornerRadius.BottomRight = 0;
                cbCornerRadius.TopRight = 0;
                CbViewRangeOrDepthOffsetSign.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cbCornerRadius);
            };
        }

        /// <summary>
        /// Устанавливает значение на шкалу прогресса
        /// </summary>
        /// <param name="value">Значение в ходе выполнения</param>
        public void SetProgressValue(double value)
        {
            // Invoke blocks until the call has run. Background priority lets higher-priority
            // dispatcher work, such as rendering, go first.
            Dispatcher.Invoke(
                _updatePbDelegate, 
                DispatcherPriority.Background, 
                ProgressBar.ValueProperty, 
                value);
        }
        
        /// <summary>
        /// Устанавливает текст прогресса
        /// </summary>
        /// <param name="value">Текст в ходе выполнения</param>
        public void SetProgressText(string value)
        {
            Dispatcher.Invoke(
                _updatePtDelegate,
                DispatcherPriority.Background,
                TextBlock.TextProperty,
                value);
        }

        // Аналогичные делегаты для обновления других свойств

        private delegate void UpdateProgressBarDelegate(
            DependencyProperty dp, Object value);
        
        private delegate void UpdateProgressTextDelegate(
            DependencyProperty dp, Object value);


        /// <summary>
        /// Input is cancelled only when the entered text equals one of the prohibited symbols as a
        /// whole.
        /// </summary>
        private void Name_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (Utils.Constants.ProhibitedSymbols.Contains(e.Text))
                e.Handled = true;
        }

        private void BtAbort_OnClick(object sender, RoutedEventArgs e)
        {
            BtAbort.IsEnabled = false;
        }

        /// <summary>
        /// Pressing start turns off CloseByEscape.
        /// </summary>
        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            CloseByEscape = false;
        }
    }
}
