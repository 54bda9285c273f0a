/*
 * Shares settings through static fields; PatternSettings stays null until the settings view model
 * assigns the selected configuration.
 */
namespace mpSlope.Settings
{
    public static class CurrentSettings
    {
        public static PatternSettings PatternSettings = null;

        // текущее значение настроек
        public static NonConfigurationSettings
            NonConfigurationSettings = new NonConfigurationSettings();
    }
}
