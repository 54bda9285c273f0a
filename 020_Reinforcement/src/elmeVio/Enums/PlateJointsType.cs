namespace elmeVio.Enums
{
    /// <summary>
    /// Тип стыка колонны с фундаментной плитой (форма выпусков)
    /// </summary>
    public enum PlateJointsType
    {
        /// <summary>
        /// Г-образные выпуски с большим загибом
        /// </summary>
        TypeA,

        /// <summary>
        /// Г-образные выпуски с большим загибом (второй вариант)
        /// </summary>
        TypeB,

        /// <summary>
        /// П-образные выпуски
        /// </summary>
        TypeC,

        /// <summary>
        /// П-образные выпуски (второй вариант)
        /// </summary>
        TypeD,

        /// <summary>
        /// Г-образные выпуски со стандартным загибом
        /// </summary>
        TypeE,

        /// <summary>
        /// Г-образные выпуски со стандартным загибом (второй вариант)
        /// </summary>
        TypeF,

        /// <summary>
        /// Прямые выпуски
        /// </summary>
        TypeG
    }
}
