using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Interaction logic for ProjectBrowserSelectFamiliesControl.xaml
    /// </summary>
    public partial class ProjectBrowserSelectFamiliesControl
    {
        /// <summary>Initializes a new instance of the <see cref="ProjectBrowserSelectFamiliesControl" /> class.</summary>
        public ProjectBrowserSelectFamiliesControl()
        {
            InitializeComponent();
            // Theme first, then both the control's own strings and the common strings become
            // available to the XAML.
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
    }
}
