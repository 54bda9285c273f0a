using System.Windows;

namespace RenbeRia.View.Controls
{
    /// <summary>
    /// Окно условий на параметры фильтра элементов
    /// </summary>
    internal partial class EqualityParametersEditWindow
    {
        public EqualityParametersEditWindow()
        {
            InitializeComponent();
        }

        private void BtAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
