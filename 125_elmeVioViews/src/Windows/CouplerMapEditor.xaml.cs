/*
 * Window that edits the shared coupler map singleton, titled with the common "couplers" text.
 */
using System.Windows;
using elmeVio.Utils;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace elmeVio.Views.Windows {
    public partial class CouplerMapEditor : ModPlusWindow {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CouplerMapEditor"/>
        /// </summary>
        public CouplerMapEditor() {
            InitializeComponent();

            Title = ModPlusAPI.Language.GetCommonItem("couplers");

            DataContext = CouplerMap.Instance;
            // On closing, the singleton's closing command runs with no parameter.
            Closing += (_, _) => CouplerMap.Instance.OnClosingCommand.Execute(null);
        }
    }
}
