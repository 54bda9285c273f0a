/*
 * Code-behind for a control that only loads its markup and applies the ModPlus window style and
 * language providers to its own resources.
 */
namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для ParametersControl.xaml
    /// </summary>
    public partial class ParametersControl
    {
        public ParametersControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
