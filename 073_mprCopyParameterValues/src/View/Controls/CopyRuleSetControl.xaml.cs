/*
 * Code-behind for the copy rule set control. The constructor loads the XAML, then applies the
 * ModPlus style and the default and LangCommon language providers to the control's resources.
 */
namespace mprCopyParameterValues.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for CopyRuleSetControl.xaml
    /// </summary>
    public partial class CopyRuleSetControl
    {
        /// <inheritdoc />
        public CopyRuleSetControl()
        {
            InitializeComponent();
            this.Resources.ChangeStyleForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        }
    }
}
