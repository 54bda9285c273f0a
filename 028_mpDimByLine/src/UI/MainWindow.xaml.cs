/*
 * Code-behind of the settings dialog. It creates a MainContext as the data context and exposes the
 * chosen Configuration to the caller. After the first render it moves the mouse pointer onto the
 * OK button, which closes the dialog with a true result.
 */
namespace mpDimByLine.UI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Runtime;
    using Configurations;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls;
    using Utils;

    public partial class MainWindow
    {
        private readonly MainContext _mainContext;

        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            _mainContext = new MainContext(this, false, true);
            DataContext = _mainContext;
            ContentRendered += OnContentRendered;
        }

        public Configuration SelectedConfiguration => _mainContext.Configuration;

        private void OnContentRendered(object sender, EventArgs e)
        {
            // The button's center in its own coordinates is converted to screen coordinates, then
            // truncated to whole pixels for the Win32 call.
            var midPoint = new Point(BtOk.ActualWidth / 2.0, BtOk.ActualHeight / 2.0);
            var posCursor = BtOk.PointToScreen(midPoint);
            SetCursorPos((int)posCursor.X, (int)posCursor.Y);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Win32 user32 function that moves the system cursor to the given screen position.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int x, int y);
    }
}
