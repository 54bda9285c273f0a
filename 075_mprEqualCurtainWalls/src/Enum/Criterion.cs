namespace mprEqualCurtainWalls.Enum
{
    /// <summary>
    /// Критерий идентичности совмещённой стены
    /// </summary>
    public enum Criterion
    {
        /// <summary>
        /// По типу
        /// </summary>
        Type = 0,
        
        /// <summary>
        /// По габаритам
        /// </summary>
        OverallSize = 1,
        
        /// <summary>
        /// По сетке
        /// </summary>
        CurtainGrid = 2,
        
        /// <summary>
        /// По импостам
        /// </summary>
        Mullions = 3,
        
        /// <summary>
        /// По панелям
        /// </summary>
        Panels = 4
    }
}
