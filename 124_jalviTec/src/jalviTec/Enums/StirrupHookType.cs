namespace jalviTec.Enums
{
    /// <summary>
    /// Способ создания крюков шпилек
    /// </summary>
    public enum StirrupHookType
    {
        /// <summary>
        /// Крюками Revit
        /// </summary>
        RevitHook,

        /// <summary>
        /// В эскизе стержня
        /// </summary>
        InSketch
    }
}
