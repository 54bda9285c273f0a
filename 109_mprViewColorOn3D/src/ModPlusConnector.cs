using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using RenbeRia.Abstractions;

namespace mprViewColorOn3D
{
    /// <summary>
    /// <inheritdoc cref="IModPlusPlugin"/>
    /// </summary>
    public class ModPlusConnector : IModPlusPlugin, IRibbonSettings
    {
#pragma warning disable CS1591
        /// <summary>
        /// Registers the add-in with the plug-in manager for Revit only.
        /// </summary>
        public SupportedProduct SupportedProduct => SupportedProduct.Revit;

        public string AvailProductExternalVersion => "2027";

        public string Name => "mprViewColorOn3D";

        /// <summary>
        /// Kept as a string, as the interface requires; the value is passed through unchanged.
        /// </summary>
        public string Price => "1";

        // Полный путь к классу, который реализует интерфейс IExternalCommand
        public string FullClassName => "mprViewColorOn3D.Command";

        /// <summary>
        /// True lets the plug-in manager place the command on the ribbon.
        /// </summary>
        public bool CanAddToRibbon => true;

        // Картинка, которая показывается при наведении мыши на название плагина
        public string ToolTipHelpImage => string.Empty;

        // Дополнительные команды плагина
        // ЕСЛИ ИМЕЕТСЯ ТОЛЬКО ОДНА КОМАНДА, ТО ОСТАВЛЯЕМ ПУСТЫМ!!!
        public System.Collections.Generic.List<string> SubPluginsNames => new System.Collections.Generic.List<string>();

        // Картинки для дополнительных команд
        public System.Collections.Generic.List<string> SubHelpImages => new System.Collections.Generic.List<string>();

        // Полный путь к классам, которые реализуют интерфейс IExternalCommand для дополнительных команд
        public System.Collections.Generic.List<string> SubClassNames => new System.Collections.Generic.List<string>();

        // Полный путь класса, который реализует проверку (доступность команды плагина)
        public string AvailabilityClassName => nameof(mprViewColorOn3D) + "." + nameof(CommandAvailability);

        // Полные пути к классам, которые реализуют проверку (доступность дополнительных команд плагина)
        public System.Collections.Generic.List<string> AvailabilityClassNameForSubCommands => new System.Collections.Generic.List<string>();

        // Будем ли мы строить только дополнительные команды
        public bool BuildOnlySubCommands => false;
#pragma warning restore CS1591
    }
}
