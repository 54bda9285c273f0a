// ReSharper disable InconsistentNaming
namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Тип нормативного документа для определения изгиба арматурного стержня
    /// </summary>
    public enum RebarBendRuleSourceDocument
    {
        /// <summary>
        /// Свод правил СП
        /// </summary>
        Sp63,

        /// <summary>
        /// Еврокод 1992
        /// </summary>
        En1992
    }
}
