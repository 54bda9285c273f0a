/*
 * A settings window that takes its title from the plugin's localized name and hands keyboard focus
 * back to the drawing view when the mouse leaves it.
 */
using System.Windows.Input;
using Autodesk.AutoCAD.Internal;
using ModPlusAPI;
using ModPlusAPI.Abstractions;

namespace mpBlkReplace
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : IClosable
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void MetroWindow_MouseLeave(object sender, MouseEventArgs e) => Utils.SetFocusToDwgView();
        /// <summary>
        /// Focus is taken back when the mouse returns, so the window's controls receive input
        /// again.
        /// </summary>
        private void MetroWindow_MouseEnter(object sender, MouseEventArgs e) => Focus();
    }
}
