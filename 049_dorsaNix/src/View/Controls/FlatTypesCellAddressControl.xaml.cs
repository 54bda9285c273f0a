/*
 * Code-behind for a WPF control that loads its markup, then applies the ModPlus window style and
 * language providers to the control's own resource dictionary.
 */
namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для FlatTypesCellAddressControl.xaml
    /// </summary>
    public partial class FlatTypesCellAddressControl
    {
        public FlatTypesCellAddressControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second language provider is registered under the LangCommon key, alongside the
            // default one registered just above.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
