/*
 * Hosts the area settings view; after loading its components it restyles its resource dictionary
 * and attaches the default language provider so its texts are localised.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Логика взаимодействия для AreaSettingsControl.xaml
    /// </summary>
    public partial class AreaSettingsControl
    {
        /// <inheritdoc />
        public AreaSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
