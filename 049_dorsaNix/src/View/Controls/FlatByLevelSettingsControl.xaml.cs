using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Управление настройками специфичными для жилья с уровнями
    /// </summary>
    public partial class FlatByLevelSettingsControl : UserControl
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public FlatByLevelSettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Only the shared "LangCommon" strings are set up here; this control has no language
            // provider of its own.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
