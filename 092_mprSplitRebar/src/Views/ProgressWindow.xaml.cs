namespace mprSplitRebar.Views
{
    using System.Windows;

    /// <summary>
    /// Окно хода разрезки с отменой
    /// </summary>
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Пользователь отменил разрезку
        /// </summary>
        public bool NeedCancel { get; private set; }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            NeedCancel = true;
        }
    }
}
