using System;

// ReSharper disable once CheckNamespace
namespace DotNetKit.Windows.Controls
{
    /// <summary>
    /// Settings that control filtering and suggestions of <see cref="AutoCompleteComboBox"/>.
    /// </summary>
    public class AutoCompleteComboBoxSetting
    {
        private static AutoCompleteComboBoxSetting _default = new AutoCompleteComboBoxSetting();

        /// <summary>
        /// Returns a <see cref="Predicate&lt;object>"/> to filter <see cref="ItemsControl.ItemsSource"/> by input <paramref name="query"/>.
        /// The predicate is called each time query is changed.
        /// The default implementation returns newly created object which interprets <paramref name="query"/> in a simple way.
        /// </summary>
        /// <param name="query">Input to filter by</param>
        /// <returns><see cref="Predicate&lt;object>"/> to filter <see cref="ItemsControl.ItemsSource"/> by input <paramref name="query"/></returns>
        public virtual Predicate<object> GetFilter(string query) => item =>
        {
            // Only CommandInfo items can pass the filter, and any other item type is always
            // hidden. How the query is matched is decided by CanShow, and the predicate captures
            // the query from the call to GetFilter.
            if (item is mprCommands.Models.CommandInfo c1)
                return c1.CanShow(query);

            return false;
        };

        /// <summary>
        /// Maximum number of filter result. The default value is 100.
        /// </summary>
        public virtual int MaxSuggestionCount => 100;

        /// <summary>
        /// Delay interval between input query and updating filter result. The default value is 300 ms.
        /// </summary>
        public virtual TimeSpan Delay => TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// The default instance of the <see cref="AutoCompleteComboBoxSetting"/> class.
        /// By assigning the new instance, it changes the behavior of all <see cref="AutoCompleteComboBox"/> instances that have not been independently set <see cref="AutoCompleteComboBoxSetting"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">The value is null.</exception>
        public static AutoCompleteComboBoxSetting Default
        {
            get => _default;
            // Null is rejected, so callers reading Default always get an instance. Replacing it
            // changes the behavior of every combo box that has no setting of its own.
            set => _default = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
