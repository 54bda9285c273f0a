namespace mprDimByLine
{
    using System.Collections.Generic;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Enums;
    using RenbeRia.Abstractions;

    /// <summary>
    /// Реализация интерфейса работы с ModPlus
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
        private static ModPlusConnector _instance;

        /// <summary>
        /// Экземпляр класса <see cref="ModPlusConnector"/>
        /// </summary>
        public static ModPlusConnector Instance => _instance ??= new ModPlusConnector();

        /// <inheritdoc />
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        /// <inheritdoc />
        public string Name => "mprDimByLine";

        /// <inheritdoc />
        public string AvailProductExternalVersion => "2026";

        /// <inheritdoc />
        public string FullClassName => "mprDimByLine.Command";

        /// <inheritdoc />
        public string Price => "1";

        /// <inheritdoc />
        public bool CanAddToRibbon => true;

        /// <inheritdoc />
        public string ToolTipHelpImage => string.Empty;

        /// <summary>
        /// Вложенная команда (номер 1 в статистике и файле языка): окно настроек
        /// </summary>
        public List<string> SubPluginsNames => new List<string> { "mprDimByLineSettings" };

        /// <inheritdoc />
        public List<string> SubHelpImages => new List<string> { string.Empty };

        /// <inheritdoc />
        public List<string> SubClassNames => new List<string> { "mprDimByLine.SettingsCommand" };

        /// <inheritdoc />
        public string AvailabilityClassName => "mprDimByLine.CommandAvailability";

        /// <inheritdoc />
        public List<string> AvailabilityClassNameForSubCommands => new List<string> { string.Empty };

        /// <inheritdoc />
        public bool BuildOnlySubCommands => false;
    }
}
