namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Типы реинфорсмента угловых пересечений
    /// </summary>
    public enum IntersectionCornerReinforcementType
    {
        /// <summary>
        /// Members take implicit values 0 to 4, so reordering them changes their numbers.
        /// </summary>
        TypeA,
        TypeB,
        TypeC,
        TypeD,
        TypeE
    }
}
