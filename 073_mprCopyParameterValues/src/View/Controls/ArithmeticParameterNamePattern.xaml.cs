/*
 * Code-behind for the arithmetic parameter name pattern control. After InitializeComponent loads
 * the XAML, the control's resources are restyled and given language providers, first the default
 * one and then LangCommon.
 */
namespace mprCopyParameterValues.View.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Arithmetic parameter name pattern control
    /// </summary>
    public partial class ArithmeticParameterNamePattern
    {
        /// <inheritdoc />
        public ArithmeticParameterNamePattern()
        {
            InitializeComponent();
            this.Resources.ChangeStyleForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary();
            this.Resources.SetLanguageProviderForResourceDictionary("LangCommon");
        }
    }
}
