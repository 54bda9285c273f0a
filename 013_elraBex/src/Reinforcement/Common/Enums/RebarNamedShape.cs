// ReSharper disable InconsistentNaming
namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Форма арматурного стержня
    /// </summary>
    public enum RebarNamedShape
    {
        /// <summary>
        /// Прямая
        /// </summary>
        Straight,

        /// <summary>
        /// Бутылочный изгиб
        /// </summary>
        Bottle,

        /// <summary>
        /// Г-образная
        /// </summary>
        LShaped,

        /// <summary>
        /// Г-образная с большим изгибом
        /// </summary>
        LShapedWithBigBend,

        /// <summary>
        /// П-образная
        /// </summary>
        UShaped,

        /// <summary>
        /// C-образная с загибом на эскизе
        /// </summary>
        CShapedWithSketchHook,

        /// <summary>
        /// C-образная с загибом в Revit
        /// </summary>
        CShapedWithRevitHook,

        /// <summary>
        /// S-образная с загибом на эскизе
        /// </summary>
        SShapedWithSketchHook,

        /// <summary>
        /// S-образная с загибом в Revit
        /// </summary>
        SShapedWithRevitHook,

        /// <summary>
        /// Охват
        /// </summary>
        Girth,

        /// <summary>
        /// Кольцо
        /// </summary>
        Circle,

        /// <summary>
        /// Спираль
        /// </summary>
        Spiral,

        /// <summary>
        /// Треугольная
        /// </summary>
        Triangular,

        /// <summary>
        /// Узловая
        /// </summary>
        Knot,

        /// <summary>
        /// Ромбовидная
        /// </summary>
        Rhombus,

        /// <summary>
        /// Шпилька (поперечный стержень) с загибами Revit
        /// </summary>
        SheerWithRevitHook,

        /// <summary>
        /// Шпилька (поперечный стержень) с загибами внутрь
        /// </summary>
        SheerWithInnerHook
    }
}
