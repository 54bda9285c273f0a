/*
 * Drives the setup dialog that previews text renumbering. The original text is scanned for numbers
 * using '.' or ',' as the decimal separator, chosen by a stored setting, and the first number
 * found is preselected. Four preview lines show that number advanced by one to four increments.
 * The preview is rebuilt whenever any UserSettings property changes, the selected number raises a
 * change, or the selection itself changes. The selection is also highlighted in the window's rich
 * text box, and continuing is allowed only while a number is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using solnoriaTxtNumCopy.View;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using SubNumber = solnoriaTxtNumCopy.SubNumber;

namespace solnoriaTxtNumCopy.ViewModel
{
    public class NumCopySetupViewModel : ObservableObject
    {
        private readonly NumCopySetupWindow _window;
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private string _iteratedString;
        private SubNumber _numberToIncrement;

        /// <summary>
        /// Order matters here. The text goes into the box before FillSubNumbers runs, because
        /// selecting the first number highlights its range in that box. SubNumbers must also exist
        /// before the scan fills it.
        /// </summary>
        public NumCopySetupViewModel(string originalText, NumCopySetupWindow window)
        {
            _window = window;
            _window.TbAllText.AppendText(originalText);
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            Settings = UserSettings.Settings;
            OriginalText = originalText;
            SubNumbers = new System.Collections.ObjectModel.ObservableCollection<SubNumber>();
            Settings.PropertyChanged += (_, _) => FillResult();
            FillSubNumbers();
            FillResult();
        }

        public UserSettings Settings { get; }

        public string OriginalText { get; }

        /// <summary>
        /// Read and written through UserConfigFileUtils. FillSubNumbers treats 0 as '.' and any
        /// other value as ','. Changing it rescans the text and resets the selection to the first
        /// number found.
        /// </summary>
        public int Separator
        {
            get => _userConfigFileUtils.GetValue(0);
            set
            {
                _userConfigFileUtils.SetValue(value);
                OnPropertyChanged(nameof(Separator));
                FillSubNumbers();
            }
        }

        public string IteratedString
        {
            get => _iteratedString;
            set
            {
                _iteratedString = value;
                OnPropertyChanged(nameof(IteratedString));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<SubNumber> SubNumbers { get; }

        public SubNumber NumberToIncrement
        {
            get => _numberToIncrement;
            set
            {
                // Moves the change subscription from the old number to the new one. Edits to the
                // chosen number then refresh the preview, and a replaced number stops doing so.
                // After that, CanContinue, the highlight and the preview are updated.
                if (Equals(value, _numberToIncrement)) return;
                if (_numberToIncrement != null)
                    _numberToIncrement.PropertyChanged -= NumberToIncrementOnPropertyChanged;

                _numberToIncrement = value;

                if (_numberToIncrement != null)
                    _numberToIncrement.PropertyChanged += NumberToIncrementOnPropertyChanged;

                OnPropertyChanged(nameof(NumberToIncrement));
                OnPropertyChanged(nameof(CanContinue));
                ColorSelectedNumber();
                FillResult();
            }
        }

        public bool CanContinue => NumberToIncrement != null;

        private void NumberToIncrementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FillResult();
        }

        private void FillSubNumbers()
        {
            SubNumbers.Clear();

            var delimiter = Separator == 0 ? "." : ",";

            foreach (var subNumber in DetectNumbers(OriginalText, delimiter))
            {
                SubNumbers.Add(subNumber);
            }

            // Null when no number was found, which leaves the preview empty and CanContinue false.
            NumberToIncrement = SubNumbers.FirstOrDefault();
        }

        private void FillResult()
        {
            IteratedString = string.Empty;
            if (NumberToIncrement == null)
                return;

            // Each line uses the selected number plus 1 to 4 increments, so number 5 with
            // increment 2 gives 7, 9, 11 and 13 before formatting.
            var format = TextFormatHelper.GetFormat(NumberToIncrement.Number, Settings.Increment);
            // Decided only on the first pass, from the first value's rebuilt text, and then
            // reused. All four lines therefore show either the full text or the bare value.
            bool? isTextShorterThan100 = null;
            for (var i = 1; i <= 4; i++)
            {
                var value = NumberToIncrement.Number + (Settings.Increment * i);

                var validValue = string.Format(format, value);
                if (Settings.TailingZeroSupressionNeeded)
                    validValue = SuppressionTailingZeros(validValue);

                if (Settings.SaveOriginalText)
                {
                    if (!isTextShorterThan100.HasValue)
                    {
                        // True means the rebuilt text is shorter than 100 characters, and only
                        // then is the full text shown.
                        isTextShorterThan100 = OriginalText
                            .Remove(NumberToIncrement.Position, NumberToIncrement.NumberString.Length)
                            .Insert(NumberToIncrement.Position, validValue)
                            .Length < 100;
                    }

                    if (isTextShorterThan100.HasValue && isTextShorterThan100.Value)
                    {
                        // Replaces the original number span with the new value. For example, "Room
                        // 5" with Position 5 and value "7" becomes "Room 7".
                        IteratedString += OriginalText
                              .Remove(NumberToIncrement.Position, NumberToIncrement.NumberString.Length)
                              .Insert(NumberToIncrement.Position, validValue) +
                          System.Environment.NewLine;
                    }
                    else
                    {
                        IteratedString += validValue + System.Environment.NewLine;
                    }
                }
                else
                {
                    // Without SaveOriginalText, a prefix "A-" and value "7" give the line "A-7".
                    IteratedString += Settings.Prefix + validValue + Settings.Suffix + System.Environment.NewLine;
                }
            }

            // TrimEnd works on a character set, so it removes any run of trailing '\r' and '\n',
            // not just the last line break.
            IteratedString = IteratedString.TrimEnd(System.Environment.NewLine.ToCharArray());
        }

        private void ColorSelectedNumber()
        {
            foreach (var subNumber in SubNumbers)
            {
                // Selects the chosen number by offsets counted from the document start.
                if (Equals(subNumber, NumberToIncrement))
                    _window.TbAllText.Selection.Select(_window.TbAllText.Document.ContentStart.GetPositionAtOffset(subNumber.Position), _window.TbAllText.Document.ContentStart.GetPositionAtOffset(subNumber.Position + subNumber.NumberString.Length));
            }
        }

        private static string SuppressionTailingZeros(string num)
        {
            // Removes trailing '0' characters only after a separator, and then a dangling
            // separator, so "10" stays "10" and "1.0" becomes "1".
            if (num.IndexOf('.') < 0 && num.IndexOf(',') < 0)
                return num;
            return num.TrimEnd('0').TrimEnd('.', ',');
        }

        /// <summary>
        /// Scans one character at a time, collecting runs of digits with at most one separator
        /// inside. Any other character ends the run. With '.' and "a1.5.2", the run "1.5" starts at
        /// 1, the second '.' closes it, and then "2" is collected from position 5 and added at the
        /// end. A separator followed by a non-digit stays in the run, so "3. x" yields "3.".
        /// </summary>
        public List<solnoriaTxtNumCopy.SubNumber> DetectNumbers(string value, string separator)
        {
            var numbers = new List<solnoriaTxtNumCopy.SubNumber>();
            var number = string.Empty;
            var pos = -1;
            var pointFind = false;
            for (var i = 0; i < value.Length; i++)
            {
                var current = value[i].ToString();
                if (IsDigit(current))
                {
                    if (string.IsNullOrEmpty(number))
                        pos = i;
                    number += current;
                }
                else if (current == separator)
                {
                    // A separator with no digits before it is skipped. A second separator in one
                    // run closes the current number and is not carried into the next one.
                    if (pointFind || string.IsNullOrEmpty(number))
                    {
                        if (!string.IsNullOrEmpty(number))
                            numbers.Add(new solnoriaTxtNumCopy.SubNumber(number, pos));
                        number = string.Empty;
                        pointFind = false;
                    }
                    else
                    {
                        number += current;
                        pointFind = true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(number))
                    {
                        numbers.Add(new solnoriaTxtNumCopy.SubNumber(number, pos));
                    }

                    number = string.Empty;
                    pointFind = false;
                }
            }

            if (!string.IsNullOrEmpty(number))
                numbers.Add(new solnoriaTxtNumCopy.SubNumber(number, pos));

            return numbers;
        }

        /// <summary>
        /// Only ASCII 0 to 9 match. The pattern would also accept an empty string, but callers
        /// always pass one character.
        /// </summary>
        private static bool IsDigit(string text)
        {
            return Regex.IsMatch(text, "^[0-9]*$");
        }
    }
}
