/*
 * Test window that puts a new MainControl, bound to MainContext.Instance, into the window's
 * content element named MainControl.
 */
using System.Windows;
using mprVisibility.Contexts;
using ModPlusStyle.Controls;

namespace mprVisibility.UI
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : ModPlusWindow
    {
        public TestWindow()
        {
            InitializeComponent();
            MainControl.Content = new MainControl { DataContext = MainContext.Instance };
        }
    }
}
