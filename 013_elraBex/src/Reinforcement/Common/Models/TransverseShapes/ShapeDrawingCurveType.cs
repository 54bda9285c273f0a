namespace Reinforcement.Common.Models.TransverseShapes
{
    /// <summary>
    /// Тип отрезка для рисования хомута
    /// </summary>
    public enum ShapeDrawingCurveType
    {
        /// <summary>
        /// Линия
        /// </summary>
        Line,

        /// <summary>
        /// Дуга - через 3 точки
        /// </summary>
        Arc
    }
}
