namespace solnoriaSlope.Settings
{
    using ModPlusAPI;

    /// <summary>
    /// Current application settings
    /// </summary>
    public static class CurrentSettings
    {
        /// <summary>
        /// Pattern settings
        /// </summary>
        public static PatternSettings PatternSettings = null;

        /// <summary>
        /// Non configuration settings
        /// </summary>
        public static NonConfigurationSettings NonConfigurationSettings = new NonConfigurationSettings();
    }
}
