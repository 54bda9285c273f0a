using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusStyle.Controls;
using ModPlusAPI.Windows.Helpers;
using MessageBox = System.Windows.MessageBox;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Control for family rename type parameters
    /// </summary>
    public partial class FamiliesControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FamiliesControl"/> class.
        /// </summary>
        public FamiliesControl()
        {
            InitializeComponent();
            // Style and language must be set after InitializeComponent so the loaded resources
            // exist.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // A second provider with the "LangCommon" key exposes shared common strings alongside
            // this control's own ones.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
