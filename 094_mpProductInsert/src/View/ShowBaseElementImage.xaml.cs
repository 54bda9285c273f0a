/*
 * Window that shows an image of a base element, with all of its content defined in XAML.
 */
namespace mpProductInsert.View
{
    using System.Windows;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Interaction logic for ShowBaseElementImage.xaml
    /// </summary>
    public partial class ShowBaseElementImage : ModPlusWindow
    {
        public ShowBaseElementImage()
        {
            InitializeComponent();
        }
    }
}
