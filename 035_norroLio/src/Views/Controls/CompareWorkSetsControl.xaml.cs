/*
 * Code-behind for the worksets comparison control: it loads its XAML first, so its resources
 * exist, then restyles them with WindowHelpers and attaches the default and "LangCommon" language
 * providers to them.
 */
namespace norroLio.Views.Controls
{
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for CompareWorkSetsControl.xaml
    /// </summary>
    public partial class CompareWorkSetsControl
    {
        /// <inheritdoc/>
        public CompareWorkSetsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
            Language.SetLanguageProviderForResourceDictionary(this.Resources);
            Language.SetLanguageProviderForResourceDictionary(this.Resources, "LangCommon");
        }
    }
}
