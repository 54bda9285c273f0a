/*
 * A user control that, once its XAML is loaded, restyles its resources with the ModPlus helper and
 * attaches them to two language providers: the default one and the LangCommon one.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprMaterialManager.Views.Controls
{
    public partial class SavePresetControl : UserControl
    {
        public SavePresetControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
