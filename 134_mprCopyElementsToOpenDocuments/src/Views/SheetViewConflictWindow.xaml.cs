using System.Windows;
using mprCopyElementsToOpenDocuments.ViewModels;

namespace mprCopyElementsToOpenDocuments.Views
{
    /// <summary>
    /// Окно выбора действия для вида листа, который уже есть в целевом документе
    /// </summary>
    public partial class SheetViewConflictWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SheetViewConflictWindow"/> class.
        /// </summary>
        public SheetViewConflictWindow()
        {
            InitializeComponent();
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            ((SheetViewConflictContext)DataContext).Accept();
            DialogResult = true;
        }
    }
}
