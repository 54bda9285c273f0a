namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Типы реинфорсмента крестообразных пересечений
    /// </summary>
    public enum IntersectionCrossReinforcementType
    {
        /// <summary>
        /// The single member is 0, which is also the enum default.
        /// </summary>
        TypeA
    }
}
