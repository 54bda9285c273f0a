// ReSharper disable InconsistentNaming
namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Обработка концов хомута
    /// </summary>
    public enum TransverseShapeHookType
    {
        /// <summary>
        /// Создавать в эскизе
        /// </summary>
        InSketch,

        /// <summary>
        /// Создавать как изгиб Revit
        /// </summary>
        RevitHook
    }
}
