/*
 * Wraps dimension style data and an optional text style as a standard item whose Name reads and
 * writes the dimension style's own name.
 */
namespace peldeNia.Models
{
    /// <summary>
    /// DimStyleItem
    /// </summary>
    public class DimStyleItem : BaseStandardItem
    {
        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                // Returns null while DimStyle is unset.
                return DimStyle?.Name;
            }

            set
            {
                // With no DimStyle, the assigned name is dropped, so DimStyle must be set before
                // Name.
                if (DimStyle != null)
                    DimStyle.Name = value;
            }
        }

        /// <summary>
        /// DimStyle
        /// </summary>
        public DimStyleData DimStyle { get; set; }

        /// <summary>
        /// TextStyle
        /// </summary>
        public TextStyleData TextStyle { get; set; }
    }
}
