namespace mprMaterialManager
{
    /// <summary>
    /// Настройки плагина пользователя
    /// </summary>
    public class UserConfig
    {
        /// <summary>
        /// Показывать материалы выбранных в модели элементов
        /// </summary>
        public bool IsGetMaterialsFromElements { get; set; }
    }
}
