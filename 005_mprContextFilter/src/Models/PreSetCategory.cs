using System.Collections.Generic;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Pre-Set category
    /// </summary>
    public class PreSetCategory
    {
        /// <summary>
        /// Pre-Set category
        /// </summary>
        public PreSetCategory()
        {
            // Id holds the category id as a long. SystemTypeName is the short runtime class name
            // that CollectorUtils compares with Type.Name. Parameters starts empty for new
            // categories.
            Parameters = new List<PreSetRevitParameter>();
        }

        /// <summary>
        /// Category name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// System name of element type (<see cref="object.GetType()"/>)
        /// </summary>
        public string SystemTypeName { get; set; }

        /// <summary>
        /// Id of category
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Parameters of category
        /// </summary>
        public List<PreSetRevitParameter> Parameters { get; set; }
    }
}
