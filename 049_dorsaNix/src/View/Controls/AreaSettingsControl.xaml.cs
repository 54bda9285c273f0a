using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для <see cref="AreaSettingsControl"/>
    /// </summary>
    public partial class AreaSettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AreaSettingsControl"/> class.
        /// </summary>
        public AreaSettingsControl()
        {
            InitializeComponent();
            // Styles are applied to the control's own resources before the language provider, so
            // both the theme and the localized strings reach the XAML.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
        }
    }
}
