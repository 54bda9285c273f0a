namespace mprMaterialManager.Models.Presets
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Preset info
    /// </summary>
    public class PresetInfo : ObservableObject
    {
        /// <summary>
        /// Presets start visible, so a freshly built list shows every entry until a filter hides
        /// some.
        /// </summary>
        private bool _isVisible = true;

        /// <summary>
        /// Initialize a new instance of the <see cref="PresetInfo"/> class.
        /// </summary>
        /// <param name="name">Preset name</param>
        /// <param name="description">Preset description</param>
        /// <param name="fileName">Preset file name</param>
        public PresetInfo(string name, string description, string fileName)
        {
            Name = name;
            Description = description;
            FileName = fileName;
        }

        /// <summary>
        /// Preset name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Preset description
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Preset file name
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Visible in the list
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Setting the same value raises no change notification, so repeated filtering does
                // not make bound views refresh needlessly.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
