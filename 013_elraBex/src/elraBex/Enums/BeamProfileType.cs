namespace elraBex.Enums
{
    /// <summary>
    /// Классификация формы сечения балки
    /// </summary>
    /// <remarks>
    /// h – высота балки,
    /// b – ширина балки (при определении ширины b балок с полками, у которых толщина полок хf равна 0,9bf
    /// или 0,9b<sub>f2</sub> и менее, ширина b принимается равной b<sub>f\s</sub> и b<sub>f2</sub>)
    /// b<sub>f\s</sub> и b<sub>f2</sub> – ширина верхней и нижней полок
    /// </remarks>
    public enum BeamProfileType
    {
        /// <summary>
        /// Форма определена не была
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Квадратная форма сечения - типы h/b 1,0 - 2,0
        /// </summary>
        Square = 1,

        /// <summary>
        /// Прямоугольная форма сечения - типы h/b от 1,0 до 4,0
        /// </summary>
        Rectangle = 2,

        /// <summary>
        /// Двутавровая с равными полками (b<sub>f\s</sub> = b<sub>f2</sub> ≥ b)
        /// </summary>
        IsoscelesTrapezoid = 3,

        /// <summary>
        /// Тавровая (при h<sub>f\s</sub> &lt; b<sub>f2</sub> - перевернутая тавровая)
        /// </summary>
        Taurus = 4,

        /// <summary>
        /// Двутавровая
        /// </summary>
        IBeam = 5,

        /// <summary>
        /// Г-образная (при h<sub>f\s</sub> &lt; b<sub>f2</sub> - Г-образная)  
        /// </summary>
        LShaped = 6,

        /// <summary>
        /// Круглая форма сечения
        /// </summary>
        Diameter = 7,

        /// <summary>
        /// Эллиптическая форма сечения
        /// </summary>
        Elliptical = 8
    }
}
