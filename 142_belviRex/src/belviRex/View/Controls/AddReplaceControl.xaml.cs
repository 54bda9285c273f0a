/*
 * Code-behind for a XAML control: the constructor loads the markup, then applies window styling
 * and two language providers to the loaded resources.
 */
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace belviRex.View.Controls
{
    public partial class AddReplaceControl
    {
        public AddReplaceControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
