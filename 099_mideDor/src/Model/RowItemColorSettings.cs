namespace mideDor.Model
{
    using Enum;

#pragma warning disable CA1716 // Идентификаторы не должны совпадать с ключевыми словами
    /// <summary>
    /// Row item color model (for save/read to user settings)
    /// </summary>
    public class RowItemColorSettings
#pragma warning restore CA1716 // Идентификаторы не должны совпадать с ключевыми словами
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RowItemColorSettings"/> class.
        /// </summary>
        public RowItemColorSettings()
        {
            
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RowItemColorSettings"/> class.
        /// </summary>
        /// <param name="rowItem"><see cref="mideDor.Model.AbstractRowItem"/></param>
        public RowItemColorSettings(AbstractRowItem rowItem)
        {
            // Only the title and color type are stored, so saved colors are matched back to rows
            // by title; the parameterless constructor exists for deserialization.
            Title = rowItem.Title;
            ColorType = rowItem.ColorType;
        }

        /// <summary>
        /// Title (revision, group-name etc)
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Color type
        /// </summary>
        public ColorType ColorType { get; set; }
    }
}
