namespace peldeNia.Models
{
    /// <summary>
    /// TextStyleItem
    /// </summary>
    public class TextStyleItem : BaseStandardItem
    {
        /// <summary>
        /// Имя
        /// </summary>
        public override string Name
        {
            get
            {
                // Name lives only in TextStyle, so it returns null until TextStyle is assigned.
                return TextStyle?.Name;
            }

            set
            {
                // A name set while TextStyle is null is discarded, so assign TextStyle first.
                if (TextStyle != null)
                    TextStyle.Name = value;
            }
        }

        /// <summary>
        /// Является ли элемент ссылкой?
        /// </summary>
        public bool IsLink { get; set; }

        /// <summary>
        /// Текстовый стиль
        /// </summary>
        public TextStyleData TextStyle { get; set; }
    }
}
