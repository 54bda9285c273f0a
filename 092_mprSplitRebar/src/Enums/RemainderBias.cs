namespace mprSplitRebar.Enums
{
    /// <summary>
    /// Remainder bias
    /// </summary>
    public enum RemainderBias
    {
        /// <summary>
        /// To start
        /// </summary>
        ToStart,
        
        /// <summary>
        /// To end
        /// </summary>
        ToEnd,
        
        /// <summary>
        /// To middle
        /// </summary>
        ToMiddle
    }
}
