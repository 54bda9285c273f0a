namespace ModPlus
{
    using System.Collections.Generic;
    using System.Reflection;
    using ModPlusAPI.Enums;

    /// <summary>
    /// Загруженный плагин: что сообщил о себе его ModPlusConnector и его сборка
    /// </summary>
    internal class LoadedPlugin
    {
        /// <summary>
        /// Уникальное имя плагина
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Версия Renga, начиная с которой доступен плагин
        /// </summary>
        public string AvailRengaVersion { get; set; }

        /// <summary>
        /// Виды, в контекстном меню которых показывается плагин
        /// </summary>
        public List<RengaViewType> ViewTypes { get; set; }

        /// <summary>
        /// Место кнопки плагина
        /// </summary>
        public RengaFunctionUILocation UiLocation { get; set; }

        /// <summary>
        /// Случай показа в контекстном меню
        /// </summary>
        public RengaContextMenuShowCase ContextMenuShowCase { get; set; }

        /// <summary>
        /// Плагин сам добавляет себя в меню
        /// </summary>
        public bool IsAddingToMenuBySelf { get; set; }

        /// <summary>
        /// Сборка плагина
        /// </summary>
        public Assembly PluginAssembly { get; set; }
    }
}
