/*
 * Code-behind for the multi-align dialog. The title comes from localized name number 3. The single
 * button sets DialogResult to true and then calls Close.
 */
namespace mprMEPAlign.Views
{
    using System.Windows;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// MultiAlignMepCurvesWindow.xaml
    /// </summary>
    public partial class MultiAlignMepCurvesWindow : ModPlusWindow
    {
        public MultiAlignMepCurvesWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 3);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
