namespace jalviTec.Enums
{
    /// <summary>
    /// Вид выпусков в соединениях стен с плитой
    /// </summary>
    public enum PlateJointsType
    {
        /// <summary>
        /// Г-образные с большим отгибом, анкеровки равны
        /// </summary>
        TypeA,

        /// <summary>
        /// Г-образные с большим отгибом
        /// </summary>
        TypeB,

        /// <summary>
        /// П-образные, анкеровки равны
        /// </summary>
        TypeC,

        /// <summary>
        /// П-образные
        /// </summary>
        TypeD,

        /// <summary>
        /// Г-образные
        /// </summary>
        TypeE,

        /// <summary>
        /// Г-образные
        /// </summary>
        TypeF,

        /// <summary>
        /// Прямые
        /// </summary>
        TypeG
    }
}
