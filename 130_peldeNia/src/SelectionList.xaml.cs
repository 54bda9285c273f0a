namespace peldeNia
{
    using System.Windows;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Выбор элементов из списка: вызывающий заполняет LvList и читает его выбранные элементы
    /// </summary>
    public partial class SelectionList : ModPlusWindow
    {
        public SelectionList()
        {
            InitializeComponent();
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
