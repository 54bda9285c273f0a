using System;
using mprCommands.Models;

namespace DotNetKit.Windows.Controls
{
    public class AutoCompleteComboBoxSetting
    {
        private static AutoCompleteComboBoxSetting _default = new AutoCompleteComboBoxSetting();
        /// <summary>
        /// Gets or sets the default object that represents AutoCompleteComboBox settings.
        /// </summary>
        /// <exception cref="ArgumentNullException">If value is null.</exception>
        public static AutoCompleteComboBoxSetting Default
        {
            get { return _default; }
            // Rejects null so that readers of Default never need a null check.
            set { _default = value ?? throw new ArgumentNullException("value"); }
        }

        /// <summary>
        /// Items that are not CommandInfo never pass, because a null result is not equal to true.
        /// </summary>
        public virtual Predicate<object> GetFilter(string query) =>
            item => (item as CommandInfo)?.CanShow(query) == true;

        public virtual int MaxSuggestionCount => 100;

        public virtual TimeSpan Delay => TimeSpan.FromMilliseconds(300);
    }
}
