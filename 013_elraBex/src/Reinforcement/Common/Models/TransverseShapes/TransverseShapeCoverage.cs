namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Количество ветвей поперечного стержня
    /// </summary>
    public enum TransverseShapeCoverage
    {
        /// <summary>
        /// 2 ветви (один стержень)
        /// </summary>
        Two,

        /// <summary>
        /// 3 ветви (один стержень)
        /// </summary>
        Three,

        /// <summary>
        /// 4 ветви (2 стержня)
        /// </summary>
        Four,

        /// <summary>
        /// Охват (одно кольцо / охватывающий стержень)
        /// </summary>
        All
    }
}
