namespace miveNix.View
{
    /// <summary>
    /// Главное окно: общая очистка и списки элементов для выборочного удаления
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Initializes a new instance of the <see cref="MainWindow" /> class.</summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
