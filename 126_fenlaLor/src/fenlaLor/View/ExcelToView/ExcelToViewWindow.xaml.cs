/*
 * A progress window with two progress bars and a status text that other code drives through the
 * IProgressWindow setters. Each setter runs the change on the window's own thread with
 * Dispatcher.Invoke at Render priority. When the window closes, it disposes every Excel table held
 * by its ExcelToViewContext data context. The settings button opens and closes a flyout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ModPlusStyle.Controls;
using fenlaLor.ViewModel.ExcelToView;

namespace fenlaLor.View.ExcelToView
{
    /// <summary>Interaction logic for ExcelToViewWindow.xaml</summary>
    public partial class ExcelToViewWindow : IProgressWindow
    {
        /// <summary>
        /// Built once in the constructor and reused by every setter call, so no delegate is created
        /// per update.
        /// </summary>
        private readonly UpdateFirstProgressDelegate _updateFirstProgressDelegate;
        private readonly UpdateSecondProgressDelegate _updateSecondProgressDelegate;
        private readonly UpdateProgressTextDelegate _updateProgressTextDelegate;

        /// <summary>Initializes a new instance of the <see cref="ExcelToViewWindow"/> class.</summary>
        public ExcelToViewWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
            // Each delegate wraps the control's SetValue, so a setter only needs to pass the
            // dependency property and the new value through Dispatcher.Invoke.
            _updateFirstProgressDelegate = new UpdateFirstProgressDelegate(FirstProgress.SetValue);
            _updateSecondProgressDelegate =
                new UpdateSecondProgressDelegate(SecondProgress.SetValue);
            _updateProgressTextDelegate = new UpdateProgressTextDelegate(TbProgressText.SetValue);
        }

        public void SetProgressText(string value)
        {
            // Invoke is synchronous: the caller waits until the text is set on the window's
            // thread, so this can be called from a thread other than the window's.
            Dispatcher.Invoke(
                _updateProgressTextDelegate,
                DispatcherPriority.Render,
                TextBlock.TextProperty,
                value);
        }

        /// <summary>
        /// Set the maximum before the value. RangeBase clamps Value to Maximum, so with the default
        /// Maximum of 100, a value of 250 sent first would become 100.
        /// </summary>
        public void SetFirstProgressMaximum(double value)
        {
            Dispatcher.Invoke(
                _updateFirstProgressDelegate,
                DispatcherPriority.Render,
                System.Windows.Controls.Primitives.RangeBase.MaximumProperty,
                value);
        }

        public void SetFirstProgressValue(double value)
        {
            Dispatcher.Invoke(
                _updateFirstProgressDelegate,
                DispatcherPriority.Render,
                System.Windows.Controls.Primitives.RangeBase.ValueProperty,
                value);
        }

        public void SetSecondProgressMaximum(double value)
        {
            Dispatcher.Invoke(
                _updateSecondProgressDelegate,
                DispatcherPriority.Render,
                System.Windows.Controls.Primitives.RangeBase.MaximumProperty,
                value);
        }

        public void SetSecondProgressValue(double value)
        {
            Dispatcher.Invoke(
                _updateSecondProgressDelegate,
                DispatcherPriority.Render,
                System.Windows.Controls.Primitives.RangeBase.ValueProperty,
                value);
        }

        /// <summary>
        /// The three delegate types share the SetValue(DependencyProperty, object) signature, so a
        /// double argument is boxed and passed as object.
        /// </summary>
        private delegate void UpdateFirstProgressDelegate(
            DependencyProperty dp, object value);

        private delegate void UpdateSecondProgressDelegate(
            DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(
            DependencyProperty dp, object value);

        /// <summary>
        /// A null DataContext skips disposal, while a DataContext of another type makes the cast
        /// throw.
        /// </summary>
        private void ExcelImports_OnClosed(object sender, EventArgs e)
        {
            var excelToViewContext = (ExcelToViewContext)DataContext;
            if (excelToViewContext != null)
            {
                foreach (var excelTable in excelToViewContext.ExcelTables)
                    excelTable.Dispose();
            }
        }

        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flyout's open state, so the same button both opens and closes
            // it.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }
    }
}
