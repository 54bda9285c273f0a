namespace mideDor.Enum
{
    /// <summary>
    /// Открывать ли папку с результатом по завершении экспорта
    /// </summary>
    public enum OpenFolderAction
    {
        /// <summary>
        /// Спросить пользователя
        /// </summary>
        Ask,

        /// <summary>
        /// Открыть
        /// </summary>
        Open,

        /// <summary>
        /// Не открывать
        /// </summary>
        DoNotOpen
    }
}
