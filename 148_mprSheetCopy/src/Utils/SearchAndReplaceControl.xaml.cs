/*
 * Code-behind for a user control. After loading its XAML, it restyles its resource dictionary and
 * attaches language providers, the second one for the LangCommon section.
 */
using System.Windows.Controls;

namespace mprSheetCopy.Utils
{
    /// <summary>
    /// Логика взаимодействия для SearchAndReplaceControl.xaml
    /// </summary>
    public partial class SearchAndReplaceControl : UserControl
    {
        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public SearchAndReplaceControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
