/*
 * Code-behind for a user control that has no handlers. The constructor loads the XAML, then
 * applies style and language providers to the resources it has just loaded.
 */
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.PartContextControls
{
    /// <summary>
    /// Логика взаимодействия для CreateInProjectControl.xaml
    /// </summary>
    public partial class CreateInProjectControl
    {
        public CreateInProjectControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
