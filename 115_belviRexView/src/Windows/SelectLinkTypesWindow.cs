using System.Windows;
using ModPlusStyle.Controls;

namespace belviRex.View.Windows
{
    /// <summary>
    /// Окно выбора типоразмеров для окна "Вставить вид"
    /// </summary>
    public partial class SelectLinkTypesWindow
    {
        /// <summary>
        /// Инициализация нового экземпляра окна
        /// </summary>
        public SelectLinkTypesWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("t130");
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modally shown window; true means the chosen types were
            // accepted.
            DialogResult = true;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
