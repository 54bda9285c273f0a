/*
 * A window whose title comes from the common localized "couplers" text and whose bindings all
 * resolve against the shared CouplerMap.Instance, which is set as its DataContext after the markup
 * loads.
 */
using ModPlusStyle.Controls;
using elmeVio.Utils;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle;
using ModPlusAPI;

namespace elmeVio.Views.Windows
{
    /// <summary>
    /// Interaction logic for CouplerMapEditor.xaml
    /// </summary>
    public partial class CouplerMapEditor : ModPlusWindow
    {
        public CouplerMapEditor()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetCommonItem("couplers");

            DataContext = CouplerMap.Instance;
        }
    }
}
