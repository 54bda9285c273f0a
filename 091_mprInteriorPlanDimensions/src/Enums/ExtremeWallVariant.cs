namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Вариант условия для наружной стены
    /// </summary>
    public enum ExtremeWallVariant
    {
        /// <summary>
        /// По крайней левой
        /// </summary>
        Left, 
        
        /// <summary>
        /// По крайней правой
        /// </summary>
        Right, 
        
        /// <summary>
        /// По крайней верхней
        /// </summary>
        Top, 
        
        /// <summary>
        /// По крайней нижней
        /// </summary>
        Bottom,
    }
}
