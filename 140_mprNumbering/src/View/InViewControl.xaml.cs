/*
 * Code-behind of the in-view numbering control. It loads its XAML, then applies the shared style
 * and the control's own and common language resources.
 */
namespace mprNumbering.View
{
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc />
    public partial class InViewControl
    {
        public InViewControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
