/*
 * Builds the filter panel view, then applies the plugin style and the plugin and common language
 * providers to its resources, after InitializeComponent so they act on the resources loaded from
 * markup.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace mprWarningViewer.Views
{
    public partial class FiltersControl
    {
        public FiltersControl()
        {
            InitializeComponent();

            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
