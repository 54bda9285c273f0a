namespace mprMaterialManager.Utils
{
    /// <summary>
    /// Постоянные окна плагина
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// Масштаб образцов штриховок: пикселей на миллиметр штриховки
        /// </summary>
        public const double PatternScale = 1.0;
    }
}
