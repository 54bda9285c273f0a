namespace belviRex
{
    /// <summary>
    /// Options passed during formula processing
    /// </summary>
    internal class FormulaProcessingOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the processed rule is linked to a concrete source element.
        /// </summary>
        public bool HasSourceElement { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the play result is written.
        /// </summary>
        public bool WritePlayResult { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current formula is only being checked for state.
        /// </summary>
        public bool CheckState { get; set; }
    }
}
