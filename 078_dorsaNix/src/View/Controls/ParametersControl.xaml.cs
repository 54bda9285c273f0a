/*
 * Code-behind for a parameters control that only builds its visual tree and passes its resources
 * to the ModPlus style and language helpers.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class ParametersControl
    {
        /// <summary>
        /// The <see cref="ParametersControl"/> constructor
        /// </summary>
        public ParametersControl()
        {
            InitializeComponent();
            // This runs after InitializeComponent so the XAML resources already exist.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
