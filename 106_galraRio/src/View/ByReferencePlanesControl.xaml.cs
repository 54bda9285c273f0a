/*
 * WPF panel that reports the by-reference-planes split method to the host through IPartControl.
 */
using System.Windows.Controls;
using galraRio.Enums;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace galraRio.View
{
    public partial class ByReferencePlanesControl : UserControl, IPartControl
    {
        public ByReferencePlanesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // Runs after InitializeComponent so the loaded resources exist; providers are attached
            // for the default set and for "LangCommon".
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        public SplitMethod SplitMethod => SplitMethod.ByReferencePlanes;
    }
}
