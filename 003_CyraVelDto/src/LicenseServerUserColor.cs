namespace CyraVel.Dto
{
    /// <summary>
    /// Цвета для подсветки строк с пользователями сервера
    /// </summary>
    public class LicenseServerUserColor
    {
        /// <summary>
        /// Database id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Цвет шрифта в шестнадцатеричном формате
        /// </summary>
        public string ForegroundHex { get; set; }

        /// <summary>
        /// Цвет фона в шестнадцатеричном формате
        /// </summary>
        public string BackgroundHex { get; set; }
    }
}
