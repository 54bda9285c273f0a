using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using MessageBox = ModPlusAPI.Windows.MessageBox;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Control for filter <see cref="Autodesk.Revit.DB.Family"/>
    /// </summary>
    public partial class FamiliesListControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FamiliesListControl"/> class.
        /// </summary>
        public FamiliesListControl()
        {
            InitializeComponent();
            // Applied after InitializeComponent because both calls work on the dictionary it
            // loads.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            // Registers the common strings under "LangCommon" in addition to the control's own
            // localization.
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
