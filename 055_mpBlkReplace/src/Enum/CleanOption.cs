namespace mpBlkReplace.Enum
{
    /// <summary> Удаление определений блоков </summary>
    public enum CleanOption
    {
        /// <summary> Спросить </summary>
        Ask = 0,

        /// <summary> Удалить </summary>
        Delete = 1,

        /// <summary> Не удалять </summary>
        NotDelete = 2
    }
}
