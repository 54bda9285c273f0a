using ModPlusAPI.Windows.Helpers;

namespace ModPlusAPI.Windows.Controls.Internal
{
    /// <summary>
    /// Контрол с названием и описанием конфигурации модуля
    /// </summary>
    public partial class ConfigurationNameAndDescriptionControl
    {
        public ConfigurationNameAndDescriptionControl()
        {
            // Unlike LicenseServerSettingsControl, only the "LangCommon" provider is set here, and
            // it is set after the style change.
            InitializeComponent();
            // Смена стиля
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
