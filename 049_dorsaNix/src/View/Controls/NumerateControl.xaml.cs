/*
 * Code-behind for a control whose number input accepts only ASCII digits, checking both typed text
 * and pasted text against the same pattern.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для NumerateControl.xaml
    /// </summary>
    public partial class NumerateControl
    {
        /// <summary>
        /// The * quantifier lets the empty string match, so an empty composition or an empty paste
        /// is allowed.
        /// </summary>
        private static readonly Regex OnlyNumbersRegex = new("^[0-9]*$");

        public NumerateControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }
        
        private void InitNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops it. For example, typing "5" passes, while "-" or ","
            // is blocked.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void InitNumber_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // Pasting "123" is allowed, while pasting "12a" fails the pattern and cancels the
                // whole paste.
                var text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Any paste that carries no string data, such as an image, is cancelled.
                e.CancelCommand();
            }
        }

        private static bool IsTextAllowed(string text)
        {
            return OnlyNumbersRegex.IsMatch(text);
        }
    }
}
