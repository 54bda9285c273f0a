namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Типы реинфорсмента T-образных пересечений
    /// </summary>
    public enum IntersectionTshapedReinforcementType
    {
        /// <summary>
        /// Members take implicit values 0 to 3, so reordering them changes their numbers.
        /// </summary>
        TypeA,
        TypeB,
        TypeC,
        TypeD
    }
}
