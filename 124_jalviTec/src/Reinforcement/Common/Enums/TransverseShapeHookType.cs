namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Вид загиба скоб в поперечных вырезах
    /// </summary>
    public enum TransverseShapeHookType
    {
        /// <summary>
        /// При помощи эскиза
        /// </summary>
        InSketch,

        /// <summary>
        /// При помощи параметров арматуры
        /// </summary>
        RevitHook
    }
}
