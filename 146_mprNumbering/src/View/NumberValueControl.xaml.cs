/*
 * Limits the start-value text box to text that is either a number or one or two letters. Typing
 * and pasting are both checked the same way. Each builds the text as it would look after the
 * change, replacing any selected text at the caret, then validates that whole text. If it fails,
 * the change is blocked.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ModPlusAPI.Windows.Helpers;

namespace mprNumbering.View
{
    /// <summary>
    /// Логика взаимодействия для NumberValueControl.xaml
    /// </summary>
    public partial class NumberValueControl
    {
        /// <summary>
        /// Логика взаимодействия для NumberValueControl.xaml
        /// </summary>
        public NumberValueControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }        

        private void TbStartValue_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards the typed characters, leaving the text unchanged.
            e.Handled = !IsValidStartValue(GetTextAfterInput((TextBox)sender, e.Text));
        }

        private void TbStartValue_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidStartValue(GetTextAfterInput((TextBox)sender, pastedText)))
                    e.CancelCommand();
            }
            else
            {
                // Pastes without string data are always rejected.
                e.CancelCommand();
            }
        }

        private static string GetTextAfterInput(TextBox textBox, string input)
        {
            // Example: text 123 with the 2 selected (start 1, length 1) and input 9 becomes 13,
            // then 193.
            return textBox.Text
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, input ?? string.Empty);
        }

        private bool IsValidStartValue(string input)
        {
            // Commas count as decimal points, and a trailing point gets a zero appended. So
            // partial input such as 12, is checked as 12.0 and is allowed while typing.
            input = input.Replace(',', '.');

            if (input.EndsWith("."))
                input += "0";

            if (double.TryParse(
                    input,
                    NumberStyles.Number,
                    CultureInfo.InvariantCulture,
                    out _))
            {
                return true;
            }

            // Letters pass only as one or two characters, so A and AB are accepted but ABC, A1 and
            // empty text are not.
            if (input.Length > 0 && char.IsLetter(input[0]) && input.Length < 3)
                return input.All(char.IsLetter);

            return false;
        }
    }
}
