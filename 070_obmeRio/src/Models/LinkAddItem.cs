namespace obmeRio.Models
{
    /// <summary>
    /// The link add item
    /// </summary>
    public class LinkAddItem
    {
        /// <summary>
        /// Gets or sets the file path
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the workset
        /// </summary>
        public string TypeWorksetName { get; set; }
        
        /// <summary>
        /// Gets or sets the instance workset
        /// </summary>
        public string InstanceWorksetName { get; set; }
    }
}
