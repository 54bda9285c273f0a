namespace mpTableSort.Utils
{
    using mpTableSort.Enums;
    using ModPlusAPI;

    /// <summary>
    /// Plugin settings
    /// </summary>
    public class Settings
    {
        private readonly UserConfigFileUtils _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Settings"/> class.
        /// </summary>
        public Settings()
        {
            // Values are read and written through the user config file each time a property is
            // used; nothing is cached here.
            _settings = new UserConfigFileUtils(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Gets or sets table dimension
        /// </summary>
        public TableDimension Dimension
        {
            get
            {
                // Falls back to Area when the stored value is missing.
                return _settings.GetValue(TableDimension.Area, nameof(Dimension));
            }

            // Stored as the enum name, so renaming an enum member loses the saved choice and the
            // getter returns its default.
            set => _settings.SetValue(value.ToString(), nameof(Dimension));
        }

        /// <summary>
        /// Gets or sets value that set table sort direction
        /// </summary>
        public SortDirection SortDirection
        {
            get
            {
                return _settings.GetValue(SortDirection.Ascending, nameof(SortDirection));
            }

            set => _settings.SetValue(value.ToString(), nameof(SortDirection));
        }

        /// <summary>
        /// Gets or sets value that set table sort mode
        /// </summary>
        public SortMode SortMode
        {
            get
            {
                // Default is SortColumnsCells, which the window lists first under the "rows"
                // caption.
                return _settings.GetValue(SortMode.SortColumnsCells, nameof(SortMode));
            }

            set => _settings.SetValue(value.ToString(), nameof(SortMode));
        }

        /// <summary>
        /// Gets or sets value that set table sort style
        /// </summary>
        public SortStyle SortStyle
        {
            get
            {
                // None means the command name gets no style suffix.
                return _settings.GetValue(SortStyle.None, nameof(SortStyle));
            }

            set => _settings.SetValue(value.ToString(), nameof(SortStyle));
        }
    }
}
