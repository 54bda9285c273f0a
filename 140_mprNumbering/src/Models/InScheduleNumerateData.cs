namespace mprNumbering.Models
{
    /// <summary>
    /// Data for numbering elements with schedule
    /// </summary>
    public class InScheduleNumerateData : BaseNumerateData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InScheduleNumerateData"/> class.
        /// </summary>
        /// <param name="configuration"><see cref="NumberingConfiguration"/></param>
        /// <param name="userAlphabet">Custom user alphabet</param>
        /// <param name="processSelectedRows">Whether to process only selected schedule rows</param>
        public InScheduleNumerateData(NumberingConfiguration configuration, string userAlphabet, bool processSelectedRows)
            : base(configuration, userAlphabet)
        {
            // Set once at construction. Later changes to the stored setting do not affect this
            // instance.
            ProcessSelectedRows = processSelectedRows;
        }

        /// <summary>
        /// Gets a whether to process only selected schedule rows
        /// </summary>
        public bool ProcessSelectedRows { get; }
    }
}
