/*
 * Shows a color as a swatch plus an "R - G - B" text, and lets the user change it through the
 * Revit color selection dialog. The Color dependency property is the single source of what is
 * shown. Its change callback repaints the swatch and rewrites the text. The mouse handler writes a
 * new value only when the dialog is confirmed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using RenbeRia.Utils;
using ModPlusAPI.Windows.Helpers;

namespace RenbeRia.View.Controls.Internal
{
    /// <summary>
    /// Interaction logic for RevitColorControl.xaml
    /// </summary>
    internal partial class RevitColorControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Identifies the Color dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ColorProperty = System.Windows.DependencyProperty.Register(nameof(Color), typeof(System.Windows.Media.Color), typeof(RevitColorControl), new System.Windows.PropertyMetadata(default(System.Windows.Media.Color), new System.Windows.PropertyChangedCallback(Color_PropertyChangedCallback)));

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitColorControl"/> class.
        /// </summary>
        public RevitColorControl() {
            this.InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
        }

        private static void Color_PropertyChangedCallback(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (d is RevitColorControl element)
            {
                // WPF calls this only when the value actually changes, so until Color is first set
                // to something other than its default, the swatch and text keep whatever the XAML
                // gave them.
                element.BorderColor.Background = new SolidColorBrush(element.Color);
                // Alpha is left out of the text: a color with R=255, G=128, B=0 shows as "255 -
                // 128 - 0".
                element.TextBoxColor.Text = $"{element.Color.R} - {element.Color.G} - {element.Color.B}";
            }
        }

        /// <summary>
        /// Gets or sets the Color
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get => (System.Windows.Media.Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        private void Control_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ColorSelectionDialog cd = new ColorSelectionDialog();
            // The dialog opens on the current color, converted to the Revit color type with the
            // ToRevitColor extension.
            cd.OriginalColor = Color.ToRevitColor();
            // On cancel Color is not written, so the change callback does not run and the display
            // stays as it was.
            if (cd.Show() == ItemSelectionDialogResult.Confirmed)
            {
                Color = cd.SelectedColor.ToMediaColor();
            }

            // Brings the hosting window back to the front after the modal Revit dialog closes,
            // whether or not a color was chosen.
            System.Windows.Window.GetWindow(this).Activate();
        }
    }
}
