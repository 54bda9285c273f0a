namespace dalnoRex.Views.Windows
{
    using System.ComponentModel;
    using ModPlusAPI;
    using ModPlusStyle.Controls;
    using dalnoRex.ViewModels;

    /// <summary>
    /// Interaction logic for FavoriteFormulaListWindow.xaml
    /// </summary>
    public partial class FavoriteFormulaListWindow 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FavoriteFormulaListWindow"/> class.
        /// </summary>
        public FavoriteFormulaListWindow()
        {
            InitializeComponent();
            // The title comes from the localisation resource, so it follows the language chosen in
            // ModPlus.
            Title = Language.GetItem("t132");
        }

        private void FavoriteFormulaListWindow_OnClosing(object sender, CancelEventArgs e)
        {
            ((FavoriteFormulaListContext)DataContext).OnClosingCommand.Execute(null);
        }
    }
}
