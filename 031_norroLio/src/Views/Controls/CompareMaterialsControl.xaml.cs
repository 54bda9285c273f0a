/*
 * Code-behind for the materials comparison control: after InitializeComponent populates Resources,
 * the shared window style is applied to them and both the plugin's language provider and the
 * "LangCommon" provider are attached.
 */
namespace norroLio.Views.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for CompareMaterialsControl.xaml
    /// </summary>
    public partial class CompareMaterialsControl
    {
        /// <summary>
        /// ctor
        /// </summary>
        public CompareMaterialsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
