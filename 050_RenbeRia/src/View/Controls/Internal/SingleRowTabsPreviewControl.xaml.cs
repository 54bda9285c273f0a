namespace RenbeRia.View.Controls.Internal
{
    using System.Windows;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for SingleRowTabsPreviewControl.xaml
    /// </summary>
    internal partial class SingleRowTabsPreviewControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleRowTabsPreviewControl"/> class.
        /// </summary>
        public SingleRowTabsPreviewControl()
        {
            // Restyling needs the dictionary created here, including the merged docking-window
            // resources the tab bindings use.
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        }
    }
}
