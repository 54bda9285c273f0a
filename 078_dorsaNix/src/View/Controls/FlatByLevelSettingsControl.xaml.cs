/*
 * Hosts the flat-by-level settings view and restyles its resources when it is created.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для  FlatByLevelSettingsControl.xaml
    /// </summary>
    public partial class FlatByLevelSettingsControl
    {
        /// <inheritdoc />
        public FlatByLevelSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Only the LangCommon provider is attached here, not the default provider that the
            // sibling controls also register.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
