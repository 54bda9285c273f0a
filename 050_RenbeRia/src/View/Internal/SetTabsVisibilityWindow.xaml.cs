using System.Windows;
using ModPlusAPI;

namespace RenbeRia.View.Internal
{
    /// <summary>Interaction logic for SetTabsVisibilityWindow.xaml</summary>
    internal partial class SetTabsVisibilityWindow
    {
        /// <summary>Initializes a new instance of the <see cref="SetTabsVisibilityWindow" /> class.</summary>
        public SetTabsVisibilityWindow()
        {
            InitializeComponent();
            Title = ModPlusAPI.Language.GetItem("RevitDlls", "h15");
        }

        private void AcceptButton_OnClick(object sender, RoutedEventArgs e)
        {
            // DialogResult is never set, so ShowDialog returns false even after OK; the result is
            // the checkbox state.
            Close();
        }
    }
}
