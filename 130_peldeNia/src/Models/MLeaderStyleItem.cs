namespace peldeNia.Models
{
    /// <summary>
    /// MLeaderStyleItem
    /// </summary>
    public class MLeaderStyleItem : BaseStandardItem
    {
        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get; set; }

        /// <summary>
        /// MLeaderStyle
        /// </summary>
        public MLeaderStyleData MLeaderStyle { get; set; }

        /// <summary>
        /// TextStyle
        /// </summary>
        public TextStyleData TextStyle { get; set; }
    }
}
