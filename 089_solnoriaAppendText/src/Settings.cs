/*
 * Holds the prefix, suffix and four type switches that the dialog binds to. MainContext listens
 * for their changes to refresh the accept state. Command.Start reads the switches to choose object
 * kinds and the strings to edit the text.
 */
using ModPlusAPI.Mvvm;

namespace solnoriaAppendText
{
    public class Settings : ObservableObject
    {
        private string _prefix;
        private string _suffix;
        private bool _isCheckedMtext;
        private bool _isCheckedText;
        private bool _isCheckedMleader;
        private bool _isCheckedDimension;

        public string Prefix
        {
            get => _prefix;
            set
            {
                // Setting an equal value raises no event, so listeners react only to real changes;
                // the same pattern is used in every setter below.
                if (_prefix == value)
                    return;
                _prefix = value;
                OnPropertyChanged(nameof(Prefix));
            }
        }

        public string Suffix
        {
            get => _suffix;
            set
            {
                if (_suffix == value)
                    return;
                _suffix = value;
                OnPropertyChanged(nameof(Suffix));
            }
        }

        public bool IsCheckedMtext
        {
            get => _isCheckedMtext;
            set
            {
                if (_isCheckedMtext == value)
                    return;
                _isCheckedMtext = value;
                OnPropertyChanged(nameof(IsCheckedMtext));
            }
        }

        public bool IsCheckedText
        {
            get => _isCheckedText;
            set
            {
                if (_isCheckedText == value)
                    return;
                _isCheckedText = value;
                OnPropertyChanged(nameof(IsCheckedText));
            }
        }

        public bool IsCheckedMleader
        {
            get => _isCheckedMleader;
            set
            {
                if (_isCheckedMleader == value)
                    return;
                _isCheckedMleader = value;
                OnPropertyChanged(nameof(IsCheckedMleader));
            }
        }

        public bool IsCheckedDimension
        {
            get => _isCheckedDimension;
            set
            {
                if (_isCheckedDimension == value)
                    return;
                _isCheckedDimension = value;
                OnPropertyChanged(nameof(IsCheckedDimension));
            }
        }

        /// <summary>
        /// Accept is allowed only when prefix or suffix is non-empty and at least one kind is
        /// checked. For example, suffix "mm" with nothing checked gives false, and so does Text
        /// checked with both strings null or empty.
        /// </summary>
        public bool IsAnyCheck()
        {
            if (string.IsNullOrEmpty(Prefix) &&
                string.IsNullOrEmpty(Suffix))
                return false;

            if (!IsCheckedMtext && !IsCheckedText && !IsCheckedMleader && !IsCheckedDimension)
                return false;

            return true;
        }
    }
}
