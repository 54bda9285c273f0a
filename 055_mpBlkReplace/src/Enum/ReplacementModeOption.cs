namespace mpBlkReplace.Enum
{
    /// <summary> Режим работы плагина </summary>
    public enum ReplacementModeOption
    {
        /// <summary> Замена выделеного одного блока (в одном экземпляре) </summary>
        Selected = 0,

        /// <summary> Замена всех блоков одного типа  </summary>
        AllOfOneType = 1,

        /// <summary> Замена выделеных/всех примитивов примитивом из блока  </summary>
        Entities = 2
    }
}
