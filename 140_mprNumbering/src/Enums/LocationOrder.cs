namespace mprNumbering.Enums
{
    /// <summary>
    /// Порядок обхода элементов по их положению на виде
    /// </summary>
    public enum LocationOrder
    {
        /// <summary>Слева направо, строки сверху вниз</summary>
        LeftToRightTopToBottom,

        /// <summary>Слева направо, строки снизу вверх</summary>
        LeftToRightBottomToTop,

        /// <summary>Справа налево, строки сверху вниз</summary>
        RightToLeftTopToBottom,

        /// <summary>Справа налево, строки снизу вверх</summary>
        RightToLeftBottomToTop,

        /// <summary>Сверху вниз, столбцы слева направо</summary>
        TopToBottomLeftToRight,

        /// <summary>Сверху вниз, столбцы справа налево</summary>
        TopToBottomRightToLeft,

        /// <summary>Снизу вверх, столбцы слева направо</summary>
        BottomToTopLeftToRight,

        /// <summary>Снизу вверх, столбцы справа налево</summary>
        BottomToTopRightToLeft,
    }
}
