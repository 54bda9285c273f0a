/*
 * Code-behind for a WPF user control with no logic of its own. The constructor loads its XAML,
 * restyles its resource dictionary, then attaches language providers twice: once unnamed and once
 * named "LangCommon".
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ResultMessageCardControl.xaml
    /// </summary>
    public partial class ResultMessageCardControl : UserControl
    {
        public ResultMessageCardControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
