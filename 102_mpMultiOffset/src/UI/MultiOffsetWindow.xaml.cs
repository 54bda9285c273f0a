/*
 * Code-behind of the modal input window. Each assignment to DistancesText is forwarded to the
 * controller, which reparses the text and redraws the preview. Apply asks the controller to write
 * the offsets, then closes the window. Typing and pasting are limited to digits, signs, the
 * absolute prefix, separators and decimal marks.
 */
using System;
using System.Linq;
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace mpMultiOffset.UI
{
    /// <summary>
    /// Interaction logic for MultiOffsetWindow.xaml
    /// </summary>
    public partial class MultiOffsetWindow
    {
        private const string AllowedChars = "0123456789=-+ \t;,."; // символы разрешённые к вводу

        private readonly MultiOffsetController _controller;

        private string _distancesText;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiOffsetWindow"/> class.
        /// </summary>
        public MultiOffsetWindow(MultiOffsetController controller)
        {
            _controller = controller;
            _distancesText = string.Empty;
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Gets or sets the distances text
        /// </summary>
        public string DistancesText
        {
            get => _distancesText;
            set
            {
                _distancesText = value;
                // Every edit triggers a full reparse and a new preview.
                _controller.Distances = value;
            }
        }

        private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                _controller.ApplyOffsets();
                // Close runs after ApplyOffsets returns, even when nothing was applied because the
                // text held no valid distance.
                Close();
            });
        }

        private void Paste_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                var contents = System.Windows.Clipboard.GetText();
                // Paste is offered only when every clipboard character is allowed; an empty
                // clipboard passes.
                e.CanExecute = contents.All(c => AllowedChars.Contains(c));
            });
        }

        private void OnlyAllowedChars(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Marking the event handled drops input that is not in the allowed list.
            SafeExecute.Execute(() => e.Handled = !AllowedChars.Contains(e.Text));
        }

        private void MultiOffsetWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InputOffsetsTextBox.Focus();
        }
    }
}
