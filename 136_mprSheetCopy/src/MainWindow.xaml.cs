/*
 * Code-behind for the main window. It sets the localized title and marks restricted mode, squares
 * the joined corners of two adjacent controls once loaded, and blocks listed characters in name
 * input. SetProgressValue and SetProgressText push progress updates through the window's
 * Dispatcher using two delegates built once in the constructor. The Abort and Start buttons change
 * only window state: the first disables itself, the second stops Escape from closing the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI;
using mprSheetCopy.Utils;
using Constants = mprSheetCopy.Utils.Constants;
using ModPlusAPI.Windows;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace mprSheetCopy
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Bound once in the constructor to the progress bar's SetValue, so each progress call
        /// reuses it.
        /// </summary>
        private readonly UpdateProgressBarDelegate _updatePbDelegate;
        private readonly UpdateProgressTextDelegate _updatePtDelegate;

        public MainWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

            // The title is built in two steps: the plugin's localized name, then a bracketed
            // restricted-mode suffix when the command is not the full version.
            if (!Command.IsFullVersion)
                Title += $" [{ModPlusAPI.Language.GetCommonItem("restrictedMode")}]";

            _updatePbDelegate = new UpdateProgressBarDelegate(ProgressBar.SetValue);
            _updatePtDelegate = new UpdateProgressTextDelegate(ProgressText.SetValue);

            Loaded += (_, _) =>
            {
                // NbViewRangeOffsetValue and CbViewRangeOrDepthOffsetSign
                var cr = (CornerRadius)NbViewRangeOffsetValue.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                // CornerRadius is a struct, so the copy is edited and then written back with
                // SetValue. The number box loses its left corners and the sign box its right
                // corners, so the two controls meet with square edges.
                cr.BottomLeft = 0;
                cr.TopLeft = 0;
                NbViewRangeOffsetValue.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
                cr = (CornerRadius)CbViewRangeOrDepthOffsetSign.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cr.BottomRight = 0;
                cr.TopRight = 0;
                CbViewRangeOrDepthOffsetSign.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
            };
        }

        public void SetProgressValue(double value)
        {
            // Invoke blocks until the update has run. Background priority is lower than render, so
            // queued layout and rendering run first and the bar can repaint.
            Dispatcher.Invoke(_updatePbDelegate, 
                System.Windows.Threading.DispatcherPriority.Background, 
                System.Windows.Controls.Primitives.RangeBase.ValueProperty, 
                value);
        }

        public void SetProgressText(string value)
        {
            Dispatcher.Invoke(_updatePtDelegate, 
                System.Windows.Threading.DispatcherPriority.Background, 
                TextBlock.TextProperty, 
                value);
        }

        /// <summary>
        /// The signature matches DependencyObject.SetValue(DependencyProperty, object), which lets
        /// SetValue on a control bind straight to this delegate.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        private void Name_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Contains on the string array needs an exact match. Input equal to one listed symbol
            // is cancelled, but multi-character input that contains one still goes through.
            if (Constants.ProhibitedSymbols.Contains(e.Text))
                e.Handled = true;
        }

        private void BtAbort_OnClick(object sender, RoutedEventArgs e)
        {
            BtAbort.IsEnabled = false;
        }

        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            // Once a run starts, Escape no longer closes the window.
            CloseByEscape = false;
        }
    }
}
