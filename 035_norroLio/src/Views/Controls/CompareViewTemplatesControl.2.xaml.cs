using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace norroLio.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для CompareViewTemplatesControl.xaml
    /// </summary>
    public partial class CompareViewTemplatesControl : UserControl
    {
        public CompareViewTemplatesControl()
        {
            InitializeComponent();
            // Resource styling and language providers are applied after InitializeComponent, since
            // the resource dictionary they act on is loaded from XAML there.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
