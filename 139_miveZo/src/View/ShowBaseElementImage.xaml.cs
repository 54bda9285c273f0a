using System.Windows;

namespace miveZo.View
{
    /// <summary>
    /// Логика взаимодействия для ShowBaseElementImage.xaml
    /// </summary>
    public partial class ShowBaseElementImage
    {
        /// <summary>Initializes a new instance of the <see cref="ShowBaseElementImage"/> class.</summary>
        public ShowBaseElementImage()
        {
            // Loads the XAML markup and creates the Img element, so Img is null until this runs.
            InitializeComponent();
        }
    }
}
