namespace solnoriaMultiScale;

/// <summary>
/// Базовая точка для масштабирования
/// </summary>
public enum BasePoint
{
    /// <summary>
    /// Центр
    /// </summary>
    Center = 0,

    /// <summary>
    /// Нижний левый угол
    /// </summary>
    BottomLeft,

    /// <summary>
    /// Верхний левый угол
    /// </summary>
    TopLeft,

    /// <summary>
    /// Верхний правый угол
    /// </summary>
    TopRight,

    /// <summary>
    /// Нижний правый угол
    /// </summary>
    BottomRight,

    /// <summary>
    /// Середина нижней стороны
    /// </summary>
    BottomMiddle,

    /// <summary>
    /// Середина верхней стороны
    /// </summary>
    TopMiddle,

    /// <summary>
    /// Середина левой стороны
    /// </summary>
    LeftMiddle,

    /// <summary>
    /// Середина правой стороны
    /// </summary>
    RightMiddle,

    /// <summary>
    /// Точка вставки блока или центр
    /// </summary>
    CenterOrBlockInsertion
}
