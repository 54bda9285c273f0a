/*
 * Dialog that shows a prefix box, a suffix box or both. Its button only closes the window, so
 * callers read the typed text afterwards.
 */
using ModPlusStyle.Controls;

namespace ModPlusAPI.Windows
{
    using System.Windows;

    internal partial class SetPrefixSuffixWin : ModPlusWindow
    {
        internal SetPrefixSuffixWin(bool prefix, bool suffix)
        {
            InitializeComponent();
            // Collapsed rather than hidden, so an unused box takes no layout space.
            if (!prefix)
                TbPrefix.Visibility = Visibility.Collapsed;
            if (!suffix)
                TbSuffix.Visibility = Visibility.Collapsed;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
