namespace belviRex.View.Windows
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for MatchPreviewWindow.xaml
    /// </summary>
    public partial class MatchPreviewWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр <see cref="MatchPreviewWindow"/>.
        /// </summary>
        public MatchPreviewWindow()
        {
            InitializeComponent();
            // The preview content comes entirely from the DataContext set by the caller.
            Title = Language.GetItem("t177");
        }

        private void Close_OnClick(object sender, RoutedEventArgs e) => Close();
    }
}
