using ModPlusAPI;

namespace belviRex.Models
{
    /// <summary>
    /// Filter for the configuration sidebar: show all configurations or a specific group.
    /// </summary>
    public class ConfigurationGroupFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationGroupFilter"/> class.
        /// </summary>
        public ConfigurationGroupFilter(bool isAll, string group)
        {
            IsAll = isAll;
            Group = group;
        }

        /// <summary>
        /// Gets a value indicating whether the filter shows all configurations.
        /// </summary>
        public bool IsAll { get; }

        /// <summary>
        /// Gets the group name, or <see langword="null"/> for All.
        /// </summary>
        public string Group { get; }

        /// <summary>
        /// Gets the button label.
        /// </summary>
        public string DisplayName => IsAll ? Language.GetCommonItem("all") : Group ?? Language.GetItem("t154");

        /// <summary>
        /// Determines whether a configuration matches this filter.
        /// </summary>
        public bool Match(Configuration configuration)
        {
            // The All filter matches every configuration whatever its group.
            if (IsAll)
                return true;

            // A null Group means the "no group" filter, matching configurations whose group is
            // null, empty or whitespace; otherwise matching is exact and case-sensitive.
            return Group is null
                ? !configuration.HasGroup
                : configuration.Group == Group;
        }
    }
}
