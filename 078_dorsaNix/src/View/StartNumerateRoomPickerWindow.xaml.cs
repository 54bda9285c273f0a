/*
 * A dialog whose accept and cancel buttons set DialogResult to true or false, which closes it when
 * it is shown with ShowDialog; its title comes from the language item tab6.
 */
namespace dorsaNix.View
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Окно выбора стартового помещения для нумерации
    /// </summary>
    public partial class StartNumerateRoomPickerWindow
    {
        /// <inheritdoc />
        public StartNumerateRoomPickerWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("tab6");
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
