/*
 * Code-behind for a dialog titled with the localized "tab6" item. Its accept and cancel buttons
 * close it by setting DialogResult to true or false when it is shown with ShowDialog.
 */
using ModPlusAPI;
using System.Windows;
using Language = ModPlusAPI.Language;

namespace dorsaNix.View
{
    /// <summary>
    /// Логика взаимодействия для StartNumerateRoomPickerWindow.xaml
    /// </summary>
    public partial class StartNumerateRoomPickerWindow
    {
        public StartNumerateRoomPickerWindow()
        {
            InitializeComponent();
            Title = Language.GetItem("tab6");
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
