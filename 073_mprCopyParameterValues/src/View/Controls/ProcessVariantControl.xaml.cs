/*
 * Code-behind for the process variant control. The constructor loads the XAML, then restyles the
 * control's resources and attaches the default and LangCommon language providers.
 */
namespace mprCopyParameterValues.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ProcessVariantControl.xaml
    /// </summary>
    public partial class ProcessVariantControl
    {
        /// <inheritdoc />
        public ProcessVariantControl()
        {
            InitializeComponent();
            this.Resources.ChangeStyleForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        }
    }
}
