/*
 * Code-behind for a window whose function-name text boxes accept letters only. Typed text, pasted
 * text and the Space key are each filtered before they reach the box, and the Close button simply
 * closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModPlusAPI;

namespace belviRex.View.Windows
{
    /// <summary>
    /// Interaction logic for FunctionNamesMapWindow.xaml
    /// </summary>
    public partial class FunctionNamesMapWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionNamesMapWindow"/> class.
        /// </summary>
        public FunctionNamesMapWindow()
        {
            InitializeComponent();

            Title = Language.GetItem("t58");
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FunctionName_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input as handled drops it, so text with any non-letter character, such
            // as "ab1", never reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void FunctionName_TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste without string data is cancelled outright, so only letter-only strings can
            // be pasted.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void FunctionName_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is also blocked at the key level, not only through the text-input filter.
            e.Handled = e.Key == Key.Space;
        }

        private static bool IsTextAllowed(string text)
        {
            // Letters-only rule: "Sum" passes and "Sum2" fails, and an empty string passes because
            // Any finds nothing.
            return !text.Any(c => char.IsWhiteSpace(c) || !char.IsLetter(c));
        }
    }
}
