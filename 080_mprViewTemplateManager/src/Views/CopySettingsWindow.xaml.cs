/*
 * Code-behind for a dialog bound to a CopySettingsContext. Accept and Cancel set DialogResult to
 * true or false before closing, so a ShowDialog caller can read the choice.
 */
using System.Windows;

namespace mprViewTemplateManager.Views
{
    public partial class CopySettingsWindow
    {
        public CopySettingsWindow(DataContexts.CopySettingsContext context)
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("t47");
            DataContext = context;
        }
        
        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
