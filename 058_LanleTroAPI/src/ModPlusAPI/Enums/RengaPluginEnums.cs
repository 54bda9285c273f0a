namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Место размещения кнопки плагина в интерфейсе Renga
    /// </summary>
    public enum RengaFunctionUILocation
    {
        /// <summary>Не размещается</summary>
        None,

        /// <summary>В корне меню плагинов</summary>
        Root
    }

    /// <summary>
    /// Случай показа команды плагина в контекстном меню Renga
    /// </summary>
    public enum RengaContextMenuShowCase
    {
        /// <summary>Не показывается</summary>
        None
    }

    /// <summary>
    /// Вид Renga, в котором доступен плагин
    /// </summary>
    public enum RengaViewType
    {
    }
}
