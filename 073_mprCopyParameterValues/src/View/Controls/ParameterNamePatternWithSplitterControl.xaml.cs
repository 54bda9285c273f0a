/*
 * Code-behind for the parameter name pattern control with a splitter. It declares no members
 * beyond a constructor that loads the XAML and applies the ModPlus style and language providers to
 * its resources.
 */
namespace mprCopyParameterValues.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for ParameterNamePatternWithSplitterControl.xaml
    /// </summary>
    public partial class ParameterNamePatternWithSplitterControl
    {
        /// <inheritdoc />
        public ParameterNamePatternWithSplitterControl()
        {
            InitializeComponent();
            this.Resources.ChangeStyleForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        }
    }
}
