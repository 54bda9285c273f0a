/*
 * Code-behind of the main window: it loads the XAML, sets the title to the plugin's localized name
 * and toggles the settings flyout, while data and commands come from the DataContext that the
 * command assigns.
 */
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mpTotals.Contexts;
using mpTotals.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace mpTotals
{
    /// <inheritdoc cref="ModPlusStyle.Controls.ModPlusWindow"/>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void BtSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // Each click flips the flyout's state, so one button both opens and closes it.
            FlyoutSettings.IsOpen = !FlyoutSettings.IsOpen;
        }
    }
}
