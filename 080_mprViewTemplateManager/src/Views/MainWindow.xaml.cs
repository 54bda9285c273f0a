/*
 * Code-behind for the main window: it sets the localized plugin title and takes keyboard focus
 * away from a text box when the user clicks elsewhere or presses Return in the name box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModPlusAPI;

namespace mprViewTemplateManager.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(Keyboard.FocusedElement is TextBox focusedTextBox)) return;
            // Clicks inside the focused text box itself keep its focus.
            if (e.OriginalSource is Visual source && focusedTextBox.IsAncestorOf(source)) return;
            ClearInputFocus();
        }
        
        private void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            ClearInputFocus();
            // Marked handled so Return goes no further once focus is moved.
            e.Handled = true;
        }
        
        private void ClearInputFocus()
        {
            // Moves focus to RootGrid; if that fails, keyboard focus is cleared entirely.
            if (!RootGrid.Focus())
                Keyboard.ClearFocus();
        }
    }
}
