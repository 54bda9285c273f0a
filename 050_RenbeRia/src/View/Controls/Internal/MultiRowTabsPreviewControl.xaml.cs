namespace RenbeRia.View.Controls.Internal
{
    using System.Windows;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for MultiRowTabsPreviewControl.xaml
    /// </summary>
    internal partial class MultiRowTabsPreviewControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiRowTabsPreviewControl"/> class.
        /// </summary>
        public MultiRowTabsPreviewControl()
        {
            // Restyling needs the dictionary created here, including the merged docking-window
            // resources the tab bindings use.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
    }
}
