namespace ModPlus.Test
{
    using System.Windows.Controls.Primitives;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    // ReSharper disable once RedundantExtendsListEntry
    /// <summary>
    /// Interaction logic for ObjectFilterTestWindow.xaml
    /// </summary>
    internal partial class ObjectFilterTestWindow : ModPlusWindow
    {
        /// <summary>
        /// The code-behind only loads the XAML and holds no logic of its own.
        /// </summary>
        public ObjectFilterTestWindow()
        {
            InitializeComponent();
        }
    }
}
