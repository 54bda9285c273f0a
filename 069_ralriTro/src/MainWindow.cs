/*
 * Code-behind of the main plugin window. It sets a localized title, passes progress updates
 * through the window Dispatcher, filters typed name characters and reacts to the start and abort
 * buttons. SetProgressValue and SetProgressText hand the stored SetValue delegates and their
 * arguments to Dispatcher.Invoke, so work can report progress to the progress bar and its text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ralriTro.Utils;

namespace ralriTro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Each delegate wraps DependencyObject.SetValue of one control and is bound once in the
        /// constructor, so Dispatcher.Invoke receives a typed delegate plus its arguments.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainWindow"/>.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
            // In restricted mode the localized marker is appended in brackets after the plugin
            // name.
            if (!Command.IsFullVersion)
                Title += $" [{ModPlusAPI.Language.GetCommonItem("restrictedMode")}]";
            _updatePbDelegate = ProgressBar.SetValue;
            _updatePtDelegate = ProgressText.SetValue;
            Loaded += (o, e) =>
            {
                // CornerRadius is a struct, so each edited copy must be written back. Squaring the
                // facing corners lets the sign combo box and the offset number box sit flush as
                // one field.
                var cr = (CornerRadius)NbViewRangeOffsetValue.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cr.BottomLeft = 0;
                cr.TopLeft = 0;
                NbViewRangeOffsetValue.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
                cr = (CornerRadius)CbViewRangeOrDepthOffsetSign.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cr.BottomRight = 0;
                cr.TopRight = 0;
                CbViewRangeOrDepthOffsetSign.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
            };
        }

        /// <summary>
        /// Обновление значения прогресс-бара
        /// </summary>
        /// <param name="value">Значение прогресс-бара</param>
        public void SetProgressValue(double value) => Dispatcher.Invoke(_updatePbDelegate, DispatcherPriority.Background, RangeBase.ValueProperty, value);

        /// <summary>
        /// Обновление текста прогресс-бара
        /// </summary>
        /// <param name="value">Текст</param>
        public void SetProgressText(string value) => Dispatcher.Invoke(_updatePtDelegate, DispatcherPriority.Background, TextBlock.TextProperty, value);
        
        /// <summary>
        /// Only text equal to a whole entry of Constants.ProhibitedSymbols is blocked. Typing ':'
        /// is swallowed, while 'a' or any multi-character string gets through.
        /// </summary>
        private void Name_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (Constants.ProhibitedSymbols.Contains(e.Text))
                e.Handled = true;
        }

        private void BtAbort_OnClick(object sender, RoutedEventArgs e)
        {
            BtAbort.IsEnabled = false;
        }

        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            // Turns off CloseByEscape once processing begins.
            CloseByEscape = false;
        }

        /// <summary>
        /// The signature matches DependencyObject.SetValue(DependencyProperty, object), which lets
        /// the method groups be assigned in the constructor.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);
    }
}
