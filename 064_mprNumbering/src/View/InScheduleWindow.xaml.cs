/*
 * Code-behind for the schedule numbering window. It sets a localized title and filters the start
 * value text box, so typed or pasted text must read as a number or as one or two letters.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using MessageBox = System.Windows.MessageBox;

namespace mprNumbering.View
{
    /// <summary>
    /// Interaction logic for InScheduleWindow.xaml
    /// </summary>
    public partial class InScheduleWindow
    {
        public InScheduleWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
        }

        private void TbStartValue_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The candidate is the current text with the typed characters appended at its end.
            // Marking the event handled rejects the input.
            var tb = ((System.Windows.Controls.TextBox)sender).Text + e.Text;
            e.Handled = !IsValidStartValue(tb);
        }

        private void TbStartValue_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                // The pasted string is validated on its own, and pasted data that is not text is
                // always refused.
                var tb = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidStartValue(tb))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// Commas count as decimal points and a trailing point gets a zero, so "1," becomes "1.0"
        /// and parses. Otherwise only one or two letters pass, e.g. "AB" but not "ABC" or an empty
        /// string.
        /// </summary>
        private bool IsValidStartValue(string input)
        {
            input = input.Replace(',', '.');
            if (input.EndsWith(".")) input += "0";
            if (double.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                return true;
            return input.Length > 0 && char.IsLetter(input[0]) && input.Length < 3 && input.All(char.IsLetter);
        }
    }
}
