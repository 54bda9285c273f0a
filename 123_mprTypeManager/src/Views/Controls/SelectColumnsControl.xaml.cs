/*
 * Code-behind for the column selection control: after loading its markup it applies the ModPlus
 * style to its resources and attaches the default language provider and the LangCommon one.
 */
using ModPlusAPI;
using System.CodeDom.Compiler;

namespace mprTypeManager.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для SelectColumnsControl.xaml
    /// </summary>
    public partial class SelectColumnsControl
    {
        public SelectColumnsControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
