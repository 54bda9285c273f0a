/*
 * Window code-behind that loads its XAML and sets a localized title.
 */
using ModPlusAPI;

namespace dalnoRex.Views.Windows
{
    /// <summary>
    /// Логика взаимодействия для FavoriteFormulaListWindow.xaml
    /// </summary>
    public partial class FavoriteFormulaListWindow
    {
        public FavoriteFormulaListWindow()
        {
            InitializeComponent();
            Title = Language.GetItem("t132");
        }
    }
}
