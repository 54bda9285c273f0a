using fenlaLor.Model.ExcelToView;

namespace fenlaLor.Utils
{
    /// <summary>
    /// This class for save user settings
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Created once per process and shared by every caller through the static property.
        /// </summary>
        static AppSettings()
        {
            Settings = new AppSettingsModel();
        }

        /// <summary>
        /// Application settings
        /// </summary>
        public static AppSettingsModel Settings { get; }
    }
}
