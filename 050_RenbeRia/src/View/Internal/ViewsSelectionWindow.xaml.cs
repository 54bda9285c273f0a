using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using RenbeRia.ViewModels;
using ModPlusAPI;

namespace RenbeRia.View.Internal
{
    /// <summary>
    /// Окно выбора видов
    /// </summary>
    internal partial class ViewsSelectionWindow
    {
        /// <summary>
        /// Интерфейс выбора видов
        /// </summary>
        public ViewsSelectionWindow()
        {
            // No DataContext is set here: the caller assigns a ViewsSelectionContext, whose views
            // tree, search and commands the window binds.
            InitializeComponent();
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
