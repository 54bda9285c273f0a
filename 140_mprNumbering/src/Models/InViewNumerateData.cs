using mprNumbering.Enums;

namespace mprNumbering.Models
{
    /// <summary>
    /// Data for numbering elements in view
    /// </summary>
    public class InViewNumerateData : BaseNumerateData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InViewNumerateData"/> class.
        /// </summary>
        /// <param name="configuration"><see cref="NumberingConfiguration"/></param>
        /// <param name="userAlphabet">Custom user alphabet</param>
        public InViewNumerateData(NumberingConfiguration configuration, string userAlphabet)
            : base(configuration, userAlphabet)
        {
            // Read from the configuration once. Later edits to the configuration do not change
            // this value.
            LocationOrder = configuration.LocationOrder;
        }

        /// <summary>
        /// Порядок порядок сортировки состава групп
        /// </summary>
        public LocationOrder LocationOrder { get; }
    }
}
