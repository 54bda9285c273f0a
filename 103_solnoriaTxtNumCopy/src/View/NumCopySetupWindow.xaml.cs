/*
 * Code-behind for the settings dialog. It sets the window title from a localized item and squares
 * the inner corners of the prefix and suffix text boxes once the content has rendered. The user's
 * choice is reported through DialogResult.
 */
using solnoriaTxtNumCopy.ViewModel;
using ModPlusAPI;

namespace solnoriaTxtNumCopy.View
{
    public partial class NumCopySetupWindow
    {
        public NumCopySetupWindow()
        {
            InitializeComponent();
            Title = Language.GetCommonItem("settings");
            ContentRendered += (_, _) =>
            {
                // CornerRadius is a struct, so the copy is edited and then written back with
                // SetValue. The prefix box loses its right corners and the suffix box loses its
                // left ones.
                var cr = (System.Windows.CornerRadius)TbPrefix.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cr.BottomRight = 0;
                cr.TopRight = 0;
                TbPrefix.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
                cr = (System.Windows.CornerRadius)TbSuffix.GetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty);
                cr.BottomLeft = 0;
                cr.TopLeft = 0;
                TbSuffix.SetValue(ModPlusStyle.Controls.ControlsAssist.CornerRadiusProperty, cr);
            };
        }

        private void Cancel_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            DialogResult = false;
        }

        private void Continue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
