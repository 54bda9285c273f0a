namespace RenbeRia.View.Controls.Internal
{
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.UI;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for RevitColorSchemesControl.xaml
    /// </summary>
    internal partial class RevitColorSchemesControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RevitColorSchemesControl"/> class.
        /// </summary>
        public RevitColorSchemesControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            // The language provider goes on after restyling so localized resource keys resolve in
            // the same dictionary.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        }

        /// <summary>
        /// The dialog's result is discarded, so choosing a color here changes nothing.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorSelectionDialog cd = new ColorSelectionDialog();
            cd.Show();
        }
    }
}
