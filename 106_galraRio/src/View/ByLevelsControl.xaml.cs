/*
 * WPF panel reporting the by-levels split method; unlike the sibling panels it only restyles its
 * resources and attaches no language providers.
 */
using System.Windows.Controls;
using galraRio.Enums;
using ModPlusAPI.Windows.Helpers;

namespace galraRio.View
{
    public partial class ByLevelsControl : UserControl, IPartControl
    {
        public ByLevelsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }

        public SplitMethod SplitMethod => SplitMethod.ByLevels;
    }
}
