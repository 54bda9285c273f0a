namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Условие создания группы для свай
    /// </summary>
    public enum PileGroupCondition
    {
        /// <summary>
        /// Если всем сваям в переделах группы до следующей свай расстояние меньше N
        /// </summary>
        DistanceToEach,
        
        /// <summary>
        /// Если любой свае в переделах группы до любой другой сваи расстояние меньше N
        /// </summary>
        DistanceToAny
    }
}
