/*
 * Code-behind for the filters comparison control: it loads its XAML first, so its resources exist,
 * then restyles them with WindowHelpers and attaches the default and "LangCommon" language
 * providers to them.
 */
namespace norroLio.Views.Controls
{
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for CompareFiltersControl.xaml
    /// </summary>
    public partial class CompareFiltersControl
    {
        /// <inheritdoc/>
        public CompareFiltersControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
            Language.SetLanguageProviderForResourceDictionary(this.Resources);
            Language.SetLanguageProviderForResourceDictionary(this.Resources, "LangCommon");
        }
    }
}
