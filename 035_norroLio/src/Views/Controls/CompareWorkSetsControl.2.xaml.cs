using System.Windows.Controls;
using ModPlusAPI.Windows.Helpers;

namespace norroLio.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для CompareWorkSetsControl.xaml
    /// </summary>
    public partial class CompareWorkSetsControl : UserControl
    {
        public CompareWorkSetsControl()
        {
            InitializeComponent();
            // Styling and both language providers must run after InitializeComponent has loaded
            // the XAML resources they act on.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
