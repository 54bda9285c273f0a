/*
 * Main window of the Excel-to-view command. It exposes two progress bars and a status text through
 * IProgressWindow so that running work can report progress. Each setter marshals onto the window's
 * dispatcher at Render priority through a delegate bound to a control's SetValue, passing the
 * dependency property to write. When the window closes, it disposes every table held by an
 * ExcelToViewContext data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ModPlusAPI;
using ModPlusStyle.Controls;
using fenlaLor.Model.ExcelToView;
using fenlaLor.ViewModel.ExcelToView;

namespace fenlaLor.View.ExcelToView
{
    /// <summary>
    /// Окно для привязки выбранного свойства к параметру проекта
    /// </summary>
    public partial class ExcelToViewWindow : ModPlusWindow, IProgressWindow
    {
        /// <summary>
        /// Bound once in the constructor to SetValue of the matching control. Dispatcher.Invoke
        /// takes a Delegate, so the method groups need the typed private delegates declared below.
        /// </summary>
        private readonly UpdateFirstProgressDelegate _updateFirstProgressDelegate;
        private readonly UpdateSecondProgressDelegate _updateSecondProgressDelegate;
        private readonly UpdateProgressTextDelegate _updateProgressTextDelegate;

        /// <summary>
        /// Инициализация класса <see cref="ExcelToViewWindow"/>
        /// </summary>
        public ExcelToViewWindow()
        {
            InitializeComponent();

            Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);

            _updateFirstProgressDelegate = FirstProgress.SetValue;
            _updateSecondProgressDelegate = SecondProgress.SetValue;
            _updateProgressTextDelegate = TbProgressText.SetValue;
        }

        /// <inheritdoc />
        public void SetProgressText(string value)
        {
            // Invoke blocks the caller until the UI thread has applied the value, so the text is
            // set before the calling work continues.
            Dispatcher.Invoke(_updateProgressTextDelegate, DispatcherPriority.Render,
                TextBlock.TextProperty, value);
        }

        /// <inheritdoc />
        public void SetFirstProgressMaximum(double value)
        {
            // The maximum and value setters share one delegate; the dependency property argument
            // picks which of the bar's properties is written.
            Dispatcher.Invoke(_updateFirstProgressDelegate, DispatcherPriority.Render,
                RangeBase.MaximumProperty, value);
        }

        /// <inheritdoc />
        public void SetFirstProgressValue(double value)
        {
            Dispatcher.Invoke(_updateFirstProgressDelegate, DispatcherPriority.Render,
                RangeBase.ValueProperty, value);
        }

        /// <inheritdoc />
        public void SetSecondProgressMaximum(double value)
        {
            Dispatcher.Invoke(_updateSecondProgressDelegate, DispatcherPriority.Render,
                RangeBase.MaximumProperty, value);
        }

        /// <inheritdoc />
        public void SetSecondProgressValue(double value)
        {
            Dispatcher.Invoke(_updateSecondProgressDelegate, DispatcherPriority.Render,
                RangeBase.ValueProperty, value);
        }

        private delegate void UpdateFirstProgressDelegate(DependencyProperty dp, object value);

        private delegate void UpdateSecondProgressDelegate(DependencyProperty dp, object value);

        private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

        private void ExcelImports_OnClosed(object sender, EventArgs e)
        {
            // Runs only when the data context is an ExcelToViewContext; a null or other context
            // leaves the tables undisposed.
            if (DataContext is ExcelToViewContext context)
                foreach (var t in context.ExcelTables)
                    t.Dispose();
        }

        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }
    }
}
