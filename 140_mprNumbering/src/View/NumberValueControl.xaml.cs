/*
 * Code-behind of the start-value box. Typed or pasted text is kept only if the whole resulting
 * text is still a valid start value. Both handlers build that text by putting the input in place
 * of the current selection, then test it. A valid value is either a number, with a comma or dot as
 * the separator, or one or two letters.
 */
namespace mprNumbering.View
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc />
    public partial class NumberValueControl
    {
        public NumberValueControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources);
            Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void TbStartValue_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsValidStartValue(GetTextAfterInput((TextBox)sender, e.Text));
        }

        private void TbStartValue_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var value = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidStartValue(GetTextAfterInput((TextBox)sender, value)))
                    e.CancelCommand();
            }
            else
            {
                // Content that is not text is never pasted.
                e.CancelCommand();
            }
        }

        private static string GetTextAfterInput(TextBox textBox, string? input)
        {
            return textBox.Text
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, input ?? string.Empty);
        }

        private bool IsValidStartValue(string input)
        {
            // Example: "1," becomes "1." and then "1.0", so a trailing separator is accepted while
            // the user is still typing.
            input = input.Replace(',', '.');

            if (input.EndsWith("."))
                input += "0";

            if (double.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                return true;

            // Letters are allowed only up to two characters, all of them letters: "AB" passes,
            // while "A1" and "ABC" fail.
            if (input.Length > 0 && char.IsLetter(input[0]) && input.Length < 3)
                return input.All(char.IsLetter);

            return false;
        }
    }
}
