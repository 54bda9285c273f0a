/*
 * Code-behind for a WPF card control with no logic of its own. The constructor builds the XAML
 * content, then applies ModPlusAPI styling and language providers to the control's resources,
 * including the "LangCommon" set.
 */
using System.Windows;
using System.Windows.Controls;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace miveNix.View.Controls
{
    /// <summary>
    /// Interaction logic for ResultMessageCardControl.xaml
    /// </summary>
    public partial class ResultMessageCardControl
    {
        public ResultMessageCardControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
