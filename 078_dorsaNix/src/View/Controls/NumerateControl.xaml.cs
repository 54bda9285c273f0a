/*
 * Code-behind for a numbering control whose number box accepts only the digits 0 to 9, checking
 * both typed and pasted text.
 */
namespace dorsaNix.View.Controls
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ModPlusAPI;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class NumerateControl
    {
        /// <summary>
        /// Matches any run of ASCII digits, including the empty string: "12" passes, while "-1" and
        /// "1.5" fail.
        /// </summary>
        private static readonly Regex OnlyNumbersRegex = new Regex(@"^[0-9]*$");

        /// <summary>
        /// The <see cref="NumerateControl"/> constructor
        /// </summary>
        public NumerateControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void InitNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters; only the new input is tested,
            // not the whole content of the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void InitNumber_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that are not text, or text with any non-digit, are cancelled; "42" pastes and
            // "4 2" does not.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private static bool IsTextAllowed(string text)
        {
            return OnlyNumbersRegex.IsMatch(text);
        }
    }
}
